/*
 * Runs the client side of a UDP session. Connect fixes the default remote and announces the user,
 * then starts one thread that polls the socket and another that raises queued command-string
 * events. The receive thread sorts each datagram by its first byte and length and keeps heartbeat
 * and ping timers. It ends the session on a client command or after 15 seconds of silence, then
 * sends USEROUT, disposes the socket and raises Disconnected. In proxy mode it sends no heartbeats
 * or pings of its own and forwards PING and DATA commands through CommandReceived. The threads
 * share the connected flag, the socket field and the timestamps.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Concurrent;

namespace RalsaRex.Networking
{
    public class UdpClient : IClient
    {
        public event EventHandler Connected;
        public event EventHandler Disconnected;
        public event EventHandler DataReceived;
        public event EventHandler CommandReceived;
        public event EventHandler CommandStringReceived;

        public bool IsConnected()
        {
            return _isConnected;
        }

        public TimeSpan ConnectedTime()
        {
            // The time is counted from when Connect finished starting both threads, and it is zero
            // whenever the flag is off.
            if (_isConnected)
                return DateTime.Now.Subtract(_connectedAt);
            else
                return TimeSpan.Zero;
        }

        public TimeSpan RoundTripDelay()
        {
            return _roundTripDelay;
        }

        public TimeSpan LastHeartbeat()
        {
            // serverHeartbeat moves only when a datagram arrives or Connect runs, so this is the
            // silence since the last receive. Before any Connect it is counted from
            // DateTime.MinValue and is very large.
            return DateTime.Now.Subtract(serverHeartbeat);
        }
        public bool IsDataFlowing()
        {
            return _dataFlowing;
        }

        public IPEndPoint GetLocalIpEndPoint()
        {
            if (_client != null && _client.Client != null && _client.Client.LocalEndPoint != null)
                return _client.Client.LocalEndPoint as IPEndPoint;
            else
                return null;
        }

        public IPEndPoint GetRemoteIpEndPoint()
        {
            if (_client != null && _client.Client != null && _client.Client.RemoteEndPoint != null)
                return _client.Client.RemoteEndPoint as IPEndPoint;
            else
                return null;
        }

        public UdpClient(bool isProxyClient = false)
        {
            IsUdpServerProxyClient = isProxyClient;
        }

        public bool Connect(string host, int port, int localport = 0)
        {
            // Connect is refused while a session is live, or while the receive thread still holds
            // _client, which it clears only as it exits.
            if (!_isConnected && _client == null)
            {
                LastSocketException = null;

                serverHeartbeat = DateTime.Now;

                // A localport of 0 or less lets the OS pick an ephemeral port. A positive value
                // binds that port, and a port already in use throws here, outside the try below.
                if (localport <= 0)
                    _client = new System.Net.Sockets.UdpClient();
                else
                    _client = new System.Net.Sockets.UdpClient(localport);

                try
                {
                    // For UDP this only resolves the host and records the default remote. No
                    // packet is exchanged, so success says nothing about whether the server is
                    // reachable.
                    _client.Connect(host, port);
                }
                catch (ArgumentException)
                {
                    _client = null;
                    return false;
                }
                catch (SocketException)
                {
                    _client = null;
                    return false;
                }

                _isConnected = true;
                serverHeartbeat = DateTime.Now;

                // UDP does not guarantee delivery, so sending three USERIN copies 10 ms apart
                // raises the chance that at least one reaches the server.
                Send(Protocol.USERIN, Protocol.USERIN.Length);
                Thread.Sleep(10);
                Send(Protocol.USERIN, Protocol.USERIN.Length);
                Thread.Sleep(10);
                Send(Protocol.USERIN, Protocol.USERIN.Length);

                // A fresh queue is needed because Disconnect calls CompleteAdding on the old one,
                // after which Add throws. It must exist before the receive thread can add to it.
                _commandStringEventsToRaise = new BlockingCollection<IClientDataAvailableEventArgs>();
                tp = new Thread(RaiseSendCommandStringEventsThread);
                tp.IsBackground = true;
                tp.Start();

                // The socket is passed as the thread argument, so the thread keeps its own
                // reference and disposes exactly that socket even though _client is nulled on
                // exit.
                t = new Thread(ReceiveDataThread);
                t.IsBackground = true;
                t.Start(_client);

                _connectedAt = DateTime.Now;

                return true;
            }

            return false;
        }

        /// <summary>
        /// CompleteAdding makes Take throw once the queue is empty, which ends the event thread. A
        /// second Disconnect on the same instance throws, because the collection is recreated only
        /// by Connect.
        /// </summary>
        public void Disconnect()
        {
            _isConnected = false;

            _commandStringEventsToRaise.CompleteAdding();

            if (tp != null && tp.IsAlive)
                tp.Join();

            if (t != null && t.IsAlive)
                t.Join();
        }

        public System.Net.Sockets.UdpClient GetRawUdpClient()
        {
            return _client;
        }

        public SocketException LastSocketException { get; private set; } = null;

        public SocketException GetLastSocketException()
        {
            return LastSocketException;
        }

        /// <summary>
        /// Example: "ab" becomes three bytes, CMD_HEADER followed by 0x61 0x62, and the receiver
        /// routes it by that first byte to the command-string path.
        /// </summary>
        public void SendCommandString(string data, IPEndPoint to = null)
        {
            byte[] data1 = System.Text.Encoding.UTF8.GetBytes(data);
            byte[] data2 = new byte[data1.Length + 1];
            data2[0] = Protocol.CMD_HEADER;
            data1.CopyTo(data2, 1);
            Send(data2, data2.Length, to);
        }

        /// <summary>
        /// Returns the byte count the socket reports, or -1 when there is no socket or the send
        /// throws. With to null it uses the default remote set by Connect.
        /// </summary>
        public int Send(byte[] data, int length, IPEndPoint to = null)
        {
            if (_client != null)
            {
                try
                {
                    if (to == null)
                        return _client.Send(data, length);
                    else
                        return _client.Send(data, length, to);
                }
                catch (SocketException)
                {
                    return -1;
                }
                catch (Exception)
                {
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }

        public bool IsUdpServerProxyClient { get; private set; }

        /// <summary>
        /// Runs from Connect until the session ends, and owns the socket for its whole life through
        /// the using block.
        /// </summary>
        private void ReceiveDataThread(object o)
        {
            System.Net.Sockets.UdpClient client = o as System.Net.Sockets.UdpClient;

            using (client)
            {
                byte[] data;
                DateTime lastHeartbeatSent = DateTime.Now;
                DateTime lastPingPongSent = DateTime.Now;

                IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
                serverHeartbeat = DateTime.Now;

                // Connected is raised on this thread, so its handlers run here and delay the first
                // poll.
                if (Connected != null)
                    Connected(this, EventArgs.Empty);

                int available = 0;
                // Polling Available instead of blocking in Receive lets the loop notice Disconnect
                // and run its timers. Idle passes sleep 10 ms.
                bool running = _isConnected;

                while (running)
                {
                    // check if connection is closed
                    if (!_isConnected || client == null)
                    {
                        running = false;
                        continue;
                    }

                    try
                    {
                        available = client.Available;
                    }
                    catch (Exception)
                    {
                        available = 0;
                    }

                    // The branches form one else-if chain: pending data first, then the 15 s
                    // timeout, then the 4 s heartbeat, then the 1 s pingpong, so at most one runs
                    // per pass. Example: 5 s after the last heartbeat and pingpong, only the
                    // heartbeat is sent this pass, and the pingpong goes out on the next.
                    if (available > 0)
                    {
                        // read incoming stream
                        try
                        {
                            // RemoteIpEndPoint is overwritten with the sender of this datagram,
                            // and the event args carry it.
                            data = client.Receive(ref RemoteIpEndPoint);
                        }
                        catch (SocketException SockEx)
                        {
                            running = false;
                            // A receive error ends the session, and the exception is kept for
                            // GetLastSocketException.
                            LastSocketException = SockEx;
                            continue;
                        }

                        // update heartbeat on successful receive
                        serverHeartbeat = DateTime.Now;

                        // update dataFlowing flag
                        if (!_dataFlowing)
                            _dataFlowing = true;

                        if (data.Length == 0)
                            continue;

                        // check if raw data has been received
                        if ((data[0] != Protocol.CMD_HEADER) && (data.Length > Protocol.CONTROL_CMD_SIZE))
                        {
                            // inform of data received
                            if (DataReceived != null)
                                DataReceived(this, new IClientDataAvailableEventArgs(RemoteIpEndPoint, data, data.Length));
                        }
                        else
                        {
                            // received data is a protocol command
                            switch (data[0])
                            {
                                // A datagram counts as raw data only if it is longer than
                                // CONTROL_CMD_SIZE and does not start with CMD_HEADER. Anything
                                // shorter is switched on data[0]; an empty datagram is skipped
                                // before this point.
                                case Protocol.UDPSERVER_CMD_HEADER:
                                    break;
                                case Protocol.CLIENT_CMD_HEADER:
                                    // data is intended for client, set connection to false
                                    running = false;
                                    break;
                                case Protocol.DATA_CMD_HEADER:
                                    // received a data command string
                                    if (IsUdpServerProxyClient && CommandReceived != null)
                                        CommandReceived(this, new IClientDataAvailableEventArgs(RemoteIpEndPoint, data, data.Length));
                                    break;
                                case Protocol.PING:
                                    // roundtrip delay, calculate
                                    _roundTripDelay = DateTime.Now.Subtract(lastPingPongSent);
                                    // if proxied then send to main client
                                    if (IsUdpServerProxyClient && CommandReceived != null)
                                        CommandReceived(this, new IClientDataAvailableEventArgs(RemoteIpEndPoint, data, data.Length));
                                    break;
                                case Protocol.CMD_HEADER:
                                    // received command string
                                    _commandStringEventsToRaise.Add(new IClientDataAvailableEventArgs(RemoteIpEndPoint, data, data.Length));
                                    break;
                                default:
                                    // received something else
                                    if (CommandReceived != null)
                                        CommandReceived(this, new IClientDataAvailableEventArgs(RemoteIpEndPoint, data, data.Length));
                                    break;
                            }
                        }
                    }
                    else if (DateTime.Now.Subtract(serverHeartbeat).TotalSeconds > 15)
                    {
                        // nothing more to receive and server not responding, connection is closed
                        _dataFlowing = false;
                        running = false;
                    }
                    else if (DateTime.Now.Subtract(lastHeartbeatSent).TotalSeconds >= 4)
                    {
                        // send heartbeat
                        lastHeartbeatSent = DateTime.Now;
                        if (!IsUdpServerProxyClient) // proxy server will internally heartbeat to client
                            Send(Protocol.HEARTBEAT, Protocol.HEARTBEAT.Length);
                    }
                    else if (DateTime.Now.Subtract(lastPingPongSent).TotalSeconds >= 1)
                    {
                        // send pingpong
                        lastPingPongSent = DateTime.Now;
                        if (!IsUdpServerProxyClient) // proxy server will internally proxy pingpong to client
                            Send(Protocol.PINGPONG, Protocol.PINGPONG.Length);
                    }
                    else
                    {
                        // otherwise sleep for a bit
                        Thread.Sleep(10);
                    }
                }


                // USEROUT still goes out through _client, which is cleared only after the using
                // block. The 10 ms pause gives it time to leave before the socket is disposed.
                Send(Protocol.USEROUT, Protocol.USEROUT.Length);
                Thread.Sleep(10);

                _isConnected = false;
            }

            // Clearing _client lets a new Connect proceed.
            _client = null;
            _isConnected = false;

            if (Disconnected != null)
                Disconnected(this, EventArgs.Empty);
        }

        /// <summary>
        /// Ends when Take throws after CompleteAdding has drained the queue, or when the flag is
        /// off between items. A Take that is already waiting is woken only by CompleteAdding.
        /// </summary>
        private void RaiseSendCommandStringEventsThread()
        {
            while (_isConnected)
            {
                IClientDataAvailableEventArgs e;

                try
                {
                    e = _commandStringEventsToRaise.Take();
                }
                catch (InvalidOperationException)
                {
                    // BlockingCollection must be drained and closed
                    break;
                }

                CommandStringReceived?.Invoke(this, e);
            }
        }

        private System.Net.Sockets.UdpClient _client = null;
        /// <summary>
        /// volatile because the caller's thread and both worker threads write it and the worker
        /// loops read it.
        /// </summary>
        private volatile bool _isConnected = false;
        private DateTime _connectedAt = DateTime.MinValue;
        private Thread t = null;
        private Thread tp = null;

        /// <summary>
        /// Becomes true on the first received datagram and false only on the 15 s silence timeout.
        /// </summary>
        private bool _dataFlowing = false;
        
        private BlockingCollection<IClientDataAvailableEventArgs> _commandStringEventsToRaise = new BlockingCollection<IClientDataAvailableEventArgs>();

        private TimeSpan _roundTripDelay = TimeSpan.Zero;
        private DateTime serverHeartbeat = DateTime.MinValue;// for connection flow control
    }
}
