/*
 * Accepts TCP clients on one port and exchanges binary packets with each of them. Start creates
 * the listener and a thread that accepts connections, starts one ProcessClientThread per client
 * and sends Protocol.HEARTBEAT to all clients every 4 idle seconds. Each client thread registers a
 * TcpServerClient in the locked _clients list, reads packets through ReadNextPacket and raises
 * events. The send methods work on a snapshot of that list, and data packets longer than one byte
 * get a 2-byte length prefix from RebuildPacket. The volatile isRunning flag, set by Start and
 * cleared by Stop, ends every thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RalsaRex.Networking
{
    public class TcpServer : IServer
    {
        /// <summary>
        /// Shared by all threads; Stop clears it and every loop, including the retry loop in Read,
        /// checks it on each pass.
        /// </summary>
        private volatile bool isRunning;
        private TcpListener _tcpListener;
        private Thread _listenerThread;
        /// <summary>
        /// Guards _clients; other code reads the list only through ClientsCount and
        /// GetCopyOfClients.
        /// </summary>
        private object _clientsLock = new object();
        private volatile List<TcpServerClient> _clients = new List<TcpServerClient>();

        public event EventHandler UserIn;
        public event EventHandler UserOut;
        public event EventHandler DataReceived;
        public event EventHandler CommandReceived;
        public event EventHandler CommandStringReceived;

        /// <summary>
        /// Holds the latest SocketException from accepting a client or polling a client's Available
        /// count; cleared by Start.
        /// </summary>
        public SocketException LastSocketException { get; private set; }
        
        public SocketException GetLastSocketException()
        {
            return LastSocketException;
        }

        /// <summary>
        /// Returns the listening Socket on success. Returns null when already running or when
        /// creating or starting the listener fails, in which case isRunning is cleared again so
        /// Start can be retried.
        /// </summary>
        public Socket Start(int port)
        {
            if (!isRunning)
            {
                LastSocketException = null; // Reset
                isRunning = true;
                try
                {
                    _tcpListener = new TcpListener(IPAddress.Any, port);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("TcpServer: Exception Creating Listener: " + ex);
                    isRunning = false;
                }

                if (isRunning)
                {
                    try
                    {
                        _tcpListener.Start();
                    }
                    catch (SocketException ex)
                    {
                        Debug.WriteLine("TcpServer: Exception Starting Listener: " + ex);
                        isRunning = false;
                    }
                }

                if (isRunning)
                {
                    _listenerThread = new Thread(ListenForClientsThread);
                    _listenerThread.Name = "TcpServerListenForClientsThread";
                    _listenerThread.IsBackground = true;
                    _listenerThread.Start();
                    Debug.WriteLine("TcpServer: Server Started OK");
                    return _tcpListener.Server;
                }
                else
                {
                    _tcpListener = null;
                }
            }

            return null;
        }

        /// <summary>
        /// Only clears the flag: the listener thread stops the listener on its next pass, and each
        /// client thread ends, disposes its socket and raises UserOut.
        /// </summary>
        public void Stop()
        {
            isRunning = false;
        }

        /// <summary>
        /// Polls Pending instead of blocking in AcceptTcpClient so it notices Stop within about 10
        /// ms; a Pending failure is treated as no pending client.
        /// </summary>
        private void ListenForClientsThread()
        {
            if (_tcpListener != null)
            {
                Debug.WriteLine("TcpServer: Listener Started");
                bool clientPending;
                TcpClient client;
                DateTime lastHeartBeat = DateTime.Now;

                bool stayRunning = isRunning;
                while (stayRunning)
                {
                    if (!isRunning) stayRunning = false;
                    else
                    {
                        try
                        {
                            clientPending = _tcpListener.Pending();
                        }
                        catch (Exception)
                        {
                            clientPending = false;
                        }

                        if (clientPending)
                        {
                            try
                            {
                                client = _tcpListener.AcceptTcpClient();
                                Debug.WriteLine("TcpServer: Client Connected OK");
                            }
                            catch (SocketException se)
                            {
                                LastSocketException = se;
                                client = null;
                            }

                            if (client != null)
                            {
                                Thread t = new Thread(ProcessClientThread);
                                t.Name = "TcpServerProcessClientThread";
                                t.IsBackground = true;
                                // Each client gets its own background thread so reading from one
                                // client does not hold up accepting others.
                                t.Start(client);
                            }
                        }
                        else
                        {
                            if ((DateTime.Now - lastHeartBeat).TotalSeconds >= 4)
                            {
                                lastHeartBeat = DateTime.Now;
                                // Sent at most every 4 seconds and only while no client is
                                // pending; SendToAll adds the length prefix if HEARTBEAT is longer
                                // than one byte.
                                SendToAll(Protocol.HEARTBEAT, Protocol.HEARTBEAT.Length);
                            }
                            else
                            {
                                Thread.Sleep(10);
                            }
                        }
                    }
                }

                // Close socket.
                try
                {
                    // The listener is stopped here, after the loop ends, so the port is released
                    // shortly after Stop rather than during it.
                    _tcpListener.Stop();
                    _tcpListener = null;
                }
                catch (Exception exc)
                {
                    Debug.WriteLine("TcpServer: Exception Intercepted While Stopping" + exc);
                    _tcpListener = null;
                }
            }
        }

        /// <summary>
        /// Reads until length bytes have arrived at offset and returns the number read. It returns
        /// fewer when the server stops, the client disconnects, the stream reports end of data with
        /// a read of 0, or an IOException occurs.
        /// </summary>
        private int Read(TcpClient _client, NetworkStream _stream, byte[] data, int offset, int length)
        {
            int n = 0;
            int pos = offset;
            bool read = isRunning;
            while (n < length && read != false)
            {
                try
                {
                    read = ((isRunning == true) && (_client != null) && _client.Connected);

                    if (read == false) continue;
                }
                catch (Exception e)
                {
                    Debug.WriteLine("TcpServer: Read - EXEPTION[" + e + "]");
                    read = false;
                    continue;
                }

                try
                {
                    if (length <= data.Length)
                    {
                        int got = _stream.Read(data, pos, length - n);
                        if (got == 0) read = false;
                        n += got;
                        pos += got;
                    }
                }
                catch (System.IO.IOException)
                {
                    read = false;
                }
            }
            return n;
        }

        /// <summary>
        /// Reads one packet into data and returns its byte count. A first byte of 0-6 or 253-255 is
        /// a one-byte control packet, except 255, which starts a zero-terminated command string.
        /// Any other first byte begins a 2-byte length prefix followed by that many payload bytes,
        /// which replace the prefix from data[0].
        /// </summary>
        private int ReadNextPacket(TcpClient _client, NetworkStream _stream, byte[] data)
        {
            // Clearing the buffer means a single-byte read that gets nothing leaves a zero in
            // place, which the string loop below treats as its terminator.
            Array.Clear(data, 0, data.Length);
            int n = Read(_client, _stream, data, 0, 1);
            if (n == 1 && (data[0] < 0x07 || data[0] > 0xFC))
            {
                if (data[0] == 255)
                {
                    // CR terminated
                    // Read until we reach \0x00
                    bool readready = false;
                    int tmp = 0;

                    while (!readready)
                    {
                        try
                        {
                            readready = ((isRunning == false) || (_client == null) || (!_client.Connected));
                            if (readready) continue;
                        }
                        catch (Exception e)
                        {
                            Debug.WriteLine("TcpServer: ReadNextPacket - EXEPTION[" + e + "]");
                            readready = true;
                            continue;
                        }

                        tmp = Read(_client, _stream, data, n, 1);
                        // The terminator is not counted: 255, 'h', 'i', 0 returns 3, with the text
                        // in data[1] and data[2].
                        if (data[n] == 0)
                        {
                            readready = true;
                        }
                        else
                        {
                            n += tmp;
                        }
                    }
                }
            }
            else if (n == 1)
            {
                // The second prefix byte; ToInt16 reads both in machine order, matching
                // RebuildPacket, so on a little-endian machine 0x40 0x01 gives 320.
                n += Read(_client, _stream, data, n, 1);

                short len;
                try
                {
                    len = BitConverter.ToInt16(data, 0);
                }
                catch (Exception)
                {
                    len = 0;
                }

                // A negative length or one larger than the buffer means the stream is out of step;
                // bytes are skipped until Protocol.SYNCMARKER is seen and 0 is returned, which the
                // caller ignores.
                if ((len < 0) || (len > data.Length))
                {
                    // lost sync? - seek Magic Sync Mark
                    SyncByteStream(_client, _stream);
                    n = 0;
                }
                else
                {
                    // The payload overwrites the prefix from data[0]; a prefix of 0 returns 0.
                    n = Read(_client, _stream, data, 0, len);
                }
            }
            return n;
        }

        /// <summary>
        /// Reads single bytes, advancing through Protocol.SYNCMARKER while each matches and
        /// restarting at its first byte on a mismatch. It also stops when the server stops, the
        /// client disconnects or the match position exceeds Protocol.MAX_BUFFER_SIZE.
        /// </summary>
        private bool SyncByteStream(TcpClient _client, NetworkStream _stream)
        {
            int ptr = 0;
            int ret = 0;
            bool iexit = false;

            byte[] inb = new byte[4];
            while (!iexit)
            {
                try
                {
                    iexit = ((isRunning == false) ||
                             (_client == null) ||
                             (!_client.Connected) ||
                             (ptr > Protocol.MAX_BUFFER_SIZE));
                    if (iexit) continue;
                }
                catch (Exception e)
                {
                    Debug.WriteLine("TcpServer: SyncByteStream - EXEPTION[" + e + "]");
                    iexit = true;
                    continue;
                }

                ret = Read(_client, _stream, inb, ptr, 1);

                if (ret > 0)
                {
                    if (inb[ptr] == Protocol.SYNCMARKER[ptr])
                    {
                        ptr += ret;
                        if (ptr > Protocol.SYNCMARKER.Length)
                        {
                            iexit = true;
                        }
                    }
                    else
                    {
                        ptr = 0;
                    }
                }
            }
            return iexit;
        }
        
        /// <summary>
        /// Per-client loop: registers the client, raises UserIn, then reads and dispatches packets
        /// until the server stops, the socket or TcpServerClient reports disconnected, a 254 packet
        /// arrives or a read throws; finally it unregisters the client and raises UserOut. Events
        /// are raised on this thread with the TcpServerClient as sender.
        /// </summary>
        private void ProcessClientThread(object obj)
        {
            TcpClient client = obj as TcpClient;
            if (client != null)
            {
                using (client)
                {
                    // Add the user...
                    TcpServerClient user = new TcpServerClient(client);
                    // Added before UserIn so handlers already find it among GetCopyOfClients.
                    lock (_clientsLock)
                    {
                        _clients.Add(user);
                    }

                    if (UserIn != null)
                    {
                        UserIn(user, EventArgs.Empty);
                    }

                    using (user.Stream)
                    {
                        int n = 0;
                        bool available = false;
                        bool stayConnected = isRunning;
                        byte[] inb = new byte[Protocol.MAX_BUFFER_SIZE];

                        while (stayConnected)
                        {
                            if (!isRunning) stayConnected = false;
                            else
                            {
                                try
                                {
                                    stayConnected = (client != null) && client.Connected && user.Connected;
                                }
                                catch (Exception e)
                                {
                                    Debug.WriteLine("TcpServer: EXEPTION[" + e + "]");
                                    stayConnected = false;
                                    continue;
                                }

                                try
                                {
                                    // Available above zero only means bytes are waiting;
                                    // ReadNextPacket may still block until the rest of the packet
                                    // arrives.
                                    available = ((client != null) && (client.Available > 0));
                                }
                                catch (SocketException se)
                                {
                                    available = false;
                                    stayConnected = false;
                                    LastSocketException = se;
                                    continue;
                                }

                                if (available)
                                {
                                    try
                                    {
                                        // Any exception from reading becomes -1 and ends this
                                        // client's session.
                                        n = ReadNextPacket(client, user.Stream, inb);
                                    }
                                    catch (Exception)
                                    {
                                        n = -1;
                                    }

                                    if (n > 0)
                                    {
                                        // Any non-empty packet counts as a sign of life for this
                                        // client.
                                        user.Heartbeat();

                                        // For a length-prefixed packet, inb[0] is its first
                                        // payload byte, so payloads no longer than
                                        // Protocol.CONTROL_CMD_SIZE are dispatched by that byte
                                        // like control packets.
                                        if (inb[0] != 255 && n > Protocol.CONTROL_CMD_SIZE) // normal data
                                        {
                                            if (DataReceived != null)
                                            {
                                                DataReceived(user, new IServerClientDataAvailableEventArgs(user, inb, n));
                                            }
                                        }
                                        else // contol, ack packets or control data with a zero timestamp that are treated as control
                                        {
                                            switch (inb[0])
                                            {
                                                case 0:
                                                case 253:
                                                    break;
                                                case 254:
                                                    // 254 ends this client's session.
                                                    stayConnected = false;
                                                    break;
                                                case 5:
                                                    // PINGPONG is written raw, without the length prefix
                                                    // the public send methods add.
                                                    SendTo(user.Stream, Protocol.PINGPONG, Protocol.PINGPONG.Length);
                                                    break;
                                                case 255: // to send command strings to the connected host (dual)
                                                    if (CommandStringReceived != null)
                                                    {
                                                        CommandStringReceived(user, new IServerClientDataAvailableEventArgs(user, inb, n));
                                                    }
                                                    break;
                                                default:
                                                    if (CommandReceived != null)
                                                    {
                                                        CommandReceived(user, new IServerClientDataAvailableEventArgs(user, inb, n));
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                    else if (n < 0) // lost our connection?
                                    {
                                        stayConnected = false;
                                    }
                                }
                                else
                                {
                                    Thread.Sleep(10);
                                }
                            }
                        }
                    }

                    // Removed before UserOut, so handlers no longer see it among the clients.
                    lock (_clientsLock)
                    {
                        _clients.Remove(user);
                    }

                    if (UserOut != null)
                    {
                        UserOut(user, EventArgs.Empty);
                    }
                }
            }
        }

        // More or less Thread-Safe Way of Getting Client Access!
        public int ClientsCount()
        {
            // The count is taken under the lock at the moment of the call; clients may join or
            // leave straight after.
            int count = 0;
            
            lock (_clientsLock)
            {
                count = _clients.Count;
            }

            return count;
        }

        /// <summary>
        /// Returns a new array copied under the lock, so callers can iterate and send without
        /// holding it; entries may disconnect after the copy.
        /// </summary>
        public IServerClient[] GetCopyOfClients()
        {
            TcpServerClient[] clients;

            lock (_clientsLock)
            {
                clients = new TcpServerClient[_clients.Count];
                _clients.CopyTo(clients);
            }

            IServerClient[] clones = clients;
            return clones;
        }

        /// <summary>
        /// Matches by the endpoint's string form, address and port, so the same address on another
        /// port does not match.
        /// </summary>
        public bool HasClient(EndPoint client)
        {
            foreach (IServerClient c in GetCopyOfClients())
            {
                if (((TcpServerClient)c).IpEndPoint.ToString() == client.ToString())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Calls Drop on the first client whose endpoint string matches and returns true; returns
        /// false when none matches.
        /// </summary>
        public bool DropClient(EndPoint drop)
        {
            foreach (TcpServerClient c in GetCopyOfClients())
            {
                if (c.IpEndPoint.ToString() == drop.ToString())
                {
                    c.Drop();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Frames data as 255, its UTF-8 bytes and a closing 0, the shape ReadNextPacket parses as
        /// a command string: "hi" becomes 4 bytes. It goes to the first connected client whose
        /// endpoint matches; a zero byte inside data would end the string early for such a reader.
        /// </summary>
        public bool SendCommandStringTo(EndPoint to, string data)
        {
            byte[] dat = System.Text.Encoding.UTF8.GetBytes(data);
            byte[] cmd = new byte[dat.Length + 2]; // leading 255, trailing \0
            cmd[0] = 255;
            dat.CopyTo(cmd, 1);
            cmd[cmd.Length - 1] = 0;

            bool sent = false;
            foreach (TcpServerClient client in GetCopyOfClients())
            {
                if (client.Connected && (sent == false))
                {
                    if (client.IpEndPoint.ToString() == to.ToString())
                    {
                        sent = SendTo(client.Stream, cmd, cmd.Length);
                    }
                }

                if (sent) break;
            }

            return sent;
        }

        /// <summary>
        /// Same framing, sent to every connected client; returns how many writes succeeded.
        /// </summary>
        public int SendCommandStringToAll(string data)
        {
            byte[] dat = System.Text.Encoding.UTF8.GetBytes(data);
            byte[] cmd = new byte[dat.Length + 2]; // leading 255, trailing \0
            cmd[0] = 255;
            dat.CopyTo(cmd, 1);
            cmd[cmd.Length - 1] = 0;
            
            int n = 0;
            foreach (TcpServerClient client in GetCopyOfClients())
            {
                if (client.Connected)
                {
                    bool ret = SendTo(client.Stream, cmd, cmd.Length);
                    if (ret == true) n += 1;
                }
            }
            return n;
        }

        /// <summary>
        /// As SendCommandStringToAll, but skipping the client whose endpoint string matches except.
        /// </summary>
        public int SendCommandStringToAllExcept(EndPoint except, string data)
        {
            byte[] dat = System.Text.Encoding.UTF8.GetBytes(data);
            byte[] cmd = new byte[dat.Length + 2]; // leading 255, trailing \0
            cmd[0] = 255;
            dat.CopyTo(cmd, 1);
            cmd[cmd.Length - 1] = 0;
            
            int n = 0;
            foreach (TcpServerClient client in GetCopyOfClients())
            {
                if (client.Connected && (client.IpEndPoint.ToString() != except.ToString()))
                {
                    bool ret = SendTo(client.Stream, cmd, cmd.Length);
                    if (ret == true) n += 1;
                }
            }
            return n;
        }

        /// <summary>
        /// Packets longer than one byte get the 2-byte length prefix; a shorter one is written as
        /// the whole data array without a prefix. Returns the number of clients written to.
        /// </summary>
        public int SendToAll(byte[] data, int length)
        {
            if (length > 1)
            {
                data = RebuildPacket(data, length);
                length = data.Length;
            }

            int n = 0;
            foreach (TcpServerClient client in GetCopyOfClients())
            {
                if (client.Connected)
                {
                    bool ret = SendTo(client.Stream, data, data.Length);
                    if (ret == true) n += 1;
                }
            }
            return n;
        }

        /// <summary>
        /// Unlike SendToAll, a length of 0 or 1 sends nothing and returns 0.
        /// </summary>
        public int SendToAllExcept(EndPoint except, byte[] data, int length)
        {
            if (length > 1)
            {
                data = RebuildPacket(data, length);
                length = data.Length;
            
                int n = 0;
                foreach (TcpServerClient client in GetCopyOfClients())
                {
                    if (client.Connected && (client.IpEndPoint.ToString() != except.ToString()))
                    {
                        bool ret = SendTo(client.Stream, data, length);
                        if (ret == true) n += 1;
                    }
                }
                return n;
            }
            return 0;
        }

        /// <summary>
        /// Prefixes the packet and writes it to the first connected client with a matching
        /// endpoint; a length of 0 or 1 returns false without sending.
        /// </summary>
        public bool SendTo(EndPoint to, byte[] data, int length)
        {
            if (length > 1)
            {
                data = RebuildPacket(data, length);
                length = data.Length;

                bool sent = false;
                foreach (TcpServerClient client in GetCopyOfClients())
                {
                    if (client.Connected && (!sent))
                    {
                        if (client.IpEndPoint.ToString() == to.ToString())
                        {
                            sent = SendTo(client.Stream, data, length);
                        }
                    }

                    if (sent) break;
                }

                return sent;
            }
            else // Send Heartbeat (test packets - not correct length)
            {
                return false;
            }
        }

        /// <summary>
        /// Prepends length as a 2-byte value in machine order, the form ReadNextPacket reads back:
        /// 320 bytes become 322, starting 0x40 0x01 on a little-endian machine. Returns null for
        /// lengths outside 1 to 32766.
        /// </summary>
        private byte[] RebuildPacket(byte[] data, int length)
        {
            if (length > 0 && length < 32767) // not a "system response packet" or invalid data
            {
                byte[] newdata = new byte[length + 2];
                byte[] x = BitConverter.GetBytes(Convert.ToInt16(length));
                newdata[0] = x[0];
                newdata[1] = x[1];
                Array.Copy(data, 0, newdata, 2, length);
                return newdata;
            }
            return null;
        }

        /// <summary>
        /// Writes synchronously, so the calling thread blocks while the data is sent; returns false
        /// when the stream is not writable or the write throws.
        /// </summary>
        private bool SendTo(NetworkStream to, byte[] data, int length)
        {
            bool sent = false;
            try
            {
                if (to.CanWrite)
                {
                    to.Write(data, 0, length);
                    sent = true;
                }
            }
            catch (System.IO.IOException)
            {
                sent = false;
            }
            catch (Exception e)
            {
                Debug.WriteLine("Error Sending - {0}.", e);
                sent = false;
            }

            return sent;
        }
    }
}
