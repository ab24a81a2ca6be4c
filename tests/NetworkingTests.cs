/*
 * Integration tests for the networking layer over loopback: UdpServer with UdpClient, TcpServer
 * with the TCP client, TcpClientV7 against two hand-run listeners acting as its peer, and
 * IpExServer with IpExClient for registration, relay and hole punching. Event handlers run on the
 * libraries' threads, so they write into ConcurrentQueues or Interlocked counters, and the test
 * thread polls these with WaitFor. Ports come from bind-to-zero helpers. Each finally block
 * disconnects clients before stopping servers, so a failing assertion doesn't leave sockets bound.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RalsaRex.Networking;
using Xunit;

namespace RalsaRex.Tests
{
    public class NetworkingTests
    {
        /// <summary>
        /// Polls every 20 ms until the deadline and then checks once more, so a condition that
        /// became true during the last sleep still counts; callers assert the result.
        /// </summary>
        internal static bool WaitFor(Func<bool> cond, int ms = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                if (cond()) return true;
                Thread.Sleep(20);
            }
            return cond();
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick a free port, which is read and released at once; it
        /// is only free at that moment, and the caller binds it again afterwards.
        /// </summary>
        internal static int FreeUdpPort()
        {
            using (var s = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)s.Client.LocalEndPoint).Port;
        }

        internal static int FreeTcpPort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        /// <summary>
        /// Server events carry IServerClientDataAvailableEventArgs and client events
        /// IClientDataAvailableEventArgs; the server type is tried first, and any other argument
        /// type makes the cast throw InvalidCastException.
        /// </summary>
        static string Str(EventArgs e)
        {
            var a = e as IServerClientDataAvailableEventArgs;
            if (a != null) return a.BufferToString();
            return ((IClientDataAvailableEventArgs)e).BufferToString();
        }

        [Fact]
        public void Udp_ClientAndServer_ExchangeCommandsDataPingAndUserInOut()
        {
            var server = new UdpServer();
            var port = FreeUdpPort();
            // Start is expected to return non-null when it binds.
            Assert.NotNull(server.Start(port));
            var client = new RalsaRex.Networking.UdpClient();
            var serverStrings = new ConcurrentQueue<string>();
            var clientStrings = new ConcurrentQueue<string>();
            var serverData = new ConcurrentQueue<int>();
            var clientData = new ConcurrentQueue<int>();
            var serverCommands = new ConcurrentQueue<byte>();
            int ins = 0, outs = 0;
            // Interlocked increments because the handlers run off the test thread.
            server.UserIn += (s, e) => Interlocked.Increment(ref ins);
            server.UserOut += (s, e) => Interlocked.Increment(ref outs);
            server.CommandStringReceived += (s, e) => serverStrings.Enqueue(Str(e));
            server.DataReceived += (s, e) => serverData.Enqueue(((IServerClientDataAvailableEventArgs)e).Length);
            server.CommandReceived += (s, e) => serverCommands.Enqueue(((IServerClientDataAvailableEventArgs)e).Buffer[0]);
            client.CommandStringReceived += (s, e) => clientStrings.Enqueue(Str(e));
            client.DataReceived += (s, e) => clientData.Enqueue(((IClientDataAvailableEventArgs)e).Length);
            try
            {
                Assert.True(client.Connect("127.0.0.1", port));
                Assert.True(WaitFor(() => server.ClientsCount() == 1));
                Assert.Equal(1, ins);
                var ep = server.GetCopyOfClients()[0].GetIpEndPoint();
                // The server knows the client by its endpoint, whose port must equal the client's
                // local socket port.
                Assert.Equal(client.GetLocalIpEndPoint().Port, ((IPEndPoint)ep).Port);

                client.SendCommandString("set protocol rcs");
                Assert.True(WaitFor(() => serverStrings.Contains("set protocol rcs")));
                Assert.True(server.SendCommandStringTo(ep, "radio::frequency::14250000"));
                Assert.True(WaitFor(() => clientStrings.Contains("radio::frequency::14250000")));
                // SendCommandStringToAll returns the number of clients reached, here 1.
                Assert.Equal(1, server.SendCommandStringToAll("post::id::Test"));
                Assert.True(WaitFor(() => clientStrings.Contains("post::id::Test")));

                // Payloads of 40 and 60 bytes differ from the single-byte control datagrams, so
                // their length alone identifies them in the queues.
                client.Send(new byte[40], 40);
                Assert.True(WaitFor(() => serverData.Contains(40)));
                Assert.True(server.SendTo(ep, new byte[60], 60));
                Assert.True(WaitFor(() => clientData.Contains(60)));
                // A one-byte PTT datagram is expected as CommandReceived carrying _PTT, not as
                // data.
                client.Send(Protocol.PTT, 1);
                Assert.True(WaitFor(() => serverCommands.Contains(Protocol._PTT)));
                // the server's heartbeats and the client's 1-byte USERIN/HEARTBEAT are not data
                Assert.DoesNotContain(1, serverData);

                // Waits up to 4 s for a positive round-trip delay; by then traffic has gone both
                // ways, so IsDataFlowing must be true.
                Assert.True(WaitFor(() => client.RoundTripDelay() > TimeSpan.Zero, 4000));
                Assert.True(client.IsDataFlowing());

                // Disconnecting is expected to raise UserOut once and remove the client from the
                // server.
                client.Disconnect();
                Assert.True(WaitFor(() => outs == 1));
                Assert.Equal(0, server.ClientsCount());
                Assert.False(client.IsConnected());

                // The same client connects again and still gets command strings.
                Assert.True(client.Connect("127.0.0.1", port));
                Assert.True(WaitFor(() => server.ClientsCount() == 1));
                Assert.Equal(1, server.SendCommandStringToAll("post::id::Again"));
                Assert.True(WaitFor(() => clientStrings.Contains("post::id::Again")));
            }
            finally
            {
                // The finally block disconnects only a still-connected client, then stops the
                // server.
                if (client.IsConnected()) client.Disconnect();
                server.Stop();
            }
        }

        [Fact]
        public void Udp_DropClient_RemovesUserAndRaisesUserOut()
        {
            var server = new UdpServer();
            var port = FreeUdpPort();
            server.Start(port);
            int outs = 0;
            server.UserOut += (s, e) => Interlocked.Increment(ref outs);
            using (var raw = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                try
                {
                    // A plain socket sending the one-byte USERIN datagram is enough to register a
                    // client, keyed by its sender endpoint.
                    raw.Send(Protocol.USERIN, 1, new IPEndPoint(IPAddress.Loopback, port));
                    Assert.True(WaitFor(() => server.ClientsCount() == 1));
                    var ep = raw.Client.LocalEndPoint;
                    Assert.True(server.HasClient(ep));
                    // DropClient succeeds once and raises UserOut; the second call fails because
                    // the endpoint is no longer known.
                    Assert.True(server.DropClient(ep));
                    Assert.True(WaitFor(() => outs == 1));
                    Assert.False(server.HasClient(ep));
                    Assert.False(server.DropClient(ep));
                }
                finally
                {
                    server.Stop();
                }
            }
        }

        [Fact]
        public void Udp_SilentPeers_AreDroppedAfterHeartbeatTimeout()
        {
            var server = new UdpServer();
            var port = FreeUdpPort();
            server.Start(port);
            int outs = 0;
            server.UserOut += (s, e) => Interlocked.Increment(ref outs);
            // A bare socket that never answers, used as the server the client talks to, so the
            // client hears nothing back.
            var silentServer = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            var client = new RalsaRex.Networking.UdpClient();
            var disconnected = new ManualResetEvent(false);
            client.Disconnected += (s, e) => disconnected.Set();
            using (var raw = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                try
                {
                    // The raw socket registers and then stays silent.
                    raw.Send(Protocol.USERIN, 1, new IPEndPoint(IPAddress.Loopback, port));
                    Assert.True(WaitFor(() => server.ClientsCount() == 1));
                    Assert.True(client.Connect("127.0.0.1", ((IPEndPoint)silentServer.Client.LocalEndPoint).Port));
                    // 18 s leaves room beyond the server's heartbeat timeout for the silent raw
                    // client to be dropped.
                    Assert.True(WaitFor(() => outs == 1, 18000));
                    Assert.Equal(0, server.ClientsCount());
                    // By then the client, which has heard nothing from silentServer, is expected
                    // to have raised Disconnected and closed.
                    Assert.True(disconnected.WaitOne(3000));
                    Assert.False(client.IsConnected());
                    // the client said goodbye with USEROUT before closing
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte last = 0;
                    while (silentServer.Available > 0) last = silentServer.Receive(ref from)[0];
                    Assert.Equal(Protocol._USEROUT, last);
                }
                finally
                {
                    server.Stop();
                    silentServer.Close();
                }
            }
        }

        [Fact]
        public void Tcp_ServerAndClient_ExchangeStringsAndData()
        {
            var server = new TcpServer();
            var port = FreeTcpPort();
            Assert.NotNull(server.Start(port));
            var client = new RalsaRex.Networking.Tcp.TcpClient();
            var serverStrings = new ConcurrentQueue<string>();
            var clientStrings = new ConcurrentQueue<string>();
            var serverData = new ConcurrentQueue<int>();
            int ins = 0, outs = 0;
            server.UserIn += (s, e) => Interlocked.Increment(ref ins);
            server.UserOut += (s, e) => Interlocked.Increment(ref outs);
            server.CommandStringReceived += (s, e) => serverStrings.Enqueue(Str(e));
            server.DataReceived += (s, e) => serverData.Enqueue(((IServerClientDataAvailableEventArgs)e).Length);
            client.CommandStringReceived += (s, e) => clientStrings.Enqueue(Str(e));
            try
            {
                Assert.True(client.Connect("127.0.0.1", port));
                // The test waits for UserIn before reading the client list, so GetCopyOfClients
                // has one entry.
                Assert.True(WaitFor(() => ins == 1));
                var ep = server.GetCopyOfClients()[0].GetIpEndPoint();
                Assert.True(server.HasClient(ep));

                client.SendCommandString("get id");
                Assert.True(WaitFor(() => serverStrings.Contains("get id")));
                Assert.True(server.SendCommandStringTo(ep, "post::id::Test"));
                Assert.True(WaitFor(() => clientStrings.Contains("post::id::Test")));
                Assert.Equal(1, server.SendCommandStringToAll("post::version::1"));
                Assert.True(WaitFor(() => clientStrings.Contains("post::version::1")));

                client.Send(new byte[100], 100);
                Assert.True(WaitFor(() => serverData.Contains(100)));

                Assert.True(WaitFor(() => client.RoundTripDelay() > TimeSpan.Zero, 4000));

                // USEROUT is written asynchronously just before the socket closes; when it is lost
                // the server notices the silence after its 15 s heartbeat timeout instead
                client.Disconnect();
                Assert.True(WaitFor(() => outs == 1, 17000));
                Assert.Equal(0, server.ClientsCount());
            }
            finally
            {
                // On the normal path this is a second Disconnect, which the test expects not to
                // throw.
                client.Disconnect();
                server.Stop();
            }
        }

        /// <summary>
        /// Reads byte by byte up to a newline or end of stream and excludes the newline; bytes are
        /// cast to char, so only single-byte text survives, and a carriage return is kept.
        /// </summary>
        static string ReadLine(Stream s)
        {
            var sb = new StringBuilder();
            int b;
            while ((b = s.ReadByte()) >= 0 && b != '\n') sb.Append((char)b);
            return sb.ToString();
        }

        /// <summary>
        /// Loops because Read may return fewer bytes than asked; a closed stream throws
        /// EndOfStreamException, and with ReceiveTimeout set a stalled read throws instead of
        /// hanging.
        /// </summary>
        static byte[] ReadExactly(Stream s, int n)
        {
            var buf = new byte[n];
            int got = 0;
            while (got < n)
            {
                int r = s.Read(buf, got, n - got);
                if (r <= 0) throw new EndOfStreamException();
                got += r;
            }
            return buf;
        }

        /// <summary>
        /// Builds the audio-port frame the test uses: a 10-byte header with the payload length in
        /// machine byte order at 0–3, the type at byte 4 and zero in bytes 5–9, followed by payload
        /// bytes 1, 2, 3… For length 40 the packet is 50 bytes and the payload starts with 1.
        /// </summary>
        static byte[] AudioPacket(int length, byte type)
        {
            var p = new byte[length + 10];
            Array.Copy(BitConverter.GetBytes(length), p, 4);
            p[4] = type;
            for (int i = 0; i < length; i++) p[10 + i] = (byte)(i + 1);
            return p;
        }

        [Fact]
        public void TcpClientV7_SpeaksLineAndAudioPorts()
        {
            var lines = new TcpListener(IPAddress.Loopback, 0);
            var audio = new TcpListener(IPAddress.Loopback, 0);
            lines.Start();
            audio.Start();
            // The audio port is given at construction and the line port in Connect; two listeners
            // stand in for the remote side.
            var client = new TcpClientV7(((IPEndPoint)audio.LocalEndpoint).Port);
            var strings = new ConcurrentQueue<string>();
            var data = new ConcurrentQueue<byte[]>();
            var commands = new ConcurrentQueue<byte>();
            client.CommandStringReceived += (s, e) => strings.Enqueue(Str(e));
            client.DataReceived += (s, e) => data.Enqueue(((IClientDataAvailableEventArgs)e).Buffer);
            client.CommandReceived += (s, e) => commands.Enqueue(((IClientDataAvailableEventArgs)e).Buffer[0]);
            try
            {
                // Connect runs on its own thread while the test thread accepts both connections;
                // Join then bounds it to 5 s.
                var connect = new Thread(() => client.Connect("127.0.0.1", ((IPEndPoint)lines.LocalEndpoint).Port)) { IsBackground = true };
                connect.Start();
                using (var ctl = lines.AcceptTcpClient())
                using (var aud = audio.AcceptTcpClient())
                {
                    // Five-second receive timeouts make the helper reads fail instead of blocking
                    // forever.
                    ctl.ReceiveTimeout = aud.ReceiveTimeout = 5000;
                    var cs = ctl.GetStream();
                    var aus = aud.GetStream();
                    Assert.True(connect.Join(5000));
                    Assert.True(client.IsConnected());
                    // On connecting, the client first sends "get id" on the line port.
                    Assert.Equal("get id", ReadLine(cs));

                    var post = Encoding.UTF8.GetBytes("post::id::Test\n");
                    cs.Write(post, 0, post.Length);
                    Assert.True(WaitFor(() => strings.Contains("post::id::Test")));

                    // Command strings are rewritten before they are sent: a frequency becomes
                    // post::frequency::, request-state becomes "set protocol rcs", and raw becomes
                    // the terminal prefix asserted below.
                    client.SendCommandString("radio::frequency::7100000");
                    Assert.Equal("post::frequency::7100000", ReadLine(cs));
                    client.SendCommandString("radio::request-state");
                    Assert.Equal("set protocol rcs", ReadLine(cs));
                    client.SendCommandString("radio::raw::FA;");
                    Assert.Equal("k3term::FA;", ReadLine(cs));

                    // Login goes out unchanged on the line port and also yields a 64-byte packet
                    // on the audio port; the int at offset 4, 10, is the length of the text that
                    // follows: the user name lowercased and the password, joined by a comma.
                    client.SendCommandString("login Bob secret");
                    Assert.Equal("login Bob secret", ReadLine(cs));
                    var sid = ReadExactly(aus, 64);
                    Assert.Equal(54, BitConverter.ToInt32(sid, 0));
                    Assert.Equal(10, BitConverter.ToInt32(sid, 4));
                    Assert.Equal("bob,secret", Encoding.ASCII.GetString(sid, 8, 10));

                    var frame = new byte[40];
                    frame[0] = 9;
                    // An outgoing 40-byte frame should arrive as an audio packet with length 40
                    // and type byte 2; other packets are read by their header length and skipped.
                    client.Send(frame, frame.Length);
                    byte[] head;
                    do
                    {
                        head = ReadExactly(aus, 10);
                        ReadExactly(aus, BitConverter.ToInt32(head, 0));
                    } while (BitConverter.ToInt32(head, 0) != 40); // skip "IMA" keep-alives
                    Assert.Equal(2, head[4]);

                    // An incoming type-2 packet with a 40-byte payload is raised as DataReceived
                    // with only the payload, so its first byte is 1.
                    var pkt = AudioPacket(40, 2);
                    aus.Write(pkt, 0, pkt.Length);
                    Assert.True(WaitFor(() => data.Count == 1));
                    byte[] got;
                    data.TryPeek(out got);
                    Assert.Equal(40, got.Length);
                    Assert.Equal(1, got[0]);

                    // One-byte payloads are commands rather than audio: type 2 maps to _PTT and
                    // type 1 to _PTT_OFF.
                    var ptt = AudioPacket(1, 2);
                    aus.Write(ptt, 0, ptt.Length);
                    Assert.True(WaitFor(() => commands.Contains(Protocol._PTT)));
                    var pttOff = AudioPacket(1, 1);
                    aus.Write(pttOff, 0, pttOff.Length);
                    Assert.True(WaitFor(() => commands.Contains(Protocol._PTT_OFF)));

                    client.Disconnect();
                    Assert.True(WaitFor(() => !client.IsConnected()));
                }
            }
            finally
            {
                client.Disconnect();
                lines.Stop();
                audio.Stop();
            }
        }

        /// <summary>
        /// The IpEx server is reached on TCP port p and UDP port p + 1 in the test below, so a free
        /// TCP port is accepted only if binding UDP p + 1 succeeds; after 50 failures it throws.
        /// </summary>
        static int FreeIpExPort()
        {
            for (int i = 0; i < 50; i++)
            {
                var p = FreeTcpPort();
                try
                {
                    using (new System.Net.Sockets.UdpClient(p + 1)) return p;
                }
                catch (SocketException)
                {
                }
            }
            throw new InvalidOperationException("no free port pair");
        }

        [Fact]
        public void IpEx_RegistrationAndRelay_CarryUdpSessionToStation()
        {
            // A loopback public address keeps every endpoint the server hands out on this machine.
            var ipex = new IpExServer { PublicIPAddress = IPAddress.Loopback };
            var port = FreeIpExPort();
            Assert.NotNull(ipex.Start(port));
            var stationPort = FreeUdpPort();
            var station = new IpExClient();
            var user = new IpExClient();
            string stationSid = null, userSid = null;
            // ClientProxyRequest delivers the session id as the sender object; station and user
            // must receive the same one.
            station.ClientProxyRequest += (s, e) => stationSid = (string)s;
            user.ClientProxyRequest += (s, e) => userSid = (string)s;
            var udpServer = new UdpServer();
            udpServer.Start(FreeUdpPort());
            var serverStrings = new ConcurrentQueue<string>();
            udpServer.CommandStringReceived += (s, e) => serverStrings.Enqueue(Str(e));
            var relayStation = new RalsaRex.Networking.UdpClient(true);
            var relayUser = new RalsaRex.Networking.UdpClient();
            var userStrings = new ConcurrentQueue<string>();
            relayUser.CommandStringReceived += (s, e) => userStrings.Enqueue(Str(e));
            try
            {
                Assert.True(station.Connect("127.0.0.1", port));
                // The station registers under stationPort only as a lookup key; nothing is bound
                // to it.
                station.RegisterServer(stationPort);
                Assert.True(WaitFor(() => ipex.ServersCount() == 1));

                Assert.True(user.Connect("127.0.0.1", port));
                // The user asks for the station at loopback:stationPort, which pairs the two and
                // leaves two IpEx clients connected.
                user.RelayRequest(new IPEndPoint(IPAddress.Loopback, stationPort), new IPEndPoint(IPAddress.Loopback, 0));
                Assert.True(WaitFor(() => stationSid != null && userSid != null));
                Assert.Equal(stationSid, userSid);
                Assert.Equal(2, ipex.ClientsCount());

                // Each relay socket connects to UDP port + 1 and names its role and the sid in a
                // command string.
                Assert.True(relayStation.Connect("127.0.0.1", port + 1));
                relayStation.SendCommandString("sid,server," + stationSid);
                Assert.True(relayUser.Connect("127.0.0.1", port + 1));
                relayUser.SendCommandString("sid,client," + userSid);
                // The station-side relay socket is handed to udpServer by ref and then counts as
                // its only client.
                Assert.True(udpServer.InjectUdpProxyClient(ref relayStation));
                Assert.Equal(1, udpServer.ClientsCount());

                // datagrams sent before both sides named the sid are not relayed
                Assert.True(WaitFor(() =>
                {
                    // Resends every 100 ms until one copy reaches the server.
                    relayUser.SendCommandString("set protocol rcs");
                    Thread.Sleep(100);
                    return serverStrings.Contains("set protocol rcs");
                }));
                // The reverse direction must also pass through the relay to the user.
                Assert.Equal(1, udpServer.SendCommandStringToAll("radio::state-posted"));
                Assert.True(WaitFor(() => userStrings.Contains("radio::state-posted")));
                Assert.True(WaitFor(() => relayUser.RoundTripDelay() > TimeSpan.Zero, 4000));
            }
            finally
            {
                relayUser.Disconnect();
                relayStation.Disconnect();
                station.Disconnect();
                user.Disconnect();
                udpServer.Stop();
                ipex.Stop();
            }
        }

        [Fact]
        public void IpEx_HolePunchRequest_ReachesRegisteredStationOnly()
        {
            var ipex = new IpExServer { PublicIPAddress = IPAddress.Loopback };
            var port = FreeIpExPort();
            Assert.NotNull(ipex.Start(port));
            var station = new IpExClient();
            var user = new IpExClient();
            var stranger = new IpExClient();
            string punch = null;
            bool go = false, notFound = false;
            // The station receives the user's stated endpoint as the sender and answers with
            // ServerClientConnectRequestPunched; the test expects the user's ClientConnectRequest
            // to follow.
            station.ServerClientConnectRequest += (s, e) => { punch = (string)s; station.ServerClientConnectRequestPunched(s); };
            user.ClientConnectRequest += (s, e) => go = true;
            stranger.ServerNotFound += (s, e) => notFound = true;
            try
            {
                Assert.True(station.Connect("127.0.0.1", port));
                station.RegisterServer(4525);
                Assert.True(WaitFor(() => ipex.ServersCount() == 1));

                Assert.True(user.Connect("127.0.0.1", port));
                user.HolePunchRequest(new IPEndPoint(IPAddress.Loopback, 4525), new IPEndPoint(IPAddress.Loopback, 5000));
                Assert.True(WaitFor(() => go));
                // The endpoint reaches the station as host:port text, the loopback address with
                // port 5000.
                Assert.Equal("127.0.0.1:5000", punch);
                Assert.Equal(1, ipex.ConnectionRequestsCount());

                Assert.True(stranger.Connect("127.0.0.1", port));
                // Port 4526 was never registered, so the stranger is expected to get
                // ServerNotFound.
                stranger.HolePunchRequest(new IPEndPoint(IPAddress.Loopback, 4526), new IPEndPoint(IPAddress.Loopback, 5001));
                Assert.True(WaitFor(() => notFound));
            }
            finally
            {
                station.Disconnect();
                user.Disconnect();
                stranger.Disconnect();
                ipex.Stop();
            }
        }
    }
}
