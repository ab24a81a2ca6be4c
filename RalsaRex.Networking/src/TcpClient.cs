/*
 * Connects to a TCP server and exchanges bare command bytes, 255-prefixed strings ending in a 0
 * byte, and data packets with a two-byte length prefix. Connect opens the socket, announces the
 * client with USERIN and starts a background receive thread that owns the connection from then on.
 * That thread decodes frames, raises the data and command events, and keeps the link alive with
 * heartbeats and pings. On exit it sends USEROUT, disposes the connection, resets state and raises
 * Disconnected. Disconnect only clears a flag that the thread polls.
 */
namespace RalsaRex.Networking.Tcp {
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    public class TcpClient : IClient {
        /// <summary>
        /// The receive thread reads this on every pass; clearing it is how Disconnect ends the
        /// connection.
        /// </summary>
        private volatile bool _isConnected;
        private System.Net.Sockets.TcpClient _client;
        private NetworkStream _stream;
        private DateTime _connectedAt = DateTime.MinValue;
        private TimeSpan _roundTripDelay = TimeSpan.Zero;
        /// <summary>
        /// Time of the last packet received. The receive thread ends the connection once this is
        /// more than HEARTBEAT_TIMEOUT seconds old.
        /// </summary>
        private DateTime serverHeartbeat = DateTime.MinValue;
        private bool _dataFlowing = false;
        
        public event EventHandler Connected;
        
        public event EventHandler Disconnected;
        
        public event EventHandler DataReceived;
        
        public event EventHandler CommandReceived;

        public event EventHandler CommandStringReceived;

        public SocketException LastSocketException { get; private set; }

        public SocketException GetLastSocketException() {
            return LastSocketException;
        }

        public bool IsConnected() {
            return _isConnected;
        }

        public TimeSpan ConnectedTime() {
            if (_isConnected) {
                return DateTime.Now - _connectedAt;
            }

            return TimeSpan.Zero;
        }

        public TimeSpan RoundTripDelay() {
            return _roundTripDelay;
        }

        /// <summary>
        /// Time since the last received packet, or since Connect began if nothing has arrived yet.
        /// </summary>
        public TimeSpan LastHeartbeat() {
            return DateTime.Now - serverHeartbeat;
        }

        public bool IsDataFlowing() {
            return _dataFlowing;
        }

        public IPEndPoint GetLocalIpEndPoint() {
            if (_client != null && _client.Client != null && _client.Client.LocalEndPoint != null) {
                return _client.Client.LocalEndPoint as IPEndPoint;
            }

            return null;
        }

        public IPEndPoint GetRemoteIpEndPoint()
        {
            if (_client != null && _client.Client != null && _client.Client.RemoteEndPoint != null)
            {
                return _client.Client.RemoteEndPoint as IPEndPoint;
            }

            return null;
        }

        public bool Connect(string host, int port, int localport = 0) {
            // One connection per instance: a call while connected, or before the receive thread
            // has cleared _client, returns false.
            if (!_isConnected && _client == null) {
                this.serverHeartbeat = DateTime.Now;
                LastSocketException = null;
                // A positive localport first binds the client to that port on all interfaces; a
                // binding error returns false.
                if (localport <= 0) {
                    _client = new System.Net.Sockets.TcpClient();
                }
                else {
                    var ipepLocalClient = new IPEndPoint(IPAddress.Any, localport);
                    try {
                        _client = new System.Net.Sockets.TcpClient(ipepLocalClient);
                    }
                    catch (Exception) {
                        _client = null;
                        return false;
                    }
                }

                try {
                    _client.Connect(host, port);
                }
                catch (ArgumentException) {
                    _client = null;
                    return false;
                }
                catch (SocketException e) {
                    LastSocketException = e;
                    _client.Close();
                    _client = null;
                    return false;
                }

                try {
                    _stream = _client.GetStream();
                }
                catch (Exception) {
                    _stream = null;
                    _client = null;
                    return false;
                }

                if (_client != null && _stream != null) {
                    // The flag must be set before the thread starts, because the receive loop
                    // exits at once when it reads false.
                    _isConnected = true;
                    serverHeartbeat = DateTime.Now;
                    // USERIN goes out as a bare byte. A positive count only means the write was
                    // queued, after which the receive thread takes over the client.
                    if (Send(Protocol.USERIN, 0, Protocol.USERIN.Length) > 0) {
                        new Thread(() => { ReceiveDataThread(ref _client); }) { IsBackground = true }.Start();
                        _connectedAt = DateTime.Now;
                        return true;
                    }
                    else {
                        try {
                            _stream.Close();
                            _client.Close();
                            _stream = null;
                            _client = null;
                        }
                        catch (Exception) {
                            _stream = null;
                            _client = null;
                        }
                    }
                }
            }

            return false;
        }

        public void Disconnect() {
            // On its next pass the receive thread sees this, sends USEROUT, closes the connection
            // and raises Disconnected.
            _isConnected = false;
        }

        public void SendCommandString(string data, IPEndPoint to=null) {
            // Frames the text as 255, the UTF-8 bytes and a closing 0, so "hi" becomes
            // 255,'h','i',0. It is sent without a length prefix, and the endpoint argument has no
            // effect.
            var b = Encoding.UTF8.GetBytes(data);
            var cmd = new byte[b.Length + 2];
            cmd[0] = Protocol._UTF8STRING;
            b.CopyTo(cmd, Protocol.CONTROL_CMD_SIZE);
            cmd[cmd.Length - 1] = Protocol._HEARTBEAT;
            Send(cmd, 0, cmd.Length, to);
        }

        /// <summary>
        /// Send a byte array to the remote client or server.
        /// </summary>
        /// <param name="data">The data to send.</param>
        /// <param name="length">the length of the data to send.</param>
        /// <param name="to">the ipEndPoint of the remote host, optional for TCP.</param>
        /// <returns>the number of bytes has successfuly been enqueued to sent to the remote peer.</returns>
        public int Send(byte[] data, int length, IPEndPoint to = null) {
            // Payloads longer than one byte get a two-byte length prefix from RebuildPacket. A
            // single byte goes out bare, and the peer reads it as a command.
            if (length > 1) {
                data = this.RebuildPacket(data, length);
                length = data.Length;
            }
            return Send(data, 0, length, to);
        }

        private byte[] RebuildPacket(byte[] data, int length) {
            // Accepts lengths from 1 to 32766 and returns null for anything else. The prefix uses
            // BitConverter's machine byte order, so 300 becomes 44,1 on a little-endian host,
            // followed by the 300 payload bytes.
            if (length > 0 && length < Int16.MaxValue) {
                var ret = new byte[length + 2];
                var len = System.BitConverter.GetBytes(Convert.ToInt16(length));
                ret[0] = len[0];
                ret[1] = len[1];
                Array.Copy(data, 0, ret, 2, length);
                return ret;
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// Completes the asynchronous write that Send started; any error from it is ignored.
        /// </summary>
        private void endStreamWrite(IAsyncResult r) {
            try {
                _stream.EndWrite(r);
            }
            catch {
            }
        }

        private int Send(byte[] data, int offset, int length, IPEndPoint to = null) {
            int sent;
            if (_client != null && _stream != null) {
                try {
                    // Returns the length queued, not the bytes confirmed sent. Returns -1 when
                    // there is no stream or BeginWrite throws.
                    _stream.BeginWrite(data, 0, length, this.endStreamWrite, null);
                    sent = length;
                }
                catch (System.IO.IOException) {
                    sent = -1;
                }
                catch (Exception) {
                    sent = -1;
                }
            }
            else return -1;

            return sent;
        }

        /// <summary>
        /// Blocks until exactly length bytes have been read starting at offset, the connection ends
        /// or an IO error occurs, then returns the count read so far. A length not smaller than the
        /// buffer returns -1.
        /// </summary>
        private int Read(byte[] data, int offset, int length) {
            int recv = 0;
            int tmpOffset = offset;
            bool isConnected = _isConnected;
            while (recv < length && isConnected != false) {
                try {
                    isConnected = _isConnected && _client != null && _client.Connected;
                    if (!isConnected) {
                        break;
                    }
                }
                catch (Exception) {
                    isConnected = false;
                    break;
                }

                try {
                    if (length < data.Length) {
                        var n = _stream.Read(data, tmpOffset, length - recv);
                        recv += n;
                        tmpOffset += n;
                    }
                    else {
                        // the packet does not fit into the receive buffer
                        return -1;
                    }
                }
                catch (System.IO.IOException) {
                    isConnected = false;
                }
            }

            return recv;
        }

        /// <summary>
        /// Reads the next packet of data from the TCP stream.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private int ReadNextPacket(ref byte[] data) {
            Array.Clear(data, 0, data.Length);
            int recv = Read(data, 0, 1);
            if (recv == 1) {
                // A first byte below 7 or above 252 is a command code. Any other first byte is
                // taken as the low byte of a length prefix.
                if (data[0] < 7 || data[0] > 252) {
                    // its a short command..
                    if (data[0] != Protocol._UTF8STRING) {
                        // Every command except 255 is a single byte and returns 1.
                        return recv;
                    }

                    // its a utf8 command.. read until \0 is received
                    while (true) {
                        try {
                            if (!(_isConnected && _client != null && _client.Connected)) {
                                break;
                            }
                        }
                        catch (Exception) {
                            break;
                        }

                        // Text that would fill the whole buffer returns -1.
                        if (recv >= data.Length) {
                            // the command string does not fit into the receive buffer
                            return -1;
                        }

                        var r = Read(data, recv, 1);
                        if (data[recv] == Protocol._HEARTBEAT) {
                            break;
                        }
                        else {
                            recv += r;
                        }
                    }

                    return recv;
                }
            }

            // its a full length packet, we know the length
            if (recv == 1) {
                // Reads the second prefix byte and decodes both bytes as an Int16 in machine byte
                // order. The payload is then read into the buffer from index 0, overwriting the
                // prefix, so 44,1 followed by 300 bytes returns 300 with the payload at
                // data[0..299].
                recv += Read(data, recv, 1);
                Int16 length;
                try {
                    length = BitConverter.ToInt16(data, 0);
                }
                catch (Exception) {
                    length = 0;
                }

                // read the rest of the packet
                if (length > 0) {
                    recv = Read(data, 0, length);
                }
                else {
                    // A negative length is read as its absolute value, and a zero length reads
                    // nothing and returns 0.
                    recv = Read(data, 0, Math.Abs(length));
                }
            }

            // A first read of 0 or -1 is returned unchanged.
            return recv;
        }

        /// <summary>
        /// Owns the TcpClient for the life of the connection. The client is disposed when the using
        /// block ends, and the shared fields are then reset.
        /// </summary>
        private void ReceiveDataThread(ref System.Net.Sockets.TcpClient client) {
            using (client) {
                int recv;
                byte[] data = new byte[Protocol.MAX_BUFFER_SIZE];
                var lastHeart = DateTime.Now;
                var lastPing = DateTime.Now;
                serverHeartbeat = DateTime.Now;

                var remote = (client.Client.RemoteEndPoint as IPEndPoint);
                // Connected is raised from this thread just before reading starts.
                Connected?.Invoke(this, EventArgs.Empty);
        
                var stream = _stream;
                try {
                    int av = 0;
                    // Loop to receive all the data sent by the client.
                    bool go = _isConnected;
                    while (go) {
                        // Disconnect, or a cleared stream, ends the loop without waiting for data.
                        if (!_isConnected || _stream == null) {
                            go = false;
                            break;
                        }

                        try {
                            av = client.Available;
                        }
                        catch (Exception) {
                            av = 0;
                        }

                        if (av > 0) {
                            try {
                                // An IO failure while reading a packet ends the connection.
                                recv = ReadNextPacket(ref data);
                            }
                            catch (System.IO.IOException) {
                                recv = -1;
                                go = false;
                                continue;
                            }

                            if (recv > 0) {
                                if (!_dataFlowing) {
                                    _dataFlowing = true;
                                }

                                // Any complete packet, data or command, counts as a heartbeat from
                                // the server.
                                serverHeartbeat = DateTime.Now;
                                // Packets longer than one byte go to DataReceived unless they
                                // start with 255. The event gets this thread's single receive
                                // buffer, which is cleared and refilled for the next packet. A
                                // length-prefixed payload of one byte, or one starting with 255,
                                // is dispatched below like a command.
                                if (data[0] != Protocol._UTF8STRING && recv > Protocol.CONTROL_CMD_SIZE) {
                                    DataReceived?.Invoke(client, new IClientDataAvailableEventArgs(remote, data, recv));
                                }
                                else if (recv > 0) {
                                    switch (data[0]) {
                                        case Protocol._UTF8STRING:
                                            CommandStringReceived?.Invoke(client, new IClientDataAvailableEventArgs(remote, data, recv));
                                            break;
                                        case Protocol._HEARTBEAT:
                                        case Protocol._USERIN:
                                            break;
                                        // The server's USEROUT ends the loop, and the client still
                                        // answers with its own USEROUT below.
                                        case Protocol._USEROUT:
                                            go = false;
                                            break;
                                        case Protocol._PINGPONG:
                                            // The round-trip delay is the time since this thread
                                            // last sent a ping, measured whenever a 5 byte
                                            // arrives.
                                            _roundTripDelay = DateTime.Now - lastPing;
                                            break;
                                        default:
                                            // Other single-byte codes, such as 3, 6 or 252, reach
                                            // CommandReceived.
                                            CommandReceived?.Invoke(client, new IClientDataAvailableEventArgs(remote, data, recv));
                                            break;
                                    }
                                }
                            }
                            else if (recv < 0) {
                                // in this case the server gave us an error
                                go = false;
                            }
                        }
                        else if ((DateTime.Now - serverHeartbeat).TotalSeconds > Protocol.HEARTBEAT_TIMEOUT) {
                            // With no data pending, more than HEARTBEAT_TIMEOUT seconds since the
                            // last packet ends the connection.
                            go = false;
                        }
                        else {
                            // Idle passes send a heartbeat every HEARTBEAT_SENDOUT seconds and
                            // otherwise a ping every 2 seconds; the heartbeat wins when both are
                            // due. Passes with nothing to do sleep 10 ms.
                            if ((DateTime.Now - lastHeart).TotalSeconds >= Protocol.HEARTBEAT_SENDOUT) {
                                lastHeart = DateTime.Now;
                                Send(Protocol.HEARTBEAT, 0, Protocol.HEARTBEAT.Length);
                            }
                            else if ((DateTime.Now - lastPing).TotalSeconds >= 2) {
                                lastPing = DateTime.Now;
                                Send(Protocol.PINGPONG, 0, Protocol.PINGPONG.Length);
                            }
                            else {
                                Thread.Sleep(10);
                            }
                        }
                    }

                    // USEROUT is queued asynchronously just before the finally block disposes the
                    // stream.
                    Send(Protocol.USEROUT, 0, Protocol.USEROUT.Length);
                }
                finally {
                    stream?.Dispose();
                }

                _isConnected = false;
            }

            // Clearing _client and _stream lets Connect be called again. Disconnected is raised
            // last, from the receive thread.
            _stream = null;
            _client = null;
            _dataFlowing = false;
            _isConnected = false;
            Disconnected?.Invoke(this, EventArgs.Empty);
        }
    }
}
