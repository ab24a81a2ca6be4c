/*
 * Runs a UDP relay on one socket. A background thread receives every datagram and tracks each
 * sending endpoint as an IpExUdpProxyServerClient. It pairs a server and a client that announce
 * the same SID into a relay mapping. From then on, each datagram from one side is sent unchanged
 * to the other side through the same socket. The client, build and relay lists share _clientsLock.
 * Stop only clears a flag; the thread notices it between datagrams, then disposes the socket and
 * empties the client list.
 */
namespace RalsaRex.Networking {
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Security;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// A UDP server that pairs a server and a client sharing the same SID into a relay mapping,
    /// then forwards datagrams received from one side of the mapping to the other side.
    /// </summary>
    public class IpExUdpProxyServer {
        /// <summary>
        /// Single lock for _clients, _builds and _relays. UserIn, UserOut and RelayMapComplete
        /// handlers run while it is held, so other threads waiting on it block until those handlers
        /// return.
        /// </summary>
        private object _clientsLock = new object();
        /// <summary>
        /// The socket of the current run. A listen thread exits once this field no longer refers to
        /// the socket it was started with.
        /// </summary>
        private Socket _server_sock;

        private List<IpExUdpProxyServerClient> _clients = new List<IpExUdpProxyServerClient>();
        /// <summary>
        /// Pending SID pairings that have one side, or none, registered; an entry leaves this list
        /// only when it is completed into a relay.
        /// </summary>
        private List<IpExUdpProxyRelayMapBuilder> _builds = new List<IpExUdpProxyRelayMapBuilder>();
        /// <summary>
        /// Completed relays. An entry is removed only when a datagram arrives for it while one of
        /// its sides is no longer connected.
        /// </summary>
        private List<IpExUdpProxyRelayMapping> _relays = new List<IpExUdpProxyRelayMapping>();
        private volatile bool _isListening;

        /// <summary>
        /// Emitted when a new IServerClient has connected.
        /// </summary>
        public event EventHandler UserIn;

        /// <summary>
        /// Emitted when an IServerClient has disconnected.
        /// </summary>
        public event EventHandler UserOut;

        /// <summary>
        /// Emitted when a 1x1 map session has been assigned and is relaying packets between the to and from UDP clients.
        /// </summary>
        public event EventHandler RelayMapComplete;

        public bool IsListening { get => _isListening; private set => _isListening = value; }

        public int ClientsCount() {
            int count;
            lock (_clientsLock) {
                count = _clients.Count;
            }

            return count;
        }

        public SocketException LastSocketException { get; private set; }

        public SocketException GetLastSocketException() {
            return LastSocketException;
        }

        /// <summary>
        /// Start listening for UDP Clients on the specified port for UDP datagrams.
        /// </summary>
        /// <param name="port"></param>
        /// <returns>The bound server socket if started without error, or null if there was a socket error.</returns>
        public Socket Start(int port) {
            // A second Start while listening does nothing and returns null. After Stop, a new call
            // creates a fresh socket, and the old thread stops because _server_sock has changed.
            if (!_isListening) {
                LastSocketException = null;
                _isListening = true;
                var ipepListen = new IPEndPoint(IPAddress.Any, port);
                // Create the new socket
                try {
                    _server_sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                }
                catch (SocketException) {
                    // On any creation or bind failure the server stays stopped and Start returns
                    // null. The exception is not stored in LastSocketException, which was only
                    // cleared above.
                    _isListening = false;
                    _server_sock = null;
                }
                if (_isListening) {
                    //Bind the servers socket to the listening IPEndPoint.
                    try {
                        _server_sock.Bind(ipepListen);
                    }
                    catch (SocketException) {
                        _isListening = false;
                        _server_sock = null;
                    }
                    catch (SecurityException) {
                        _isListening = false;
                        _server_sock = null;
                    }
                }

                if (_isListening) {
                    // The thread gets its own copy of the socket reference so it can compare it
                    // with _server_sock and detect a restart.
                    var listenSock = _server_sock;
                    new Thread(() => { ListenThread(ref listenSock); }) { Name = "UdpProxyServerListenThread", IsBackground = true }.Start();
                }

                return _server_sock;
            }

            return null;
        }

        /// <summary>
        /// Stop the UDP server.
        /// </summary>
        public void Stop() {
            // Only clears the flag. On its next pass the listen thread exits, disposes the socket
            // and clears the client list, after which SendTo returns false.
            _isListening = false;
        }

