/*
 * Runs a TCP rendezvous server on one port and starts a UDP relay on the next port up. A listener
 * thread accepts each TCP client and gives it its own thread, which reads newline-terminated
 * commands, dispatches them by prefix and sends heartbeats while idle. Peers register server
 * endpoints; other peers ask to reach those endpoints directly or through the relay, and the
 * server forwards those requests to the registered server's stream. Three shared lists (connected
 * clients, registered servers, pending connect requests) are read and changed under _listsLock
 * from all these threads. Stop clears a flag, and every loop ends on its next pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Net;
using System.IO;
using System.Net.NetworkInformation;

namespace RalsaRex.Networking
{
    public class IpExServer
    {
        //~~~VARS~~~
        public IPAddress PublicIPAddress;
        /// <summary>
        /// Gates the listener loop, every per-client loop and ReadLine; Stop only clears it.
        /// </summary>
        volatile bool isRunning = false;
        TcpListener _tcpListener = null;
        Thread _listenerThread;
        IpExUdpProxyServer _udpRelay = null;
        Socket _udpRelaySocket = null;
        /// <summary>
        /// volatile applies only to the list references; every read or change of the contents takes
        /// _listsLock.
        /// </summary>
        volatile List<TcpServerClient> _clients = new List<TcpServerClient>();
        volatile List<IpExServer_Server> _servers = new List<IpExServer_Server>();
        volatile List<IpExServer_ClientConnectRequest> _connRequests = new List<IpExServer_ClientConnectRequest>();
        /// <summary>
        /// One lock guards all three lists, so a method never has to take two locks in order.
        /// </summary>
        object _listsLock = new object();
        //~~~methods
        public SocketException LastSocketException { get; private set; }
        /// <summary>
        /// Holds the last exception thrown by AcceptTcpClient; Start clears it, while a failed
        /// listener start returns null without setting it.
        /// </summary>
        public SocketException GetLastSocketException() { return LastSocketException; }

        /// <summary>
        /// Returns the listening socket on success. It returns null if the server is already
        /// running, the listener can't start, or the UDP relay fails. Port 7000, for example, gives
        /// TCP on 7000 and the relay on 7001.
        /// </summary>
        public Socket Start(int port)
        {
            if (!isRunning)
            {
                LastSocketException = null;
                // Set first so that each later step runs only while no earlier step has failed.
                isRunning = true;

                try { _tcpListener = new System.Net.Sockets.TcpListener(IPAddress.Any, port); }
                catch (Exception) { isRunning = false; }
                try { if (isRunning) _tcpListener.Start(); }
                catch (SocketException) { isRunning = false; }

                if (isRunning)
                {
                    // The relay must start before the listener thread; if it doesn't, the listener
                    // is stopped and nothing is left running.
                    _udpRelay = new IpExUdpProxyServer();
                    _udpRelaySocket = _udpRelay.Start(port + 1);
                    if (_udpRelaySocket != null)
                    {
                        _listenerThread = new Thread(ListenForClientsThread);
                        _listenerThread.Name = "IpExServerListenForClientsThread";
                        _listenerThread.Priority = ThreadPriority.Normal;
                        _listenerThread.IsBackground = true;
                        _listenerThread.Start();

                        // The handlers attached here only write relay activity to the console.
                        _udpRelay.UserIn += _udpRelay_UserIn;
                        _udpRelay.UserOut += _udpRelay_UserOut;
                        _udpRelay.RelayMapComplete += _udpRelay_RelayMapComplete;

                        // Reached only with both the TCP listener and the UDP relay running.
                        return _tcpListener.Server;
                    }
                    else
                    {
                        //failed to start the udp relay
                        isRunning = false;
                        // Undoes the listener start so that a later Start can bind the port again.
                        _tcpListener.Stop();
                    }
                }

                //failure - reset
                _tcpListener = null;
            }
            return null;
        }

        /// <summary>
        /// The sender is treated as a mapping only if the cast succeeds; any other sender is
        /// ignored.
        /// </summary>
        void _udpRelay_RelayMapComplete(object sender, EventArgs e)
        {
            var map = sender as IpExUdpProxyRelayMapping;
            if (map != null)
            {
                System.Console.WriteLine("UdpRelayMapComplete: sid; " + map.SID);
            }
        }

        void _udpRelay_UserOut(object sender, EventArgs e)
        {
            var client = sender as IpExUdpProxyServerClient;
            if (client != null)
            {
                System.Console.WriteLine("UdpRelayUserOut: " + client.IpEndPoint.ToString());
            }
        }

        void _udpRelay_UserIn(object sender, EventArgs e)
        {
            var client = sender as IpExUdpProxyServerClient;
            if (client != null)
            {
                System.Console.WriteLine("UdpRelayUserIn: " + client.IpEndPoint.ToString());
            }
        }

        /// <summary>
        /// The listener thread stops the TcpListener on its way out, and each client thread ends
        /// its connection on its next pass.
        /// </summary>
        public void Stop()
        {
            isRunning = false;
        }

        /// <summary>
        /// Polls Pending instead of blocking in AcceptTcpClient, so the loop can notice Stop and
        /// run the one-second sweep of stale requests.
        /// </summary>
        void ListenForClientsThread()
        {
            if (_tcpListener != null)
            {
                bool pending;
                DateTime lastCheck = DateTime.Now;

                while (isRunning)
                {
                    // A throwing Pending counts as no client waiting, so the loop keeps going.
                    try { pending = _tcpListener.Pending(); }
                    catch (Exception) { pending = false; }

                    if (pending)
                    {
                        //client request incoming~~
                        TcpClient tcpclient;
                        // A failed accept is recorded and skipped; the loop carries on.
                        try { tcpclient = _tcpListener.AcceptTcpClient(); }
                        catch (SocketException se)
                        {
                            LastSocketException = se;
                            tcpclient = null;
                        }
                        if (tcpclient != null)
                        {
                            // Each client gets its own background thread, so one slow client
                            // doesn't hold up accepting others.
                            new Thread(ProcessClientThread) { Name = "IpExServerProcessClientThread", Priority = ThreadPriority.Normal, IsBackground = true }.Start(tcpclient);
                        }
                    }
                    else
                    {
                        //server cleansing~~~
                        if ((DateTime.Now - lastCheck).TotalSeconds >= 1)
                        {
                            // About once a second, only when no client is waiting, the pending
                            // connect requests are checked.
                            lastCheck = DateTime.Now;
                            // At most one request older than 20 seconds is removed per sweep, and
                            // its requester's connection is closed. The break is required:
                            // removing from a List during foreach would make the next step of the
                            // loop throw. Three stale requests therefore take about three seconds
                            // to clear.
                            lock (_listsLock) {
                                foreach (var creq in _connRequests) {
                                    if (creq.RequestDuration.TotalSeconds > 20) {
                                        Console.WriteLine("Removing stale connection request.");
                                        _connRequests.Remove(creq);
                                        try { creq.Client.Close(); Console.WriteLine("Dropping stale client connection."); }
                                        catch (Exception) { }
                                        break;
                                    }
                                }
                            }
                            // Skips the recheck and sleep and goes straight back to Pending.
                            continue;
                        }

                        //check again then sleep~~~
                        try { pending = _tcpListener.Pending(); }
                        catch (Exception) { pending = false; }

                        // Sleeps 10 ms only when nothing is waiting, which keeps the loop's CPU
                        // use low.
                        if (!pending) Thread.Sleep(10);
                    }
                }

                // The listener is stopped only here, after Stop has cleared the flag.
                try
                {
                    _tcpListener.Stop();
                    _tcpListener = null;
                }
                catch (Exception) { _tcpListener = null; }
            }
        }


        /// <summary>
        /// Serves one accepted connection until it drops or the server stops. It reads command
        /// lines, sends a heartbeat when idle, then takes the client and its registered server out
        /// of the shared lists.
        /// </summary>
        void ProcessClientThread(object obj)
        {
            var tcpclient = obj as TcpClient;

            if (tcpclient != null)
            {
                using (tcpclient)
                {
                    // The wrapper goes into _clients, which feeds the counts, SendToAll, SendTo by
                    // endpoint and DropClient.
                    var client = new TcpServerClient(tcpclient);

                    lock (_listsLock) { _clients.Add(client); }

                    bool bcontinue = true, readLine = false;
                    String decoded;
                    DateTime beating = DateTime.Now;
                    // One slot per connection, each passed by ref to the handlers. A connection
                    // can register at most one server and make at most one connect request,
                    // because the handlers return early once their slot is set.
                    IpExServer_Server _serverIn = null;
                    IpExServer_ClientConnectRequest _connRequest = null;

                    // Disposing this stream when the loop ends closes the connection before the
                    // lists are cleaned up.
                    using (var networkStream = client.Stream)
                    while (bcontinue)
                    {
                        // On an exception, continue re-tests the while condition, which is now
                        // false, so the loop exits.
                        try { bcontinue = (isRunning && tcpclient != null && tcpclient.Connected && client.Connected); }
                        catch (Exception) { bcontinue = false; continue; }

                        // Checking Available first lets an idle pass take the heartbeat branch
                        // instead of waiting in ReadLine.
                        try { readLine = (bcontinue && tcpclient != null && tcpclient.Available > 0); }
                        catch (Exception) { readLine = false; bcontinue = false; continue; }

                        if (readLine)
                        {
                            // null means a read failure and ends the connection; empty lines are
                            // skipped.
                            decoded = ReadLine(tcpclient, client.Stream);
                            if (decoded != null)
                            {
                                if (decoded.Length > 0)
                                {
                                    // Only non-empty lines count as activity for the client
                                    // wrapper.
                                    client.Heartbeat();

                                    if (decoded.StartsWith("ServerRegisterRequest,"))
                                    {
                                        ProcessServerRegisterRequest(client, decoded, ref _serverIn);
                                    }
                                    else if (decoded.StartsWith("ClientConnectRequest,"))
                                    {
                                        // Order matters: OK, FAIL and "GO," are tested first, and
                                        // any other ClientConnectRequest line is taken as a new
                                        // request.
                                        if (decoded.StartsWith("ClientConnectRequest,OK"))
                                        {
                                            //~~~ConnectionRequestCompleted~~~
                                            Console.WriteLine("ConnectionRequestCompleted");
                                        }
                                        else if (decoded.StartsWith("ClientConnectRequest,FAIL"))
                                        {
                                            //~~~ConnectionRequestFailed~~~
                                            Console.WriteLine("ConnectionRequestFailed");
                                        }
                                        else if (decoded.StartsWith("ClientConnectRequest,GO,"))
                                        {
                                            // Sent by a registered server once it is ready; the
                                            // waiting requester is told to go ahead.
                                            ProcessServerClientGoRequest(client, decoded);
                                        }
                                        else
                                        {
                                            // Parses the server and client endpoints and forwards
                                            // the request to the matching registered server.
                                            ProcessClientConnectRequest(client, decoded, ref _connRequest);
                                        }
                                    }
                                    else if (decoded.StartsWith("ClientProxyRequest,")) //client hole punch needed relaying: Client <- Server -> Client
                                    {
                                        // As above, OK and FAIL are only logged, and any other
                                        // text is taken as an endpoint needing a relay session.
                                        if (decoded.StartsWith("ClientProxyRequest,FAIL"))
                                        {
                                            Console.WriteLine("ClientProxyRequestFailed");
                                        }
                                        else if (decoded.StartsWith("ClientProxyRequest,OK"))
                                        {
                                            Console.WriteLine("ClientProxyRequestCompleted");
                                        }
                                        else
                                        {
                                            // Passes the same slot as the connect path, so a
                                            // connection that already made a connect request gets
                                            // no proxy reply.
                                            ProcessClientProxyRequest(client, decoded, ref _connRequest);
                                        }
                                    }
                                }
                            }
                            else
                                bcontinue = false;
                        }
                        else
                        {
                            // When the connection is idle and still up, a tick-count line goes out
                            // every 4 seconds or so. That keeps the client's 15-second idle
                            // timeout from firing.
                            if (client.IsConnected())
                            {
                                // Between heartbeats the loop sleeps 10 ms and polls again.
                                if ((DateTime.Now - beating).TotalSeconds > 4)
                                {
                                    beating = DateTime.Now;
                                    byte[] buffer = Encoding.UTF8.GetBytes(DateTime.Now.Ticks.ToString() + "\n");
                                    SendTo(client.Stream, buffer, buffer.Length);
                                }
                                else
                                    Thread.Sleep(10);
                            }
                            else
                                bcontinue = false;
                        }
                    }

                    //cleanup
                    lock (_listsLock)
                    {
                        // The connect requests this connection made are not removed here; the
                        // listener's 20-second sweep removes them later.
                        _clients.Remove(client);

                        // Only the server this connection registered is removed; registrations by
                        // other connections stay.
                        if (_serverIn != null)
                            if (_servers.Contains(_serverIn))
                                _servers.Remove(_serverIn);
                    }
                }
            }
        }

        /// <summary>
        /// Reads one byte at a time up to '\n' and drops the newline. Each byte becomes one char,
        /// and a line stops after 8192 characters. A failure returns null, while Stop or end of
        /// stream mid-line returns the partial text.
        /// </summary>
        String ReadLine(TcpClient client, NetworkStream reader)
        {
            var decoded = "";
            int nextChar;
            var limit = 0;
            var readline = true;
            while (readline)
            {
                // Stopping the server ends any read in progress on the next pass.
                try { readline = (isRunning && limit < 8192 && client != null && client.Connected); }
                catch (Exception) { decoded = null; readline = false; continue; }

                if (readline)
                {
                    try
                    {
                        if (reader.DataAvailable)
                        {
                            nextChar = reader.ReadByte();
                            // ReadByte returns -1 at end of stream, which ends the line with
                            // whatever was read.
                            if (nextChar < 0 || nextChar < 0 || nextChar > 65535)
                            {
                                readline = false;
                                continue;
                            }
                            else if (nextChar == '\n')
                            {
                                readline = false;
                                continue;
                            }
                            // limit counts the characters kept; the while condition caps it at
                            // 8192.
                            decoded += Convert.ToChar(nextChar); limit++;
                        }
                        else
                            Thread.Sleep(10);
                    }
                    catch (IOException) { decoded = null; readline = false; }
                }
            }
            // The caller skips an empty result and treats null as a dropped connection.
            return decoded;
        }

        /// <summary>
        /// Matches the text after "GO," with the client endpoint string stored in a pending
        /// request. For example, "ClientConnectRequest,GO,X" finds the request whose client
        /// endpoint prints as X. An unmatched endpoint is ignored without reply, and a match stays
        /// in the list until the stale sweep removes it.
        /// </summary>
        void ProcessServerClientGoRequest(TcpServerClient client, String decoded)
        {
            decoded = decoded.Substring("ClientConnectRequest,GO,".Length);
            //find match...
            IpExServer_ClientConnectRequest find_conn = null;
            lock (_listsLock)
            {
                // The first match in list order wins.
                foreach (var c in _connRequests) {
                    if (c.Client_IpEndPoint.ToString() == decoded) {
                        find_conn = c; break;
                    }
                }
            }
            //send ok to continue...
            if (find_conn != null)
            {
                // Written to the stream stored in the request, which belongs to the requester's
                // connection and not to the sender's.
                byte[] send_buffer = Encoding.UTF8.GetBytes("ClientConnectRequest,GO\n");
                SendTo(find_conn.Stream, send_buffer, send_buffer.Length);
                Console.WriteLine(Encoding.UTF8.GetString(send_buffer).TrimEnd('\n'));
            }
        }

        /// <summary>
        /// Handles "ClientConnectRequest,&lt;server ip:port&gt;,&lt;client port or ip:port&gt;".
        /// For example, with server text S:7000 and client field 5000, the server endpoint is
        /// S:7000 and the client endpoint is this connection's observed address on port 5000. A
        /// private address in either endpoint is replaced by PublicIPAddress, which must be set
        /// first. The request is then stored and forwarded to the registered server.
        /// </summary>
        void ProcessClientConnectRequest(TcpServerClient client, String decoded, ref IpExServer_ClientConnectRequest _connRequest)
        {
            // The slot stays set for the life of the connection, so later connect requests on it
            // are ignored.
            if (_connRequest != null) return;
            IPAddress parsedIP = null; int parsedPort = 0;
            string[] rawIp = null; string[] split = null;
            IPEndPoint ipepServer = null, ipepClient = null;
            // Replace removes every occurrence of the prefix, not just the leading one.
            decoded = decoded.Replace("ClientConnectRequest,", "");
            split = decoded.Split(',');
            // Fewer than two comma fields means the line is ignored with no reply.
            if (split.Length > 1)
            {
                // Expects IPv4 "address:port" text; a field that doesn't parse means no reply.
                rawIp = split[0].Split(':');
                if (rawIp.Length > 1)
                    if (IPAddress.TryParse(rawIp[0], out parsedIP) && int.TryParse(rawIp[1], out parsedPort))
                    {
                        ipepServer = new IPEndPoint(parsedIP, parsedPort);
                        // Stored and looked-up endpoints both use the public address, so the
                        // lookup below compares like with like.
                        if (Utilities.IsIPAddressPrivate(ipepServer.Address))
                            ipepServer = new IPEndPoint(PublicIPAddress, parsedPort);
                        Console.WriteLine("Server: " + ipepServer.ToString());

                        // The second field is either a full endpoint or just a port.
                        rawIp = split[1].Split(':');
                        if (rawIp.Length > 1)
                        {
                            if (IPAddress.TryParse(rawIp[0], out parsedIP) && int.TryParse(rawIp[1], out parsedPort)) {
                                ipepClient = new IPEndPoint(parsedIP, parsedPort);
                            }
                        }
                        else
                        {
                            // A bare port is paired with the address this connection actually
                            // comes from.
                            if (int.TryParse(rawIp[0], out parsedPort))
                                ipepClient = new IPEndPoint(client.IpEndPoint.Address, parsedPort);
                        }

                        // If the client field didn't parse, nothing is stored and nothing is sent
                        // back.
                        if (ipepClient != null)
                        {
                            // parsedPort still holds the client's port here, because the server
                            // port was already used above.
                            if (Utilities.IsIPAddressPrivate(ipepClient.Address))
                                ipepClient = new IPEndPoint(PublicIPAddress, parsedPort);
                            Console.WriteLine("Client: " + ipepClient.ToString());
                            //~~~connection from: client, to: server~~~
                            var newConnRequest = new IpExServer_ClientConnectRequest(client.TcpClient, ipepClient, ipepServer);
                            // A request with the same client and server strings as a pending one
                            // gets no reply at all.
                            if (!IsIpExServer_ClientConnectRequestInList(newConnRequest))
                            {
                                // If no server is registered under that endpoint, the requester
                                // gets "ServerNotFound,<endpoint>" and nothing is stored.
                                IpExServer_Server _server = GetIpExServerFromIpEndPoint(ipepServer);
                                if (_server != null)
                                {
                                    // Setting the slot before the lock is what makes further
                                    // connect requests on this connection return early.
                                    _connRequest = newConnRequest;
                                    lock (_listsLock) { _connRequests.Add(_connRequest); }
                                    // The registered server gets the requester's endpoint text,
                                    // which it must echo back in its GO reply.
                                    byte[] send_buffer = Encoding.UTF8.GetBytes("ServerClientConnectRequest," + ipepClient.ToString() + "\n");
                                    SendTo(_server.Stream, send_buffer, send_buffer.Length);
                                    Console.WriteLine(Encoding.UTF8.GetString(send_buffer).TrimEnd('\n'));
                                }
                                else
                                {
                                    //server not found...
                                    client.Send("ServerNotFound," + ipepServer.ToString() + "\n");
                                }
                            }
                        }
                    }
            }
        }

        /// <summary>
        /// Handles "ClientProxyRequest,&lt;server ip:port&gt;". When that endpoint is registered, a
        /// session id from Encryption.GenerateSessionId goes to both the server and the requester
        /// as "ClientProxyRequest,&lt;sid&gt;". The id is not stored here.
        /// </summary>
        void ProcessClientProxyRequest(TcpServerClient client, String decoded, ref IpExServer_ClientConnectRequest _relayRequest)
        {
            // This slot is the connection's connect-request slot and is never set here, so proxy
            // requests are refused only after a connect request.
            if (_relayRequest != null) return;
            IPAddress parsedIP = null; int parsedPort = 0;
            string[] rawIp = null;
            IPEndPoint ipepServer = null;
            decoded = decoded.Replace("ClientProxyRequest,", "");
            // Expects IPv4 "address:port" text; a mismatch is ignored without reply.
            rawIp = decoded.Split(':');
            if (rawIp.Length > 1 && IPAddress.TryParse(rawIp[0], out parsedIP) && int.TryParse(rawIp[1], out parsedPort)) {
                ipepServer = new IPEndPoint(parsedIP, parsedPort);

                //~~~client request incoming
                var sid = Encryption.GenerateSessionId(ipepServer, client.IpEndPoint);
                // An unregistered server means no reply, unlike the connect path, which sends
                // ServerNotFound.
                IpExServer_Server _server = GetIpExServerFromIpEndPoint(ipepServer);
                // The registered server is written to before the requester, both with the same
                // session id line.
                if (_server != null)
                {
                    byte[] send_buffer = Encoding.UTF8.GetBytes("ClientProxyRequest," + sid + "\n");
                    SendTo(_server.Stream, send_buffer, send_buffer.Length);
                    //~~~tell client expect relay~~~
                    client.Send("ClientProxyRequest," + sid + "\n");

                    Console.WriteLine("UdpRelayRequested: sid; " + sid);
                }
            }
        }

        /// <summary>
        /// Duplicate test used before storing a connect request; endpoints are compared by their
        /// printed text.
        /// </summary>
        Boolean IsIpExServer_ClientConnectRequestInList(IpExServer_ClientConnectRequest conn)
        {
            Boolean bexists = false;
            lock (_listsLock)
            {
                foreach (var c in _connRequests) {
                    // Both the client and server endpoints must match for a request to count as a
                    // duplicate.
                    if (c.Client_IpEndPoint.ToString() == conn.Client_IpEndPoint.ToString() &&
                        c.Server_IpEndPoint.ToString() == conn.Server_IpEndPoint.ToString()) {
                            bexists = true; break; }
                }
            }
            return bexists;
        }

        /// <summary>
        /// Finds a registered server by its stored (public) endpoint text; returns the first match
        /// or null.
        /// </summary>
        IpExServer_Server GetIpExServerFromIpEndPoint(IPEndPoint ipepServer)
        {
            IpExServer_Server _server = null;
            lock (_listsLock)
            {
                // Walks a live list, so the lock is held for the whole scan.
                foreach (var s in _servers)
                    if (ipepServer.ToString() == s.Server_IpEndPoint.ToString()) {
                        _server = s; break; }
            }
            return _server;
        }

        /// <summary>
        /// Accepts "ServerRegisterRequest,&lt;ip:port&gt;" or "ServerRegisterRequest,&lt;port&gt;",
        /// with the port in 1 to 65534. For example, port 7000 from a connection seen at address A
        /// registers A:7000, or PublicIPAddress:7000 when A is private. A new entry gets an OK line
        /// naming the endpoint; a repeat gets "OK,resync".
        /// </summary>
        void ProcessServerRegisterRequest(TcpServerClient client, string decoded, ref IpExServer_Server _serverIn)
        {
            // Once a registration succeeds on this connection, later register commands are
            // ignored.
            if (_serverIn != null) return;
            int parsedPort;
            IPAddress parsedIP = null;
            string[] rawIp = null;
            // Leaves either "ip:port" or a bare port.
            decoded = decoded.Replace("ServerRegisterRequest,", "");
            rawIp = decoded.Split(':');
            byte[] send_buffer;
            // More than one ':' field means an explicit address was given and has to pass
            // IsAddressOfConnection.
            if (rawIp.Length > 1)
            {
                //ip:port info specified
                if (IPAddress.TryParse(rawIp[0], out parsedIP) && int.TryParse(rawIp[1], out parsedPort) && parsedPort > 0 && parsedPort < 65535
                    && client.IpEndPoint != null && IsAddressOfConnection(parsedIP, client.IpEndPoint.Address))
                {
                    // Reached only when the claimed address fits the connection's real address.
                    IPEndPoint ipep = new IPEndPoint(parsedIP, parsedPort);
                    // A private claim is stored under the public address, matching how connect
                    // requests are rewritten.
                    if (Utilities.IsIPAddressPrivate(ipep.Address))
                        ipep = new IPEndPoint(PublicIPAddress, parsedPort);
                    _serverIn = new IpExServer_Server(client.TcpClient, ipep);
                }
            }
            else
            {
                //ip derive from tcp stream
                if (int.TryParse(rawIp[0], out parsedPort) && parsedPort > 0 && parsedPort < 65535)
                {
                    // A bare port takes its address from the connection itself.
                    IPEndPoint ipep = new IPEndPoint(client.IpEndPoint.Address, parsedPort);
                    if (Utilities.IsIPAddressPrivate(ipep.Address))
                        ipep = new IPEndPoint(PublicIPAddress, parsedPort);
                    _serverIn = new IpExServer_Server(client.TcpClient, ipep);
                }
            }

            // Stays null when parsing or the address check failed; no reply is sent then, and the
            // connection can try again.
            if (_serverIn != null)
            {
                // The duplicate test compares the IpEndPoint property, while lookups use
                // Server_IpEndPoint.
                if (!IsIpExServer_ServerInList(_serverIn))
                {
                    // Only new entries are added; _serverIn stays set either way, so this
                    // connection won't register again.
                    lock (_listsLock) { _servers.Add(_serverIn); }
                    send_buffer = Encoding.UTF8.GetBytes("ServerRegisterRequest,OK," + _serverIn.Server_IpEndPoint.ToString() + " requested by " + _serverIn.IpEndPoint.ToString() + "\n");
                    client.Send(send_buffer, send_buffer.Length); //ship success out
                }
                else
                {
                    // A repeat registration is acknowledged as a resync instead of being added a
                    // second time.
                    send_buffer = Encoding.UTF8.GetBytes("ServerRegisterRequest,OK,resync\n");
                    client.Send(send_buffer, send_buffer.Length); //ship success out
                }
                Console.WriteLine(Encoding.UTF8.GetString(send_buffer).TrimEnd('\n'));
            }
        }

        /// <summary>
        /// Decides whether a claimed address may be accepted for a connection. A private claim
        /// passes when the real address is any private address, even a different one. A public
        /// claim must equal the real address exactly. A null on either side fails.
        /// </summary>
        bool IsAddressOfConnection(IPAddress claimed, IPAddress actual)
        {
            // Either address being null rejects the claim outright.
            if (claimed == null || actual == null) return false;
            // A private claim can't be checked exactly, so any private source address is accepted.
            if (Utilities.IsIPAddressPrivate(claimed))
                return Utilities.IsIPAddressPrivate(actual);
            // A public claim must be the exact address the connection comes from.
            return claimed.Equals(actual);
        }

        /// <summary>
        /// Tells whether a server entry is already registered, comparing IpEndPoint text under the
        /// lock.
        /// </summary>
        Boolean IsIpExServer_ServerInList(IpExServer_Server server)
        {
            Boolean bexists = false;
            lock (_listsLock)
            {
                foreach (var s in _servers)
                    if (s.IpEndPoint.ToString() == server.IpEndPoint.ToString()) {
                        bexists = true; break; }
            }
            return bexists;
        }

        //~~~Methods~~~
        public int ClientsCount()
        {
            // Each count is read under the lock, so it is a snapshot that may already be out of
            // date on return.
            int _clientCount;
            lock (_listsLock) { _clientCount = _clients.Count; }
            return _clientCount;
        }
        /// <summary>
        /// The same snapshot rule applies to registered servers.
        /// </summary>
        public int ServersCount()
        {
            int _serverCount;
            lock (_listsLock) { _serverCount = _servers.Count; }
            return _serverCount;
        }
        /// <summary>
        /// The same snapshot rule applies to pending connect requests, which fall as the sweep
        /// removes stale ones.
        /// </summary>
        public int ConnectionRequestsCount()
        {
            int _connRequestCount;
            lock (_listsLock) { _connRequestCount = _connRequests.Count; }
            return _connRequestCount;
        }
        /// <summary>
        /// Copies the list under the lock so callers can loop over it without holding the lock
        /// while other threads add or remove clients.
        /// </summary>
        public IServerClient[] GetCopyOfClients()
        {
            TcpServerClient[] _cpyClient;
            lock (_listsLock)
            {
                _cpyClient = new TcpServerClient[_clients.Count];
                _clients.CopyTo(_cpyClient);
            }
            // Array covariance lets the copied TcpServerClient[] be returned as IServerClient[]
            // without another copy.
            IServerClient[] t_cpyClient = _cpyClient;
            return t_cpyClient;
        }
        /// <summary>
        /// Drops the first client whose endpoint text matches and returns true; returns false if
        /// none matches.
        /// </summary>
        public bool DropClient(EndPoint drop)
        {
            foreach (TcpServerClient cpyClient in GetCopyOfClients())
            {
                // Endpoints are compared by their printed text, as everywhere else in this class.
                if (cpyClient.IpEndPoint.ToString() == drop.ToString())
                {
                    cpyClient.Drop();
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Encodes the text as UTF-8; the caller must add the trailing newline that readers need to
        /// end the line.
        /// </summary>
        public void SendToAll(string data)
        {
            var send_buffer = Encoding.UTF8.GetBytes(data);
            SendToAll(send_buffer, send_buffer.Length);
        }
        /// <summary>
        /// Returns how many connected clients took the write without an exception; the whole data
        /// array is written to each.
        /// </summary>
        int SendToAll(byte[] data, int length)
        {
            var sent = 0;
            foreach (TcpServerClient cpyClient in GetCopyOfClients())
            {
                // Clients that report not connected are skipped and not counted.
                if (cpyClient.Connected)
                    if (SendTo(cpyClient.Stream, data, data.Length))
                        sent++;
            }
            return sent;
        }
        /// <summary>
        /// Writes to the first connected client whose endpoint text matches `to`, and returns
        /// whether that write worked.
        /// </summary>
        bool SendTo(EndPoint to, byte[] data, int length)
        {
            var sent = false;
            foreach (TcpServerClient cpyClient in GetCopyOfClients())
            {
                if (cpyClient.Connected)
                    if (!sent)
                        if (cpyClient.IpEndPoint.ToString() == to.ToString())
                            sent = SendTo(cpyClient.Stream, data, length);
                if (sent) break;
            }
            return sent;
        }
        /// <summary>
        /// Any exception from the write gives false, so callers see only success or failure.
        /// </summary>
        bool SendTo(NetworkStream to, byte[] data, int length)
        {
            try
            {
                to.Write(data, 0, length);
                return true;
            }
            catch (Exception) { return false; }
        }
    }
}
