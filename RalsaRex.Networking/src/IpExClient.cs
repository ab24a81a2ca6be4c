/*
 * Keeps a TCP connection to a rendezvous server and swaps newline-terminated UTF-8 text commands
 * with it. Connect opens the socket and starts a background receive thread. That thread reads
 * lines, raises an event chosen by each line's prefix, and sends a tick-count heartbeat every 4
 * seconds while idle. It ends after 15 seconds without a non-empty line, on a stream failure, or
 * once Disconnect clears the flag. The public request methods format comma-separated commands and
 * write them on the same stream the thread reads. _client, _stream and _isConnected are shared
 * between callers and that thread, which resets all three before raising Disconnected, so Connect
 * can then run again.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;

namespace RalsaRex.Networking
{
    public class IpExClient
    {
        /// <summary>
        /// Read by the receive loop and ReadLine on every pass; clearing it is how Disconnect makes
        /// the thread stop.
        /// </summary>
        volatile bool _isConnected = false;
        TcpClient _client = null;
        NetworkStream _stream = null;
        /// <summary>
        /// Set only after the receive thread has started; ConnectedTime measures from it.
        /// </summary>
        DateTime _connectedAt = DateTime.MinValue;
        /// <summary>
        /// Raised on the receive thread after a successful Connect, before any data is read.
        /// </summary>
        public event EventHandler Connected; //C - c
        /// <summary>
        /// Raised on the receive thread after the fields are reset, so a handler may call Connect
        /// again.
        /// </summary>
        public event EventHandler Disconnected; //C - c
        /// <summary>
        /// Only effect: the heartbeat branch calls GC.KeepAlive(this) when this is true.
        /// </summary>
        public bool KeepAlive { get; private set; }

        public IpExClient(bool keepalive = false)
        {
            KeepAlive = keepalive;
        }

        /// <summary>
        /// The sender passed to handlers is the text after the "ServerClientConnectRequest,"
        /// prefix, a string, not this client.
        /// </summary>
        public event EventHandler ServerClientConnectRequest; //C - S - c
        public event EventHandler ClientConnectRequest; //C - S - c
        /// <summary>
        /// Raised for any line starting "ServerNotFound"; anything after that word is dropped.
        /// </summary>
        public event EventHandler ServerNotFound; //C - S - c
        /// <summary>
        /// As with ServerClientConnectRequest, the sender is the text after the prefix, which is
        /// the session id the server sends.
        /// </summary>
        public event EventHandler ClientProxyRequest; //C - S - c
        /// <summary>
        /// Set only when TcpClient.Connect throws; failing to bind the local port or to get the
        /// stream leaves it null.
        /// </summary>
        public SocketException LastSocketException { get; private set; }
        public SocketException GetLastSocketException() { return LastSocketException; }
        /// <summary>
        /// Gives zero whenever the flag is false, including after the receive thread has ended.
        /// </summary>
        public TimeSpan ConnectedTime()
        {
            if (_isConnected)
                return DateTime.Now - _connectedAt;
            else
                return TimeSpan.Zero;
        }

        /// <summary>
        /// Runs Connect on a background thread and waits at most 10 ms for it. The result says only
        /// whether that thread finished within the wait, not whether the connection was made;
        /// Connect's own return value is dropped.
        /// </summary>
        public bool BeginConnect(string host, int port, int localport = 0)
        {
            Thread bc = new Thread(() => { Connect(host, port, localport); }) { Name = "IpExClient_BeginConnectThread", IsBackground = true };
            bc.Start();
            return bc.Join(10);
        }

        /// <summary>
        /// Goes ahead only when no connection and no TcpClient exist; otherwise it returns false at
        /// once. The connect call blocks the calling thread until it succeeds or throws.
        /// </summary>
        public bool Connect(string host, int port, int localport = 0)
        {
            if (!_isConnected && _client == null)
            {
                LastSocketException = null;
                // Zero or a negative port lets the system choose the local port; a positive one
                // binds to that port on all local addresses.
                if (localport <= 0)
                {
                    _client = new TcpClient();
                }
                else
                {
                    // If binding throws (for instance because the port is taken), the method gives
                    // up with false and sets no exception.
                    var ip = new IPEndPoint(IPAddress.Any, localport);
                    try
                    {
                        _client = new TcpClient(ip);
                    }
                    catch (Exception)
                    {
                        _client = null;
                        return false;
                    }
                }
                try
                {
                    _client.Connect(host, port); //BLOCKING
                }
                catch (SocketException se)
                {
                    // _client is reset to null so a later Connect passes the guard above.
                    LastSocketException = se;
                    _client.Close();
                    _client = null;
                    return false;
                }
                try
                {
                    //GRAB A STREAM FOR READING/WRITING
                    _stream = _client.GetStream();
                }
                catch (Exception)
                {
                    // The fields are cleared for the same reason: the next Connect needs _client
                    // to be null.
                    _stream = null;
                    _client = null;
                    return false;
                }
                if (_client != null && _stream != null)
                {
                    // Must be set before the thread starts, because the loop takes this flag as
                    // its first continue condition and would end at once on false.
                    _isConnected = true;

                    //START THE DATA RECEPTION THREAD
                    Thread drThread = new Thread(() => { ReceiveDataThread(ref _client); })
                    {
                        Name = "IpExClientReceiveThread",
                        IsBackground = true
                    };
                    drThread.Start();
                    _connectedAt = DateTime.Now;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only clears the flag. The receive thread notices within about 10 ms, disposes the stream
        /// and client, and raises Disconnected.
        /// </summary>
        public void Disconnect()
        {
            _isConnected = false;
        }

        /// <summary>
        /// Sends only a port, e.g. 7000 gives "ServerRegisterRequest,7000\n". The server's
        /// single-field branch then pairs that port with the address it sees on this connection.
        /// </summary>
        public void RegisterServer(int port)
        {
            var messageData = "ServerRegisterRequest," + port + "\n";
            var send_buffer = Encoding.UTF8.GetBytes(messageData);
            Send(send_buffer, 0, send_buffer.Length);
        }

        /// <summary>
        /// epClient must be an IPEndPoint or the cast throws. Only its port is sent. If epServer
        /// prints as S and epClient's port is 5000, the line is "ClientConnectRequest,S,5000\n",
        /// and the server pairs 5000 with this connection's observed address.
        /// </summary>
        public void HolePunchRequest(EndPoint epServer, EndPoint epClient)
        {
            var port = ((IPEndPoint)epClient).Port;
            var messageData = "ClientConnectRequest," + epServer.ToString() + "," + port + "\n";
            var send_buffer = Encoding.UTF8.GetBytes(messageData);
            Send(send_buffer, 0, send_buffer.Length);
        }

        /// <summary>
        /// The server only logs this reply; it sends the same text as
        /// ServerClientConnectRequestCompleted.
        /// </summary>
        public void ConnectRequestCompleted()
        {
            var messageData = "ClientConnectRequest,OK" + "\n";
            var send_buffer = Encoding.UTF8.GetBytes(messageData);
            Send(send_buffer, 0, send_buffer.Length);
        }

        public void ConnectRequestFailed()
        {
            var messageData = "ClientConnectRequest,FAIL" + "\n";
            var send_buffer = Encoding.UTF8.GetBytes(messageData);
            Send(send_buffer, 0, send_buffer.Length);
        }

        /// <summary>
        /// The server compares the text after "GO," with the stored request's client endpoint
        /// string. ipep must therefore print exactly like the string received in
        /// ServerClientConnectRequest. On a match, the server writes "ClientConnectRequest,GO" to
        /// the requesting client, which raises ClientConnectRequest.
        /// </summary>
        public void ServerClientConnectRequestPunched(object ipep)
        {
            var messageData = "ClientConnectRequest,GO," + ipep.ToString() + "\n";
            var send_buffer = Encoding.UTF8.GetBytes(messageData);
            Send(send_buffer, 0, send_buffer.Length);
        }

        public void ServerClientConnectRequestCompleted()
        {
            var messageData = "ClientConnectRequest,OK" + "\n";
            var send_buffer = Encoding.UTF8.GetBytes(messageData);
            Send(send_buffer, 0, send_buffer.Length);
        }

        /// <summary>
        /// Only the server endpoint is sent. The server answers both sides with
        /// "ClientProxyRequest,&lt;session id&gt;", which arrives here as a ClientProxyRequest
        /// event whose sender is that id.
        /// </summary>
        public void RelayRequest(EndPoint epServer, EndPoint epClient)
        {
            var port = ((IPEndPoint)epClient).Port;
            var messageData = "ClientProxyRequest," + epServer.ToString() + "\n";
            var send_buffer = Encoding.UTF8.GetBytes(messageData);
            Send(send_buffer, 0, send_buffer.Length);
        }

        /// <summary>
        /// The server only logs the OK and FAIL proxy replies.
        /// </summary>
        public void RelayRequestCompleted()
        {
            var messageData = "ClientProxyRequest,OK" + "\n";
            var send_buffer = Encoding.UTF8.GetBytes(messageData);
            Send(send_buffer, 0, send_buffer.Length);
        }

        public void RelayRequestFailed()
        {
            var messageData = "ClientProxyRequest,FAIL" + "\n";
            var send_buffer = Encoding.UTF8.GetBytes(messageData);
            Send(send_buffer, 0, send_buffer.Length);
        }

        /// <summary>
        /// Used by the heartbeat, where a failed write is ignored.
        /// </summary>
        void Send(string data)
        {
            var send_buffer = Encoding.UTF8.GetBytes(data);
            Send(send_buffer, 0, send_buffer.Length, null);
        }

        /// <summary>
        /// Returns length after a full write, or -1 when there is no stream, the stream can't
        /// write, or the write throws. Every failure is swallowed, so the public request methods
        /// give no sign that a command was lost.
        /// </summary>
        int Send(byte[] data, int offset, int length, IPEndPoint to = null)
        {
            if (_client != null && _stream != null)
            {
                try
                {
                    // CanWrite turns false once the stream is closed, so writes after disconnect
                    // return -1 and don't throw.
                    if (_stream.CanWrite)
                    {
                        _stream.Write(data, 0, length);
                        return length;
                    }
                    else
                        return -1;
                }
                catch (IOException)
                {
                    return -1;
                }
                catch (Exception)
                {
                    return -1;
                }
            }
            else
                return -1;
        }

        /// <summary>
        /// Owns the connection for its lifetime: the using blocks dispose the client and stream
        /// when the loop ends, however it ends.
        /// </summary>
        void ReceiveDataThread(ref TcpClient client)
        {
            using (client)
            {
                // connected holds the time of the last non-empty line and drives the 15-second
                // idle timeout; beating holds the time of the last heartbeat sent.
                DateTime connected = DateTime.Now;
                DateTime beating = DateTime.Now;

                if (Connected != null)
                    Connected(this, EventArgs.Empty);

                using (_stream)
                {
                    // Starts from the flag Connect set just before starting this thread.
                    var bcontinue = _isConnected;
                    var readline = false;

                    while (bcontinue)
                    {
                        try
                        {
                            // Rechecked on every pass; if reading Connected throws, the loop ends.
                            bcontinue = _isConnected && _client != null && _client.Connected && client.Connected;
                        }
                        catch (Exception)
                        {
                            bcontinue = false; //If is Stream actually connected; prevents breaking on Connected=false but proceeding to availablebytes check.
                            break;
                        }
                        try
                        {
                            // Checking Available first lets an idle pass go to the timeout and
                            // heartbeat branch instead of waiting inside ReadLine.
                            readline = client != null && client.Available > 0;
                        }
                        catch (Exception)
                        {
                            readline = false;
                            bcontinue = false;
                            break;
                        }
                        if (readline)
                        {
                            // null means the stream failed and ends the connection. An empty
                            // string (a bare newline) is ignored and doesn't reset the idle timer.
                            string decoded = ReadLine(_stream);
                            if (decoded != null)
                            {
                                if (decoded.Length > 0)
                                {
                                    // Any non-empty line resets the timer, including the tick
                                    // strings the server sends every 4 seconds or so. With a live
                                    // server the 15-second timeout therefore doesn't fire.
                                    connected = DateTime.Now;
                                    // Lines that match none of these prefixes, such as heartbeat
                                    // ticks, only reset the timer. For example,
                                    // "ServerClientConnectRequest,X" gives a handler sender of
                                    // "X".
                                    if (decoded.StartsWith("ServerClientConnectRequest,"))
                                    {
                                        if (ServerClientConnectRequest != null)
                                            ServerClientConnectRequest(decoded.Substring("ServerClientConnectRequest,".Length), EventArgs.Empty);
                                    }
                                    else if (decoded.StartsWith("ClientConnectRequest,"))
                                    {
                                        // Only the server's "GO" reply raises an event; other
                                        // ClientConnectRequest lines are ignored.
                                        if (decoded.StartsWith("ClientConnectRequest,GO"))
                                        {
                                            if (ClientConnectRequest != null)
                                                ClientConnectRequest(this, EventArgs.Empty);
                                        }
                                    }
                                    else if (decoded.StartsWith("ClientProxyRequest,"))
                                    {
                                        if (ClientProxyRequest != null)
                                            ClientProxyRequest(decoded.Substring("ClientProxyRequest,".Length), EventArgs.Empty);
                                    }
                                    else if (decoded.StartsWith("ServerNotFound"))
                                    {
                                        // The server sends "ServerNotFound,<endpoint>" when a
                                        // connect request names an unregistered server.
                                        if (ServerNotFound != null)
                                            ServerNotFound(this, EventArgs.Empty);
                                    }
                                }
                            }
                            else
                            {
                                // Reached when ReadLine reports a failure: the connection is
                                // closed.
                                readline = bcontinue = false;
                                break;
                            }
                        }
                        else
                        {
                            // After 15 seconds without a non-empty line the loop ends and the
                            // connection closes.
                            if ((DateTime.Now - connected).TotalSeconds > 15)
                                bcontinue = false;
                            else
                            {
                                // Every 4 seconds while idle, the current tick count goes out as a
                                // decimal line. Otherwise the loop sleeps 10 ms and polls again.
                                if ((DateTime.Now - beating).TotalSeconds >= 4)
                                {
                                    if (KeepAlive)
                                        GC.KeepAlive(this);
                                    beating = DateTime.Now;
                                    // Send's result is ignored here; a dead stream shows up
                                    // through the Connected or Available checks instead.
                                    Send(DateTime.Now.Ticks.ToString() + "\n");
                                }
                                else
                                    Thread.Sleep(10);
                            }
                        }
                    }
                }
                // Cleared before the client is disposed, so ReadLine and Send callers see the flag
                // fall first.
                _isConnected = false;
            }
            // The fields are reset after disposal so that Connect's guard passes again.
            _stream = null; _client = null; _isConnected = false;

            // Raised last, after all state is reset.
            if (Disconnected != null) Disconnected(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reads one byte at a time until '\n', sleeping 10 ms whenever no data is waiting. It
        /// stops after 8192 characters and returns what it has, so a longer line arrives as two.
        /// Each byte becomes one char, so multi-byte UTF-8 text isn't decoded and a '\r' is kept. A
        /// failure returns null, while a flag drop or end of stream mid-line returns the partial
        /// text.
        /// </summary>
        string ReadLine(NetworkStream reader)
        {
            var decoded = "";
            var limit = 0;
            var readline = true;

            while (readline)
            {
                try
                {
                    // Ends the read as soon as Disconnect clears the flag or the socket reports it
                    // is disconnected.
                    readline = (_isConnected && limit < 8192
                                && _client != null && _client.Connected);
                }
                catch (Exception)
                {
                    decoded = null;
                    readline = false;
                    break;
                }
                if (readline)
                {
                    try
                    {
                        // Polling DataAvailable keeps ReadByte from blocking, so the flag check
                        // above runs at least every 10 ms.
                        if (reader.DataAvailable)
                        {
                            int nextByte = reader.ReadByte();
                            if (nextByte < 0 || nextByte < 0 || nextByte > 65535)
                            {
                                readline = false;
                                break;
                            }
                            else if (nextByte == '\n')
                            {
                                // The newline itself is dropped from the result.
                                readline = false;
                                break;
                            }
                            // limit counts the characters kept so far; the while condition caps it
                            // at 8192.
                            decoded += Convert.ToChar(nextByte);
                            limit++;
                        }
                        else
                            Thread.Sleep(10);
                    }
                    catch (IOException)
                    {
                        // An IO failure returns null, which the receive loop treats as a dropped
                        // connection.
                        decoded = null;
                        readline = false;
                    }
                }
            }
            // An empty string here means an empty line or no bytes before the stop, and the caller
            // ignores it.
            return decoded;
        }
    }
}
