using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using RalsaRex.Networking;
using RCForbClient;
using Xunit;

namespace RalsaRex.Tests
{
    public class ClientTests : IDisposable
    {
        // The user data folder (Remotes.db, layouts) goes to a fresh folder for each test.
        readonly string oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so every instance gets a distinct
        /// folder name. The folder is only named here, not created.
        /// </summary>
        readonly string dataHome = Path.Combine(Path.GetTempPath(), "rcforb-tests-" + Guid.NewGuid().ToString("N"));

        public ClientTests()
        {
            // xUnit creates a new instance of the class for every test, so each test sets its own
            // folder before its body runs. The variable is process-wide, so it is visible to all
            // code in the test process.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
            // Errors are swallowed because the folder may never have been created or may still
            // hold open files. A failed cleanup must not fail the test.
            try { Directory.Delete(dataHome, true); } catch (Exception) { }
        }

        /// <summary>
        /// Resolved by name from the assembly that holds Form1. If the lookup returned null, every
        /// ParseArgs call would throw NullReferenceException.
        /// </summary>
        static readonly Type ProgramType = typeof(Form1).Assembly.GetType("RCForbClient.Program");

        /// <summary>
        /// Clears the two static properties that processArgs sets, invokes the private static
        /// processArgs, and returns the connection it stored. Without the reset, static state from
        /// an earlier test would leak into this one. A null result means no start-up link was
        /// recognised.
        /// </summary>
        static RemoteConnection ParseArgs(params string[] args)
        {
            ProgramType.GetProperty("ConnectToRemoteOnStartup").SetValue(null, null);
            ProgramType.GetProperty("RunCleanWipeOnExit").SetValue(null, false);
            // The array is wrapped in an object[] so reflection passes it as the single string[]
            // parameter instead of spreading it into separate arguments.
            ProgramType.GetMethod("processArgs", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
            return (RemoteConnection)ProgramType.GetProperty("ConnectToRemoteOnStartup").GetValue(null);
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused loopback port. The socket closes when the
        /// using block ends, so the returned port is free but unbound, and something else could
        /// take it before the test does.
        /// </summary>
        static int FreePort(SocketType type)
        {
            // The protocol must match the socket type: Dgram pairs with Udp and Stream pairs with
            // Tcp.
            using (Socket s = new Socket(AddressFamily.InterNetwork, type, type == SocketType.Dgram ? ProtocolType.Udp : ProtocolType.Tcp))
            {
                s.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                return ((IPEndPoint)s.LocalEndPoint).Port;
            }
        }

        // A start-up link names the station to connect to.
        [Fact]
        public void StartupLinkWithHostPortsAndCallsign()
        {
            // These asserts require the first port to become Port and the second to become
            // VoipPort, the last path segment to become RemoteName, and a link with two ports to
            // select V7_Speex.
            RemoteConnection r = ParseArgs("rcforb://station.example:4530,4524/x/W1AW");
            Assert.Equal("station.example", r.Domain);
            Assert.Equal(4530, r.Port);
            Assert.Equal(4524, r.VoipPort);
            Assert.Equal(ConnectionManager.ServerType.V7_Speex, r.Type);
            Assert.Equal("W1AW", r.RemoteName);
        }

        /// <summary>
        /// Each row is one link form. A port followed by a slash is kept. A non-numeric port falls
        /// back to 4525. A bare number becomes OrbId with no Domain. A percent- and entity-escaped
        /// text is decoded into RemoteName. Every row has a single port and expects V10_Opus.
        /// </summary>
        [Theory]
        [InlineData("rcforb://10.0.0.5:4600/", "10.0.0.5", 4600, null, null)]
        [InlineData("rcforb://10.0.0.5:abc", "10.0.0.5", 4525, null, null)]
        [InlineData("rcforb://1234", null, 4525, "1234", null)]
        [InlineData("rcforb://My%20Station%20&amp;%20Co", null, 4525, null, "My Station & Co")]
        public void StartupLinkForms(string arg, string domain, int port, string orbId, string name)
        {
            RemoteConnection r = ParseArgs(arg);
            Assert.Equal(domain, r.Domain);
            Assert.Equal(port, r.Port);
            Assert.Equal(ConnectionManager.ServerType.V10_Opus, r.Type);
            // OrbId is checked only for the row that supplies one.
            if (orbId != null)
                Assert.Equal(orbId, r.OrbId);
            // When name is null this compares null with null and passes, so RemoteName is only
            // checked on rows that give a name.
            Assert.Equal(name, name == null ? null : r.RemoteName);
        }

        [Fact]
        public void PerformCleanUpWipesUserDataAndRegistry()
        {
            // PerformCleanUp is not a link, so no connection is stored, but the wipe flag must
            // still be set.
            Assert.Null(ParseArgs("PerformCleanUp"));
            Assert.True((bool)ProgramType.GetProperty("RunCleanWipeOnExit").GetValue(null));

            // The file is written under the test's own data path, so the wipe only removes
            // throwaway data.
            string file = Path.Combine(Utils.GetUserDataPath(), "wipe-test.txt");
            File.WriteAllText(file, "x");
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\RalsaRex\WipeTest"))
                k.SetValue("v", "1");

            Utils.CleanUserDataPath();
            // ClearRegistrySettings must report success and, as asserted below, remove the test
            // subkey created above.
            Assert.True(Utils.ClearRegistrySettings());

            Assert.False(File.Exists(file));
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"SOFTWARE\RalsaRex\WipeTest"));
        }

