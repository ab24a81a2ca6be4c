/*
 * Checks the SCF network clients end to end over loopback UDP. StationLink starts a UdpServer on a
 * free port and connects one UdpClient. The test posts protocol lines such as
 * radio::frequency::7000000 from the server, and each client turns them into its state object. Set
 * calls made on a client go back to the server, where Next pops each command string from a queue
 * and Expect checks its text and how RadioServerProtocol classifies it; the last test checks that
 * classification without a network.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using RalsaRex.Networking;
using RalsaRex.RCF;
using RalsaRex.SCF;
using Xunit;
using P = RalsaRex.SCF.RadioServerProtocol;

namespace RalsaRex.Tests
{
    /// <summary>
    /// A station UdpServer and a connected UdpClient on 127.0.0.1, as the client program joins them.
    /// </summary>
    internal sealed class StationLink : IDisposable
    {
        public readonly UdpServer Server = new UdpServer();
        public readonly RalsaRex.Networking.UdpClient Client = new RalsaRex.Networking.UdpClient();
        /// <summary>
        /// Filled by the server's receive handler and drained by Next on the test thread, hence a
        /// concurrent queue.
        /// </summary>
        public readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();
        EndPoint _ep;

        /// <summary>
        /// The receive handler is attached before the client connects, and the wait for exactly one
        /// client means that the endpoint taken from the server's client list is this client's,
        /// which Post uses for every line.
        /// </summary>
        public StationLink()
        {
            var port = NetworkingTests.FreeUdpPort();
            Server.Start(port);
            Server.CommandStringReceived += (s, e) => Received.Enqueue(((IServerClientDataAvailableEventArgs)e).BufferToString());
            Client.Connect("127.0.0.1", port);
            Assert.True(NetworkingTests.WaitFor(() => Server.ClientsCount() == 1));
            _ep = Server.GetCopyOfClients()[0].GetIpEndPoint();
        }

        /// <summary>
        /// Each line goes out as its own command string, in order.
        /// </summary>
        public void Post(params string[] lines)
        {
            foreach (var l in lines) Server.SendCommandStringTo(_ep, l);
        }

        /// <summary>The next command string the server read, or null after the wait.</summary>
        public string Next()
        {
            string s = null;
            NetworkingTests.WaitFor(() => Received.TryDequeue(out s));
            return s;
        }

        public void Dispose()
        {
            Client.Disconnect();
            Server.Stop();
        }
    }

    public class ScfTests
    {
        /// <summary>
        /// Checks that the next command is exactly cmd, then how the protocol classifies that same
        /// text.
        /// </summary>
        static void Expect(StationLink link, string cmd, P.CommandType type, P.CommandAction action)
        {
            Assert.Equal(cmd, link.Next());
            Assert.Equal(type, P.GetType(cmd));
            Assert.Equal(action, P.GetAction(cmd));
        }

        [Fact]
        public void RadioClient_ServerLinesBecomeRadioState_AndSetCallsBecomeCommands()
        {
            using (var link = new StationLink())
            {
                var state = new RadioState();
                var radio = new RadioClient(link.Client, state);
                var info = new ServerInfoClient(link.Client);
                var raw = new ConcurrentQueue<string>();
                state.RawData += (s, e) => raw.Enqueue((string)s);
                // Switching to the rcs protocol is itself a command, and it is the first one the
                // server sees.
                info.SetProtocolRCS();
                Expect(link, "set protocol rcs", P.CommandType.allow, P.CommandAction.protocol);

                // The lines arrive in order and radio::state-posted comes last, so once the state
                // is ready every earlier line has been applied; post::frequency is expected to set
                // frequency A.
                link.Post("radio::radio::Dummy", "radio::driver::Dummy Driver (0.3)", "post::frequency::14250000",
                          "radio::frequencyB::7000000", "radio::button::TX::0", "radio::list::Mode::USB,LSB,CW",
                          "radio::dropdown::Mode::USB", "radio::meter::Power::5,100,0 W", "radio::slider::AF::15,100,0",
                          "radio::dropdown::CW Method::Raw", "k3remote::FA00014250000;", "radio::state-posted");
                Assert.True(NetworkingTests.WaitFor(() => state.IsStateReady()));
                Assert.True(radio.IsConnected());
                Assert.Equal("Dummy", radio.GetName());
                // The driver line is split into the name before the parentheses and the version
                // inside them.
                Assert.Equal("Dummy Driver", radio.GetFullName());
                Assert.Equal("0.3", radio.GetVersion());
                Assert.Equal("14250000", state.GetFrequencyA());
                Assert.Equal("7000000", state.GetFrequencyB());
                Assert.Equal("USB,LSB,CW", state.GetList("Mode"));
                Assert.Equal("USB", state.GetDropdown("Mode"));
                Assert.Equal("5,100,0 W", state.GetMeter("Power"));
                Assert.Equal("15,100,0", state.GetSlider("AF"));
                Assert.Equal("TX", state.GetTXButton());
                // Raw CW support is expected to follow from the CW Method dropdown being Raw.
                Assert.True(radio.SupportsRawCW());
                // The k3remote line reaches RawData as its payload only, without the prefix.
                Assert.Contains("FA00014250000;", raw);

                // Each set call is checked against the next command; frequency B goes out under
                // the lower-case key frequencyb.
                radio.SetFrequencyA("7100000");
                Expect(link, "radio::frequency::7100000", P.CommandType.write, P.CommandAction.setfreq);
                radio.SetFrequencyB("7050000");
                Expect(link, "radio::frequencyb::7050000", P.CommandType.write, P.CommandAction.setfreqb);
                radio.SetBand("40");
                Expect(link, "radio::band::40", P.CommandType.write, P.CommandAction.setband);
                radio.SetButton(state.GetTXButton(), "1");
                Expect(link, "radio::button::TX::1", P.CommandType.write, P.CommandAction.setbutn);
                radio.SetDropdown("Mode", "CW");
                Expect(link, "radio::dropdown::Mode::CW", P.CommandType.write, P.CommandAction.setdpdw);
                radio.SetSlider("AF", "20");
                Expect(link, "radio::slider::AF::20", P.CommandType.write, P.CommandAction.setsldr);
                radio.SetMessage("CW", "CQ TEST");
                Expect(link, "radio::message::CW::CQ TEST", P.CommandType.write, P.CommandAction.setmsg);
                radio.SetMemory(new RadioState.Memory { freq = "7100000", mode = "CW" });
                // Memory fields are joined with ::, with unset ones left empty, so freq is the
                // first field, mode the third and the rest are blank.
                Expect(link, "radio::memory::7100000::::CW::::::::::::::", P.CommandType.write, P.CommandAction.setmem);
                radio.SendRawCW("-.-.");
                Expect(link, "cw::-.-.", P.CommandType.tx, P.CommandAction.cwelement);
                // The key duration is rounded to a whole number, so 12.6 becomes 13.
                radio.SendRawKEY(true, 12.6);
                Expect(link, "keyon::13", P.CommandType.tx, P.CommandAction.keyon);
                radio.SendRawKEY(false, 40);
                Expect(link, "keyoff::40", P.CommandType.tx, P.CommandAction.keyoff);
                radio.SendRaw("FA;");
                // Raw text counts as a read with no known action, unlike the set commands, which
                // are writes.
                Expect(link, "radio::raw::FA;", P.CommandType.read, P.CommandAction.unknown);
                radio.RequestRadioState();
                Assert.Equal("radio::request-state", link.Next());

                // After Disconnect the radio line is expected to be ignored while the info client
                // still handles posts, so post::id::after marks that both lines were processed,
                // and frequency A keeps its old value.
                radio.Disconnect();
                link.Post("radio::frequency::1000000", "post::id::after");
                Assert.True(NetworkingTests.WaitFor(() => info.Id == "after"));
                Assert.Equal("14250000", state.GetFrequencyA());
            }
        }

        [Fact]
        public void ServerInfoClient_ReadsServerPostsAndRequestsMemories()
        {
            using (var link = new StationLink())
            {
                var info = new ServerInfoClient(link.Client);
                string inUse = null, mem = null, closed = null;
                info.ServerInUse += (s, e) => inUse = (string)s;
                info.ServerClosed += (s, e) => closed = (string)s;
                info.ServerMem += (s, e) => mem = (string)s;
                Assert.True(info.IsNewServer());
                // Posts fill properties whose names differ from the keys, heartbeat filling Uptime
                // and lasttuner filling LastUser; mem comes last, so waiting on it covers all the
                // earlier lines.
                link.Post("post::id::Station1", "post::version::1.0", "post::heartbeat::3600", "post::time::12:00",
                          "post::alpha::Hello", "post::lasttuner::K1ABC", "post::radio-in-use::K1ABC",
                          "post::radio-closed::", "mem::7100000::CW");
                Assert.True(NetworkingTests.WaitFor(() => mem != null));
                Assert.Equal("Station1", info.Id);
                Assert.Equal("1.0", info.Version);
                Assert.Equal("3600", info.Uptime);
                Assert.Equal("12:00", info.Time);
                Assert.Equal("Hello", info.AlphaText);
                Assert.Equal("K1ABC", info.LastUser);
                Assert.Equal("K1ABC", inUse);
                // An empty radio-closed value reaches the handler as an empty string, not null.
                Assert.Equal("", closed);
                // The mem event gets everything after mem::, separators included.
                Assert.Equal("7100000::CW", mem);
                info.RequestMemories();
                Expect(link, "get memories 0 200", P.CommandType.allow, P.CommandAction.memories);
            }
        }

        [Fact]
        public void RotatorClient_FollowsServerAndSendsBearingAndButtons()
        {
            using (var link = new StationLink())
            {
                var state = new RotatorState();
                var rot = new RotatorClient(link.Client, state);
                link.Post("rotator::name::Rot1", "rotator::enabled", "rotator::bearing::90", "rotator::elevation::10",
                          "rotator::button::Park::1", "chat::server::12:00::hi");
                Assert.True(NetworkingTests.WaitFor(() => state.IsStateReady()));
                Assert.True(rot.RotatorEnabled);
                Assert.Equal("Rot1", state.GetName());
                Assert.Equal(90, state.GetBearing());
                Assert.Equal(10, state.GetElevation());
                Assert.Equal("1", state.GetButton("Park"));

                // Setting a bearing sends the bearing and then a start command; elevation does the
                // same, but its command has no known action.
                rot.SetBearing("180");
                Expect(link, "rotator::bearing::180", P.CommandType.tx, P.CommandAction.setrotbearing);
                Expect(link, "rotator::start", P.CommandType.tx, P.CommandAction.setrotstart);
                rot.SetElevation("30");
                Expect(link, "rotator::elevation::30", P.CommandType.tx, P.CommandAction.unknown);
                Expect(link, "rotator::start", P.CommandType.tx, P.CommandAction.setrotstart);
                rot.SetButton("Stop", "1");
                // The Stop button becomes the bare rotator::stop command rather than a button
                // line.
                Expect(link, "rotator::stop", P.CommandType.tx, P.CommandAction.setrotstop);
                rot.Disconnect();
            }
        }

        [Fact]
        public void RotatorClient_WithoutServerReports_PollsBearingUntilTargetReached()
        {
            using (var link = new StationLink())
            {
                var state = new RotatorState();
                var rot = new RotatorClient(link.Client, state);
                int stopped = 0;
                state.Stopped += (s, e) => stopped++;
                // With no movement reports from the server, the client marks the rotator as moving
                // itself and judges from the bearings it receives when the target is reached.
                rot.SetBearing("180");
                Assert.True(state.IsMoving());
                link.Post("rotator::bearing::120");
                NetworkingTests.WaitFor(() => state.GetBearing() == 120);
                // At 120 the rotator is still 60 degrees short of 180; the pause gives the client
                // time to act, yet no stop may follow.
                System.Threading.Thread.Sleep(1300);
                Assert.Equal(0, stopped);
                // 175 is expected to count as reached, giving exactly one Stopped.
                link.Post("rotator::bearing::175");
                Assert.True(NetworkingTests.WaitFor(() => stopped == 1, 3000));
                Assert.False(state.IsMoving());

                // once the server reports movement itself, its report is trusted
                link.Post("rotator::started");
                Assert.True(NetworkingTests.WaitFor(() => state.IsMoving()));
                link.Post("rotator::stopped");
                Assert.True(NetworkingTests.WaitFor(() => stopped == 2));
                rot.Disconnect();
            }
        }

        [Fact]
        public void RelayClient_ListsButtonsAndSendsSwitchCommands()
        {
            using (var link = new StationLink())
            {
                var state = new RelayState();
                var relay = new RelayClient(link.Client, state);
                // Ant1 is listed but never set, and is expected to read 0.
                link.Post("switch::name::Sw", "switch::enabled", "switch::buttons::Ant1,Ant2", "switch::button::Ant2::1",
                          "radio::state-posted");
                Assert.True(NetworkingTests.WaitFor(() => state.IsStateReady()));
                Assert.True(relay.RelayEnabled);
                Assert.Equal("Sw", state.GetName());
                Assert.Equal("0", state.GetButton("Ant1"));
                Assert.Equal("1", state.GetButton("Ant2"));
                relay.SetButton("Ant1", "1");
                Expect(link, "switch::button::Ant1::1", P.CommandType.tx, P.CommandAction.setswitchbutton);
                relay.Disconnect();
            }
        }

        [Fact]
        public void AmpClient_MapsSlidersToMetersAndFaults_AndSendsCommands()
        {
            using (var link = new StationLink())
            {
                var state = new AmpState();
                var amp = new AmpClient(link.Client, state);
                // PowerOut, which has a range, is expected to appear only as a meter, with the
                // slider value 125 shown as 12.5 against that range, while Drive stays a slider;
                // the Fault message fills GetFault.
                link.Post("amp::name::Amp1", "amp::enabled", "amp::buttons::Operate,Tune", "amp::button::Operate::1",
                          "amp::list::Band::160,80,40", "amp::dropdown::Band::40", "amp::range::PowerOut::x,0,1000",
                          "amp::slider::PowerOut::125", "amp::slider::Drive::30", "amp::message::Fault::SWR high",
                          "amp::status::Temp::ok", "amp::frequency::7100", "chat::server::12:00::hi");
                Assert.True(NetworkingTests.WaitFor(() => state.IsStateReady()));
                Assert.True(amp.AmpEnabled);
                Assert.Equal("1", state.GetButton("Operate"));
                Assert.Equal("0", state.GetButton("Tune"));
                Assert.Equal("160,80,40", state.GetDropdownList("Band"));
                Assert.Equal("40", state.GetDropdown("Band"));
                Assert.Equal("12.5,0,1000", state.GetMeter("PowerOut"));
                Assert.Null(state.GetSlider("PowerOut"));
                Assert.Equal("30", state.GetSlider("Drive"));
                Assert.Equal("SWR high", state.GetFault());
                Assert.Equal("ok", state.GetStatus("Temp"));

                amp.SetButton("Tune", "1");
                Expect(link, "amp::button::Tune::1", P.CommandType.tx, P.CommandAction.setampbutton);
                amp.SetDropdown("Band", "80");
                Expect(link, "amp::dropdown::Band::80", P.CommandType.tx, P.CommandAction.setampdropdown);
                amp.SetSlider("Drive", "50");
                Expect(link, "amp::slider::Drive::50", P.CommandType.tx, P.CommandAction.setampslider);
                amp.Disconnect();
            }
        }

        [Fact]
        public void Devices_BecomeReadyOnlyAfterTheServerNamedThem()
        {
            using (var link = new StationLink())
            {
                var amp = new AmpState();
                var rot = new RotatorState();
                var relay = new RelayState();
                var radio = new RadioState();
                // No references are kept; each client is expected to feed its own state from the
                // shared link.
                new AmpClient(link.Client, amp);
                new RotatorClient(link.Client, rot);
                new RelayClient(link.Client, relay);
                new RadioClient(link.Client, radio);
                // radio::state-posted readies only the radio state: the others stay not ready
                // until a line names their device, and the radio has no TX button because no
                // button line came.
                link.Post("radio::state-posted");
                Assert.True(NetworkingTests.WaitFor(() => radio.IsStateReady()));
                Assert.Null(radio.GetTXButton());
                Assert.False(amp.IsStateReady() || rot.IsStateReady() || relay.IsStateReady());
                link.Post("amp::name::A", "rotator::name::R", "switch::name::S", "chat::server::12:00::hi");
                Assert.True(NetworkingTests.WaitFor(() => amp.IsStateReady() && rot.IsStateReady() && relay.IsStateReady()));
            }
        }

        [Fact]
        public void RadioServerProtocol_ClassifiesLoginChatAndAdminCommands()
        {
            // Login is allowed and plain chat is a read, while slash commands in chat are
            // classified by their name, /tune as tx and /approvetx as admin; a Monitor TX dropdown
            // counts as admin too.
            Assert.Equal(P.CommandAction.setlogin, P.GetAction("login k1abc 0123"));
            Assert.Equal(P.CommandType.allow, P.GetType("login k1abc 0123"));
            Assert.Equal(P.CommandAction.chat, P.GetAction("post::chat::hello"));
            Assert.Equal(P.CommandType.read, P.GetType("post::chat::hello"));
            Assert.Equal(P.CommandAction.tune, P.GetAction("post::chat::/tune"));
            Assert.Equal(P.CommandType.tx, P.GetType("post::chat::/tune"));
            Assert.Equal(P.CommandAction.approve_tx, P.GetAction("post::chat::/approvetx k1abc"));
            Assert.Equal(P.CommandType.admin, P.GetType("post::chat::/approvetx k1abc"));
            Assert.Equal(P.CommandAction.clearmem, P.GetAction("post::chat::/clearmem"));
            Assert.Equal(P.CommandType.admin, P.GetType("radio::dropdown::Monitor TX::On"));
            // A trailing CR LF is tolerated, an HTTP request line is recognised, and a leading
            // space makes a login unknown.
            Assert.Equal(P.CommandAction.heartbeat, P.GetAction("post::heartbeat::123\r\n"));
            Assert.Equal(P.CommandAction.http, P.GetAction("GET / HTTP/1.1"));
            Assert.Equal(P.CommandAction.k3termcmd, P.GetAction("k3term::FA;"));
            Assert.Equal(P.CommandAction.unknown, P.GetAction(" login k1abc x"));
            // GetKey and GetValue split at ::, and a missing value, or a field index past the end,
            // gives an empty string.
            Assert.Equal("Mode", P.GetKey("Mode::CW"));
            Assert.Equal("CW", P.GetValue("Mode::CW"));
            Assert.Equal("", P.GetValue("Mode"));
            Assert.Equal("", P.GetValue(5, "a::b"));
        }
    }
}