        /// <summary>
        /// Gets a COPY of all clients inside of the server.
        /// </summary>
        /// <returns></returns>
        public IServerClient[] GetCopyOfClients() {
            // The array is a snapshot taken under the lock, so callers can iterate it while the
            // listen thread adds or removes clients.
            IpExUdpProxyServerClient[] c;
            lock (_clientsLock) {
                c = new IpExUdpProxyServerClient[_clients.Count];
                _clients.CopyTo(c);
            }

            return c;
        }

        private IpExUdpProxyServerClient GetUdpProxyServerClient(EndPoint ep) {
            // Matches on the endpoint's string form, which covers address and port. Returns null
            // for an endpoint not seen yet.
            foreach (IpExUdpProxyServerClient c in GetCopyOfClients()) {
                if (c.IpEndPoint.ToString() == ep.ToString()) return c;
            }

            return null;
        }

        private void ListenThread(ref Socket sock) {
            using (sock) {
                var toRemove = new List<IpExUdpProxyServerClient>();
                EndPoint recvEp = new IPEndPoint(IPAddress.Any, 0);
                IpExUdpProxyRelayMapBuilder mapBuilder;
                IpExUdpProxyRelayMapping map;
                IpExUdpProxyServerClient client;
                var recv = 0;
                var loop = _isListening;
                var available = false;
                // One receive buffer is reused for every datagram and cleared before each receive.
                var data = new byte[Protocol.MAX_BUFFER_SIZE];
                while (loop) {
                    // The loop ends after Stop, or once Start has replaced the socket this thread
                    // was given.
                    if (!_isListening || sock != _server_sock) {
                        loop = false;
                    }
                    else {
                        try {
                            available = sock != null && sock.Available > 0;
                        }
                        catch (SocketException e) {
                            // A failed Available check is recorded and the loop retries at once,
                            // without sleeping.
                            available = false;
                            LastSocketException = e;
                            continue;
                        }
                        if (available) {
                            Array.Clear(data, 0, data.Length);
                            recvEp = new IPEndPoint(IPAddress.Any, 0);
                            // Read returns the byte count, -1 after a SocketException (kept in
                            // LastSocketException), or 0 after any other error; recvEp then holds
                            // the sender.
                            recv = Read(sock, data, Protocol.MAX_BUFFER_SIZE, ref recvEp);
                            client = GetUdpProxyServerClient(recvEp);

                            // UDP USEROUT
                            if (client != null && !client.Connected) {
                                // A datagram from a known client that has timed out or been
                                // dropped is never relayed and does not refresh its heartbeat.
                                // Only a connection-reset error removes the client here; otherwise
                                // it waits for Cleanup.
                                if (recv < 0 && LastSocketException.SocketErrorCode == SocketError.ConnectionReset) {
                                    lock (_clientsLock) {
                                        if (_clients.Contains(client)) {
                                            _clients.Remove(client);
                                            UserOut?.Invoke(client, EventArgs.Empty);
                                        }
                                    }
                                    recvEp = new IPEndPoint(IPAddress.Any, 0);
                                }
                            }
                            else if (recv > 0) {
                                // An unseen endpoint that sends data becomes a new client and
                                // raises UserIn. A known endpoint refreshes its heartbeat, which
                                // keeps Connected true for another HEARTBEAT_TIMEOUT seconds.
                                if (client == null) {
                                    lock (_clientsLock) {
                                        client = new IpExUdpProxyServerClient(this, sock, recvEp);
                                        if (!_clients.Contains(client)) {
                                            _clients.Add(client);
                                            UserIn?.Invoke(client, EventArgs.Empty);
                                        }
                                    }
                                }
                                else {
                                    client.Heartbeat();
                                }

                                lock (_clientsLock) {
                                    // A mapping is found when the sender is either its client side
                                    // or its server side.
                                    map = GetRelayMapping(recvEp);
                                }
                                // Is there an existing relayMap for this client?
                                if (map == null) {
                                    // We have a formal connection... lets check if its a serverId send.
                                    if (data[0] == 255 && recv > 1) {
                                        // A registration datagram is 255 followed by UTF-8 text,
                                        // and only text starting with lower-case "sid," counts.
                                        // Other datagrams from senders without a relay are
                                        // dropped.
                                        var str = Encoding.UTF8.GetString(data, 1, recv - 1);
                                        if (str.StartsWith("sid,")) {
                                            // The SID is the lower-cased text with either role
                                            // prefix removed. So "sid,server,Abc" and
                                            // "sid,client,abc" both give "abc" and meet in one
                                            // builder. Text with neither prefix keeps its whole
                                            // lower-cased form and sets no role.
                                            var sid = str.ToLower().Replace("sid,server,", "").Replace("sid,client,", "");
                                            lock (_clientsLock) {
                                                mapBuilder = GetRelayMapBuilder(sid);
                                            }
                                            // Create a new SID builder
                                            if (mapBuilder == null) {
                                                lock (_clientsLock) {
                                                    // The first announcement for a SID only creates the
                                                    // builder and records the sender's role; the
                                                    // datagram is consumed.
                                                    mapBuilder = new IpExUdpProxyRelayMapBuilder(sid);
                                                    if (str.ToLower().StartsWith("sid,server,")) {
                                                        mapBuilder.Server = client;
                                                    }
                                                    else if (str.ToLower().StartsWith("sid,client,")) {
                                                        mapBuilder.Client = client;
                                                    }

                                                    _builds.Add(mapBuilder);
                                                    continue;
                                                }
                                            }

                                            // Add client to the builder..
                                            lock (_clientsLock) {
                                                // A repeated announcement for the same role replaces
                                                // the earlier endpoint in the builder.
                                                if (str.ToLower().StartsWith("sid,server,")) {
                                                    mapBuilder.Server = client;
                                                }
                                                else if (str.ToLower().StartsWith("sid,client,")) {
                                                    mapBuilder.Client = client;
                                                }
                                            }

                                            // If the build is complete.
                                            if (mapBuilder.Client != null && mapBuilder.Server != null) {
                                                lock (_clientsLock) {
                                                    // create the relay, place in the relay list.
                                                    map = new IpExUdpProxyRelayMapping(mapBuilder.SID, mapBuilder.Server, mapBuilder.Client);
                                                    _relays.Add(map);
                                                    _builds.Remove(mapBuilder);
                                                    RelayMapComplete?.Invoke(map, EventArgs.Empty);
                                                    continue;
                                                }
                                            }
                                            else Console.WriteLine("RelayMapBuilder updated map for SID: " + sid);
                                        }
                                    }
                                }
                                // Yes? Let fast path the relay mapped incoming data.
                                else if (map.BothConnected()) {
                                    // Send data to the opposite client.
                                    if (map.IsClient(recvEp)) {
                                        // Datagrams are forwarded whole, first byte included, so
                                        // each end sees exactly what the other sent; the send
                                        // result is ignored.
                                        SendTo(map.Server.IpEndPoint, data, recv);
                                    }
                                    else {
                                        SendTo(map.Client.IpEndPoint, data, recv);
                                    }
                                }
                                else {
                                    // One remote client has dropped.
                                    lock (_clientsLock) {
                                        // If either side has timed out or been dropped, the relay
                                        // is discarded and the datagram that revealed this is
                                        // lost. Both sides must announce their SID again to be
                                        // paired.
                                        _relays.Remove(map);
                                    }
                                    Console.WriteLine("RelayMappedConnection lost.");
                                }
                            }
                            else if (client != null) {
                                // A zero or negative read from a client still considered connected
                                // removes that client and raises UserOut.
                                lock (_clientsLock) {
                                    if (_clients.Contains(client)) {
                                        _clients.Remove(client);
                                        UserOut?.Invoke(client, EventArgs.Empty);
                                    }
                                }
                            }
                        }
                        else {
                            // Idle passes prune clients that are no longer connected, then sleep
                            // 10 ms.
                            Cleanup(toRemove);
                            Thread.Sleep(10);
                        }
                    }
                }

                // On exit every tracked client is forgotten, while builders and relays stay in
                // their lists.
                lock (_clientsLock) {
                    _clients.Clear();
                }
            }
        }

