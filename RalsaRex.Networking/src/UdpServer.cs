/*
 * Serves many UDP peers on one bound socket. Start binds the port and starts a listen thread that
 * polls the socket and creates a UdpServerClient for each new sender endpoint. That thread routes
 * datagrams by first byte to the Data, Command and CommandString events and answers PING with
 * PINGPONG. While idle it broadcasts HEARTBEAT every 4 seconds; otherwise it runs Cleanup, which
 * drops entries past their 15-second window and raises UserOut. Injected UdpClient proxies have
 * their events relayed with the proxy entry as sender. _clientsLock guards the list, and lookups
 * and broadcasts work on snapshots.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;

namespace RalsaRex.Networking
{
    public class UdpServer : IServer
    {
        public event EventHandler UserIn;
        public event EventHandler UserOut;
        public event EventHandler DataReceived;
        public event EventHandler CommandReceived;
        public event EventHandler CommandStringReceived;

        public bool IsListening
        {
            get { return _isListening; }
            private set { _isListening = value; }
        }

        /// <summary>
        /// Counts under the lock because the listen thread adds and removes entries at the same
        /// time.
        /// </summary>
        public int ClientsCount()
        {
            int c = 0;

            lock (_clientsLock)
            {
                c = _clients.Count;
            }

            return c;
        }

        public SocketException LastSocketException { get; private set; } = null;

        public SocketException GetLastSocketException()
        {
            return LastSocketException;
        }

        public Socket Start(int port)
        {
            if (!_isListening)
            {
                // Waits for a previous listen thread to finish disposing its socket before binding
                // again. The current-thread check avoids a self-Join, which would never return,
                // when Start runs from a handler on that thread.
                if (_listenThread != null && _listenThread != Thread.CurrentThread)
                    _listenThread.Join();

                LastSocketException = null;

                // Setting the flag before creating the socket lets each failing step clear it, so
                // the later steps are skipped and null is returned.
                _isListening = true;
                IPEndPoint ip = new IPEndPoint(IPAddress.Any, port);

                // Create a new server socket
                try
                {
                    _server_sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                }
                catch (SocketException)
                {
                    _isListening = false;
                    _server_sock = null;
                }

                // Associate the socket with the local endpoint
                if (_isListening)
                {
                    try
                    {
                        // Binding to IPAddress.Any accepts datagrams on every IPv4 interface. A
                        // port already in use raises SocketException here.
                        _server_sock.Bind(ip);
                    }
                    catch (SocketException)
                    {
                        _isListening = false;
                        _server_sock = null;
                    }
                    catch (System.Security.SecurityException)
                    {
                        _isListening = false;
                        _server_sock = null;
                    }
                }

                // Start listening...
                if (_isListening)
                {
                    // The thread gets the socket stored in _server_sock and disposes it when
                    // listening stops.
                    _listenThread = new Thread(() => ListenThread(ref _server_sock)) { Name = "UdpServerListenThread", IsBackground = true };
                    _listenThread.Start();
                }

                // Returns the bound socket, or null when creation or binding failed. A second
                // Start while listening also returns null.
                return _server_sock;
            }
            else
                return null;
        }

        public void Stop()
        {
            // Only clears the flag. The listen thread notices within one pass, then empties the
            // client list without UserOut and disposes the socket.
            _isListening = false;
        }

        private EndPoint GetIpEndPointOfProxyClient(UdpClient client)
        {
            // The key joins the proxied client's remote address with its local port, and
            // GetUdpProxyClientFromUdpClient rebuilds it the same way to find the entry again.
            // Both endpoints must exist, so the client must already be connected.
            return new IPEndPoint(client.GetRemoteIpEndPoint().Address, client.GetLocalIpEndPoint().Port);
        }

        public bool InjectUdpProxyClient(ref UdpClient client)
        {
            EndPoint ep = GetIpEndPointOfProxyClient(client);
            UdpProxyServerClient newClient = new UdpProxyServerClient(client, ep);

            lock (_clientsLock)
            {
                if (!_clients.Contains(newClient))
                {
                    _clients.Add(newClient);

                    // These subscriptions relay the client's traffic, and client_Disconnected
                    // removes them when the client's receive thread ends.
                    client.Disconnected += new EventHandler(this.client_Disconnected);
                    client.DataReceived += new EventHandler(this.client_DataReceived);
                    client.CommandReceived += new EventHandler(this.client_CommandReceived);
                    client.CommandStringReceived += new EventHandler(this.client_CommandStringReceived);

                    // UserIn is raised while _clientsLock is held, so its handlers must not wait
                    // on another thread that needs the lock.
                    if (UserIn != null)
                        UserIn(newClient, EventArgs.Empty);

                    return true;
                }
            }

            return false; // client exists
        }

        private void client_Disconnected(object sender, EventArgs e)
        {
            // Removal works because a new delegate to the same instance method compares equal to
            // the one that was added. The proxy entry stays in the list until Cleanup finds its 15
            // s window expired.
            if (sender is UdpClient)
            {
                (sender as UdpClient).Disconnected -= new EventHandler(this.client_Disconnected);
                (sender as UdpClient).DataReceived -= new EventHandler(this.client_DataReceived);
                (sender as UdpClient).CommandReceived -= new EventHandler(this.client_CommandReceived);
                (sender as UdpClient).CommandStringReceived -= new EventHandler(this.client_CommandStringReceived);
            }
        }

        private UdpProxyServerClient GetUdpProxyClientFromUdpClient(UdpClient client)
        {
            lock (_clientsLock)
            {
                foreach (IServerClient c in _clients)
                {
                    if (c is UdpProxyServerClient)
                    {
                        UdpProxyServerClient c2 = c as UdpProxyServerClient;
                        // Entries are matched on the text of the rebuilt address-and-port key.
                        if (c2.IpEndPoint.ToString() == GetIpEndPointOfProxyClient(client).ToString())
                            return c2;
                    }
                }
            }

            return null;
        }

        private void client_CommandStringReceived(object sender, EventArgs e)
        {
            if (e is IClientDataAvailableEventArgs && sender is UdpClient)
            {
                IClientDataAvailableEventArgs ea = e as IClientDataAvailableEventArgs;
                UdpClient c = sender as UdpClient;

                UdpProxyServerClient proxyclient = GetUdpProxyClientFromUdpClient(c);
                if (proxyclient != null)
                {
                    // Every relayed message counts as a heartbeat, which keeps the proxy entry
                    // alive past Cleanup.
                    proxyclient.Heartbeat();

                    if (CommandStringReceived != null)
                        CommandStringReceived(proxyclient, new IServerClientDataAvailableEventArgs(proxyclient, ea.Buffer, ea.Length));
                }
            }
        }

        private void client_CommandReceived(object sender, EventArgs e)
        {
            if (e is IClientDataAvailableEventArgs && sender is UdpClient)
            {
                IClientDataAvailableEventArgs ea = e as IClientDataAvailableEventArgs;
                UdpClient c = sender as UdpClient;

                UdpProxyServerClient proxyclient = GetUdpProxyClientFromUdpClient(c);
                if (proxyclient != null)
                {
                    proxyclient.Heartbeat();

                    // A PING is answered here with PINGPONG sent through the proxied client's
                    // socket, and it is not passed on to CommandReceived.
                    switch (ea.Buffer[0])
                    {
                        case Protocol.PING:
                            proxyclient.Send(Protocol.PINGPONG, Protocol.PINGPONG.Length);
                            break;

                        default:
                            if (CommandReceived != null)
                                CommandReceived(proxyclient, new IServerClientDataAvailableEventArgs(proxyclient, ea.Buffer, ea.Length));
                            break;
                    }
                }
            }
        }

        private void client_DataReceived(object sender, EventArgs e)
        {
            if (e is IClientDataAvailableEventArgs && sender is UdpClient)
            {
                IClientDataAvailableEventArgs ea = e as IClientDataAvailableEventArgs;
                UdpClient c = sender as UdpClient;

                UdpProxyServerClient proxyclient = GetUdpProxyClientFromUdpClient(c);
                if (proxyclient != null)
                {
                    proxyclient.Heartbeat();

                    if (DataReceived != null)
                        DataReceived(proxyclient, new IServerClientDataAvailableEventArgs(proxyclient, ea.Buffer, ea.Length));
                }
            }
        }

        public IServerClient[] GetCopyOfClients()
        {
            IServerClient[] s;

            lock (_clientsLock)
            {
                s = new IServerClient[_clients.Count];
                // The copy is taken under the lock, so callers can iterate it, send or raise
                // events without holding the lock.
                _clients.CopyTo(s);
            }

            return s;
        }

        /// <summary>
        /// Matches by endpoint text. An entry of another IServerClient type yields null from the
        /// cast.
        /// </summary>
        private UdpServerClient GetUdpServerClient(EndPoint ep)
        {
            foreach (IServerClient c in GetCopyOfClients())
            {
                if (c.GetIpEndPoint().ToString() == ep.ToString())
                    return c as UdpServerClient;
            }

            return null;
        }

        private void ListenThread(ref Socket sock)
        {
            using (sock)
            {
                List<IServerClient> toRemove = new List<IServerClient>();

                EndPoint Remote = new IPEndPoint(IPAddress.Any, 0);
                UdpServerClient found;
                DateTime lastHeartbeatSent = DateTime.Now;

                /* http://stackoverflow.com/questions/5199026/c-sharp-async-udp-sockets-socketexception-an-existing-connection-was-forcibly */
                try
                {
                    // Asks the socket not to report connection resets. Any failure is ignored and
                    // listening continues.
                    sock.IOControl(SIO_UDP_CONNRESET,
                        new byte[] { Convert.ToByte(false) },
                        null);
                }
                catch (Exception)
                {
                }

                int bytes_received = 0;
                bool running = _isListening;
                bool hasDataToRead = false;

                // One buffer is reused for every datagram and handed to event handlers together
                // with the received length.
                byte[] buffer = new byte[Protocol.MAX_BUFFER_SIZE];

                while (running)
                {
                    // check if listening is closed
                    if (!_isListening)
                    {
                        running = false;
                        continue;
                    }

                    try
                    {
                        hasDataToRead = (sock != null && sock.Available > 0);
                    }
                    catch (SocketException SockEx)
                    {
                        // A failing Available check is recorded, and the loop retries at once
                        // without sleeping.
                        hasDataToRead = false;
                        LastSocketException = SockEx;
                        continue;
                    }

                    if (hasDataToRead)
                    {
                        // clear the data buffer
                        Array.Clear(buffer, 0, buffer.Length);

                        // read a packet from the client
                        Remote = new IPEndPoint(IPAddress.Any, 0);
                        // Read returns the byte count, -1 on a SocketException (saved in
                        // LastSocketException), or 0 on any other exception. The buffer was
                        // cleared and Remote reset just before, so leftover bytes or an earlier
                        // sender do not carry into this result.
                        bytes_received = Read(sock, buffer, Protocol.MAX_BUFFER_SIZE, ref Remote);
                        // found is null for a new sender. A known sender whose entry has timed out
                        // or been dropped has its packets discarded rather than registered again.
                        found = GetUdpServerClient(Remote);

                        // check packet validity
                        if (found != null && !found.Connected)
                        {
                            // the client may have been removed and now needs to be added back
                            if (bytes_received < 0 && LastSocketException.SocketErrorCode == SocketError.ConnectionReset)
                            {
                                // Only a failed read with a connection reset removes such an entry
                                // at once with UserOut; otherwise Cleanup removes it on a later
                                // idle pass.
                                lock (_clientsLock)
                                {
                                    if (_clients.Contains(found))
                                    {
                                        _clients.Remove(found);
                                        if (UserOut != null)
                                            UserOut(found, EventArgs.Empty);
                                    }
                                }
                            }

                            // purge bad packet
                            Remote = new IPEndPoint(IPAddress.Any, 0);
                        }
                        else if (bytes_received > 0)
                        {
                            // client was not found so add it
                            if (found == null)
                            {
                                // A new sender with a non-empty datagram is registered and
                                // announced with UserIn before its first packet is routed. A known
                                // sender instead renews its 15 s window.
                                lock (_clientsLock)
                                {
                                    found = new UdpServerClient(this, sock, Remote);
                                    if (!_clients.Contains(found))
                                    {
                                        _clients.Add(found);
                                        if (UserIn != null)
                                            UserIn(found, EventArgs.Empty);
                                    }
                                }
                            }
                            else
                                found.Heartbeat();

                            // check if raw data has been received
                            if ((buffer[0] != Protocol.CMD_HEADER) && (bytes_received > Protocol.CONTROL_CMD_SIZE))
                            {
                                // Example: a datagram longer than CONTROL_CMD_SIZE whose first
                                // byte is not CMD_HEADER is raw data. A CMD_HEADER datagram of any
                                // length, or any shorter one, is dispatched on its first byte.
                                if (DataReceived != null)
                                    DataReceived(found, new IServerClientDataAvailableEventArgs(found, buffer, bytes_received));
                            }
                            else // received a protocol command
                            {
                                switch (buffer[0])
                                {
                                    case Protocol.UDPSERVER_CMD_HEADER:
                                        // skip, don't do anything with it
                                        break;
                                    case Protocol.DATA_CMD_HEADER:
                                        // skip, don't do anything with it
                                        break;
                                    // A peer sending CLIENT_CMD_HEADER ends its session at once
                                    // instead of waiting for the timeout.
                                    case Protocol.CLIENT_CMD_HEADER:
                                        // user out
                                        lock (_clientsLock)
                                        {
                                            if (_clients.Contains(found))
                                            {
                                                _clients.Remove(found);
                                                if (UserOut != null)
                                                    UserOut(found, EventArgs.Empty);
                                            }
                                        }
                                        break;
                                    case Protocol.PING:
                                        // Release pingpong
                                        SendTo(found.IpEndPoint, Protocol.PINGPONG, Protocol.PINGPONG.Length);
                                        break;
                                    case Protocol.CMD_HEADER:
                                        // String command received from client
                                        if (CommandStringReceived != null)
                                            CommandStringReceived(found, new IServerClientDataAvailableEventArgs(found, buffer, bytes_received));
                                        break;
                                    default:
                                        // Command in the data command range received from client
                                        if (CommandReceived != null)
                                            CommandReceived(found, new IServerClientDataAvailableEventArgs(found, buffer, bytes_received));
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // check for empty connection
                            if (found != null)
                            {
                                // A read of 0 or -1 from a sender in the list removes that entry
                                // and raises UserOut. A failed read from an unknown sender is
                                // ignored.
                                lock (_clientsLock)
                                {
                                    if (_clients.Contains(found))
                                    {
                                        _clients.Remove(found);
                                        if (UserOut != null)
                                            UserOut(found, EventArgs.Empty);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Heartbeats are sent only on passes with nothing to read, so a steady
                        // stream of incoming datagrams delays them. On other idle passes Cleanup
                        // runs and the thread sleeps 10 ms.
                        if (DateTime.Now.Subtract(lastHeartbeatSent).TotalSeconds >= 4)
                        {
                            // send heartbeat
                            lastHeartbeatSent = DateTime.Now;
                            // Only connected entries are sent to, and proxy entries send through
                            // their own UdpClient.
                            SendToAll(Protocol.HEARTBEAT, Protocol.HEARTBEAT.Length);
                        }
                        else
                        {
                            // remove idle clients
                            Cleanup(toRemove);

                            // Finally sleep for a bit
                            Thread.Sleep(10);
                        }
                    }
                }

                // Entries are cleared without UserOut events, before the using block disposes the
                // socket.
                lock (_clientsLock)
                {
                    _clients.Clear();
                }
            }
        }

        /// <summary>
        /// Must be called with an empty list. The first loop reads a snapshot of _clients taken
        /// under the lock.
        /// </summary>
        private void Cleanup(List<IServerClient> toRemove)
        {
            // Find all disconnected clients
            foreach (IServerClient client in GetCopyOfClients())
            {
                // IsConnected is false once the entry is dropped or once its heartbeat is 15 s
                // old.
                if (!client.IsConnected())
                    toRemove.Add(client);
            }

            // Remove all secheduled for removal
            foreach (IServerClient client in toRemove)
            {
                lock (_clientsLock)
                {
                    if (_clients.Contains(client))
                    {
                        // Drop marks the entry so any code still holding it sees it as
                        // disconnected. The Contains check keeps an entry from being removed and
                        // announced twice.
                        client.Drop();
                        _clients.Remove(client);

                        if (UserOut != null)
                            UserOut(client, EventArgs.Empty);
                    }
                }
            }

            // clear toRemove
            if (toRemove.Count > 0)
                toRemove.Clear();
        }

        private int Read(Socket sock, byte[] data, int length, ref EndPoint Remote)
        {
            try
            {
                // ReceiveFrom fills Remote with the sender's endpoint and returns the datagram's
                // length in bytes.
                return sock.ReceiveFrom(data, length, SocketFlags.None, ref Remote);
            }
            catch (SocketException e)
            {
                LastSocketException = e;
                return -1; // redeem gracefully
            }
            catch (Exception) // redeem gracefully
            {
                return 0;
            }
        }

        /// <summary>
        /// Example: "go" becomes CMD_HEADER followed by two UTF-8 bytes. The result tells whether
        /// the socket accepted the datagram.
        /// </summary>
        public bool SendCommandStringTo(EndPoint to, string data)
        {
            byte[] data1 = System.Text.Encoding.UTF8.GetBytes(data);
            byte[] data2 = new byte[data1.Length + 1];
            data2[0] = Protocol.CMD_HEADER;
            data1.CopyTo(data2, 1);
            return SendTo(to, data2, data2.Length);
        }

        /// <summary>
        /// Returns how many connected entries accepted the datagram.
        /// </summary>
        public int SendCommandStringToAll(string data)
        {
            byte[] data1 = System.Text.Encoding.UTF8.GetBytes(data);
            byte[] data2 = new byte[data1.Length + 1];
            data2[0] = Protocol.CMD_HEADER;
            data1.CopyTo(data2, 1);
            return SendToAll(data2, data2.Length);
        }

        public int SendCommandStringToAllExcept(EndPoint except, string data)
        {
            byte[] data1 = System.Text.Encoding.UTF8.GetBytes(data);
            byte[] data2 = new byte[data1.Length + 1];
            data2[0] = Protocol.CMD_HEADER;
            data1.CopyTo(data2, 1);
            return SendToAllExcept(except, data2, data2.Length);
        }

        /// <summary>
        /// Entries that are not connected are skipped, and the count includes only sends that
        /// reported success.
        /// </summary>
        public int SendToAll(byte[] data, int length)
        {
            int sent = 0;
            foreach (IServerClient c in GetCopyOfClients())
            {
                if (c.IsConnected())
                {
                    if (c.Send(data, length))
                        sent++;
                }
            }

            return sent;
        }

        public int SendToAllExcept(EndPoint except, byte[] data, int length)
        {
            int sent = 0;
            foreach (IServerClient c in GetCopyOfClients())
            {
                // An entry whose endpoint text matches except is skipped, as is any entry that is
                // not connected.
                if (!c.IsConnected() || except == null || except.ToString() == c.GetIpEndPoint().ToString())
                    continue;

                if (c.Send(data, length))
                    sent++;
            }

            return sent;
        }

        public bool SendTo(EndPoint to, byte[] data, int length)
        {
            try
            {
                // Sends on the listen socket directly. Before Start, after a failed bind or after
                // disposal, the resulting exception is caught and reported as false.
                _server_sock.SendTo(data, length, SocketFlags.None, to);
                return true;
            }
            catch (SocketException e)
            {
                LastSocketException = e;
                return false; // redeem gracefully
            }
            catch (Exception) // redeem gracefully
            {
                return false;
            }
        }

        /// <summary>
        /// Lookup compares endpoint text and returns the first match in the snapshot.
        /// </summary>
        public IServerClient GetIServerClientFromEndPoint(EndPoint ep)
        {
            foreach (IServerClient c in GetCopyOfClients())
            {
                if (c.GetIpEndPoint().ToString() == ep.ToString())
                    return c;
            }

            return null;
        }

        public bool HasClient(EndPoint client)
        {
            foreach (IServerClient c in GetCopyOfClients())
            {
                if (c.GetIpEndPoint().ToString() == client.ToString())
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Only marks the entry. Cleanup removes it and raises UserOut on a later idle pass.
        /// </summary>
        public bool DropClient(EndPoint drop)
        {
            foreach (IServerClient c in GetCopyOfClients())
            {
                if (c.GetIpEndPoint().ToString() == drop.ToString())
                {
                    c.Drop();
                    return true;
                }
            }

            return false;
        }

        private const int SIO_UDP_CONNRESET = -1744830452;

        private Socket _server_sock = null;
        /// <summary>
        /// volatile because Stop writes it from another thread while the listen loop reads it.
        /// </summary>
        private volatile bool _isListening = false;
        private Thread _listenThread = null;

        /// <summary>
        /// Guards _clients. The listen thread, injection and every snapshot take it.
        /// </summary>
        private object _clientsLock = new object();
        private List<IServerClient> _clients = new List<IServerClient>();
    }
}