        /// <summary>
        /// Converts ConnectionManager events into wait handles so the test thread can block with a
        /// timeout while handlers run on whatever thread raises the events. ManualResetEvent stays
        /// signalled, so WaitOne(0) still sees an event that has already fired. The
        /// ConnectionFailed sender is kept because its reasons arrive as the sender.
        /// </summary>
        class Events
        {
            public ManualResetEvent Connected = new ManualResetEvent(false);
            public ManualResetEvent Failed = new ManualResetEvent(false);
            public ManualResetEvent Lost = new ManualResetEvent(false);
            public object FailedSender;
            public EventArgs LostArgs;

            public Events(ConnectionManager m)
            {
                m.Connected += (o, e) => Connected.Set();
                m.ConnectionFailed += (o, e) => { FailedSender = o; Failed.Set(); };
                m.ConnectionLost += (o, e) => { LostArgs = e; Lost.Set(); };
            }
        }

        // Connect to a station over UDP, log in, disconnect.
        [Fact]
        public void ConnectsLogsInAndDisconnectsOverUdp()
        {
            UdpServer server = new UdpServer();
            // Start(0) binds an OS-chosen port, and the returned socket's LocalEndPoint gives the
            // port to connect to.
            int port = ((IPEndPoint)server.Start(0).LocalEndPoint).Port;
            List<string> lines = new List<string>();
            AutoResetEvent got = new AutoResetEvent(false);
            // This handler runs on the server's receive thread, so lines is locked both here and
            // where the test reads it.
            server.CommandStringReceived += (o, e) =>
            {
                lock (lines)
                    lines.Add(((IServerClientDataAvailableEventArgs)e).BufferToString(false));
                got.Set();
            };
            try
            {
                ConnectionManager m = new ConnectionManager(null);
                Events ev = new Events(m);
                m.SetCredentials("w1aw", "md5hash");
                m.BeginConnect("127.0.0.1", port, ConnectionManager.ServerType.V10_Opus, 0);
                // BeginConnect returns at once. Connected is awaited for up to 8 s before the
                // state flags are checked.
                Assert.True(ev.Connected.WaitOne(8000));
                Assert.True(m.IsConnected);
                Assert.True(m.IsConnectingOrConnected);

                m.SendLogin();
                // got only signals that some command string arrived. Contains then searches every
                // collected line, because the login may not be the first one.
                Assert.True(got.WaitOne(3000));
                lock (lines)
                    Assert.Contains("login w1aw md5hash", lines);

                m.Disconnect();
                Assert.True(ev.Lost.WaitOne(5000));
                // A local Disconnect must report exactly EventArgs.Empty. The next test expects a
                // drop initiated by the station to use a different args object, so the two cases
                // can be told apart.
                Assert.Same(EventArgs.Empty, ev.LostArgs);
                Assert.False(m.IsConnectingOrConnected);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void ConnectionLostWhenStationDropsTheClient()
        {
            UdpServer server = new UdpServer();
            int port = ((IPEndPoint)server.Start(0).LocalEndPoint).Port;
            EndPoint client = null;
            // The handler records the client's endpoint so the server can address it. It is read
            // only after Connected has been observed.
            server.UserIn += (o, e) => client = ((IServerClient)o).GetIpEndPoint();
            try
            {
                ConnectionManager m = new ConnectionManager(null);
                Events ev = new Events(m);
                m.BeginConnect("127.0.0.1", port, ConnectionManager.ServerType.V10_Opus, 0);
                Assert.True(ev.Connected.WaitOne(8000));

                // USEROUT sent from the station side must end the session with ConnectionLost,
                // without the client calling Disconnect.
                Assert.True(server.SendTo(client, Protocol.USEROUT, 1));
                Assert.True(ev.Lost.WaitOne(5000));
                Assert.NotSame(EventArgs.Empty, ev.LostArgs);
                Assert.False(m.IsConnected);
            }
            finally
            {
                server.Stop();
            }
        }

        // The microphone goes to the station while its TX button is on.
        [Fact]
        public void MicrophoneIsSentOnlyWhileStationTransmits()
        {
            UdpServer server = new UdpServer();
            int port = ((IPEndPoint)server.Start(0).LocalEndPoint).Port;
            EndPoint client = null;
            int frames = 0;
            server.UserIn += (o, e) => client = ((IServerClient)o).GetIpEndPoint();
            // Interlocked is used because DataReceived runs on the server thread while the test
            // thread reads frames.
            server.DataReceived += (o, e) => Interlocked.Increment(ref frames);
            ConnectionManager m = new ConnectionManager(null);
            Events ev = new Events(m);
            try
            {
                m.BeginConnect("127.0.0.1", port, ConnectionManager.ServerType.V10_Opus, 0);
                Assert.True(ev.Connected.WaitOne(8000));
                // The 300 ms pause gives any unwanted audio time to arrive, so the zero count
                // shows nothing is sent before TX is on.
                Thread.Sleep(300);
                Assert.Equal(0, frames);

                server.SendCommandStringTo(client, "radio::button::TX::1");
                // Polls for up to 3 s until at least 5 audio frames have arrived after TX was
                // switched on.
                DateTime until = DateTime.Now.AddSeconds(3);
                while (frames < 5 && DateTime.Now < until)
                    Thread.Sleep(20);
                Assert.True(frames >= 5);

                server.SendCommandStringTo(client, "radio::button::TX::0");
                // The first pause lets frames already in flight land. The count must then stay the
                // same for another 300 ms.
                Thread.Sleep(300);
                int after = frames;
                Thread.Sleep(300);
                Assert.Equal(after, frames);
            }
            finally
            {
                // Disconnect is in finally so the connection, and with it the microphone stream,
                // is stopped even when an assert fails. The result of the wait is ignored.
                m.Disconnect();
                ev.Lost.WaitOne(5000);
                server.Stop();
            }
        }

        /// <summary>
        /// Against a closed UDP port a V10_Opus connect gets no reply, giving NoResponseFromServer.
        /// A V7_Speex TCP connect is refused, giving SocketConnectFailed. V7_Speex also needs a
        /// second free TCP port as its VoIP port.
        /// </summary>
        [Theory]
        [InlineData(ConnectionManager.ServerType.V10_Opus, ConnectionManager.ConnectionFailedReason.NoResponseFromServer)]
        [InlineData(ConnectionManager.ServerType.V7_Speex, ConnectionManager.ConnectionFailedReason.SocketConnectFailed)]
        public void ConnectionFailsAgainstClosedPort(ConnectionManager.ServerType type, ConnectionManager.ConnectionFailedReason reason)
        {
            ConnectionManager m = new ConnectionManager(null);
            Events ev = new Events(m);
            int port = FreePort(type == ConnectionManager.ServerType.V7_Speex ? SocketType.Stream : SocketType.Dgram);
            m.BeginConnect("127.0.0.1", port, type, type == ConnectionManager.ServerType.V7_Speex ? FreePort(SocketType.Stream) : 0);
            Assert.True(ev.Failed.WaitOne(10000));
            // The ConnectionFailed sender must be an array holding exactly this one reason. The
            // as-cast yields null for any other sender type, which makes Equal fail.
            Assert.Equal(new[] { reason }, ev.FailedSender as ConnectionManager.ConnectionFailedReason[]);
            Assert.False(ev.Connected.WaitOne(0));
            // After a failure neither the connecting flag nor the connected flag may remain set.
            Assert.False(m.IsConnectingOrConnected);
        }

        // The lobby shows Remotes.db and merges the directory's feed into it.
        [Fact]
        public void LobbyLoadsRemotesDbAndSyncsFeed()
        {
            // Remotes is opened on the temporary data path, and GetRemotes must return a list even
            // for a fresh folder. The hand-added entry must appear in the lobby both before and
            // after the feed merge.
            RalsaRex.DB.Remotes db = new RalsaRex.DB.Remotes(Utils.GetUserDataPath());
            Assert.NotNull(db.GetRemotes());
            db.AddRemote("Hand Added Test", "hand.example", 4600, 0, "FN20", "0.7.0000");

            string feed = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><RalsaRexList><Radio><OrbId>987654</OrbId><Version>0.9.1</Version>" +
                "<ServerName>Feed Test Station</ServerName><RadioName>Dummy</RadioName><City>Here</City><State>ST</State><Country>Nowhere</Country>" +
                "<Message>hi</Message><Security>public</Security><CanListen>public</CanListen><CanTransmit>1</CanTransmit><ClubMode>0</ClubMode>" +
                "<Domain>127.0.0.1</Domain><Port>4599</Port><VoipPort>0</VoipPort></Radio></RalsaRexList>";
            // The port could be taken between FreePort and Start, in which case Start throws.
            int port = FreePort(SocketType.Stream);
            HttpListener http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            // Only one BeginGetContext is posted, so only the first request is answered. Any path
            // other than /xmlfeed.php gets an empty body.
            http.BeginGetContext(r =>
            {
                HttpListenerContext c = http.EndGetContext(r);
                byte[] b = Encoding.UTF8.GetBytes(c.Request.Url.AbsolutePath == "/xmlfeed.php" ? feed : "");
                c.Response.OutputStream.Write(b, 0, b.Length);
                c.Response.Close();
            }, null);
            string oldBase = Environment.GetEnvironmentVariable("RALSAREX_WEB_BASE");
            // Points the lobby's web base at the local listener. The old value is restored in
            // finally.
            Environment.SetEnvironmentVariable("RALSAREX_WEB_BASE", "http://127.0.0.1:" + port);
            try
            {
                using (Form f = new Form())
                using (LobbyUserControl lobby = new LobbyUserControl())
                {
                    Assert.NotNull(lobby.FindRemote("Hand Added Test"));

                    bool updated = false;
                    lobby.RemoteListUpdated += (o, e) => updated = true;
                    lobby.Dock = DockStyle.Fill;
                    f.Controls.Add(lobby);
                    // Showing the form creates the handles. The loop then pumps messages with
                    // DoEvents so UI-thread work can run while the test waits up to 15 s for
                    // RemoteListUpdated.
                    f.Show();
                    DateTime until = DateTime.Now.AddSeconds(15);
                    while (!updated && DateTime.Now < until)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }
                    Assert.True(updated);

                    // FindRemote is used here with an OrbId and elsewhere with a name. The feed
                    // entry with VoipPort 0 must come out as V10_Opus.
                    RemoteConnection r = lobby.FindRemote("987654");
                    Assert.NotNull(r);
                    Assert.Equal("Feed Test Station", r.RemoteName);
                    Assert.Equal("127.0.0.1", r.Domain);
                    Assert.Equal(4599, r.Port);
                    Assert.Equal(ConnectionManager.ServerType.V10_Opus, r.Type);
                    Assert.NotNull(lobby.FindRemote("Hand Added Test"));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("RALSAREX_WEB_BASE", oldBase);
                http.Close();
            }
        }

        // Window and theme options survive a save and read through the registry.
        [Fact]
        public void OptionsSettingsRoundTrip()
        {
            // The current values are read first so that finally can save them back.
            OptionsMananger.ReadSettings();
            string theme = OptionsMananger.ThemeName;
            bool reconnect = OptionsMananger.AutoReconnect, touch = OptionsMananger.TabletTouchMode;
            Point location = OptionsMananger.FormLocation;
            Size size = OptionsMananger.FormSize;
            FormWindowState state = OptionsMananger.WindowState;
            try
            {
                OptionsMananger.ThemeName = "Office 2019 Black";
                OptionsMananger.AutoReconnect = true;
                OptionsMananger.TabletTouchMode = true;
                OptionsMananger.FormLocation = new Point(12, 34);
                OptionsMananger.FormSize = new Size(800, 600);
                OptionsMananger.WindowState = FormWindowState.Maximized;
                OptionsMananger.SaveLayoutSettings();

                // The fields are overwritten with different values so the asserts can only pass if
                // ReadSettings really reloads what SaveLayoutSettings stored.
                OptionsMananger.ThemeName = "Basic";
                OptionsMananger.AutoReconnect = false;
                OptionsMananger.TabletTouchMode = false;
                OptionsMananger.FormLocation = Point.Empty;
                OptionsMananger.FormSize = Size.Empty;
                OptionsMananger.WindowState = FormWindowState.Normal;
                OptionsMananger.ReadSettings();

                Assert.Equal("Office 2019 Black", OptionsMananger.ThemeName);
                Assert.True(OptionsMananger.AutoReconnect);
                Assert.True(OptionsMananger.TabletTouchMode);
                Assert.Equal(new Point(12, 34), OptionsMananger.FormLocation);
                Assert.Equal(new Size(800, 600), OptionsMananger.FormSize);
                Assert.Equal(FormWindowState.Maximized, OptionsMananger.WindowState);
            }
            finally
            {
                OptionsMananger.ThemeName = theme;
                OptionsMananger.AutoReconnect = reconnect;
                OptionsMananger.TabletTouchMode = touch;
                OptionsMananger.FormLocation = location;
                OptionsMananger.FormSize = size;
                OptionsMananger.WindowState = state;
                OptionsMananger.SaveLayoutSettings();
            }
        }

        // Device settings survive a save and read through the registry.
        [Fact]
        public void DeviceSettingsRoundTrip()
        {
            // The current values are kept so that finally can restore them with SaveSettings.
            DeviceManager.ReadSettings();
            bool ptt = DeviceManager.SerialPTTDetect_Enabled;
            string port = DeviceManager.SerialPTTDetect_Port, pin = DeviceManager.SerialPTTDetect_PIN;
            int baud = DeviceManager.SerialK3_Baud, hrdPort = DeviceManager.VirtualHRD_Port;
            RalsaRex.VSP.VirtualHrdIpServer.EmulateVersion hrd = DeviceManager.VirtualHRD_Version;
            try
            {
                DeviceManager.SerialPTTDetect_Enabled = true;
                DeviceManager.SerialPTTDetect_Port = "COM7";
                DeviceManager.SerialPTTDetect_PIN = "DSR";
                DeviceManager.SerialK3_Baud = 9600;
                DeviceManager.VirtualHRD_Port = 7810;
                DeviceManager.VirtualHRD_Version = RalsaRex.VSP.VirtualHrdIpServer.EmulateVersion.v4;
                DeviceManager.SaveSettings();

                // The values are changed before ReadSettings so the asserts prove a reload rather
                // than unchanged fields.
                DeviceManager.SerialPTTDetect_Enabled = false;
                DeviceManager.SerialPTTDetect_Port = "";
                DeviceManager.SerialPTTDetect_PIN = "CTS";
                DeviceManager.SerialK3_Baud = 38400;
                DeviceManager.VirtualHRD_Port = 7809;
                DeviceManager.VirtualHRD_Version = RalsaRex.VSP.VirtualHrdIpServer.EmulateVersion.v6;
                DeviceManager.ReadSettings();

                Assert.True(DeviceManager.SerialPTTDetect_Enabled);
                Assert.Equal("COM7", DeviceManager.SerialPTTDetect_Port);
                Assert.Equal("DSR", DeviceManager.SerialPTTDetect_PIN);
                Assert.Equal(9600, DeviceManager.SerialK3_Baud);
                Assert.Equal(7810, DeviceManager.VirtualHRD_Port);
                Assert.Equal(RalsaRex.VSP.VirtualHrdIpServer.EmulateVersion.v4, DeviceManager.VirtualHRD_Version);
            }
            finally
            {
                DeviceManager.SerialPTTDetect_Enabled = ptt;
                DeviceManager.SerialPTTDetect_Port = port;
                DeviceManager.SerialPTTDetect_PIN = pin;
                DeviceManager.SerialK3_Baud = baud;
                DeviceManager.VirtualHRD_Port = hrdPort;
                DeviceManager.VirtualHRD_Version = hrd;
                DeviceManager.SaveSettings();
            }
        }
    }
}