        /// <summary>
        /// Linear search by exact SID. The listen thread holds _clientsLock while calling it.
        /// </summary>
        public IpExUdpProxyRelayMapBuilder GetRelayMapBuilder(string sid) {
            foreach (var b in _builds) {
                if (b.SID == sid) {
                    return b;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first relay whose client or server endpoint matches the given one. The
        /// listen thread calls it under _clientsLock.
        /// </summary>
        public IpExUdpProxyRelayMapping GetRelayMapping(EndPoint ep) {
            foreach (var m in _relays) {
                if (m.Client.IpEndPoint.ToString() == ep.ToString()) return m;
                if (m.Server.IpEndPoint.ToString() == ep.ToString()) return m;
            }

            return null;
        }

        /// <summary>
        /// The caller's list serves as scratch space and is emptied at the end, so the same list is
        /// reused on the next idle pass.
        /// </summary>
        private void Cleanup(List<IpExUdpProxyServerClient> toRemove) {
            // collect a list of clients to remove
            foreach (var v in _clients) {
                if (!v.Connected) {
                    toRemove.Add(v);
                }
            }

            // remove clients from list
            foreach (var r in toRemove) {
                // UserOut fires once for each client actually removed, with that client as sender.
                lock (_clientsLock) {
                    if (_clients.Contains(r)) {
                        r.Drop();
                        _clients.Remove(r);
                        UserOut?.Invoke(r, EventArgs.Empty);
                    }
                }
            }

            if (toRemove.Count > 0) {
                toRemove.Clear();
            }
        }

        /// <summary>
        /// Errors become return codes instead of exceptions: -1 for socket errors and 0 for
        /// anything else, such as a disposed socket.
        /// </summary>
        private int Read(Socket sock, byte[] data, int length, ref EndPoint Remote) {
            try {
                return sock.ReceiveFrom(data, length, SocketFlags.None, ref Remote);
            }
            catch (SocketException e) {
                LastSocketException = e;
                return -1;
            }
            catch (Exception) {
                return 0;
            }
        }

        /// <summary>
        /// Sends data to all connected clients.
        /// </summary>
        /// <param name="data">The data to send to the client/s</param>
        /// <param name="length">the length of data to send.</param>
        /// <returns>returns the number of client to which the data was successfully enqueued to be sent to.</returns>
        public int SendToAll(byte[] data, int length) {
            // Counts clients whose send call did not throw. Clients that have timed out or been
            // dropped are skipped.
            int ret = 0;
            foreach (IpExUdpProxyServerClient c in GetCopyOfClients()) {
                if (c.Connected && SendTo(c.IpEndPoint, data, length)) {
                    ret++;
                }
            }

            return ret;
        }

        /// <summary>
        /// Sends data to all connected clients except the spesfied client, useful for forwarding UdpGames.
        /// </summary>
        /// <param name="except"></param>
        /// <param name="data"></param>
        /// <param name="length"></param>
        /// <returns>returns the number of clients to which the data was succesfully enqueued to be sent to.</returns>
        public int SendToAllExcept(EndPoint except, byte[] data, int length) {
            int ret = 0;
            foreach (IpExUdpProxyServerClient c in GetCopyOfClients()) {
                // Endpoints are compared as strings, so the excluded sender is matched by both
                // address and port.
                if (c.Connected && c.IpEndPoint.ToString() != except.ToString()) {
                    if (SendTo(c.IpEndPoint, data, length)) {
                        ret++;
                    }
                }
            }

            return ret;
        }

        public bool SendTo(EndPoint to, byte[] data, int length) {
            try {
                // Sends the first length bytes from the listening socket, so they come from the
                // server's port. Before Start, or after the socket is disposed, the call fails and
                // returns false.
                _server_sock.SendTo(data, length, SocketFlags.None, to);
                return true;
            }
            catch (SocketException e) {
                LastSocketException = e;
                return false;
            }
            catch (Exception) {
                return false;
            }
        }

        public bool HasClient(EndPoint client) {
            foreach (var c in GetCopyOfClients()) {
                // A client counts even after it has timed out, until Cleanup removes it.
                if (((IpExUdpProxyServerClient)c).IpEndPoint.ToString() == client.ToString()) return true;
            }

            return false;
        }

        /// <summary>
        /// Drop the specified client from the UdpServer.
        /// </summary>
        /// <param name="drop">The client to drop.</param>
        /// <returns>Returns true id the specified client was found and marked for dropping.</returns>
        public bool DropClient(EndPoint drop) {
            foreach (IpExUdpProxyServerClient c in GetCopyOfClients()) {
                if (c.IpEndPoint.ToString() == drop.ToString()) {
                    // Only marks the client. The listen thread removes it and raises UserOut on
                    // its next idle pass, and until then its datagrams are ignored.
                    c.Drop();
                    return true;
                }
            }

            return false;
        }
    }
}
