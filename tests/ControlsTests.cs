/*
 * Exercises each client panel by having a loopback station exchange command strings with it. Lines
 * the station sends go out through Send to every client. Commands the panels send land in the
 * received queue, and Expect scans that queue for a given prefix. Controls update through the
 * Windows message loop, so Pump spins DoEvents until a condition holds or a timeout passes.
 * Private fields and event handlers are reached by reflection through Field and Call, which lets
 * tests click buttons and raise key events without real input. Each test builds a new server,
 * client, temporary folder and host form, and Dispose tears them all down.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using RalsaRex.Controls;
using RalsaRex.Networking;
using RalsaRex.RCF;
using RalsaRex.SCF;
using Xunit;

namespace RalsaRex.Tests
{
    /// <summary>
    /// Each panel hosted in a shown form, fed by the SCF clients over a UdpClient connected to a
    /// UdpServer on 127.0.0.1; the server plays the remote station.
    /// </summary>
    public class ControlsTests : IDisposable
    {
        /// <summary>
        /// Temporary folder handed to the panels that take a directory, MemoriesControl and
        /// HtmlRadioControl.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "rcforb-ctl-" + Guid.NewGuid().ToString("N"));
        private readonly UdpServer server = new UdpServer();
        private readonly Networking.UdpClient client = new Networking.UdpClient();
        /// <summary>
        /// Thread-safe queue: the server adds to it from its receive thread while Expect takes from
        /// it on the test thread.
        /// </summary>
        private readonly BlockingCollection<string> received = new BlockingCollection<string>();
        private readonly Form host = new Form();

        public ControlsTests()
        {
            Directory.CreateDirectory(dir);
            // The constructor waits for UserIn so the server knows the client before any test
            // runs. Otherwise SendCommandStringToAll would have no one to send to.
            var joined = new ManualResetEventSlim();
            server.UserIn += (s, e) => joined.Set();
            server.CommandStringReceived += (s, e) => received.Add(((IServerClientDataAvailableEventArgs)e).BufferToString(false));
            var port = ((IPEndPoint)server.Start(0).LocalEndPoint).Port;
            Assert.True(client.Connect("127.0.0.1", port));
            Assert.True(joined.Wait(5000), "server saw no client");
            // The host form is shown before any panel is added, so panels placed on it can get
            // window handles.
            host.Show();
        }

        public void Dispose()
        {
            // Teardown goes from the form inward: the form first, then the client link, then the
            // server. Failures while deleting the folder are ignored.
            host.Dispose();
            client.Disconnect();
            server.Stop();
            try { Directory.Delete(dir, true); } catch { }
        }

        /// <summary>
        /// Docks the control, adds it to the shown form, forces its handle with CreateControl, and
        /// pumps pending messages once before handing the control back for Init.
        /// </summary>
        private T Host<T>(T control) where T : Control
        {
            control.Dock = DockStyle.Fill;
            host.Controls.Add(control);
            control.Visible = true;
            control.CreateControl();
            Application.DoEvents();
            return control;
        }

        private void Send(params string[] lines)
        {
            foreach (var line in lines)
            {
                server.SendCommandStringToAll(line);
                // Adds a 5 ms pause after each line sent to all clients.
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Returns the final value of done(), so a condition that becomes true on the last check
        /// still counts.
        /// </summary>
        private static bool Pump(Func<bool> done, int ms = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return done();
        }

        /// <summary>
        /// The next command the station receives that starts with prefix; others are skipped.
        /// </summary>
        private string Expect(string prefix, int ms = 5000)
        {
            // Commands that do not match are dequeued and dropped for good, so later Expect calls
            // never see them. Tests must therefore expect commands in the order they are sent.
            string got = null;
            Pump(() =>
            {
                string s;
                while (got == null && received.TryTake(out s))
                {
                    if (s.StartsWith(prefix))
                        got = s;
                }
                return got != null;
            }, ms);
            Assert.True(got != null, "station did not receive " + prefix);
            return got;
        }

        /// <summary>
        /// Finds a private instance field on the object's runtime type. A wrong name gives null
        /// from GetField, and reading it then throws NullReferenceException.
        /// </summary>
        private static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        private static void Call(object o, string name, params object[] args)
        {
            o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }

        /// <summary>
        /// Walks the control tree depth-first, yielding each parent before its children.
        /// </summary>
        private static IEnumerable<Control> All(Control c)
        {
            foreach (Control x in c.Controls)
            {
                yield return x;
                foreach (var y in All(x))
                    yield return y;
            }
        }

        /// <summary>
        /// Matches on Tag text, not on the button caption. First throws if no CheckButton carries
        /// that tag.
        /// </summary>
        private static CheckButton Button(Control c, string name)
        {
            return All(c).OfType<CheckButton>().First(b => b.Tag?.ToString() == name);
        }

        [Fact]
        public void Chat_SendsTypedAndAskText_ShowsIncomingChatAndUserRoles()
        {
            var chat = Host(new ChatControl());
            ChatControl.Init(client, "K1ABC");

            // The local user name given to Init appears with (A) and must make the panel report
            // IsAdmin. The (X) user must be marked TX and club but not admin. The user without a
            // prefix must not be a club user.
            Send("server::user_in::(A) K1ABC::17", "server::user_in::(X) W1AW::18", "server::user_in::N0NE::19",
                 "chat::W1AW::12:00::hello%20see%20www.example.com/x");
            var users = Field<ListBoxControl>(chat, "listBoxControl1");
            var text = Field<DevExpress.XtraRichEdit.RichEditControl>(chat, "richEditControl1");
            Assert.True(Pump(() => users.Items.Count == 3 && text.Text.Contains("hello see www.example.com/x")));
            Assert.True(chat.IsAdmin);
            var w1aw = users.Items.Cast<ChatControl.User>().Single(u => u.Username == "W1AW");
            Assert.True(w1aw.IsTxUser && w1aw.IsClubUser && !w1aw.IsAdmin);
            Assert.False(users.Items.Cast<ChatControl.User>().Single(u => u.Username == "N0NE").IsClubUser);

            // user_out must remove the matching entry, bringing the list from 3 users to 2.
            Send("server::user_out::(X) W1AW::18");
            Assert.True(Pump(() => users.Items.Count == 2));

            Field<TextEdit>(chat, "textEdit1").Text = "73 all";
            Field<SimpleButton>(chat, "simpleButton2").PerformClick();
            Assert.Equal("post::chat::73 all", Expect("post::chat::"));
            // simpleButton1 sends a fixed request text instead of the typed text.
            Field<SimpleButton>(chat, "simpleButton1").PerformClick();
            Assert.Equal("post::chat::May I tune the remote?", Expect("post::chat::"));
        }

        [Fact]
        public void BandsAndNumberPad_TuneVfoA()
        {
            var radio = new RadioClient(client, new RadioState());
            var bands = Host(new BandsControl());
            BandsControl.Init(radio);

            // Checking the 20M tag must send 14100000 Hz to the station.
            Button(bands, "20M").Checked = true;
            Assert.Equal("radio::frequency::14100000", Expect("radio::frequency::"));

            // A frequency reported by the station must check the matching band button. From 40M,
            // simpleButton2 must then request 10100000 Hz.
            Send("radio::frequency::7074000");
            Assert.True(Pump(() => Button(bands, "40M").Checked));
            Field<SimpleButton>(bands, "simpleButton2").PerformClick();
            Assert.Equal("radio::frequency::10100000", Expect("radio::frequency::"));

            // Clear detaches the bands panel from the host form so the number pad fills it alone.
            host.Controls.Clear();
            var pad = Host(new NumberPadControl());
            NumberPadControl.Init(radio);
            // The keys spell 14.074 and then MHz, which the test expects to become 14.074 ×
            // 1,000,000 = 14074000 Hz.
            foreach (var key in new[] { "1", "4", ".", "0", "7", "4", "MHz" })
            {
                All(pad).OfType<SimpleButton>().First(b => b.Text == key).PerformClick();
            }
            Assert.Equal("radio::frequency::14074000", Expect("radio::frequency::"));
        }

        [Fact]
        public void Cw_MacroAndTypedText_GoToTheRadioAsCwMessages()
        {
            var radio = new RadioClient(client, new RadioState());
            var cw = Host(new CwKeyingControl());
            CwKeyingControl.Init("n0call", radio);
            // The panel only raises SendCWString, so the test wires it to SetMessage to make the
            // text reach the station.
            cw.SendCWString += (o, e) => radio.SetMessage("CW", o.ToString());

            Button(cw, "CQ").Checked = true;
            // The CQ macro must insert the call passed to Init in upper case, so "n0call" becomes
            // "N0CALL", twice with a trailing space.
            Assert.Equal("radio::message::CW::CQ CQ N0CALL N0CALL ", Expect("radio::message::CW::"));

            var tx = Field<DevExpress.XtraRichEdit.RichEditControl>(cw, "richEditControlTX");
            foreach (var c in "tu")
            {
                // The private handlers are called directly with synthetic key events. The typed
                // "tu" must go out upper-cased as a single message when Enter is pressed.
                Call(cw, "richEditControlTX_KeyPress", tx, new KeyPressEventArgs(c));
            }
            Call(cw, "richEditControlTX_KeyDown", tx, new KeyEventArgs(Keys.Enter));
            Assert.Equal("radio::message::CW::TU", Expect("radio::message::CW::"));

            // Sent on keypress, letters still waiting when Enter comes go before the word gap.
            var onKeypress = typeof(CwKeyingControl).GetField("SendOnKeypress", BindingFlags.NonPublic | BindingFlags.Static);
            // The flag is static, so it is reset in finally to keep it from leaking into other
            // tests.
            onKeypress.SetValue(null, true);
            try
            {
                foreach (var c in "cq")
                {
                    Call(cw, "richEditControlTX_KeyPress", tx, new KeyPressEventArgs(c));
                }
                Call(cw, "richEditControlTX_KeyDown", tx, new KeyEventArgs(Keys.Enter));
                // The pending "CQ" must arrive first, followed by a separate message holding a
                // single space.
                Assert.Equal("radio::message::CW::CQ", Expect("radio::message::CW::"));
                Assert.Equal("radio::message::CW:: ", Expect("radio::message::CW::"));
            }
            finally
            {
                onKeypress.SetValue(null, false);
            }
        }

        [Fact]
        public void Memories_SyncFromStation_ThenApplyToRadio()
        {
            var radio = new RadioClient(client, new RadioState());
            var info = new ServerInfoClient(client);
            var mem = Host(new MemoriesControl(dir));
            MemoriesControl.Init(radio, info, "42");
            var grid = Field<DevExpress.XtraGrid.Views.Grid.GridView>(mem, "gridView1");

            // Calling the remote-memory handler directly must request the range 0 to 200. The
            // station then answers with a single mem line.
            Call(mem, "barButtonItemViewRemoteMemory_ItemPress", null, null);
            Assert.Equal("get memories 0 200", Expect("get memories"));
            Send("mem::FT8::1::14074000::USB::2.4k::NULL::NULL::Simplex::0");

            // The sync ends in a message box; close it once it shows.
            var closer = new System.Windows.Forms.Timer { Interval = 100 };
            var closed = false;
            // The timer ticks on the UI thread while Pump runs DoEvents. It closes every open form
            // except host, so the message box cannot block the test.
            closer.Tick += (s, e) =>
            {
                foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f != host).ToList())
                {
                    f.Close();
                    closed = true;
                }
            };
            closer.Start();
            try
            {
                // The wait ends only when a box has been closed and the first grid row has a
                // Frequency value.
                Assert.True(Pump(() => closed && grid.GetRowCellValue(0, "Frequency") != null, 8000));
            }
            finally
            {
                closer.Dispose();
            }
            // The synced row must carry the OrbId passed to Init.
            Assert.Equal(42, Convert.ToInt32(grid.GetRowCellValue(0, "OrbId")));

            grid.FocusedRowHandle = 0;
            // Return on the focused row must send a radio::memory command that starts with that
            // row's frequency.
            Call(mem, "GridView1_KeyDown", grid, new KeyEventArgs(Keys.Return));
            Assert.StartsWith("radio::memory::14074000::", Expect("radio::memory::"));

            // Once disabled, Return on a memory does nothing.
            mem.DisableControl();
            Call(mem, "GridView1_KeyDown", grid, new KeyEventArgs(Keys.Return));
        }

        [Fact]
        public void RelayAmpRotator_BuiltFromStationState_SendCommands()
        {
            var relay = new RelayClient(client, new RelayState());
            var amp = new AmpClient(client, new AmpState());
            var rotator = new RotatorClient(client, new RotatorState());
            var relayCtrl = Host(new RelayControl());
            var ampCtrl = Host(new AmpControl());
            var rotCtrl = Host(new RotatorControl());
            var titles = new List<string>();
            // The sender of TitleChanged carries the new title text, which is collected to check
            // names reported by the station.
            relayCtrl.TitleChanged += (o, e) => titles.Add(o.ToString());
            rotCtrl.TitleChanged += (o, e) => titles.Add(o.ToString());
            RelayControl.Init(relay);
            AmpControl.Init(amp);
            RotatorControl.Init(rotator);

            // These lines describe the station's switch buttons, amp controls and rotator name and
            // bearing. The panels must build their buttons, dropdown and labels from them.
            Send("switch::name::Antennas", "switch::buttons::Yagi,Dipole", "switch::button::Dipole::1",
                 "amp::name::KPA", "amp::buttons::Operate", "amp::meters::FWD", "amp::dropdowns::Antenna", "amp::list::Antenna::1,2",
                 "rotator::name::Tower", "rotator::bearing::123", "chat::server::00:00::ready");
            Assert.True(Pump(() => All(relayCtrl).OfType<CheckButton>().Count() == 2 && All(ampCtrl).OfType<ComboBoxEdit>().Any()
                && titles.Contains("Antennas") && titles.Contains("Tower")));
            Assert.True(Button(relayCtrl, "Dipole").Checked);
            Assert.Contains("123", Field<LabelControl>(rotCtrl, "labelControlBearing").Text);

            // State that the station reports is shown, never sent back as a user's change.
            Send("amp::dropdown::Antenna::1", "switch::button::Dipole::0");
            Assert.True(Pump(() => (string)All(ampCtrl).OfType<ComboBoxEdit>().Single().EditValue == "1" && !Button(relayCtrl, "Dipole").Checked));
            // The pause gives any wrongly echoed command time to arrive before the whole queue is
            // checked.
            Thread.Sleep(200);
            // ToArray takes a snapshot without removing items, so later Expect calls still see
            // everything in the queue.
            Assert.DoesNotContain(received.ToArray(), c => c.StartsWith("amp::dropdown::") || c.StartsWith("switch::button::"));

            Button(relayCtrl, "Yagi").Checked = true;
            Assert.Equal("switch::button::Yagi::1", Expect("switch::button::"));

            // The test expects this meter line to show a label reading exactly "250 W".
            Send("amp::meter::FWD::250,900,0 W");
            Assert.True(Pump(() => All(ampCtrl).OfType<LabelControl>().Any(l => l.Text == "250 W")));
            Button(ampCtrl, "Operate").Checked = true;
            Assert.Equal("amp::button::Operate::1", Expect("amp::button::"));
            All(ampCtrl).OfType<ComboBoxEdit>().Single().EditValue = "2";
            Assert.Equal("amp::dropdown::Antenna::2", Expect("amp::dropdown::"));

            // Start must send the bearing typed into the text box, and Stop must send a bare
            // rotator::stop.
            Field<TextEdit>(rotCtrl, "textEditBearing").Text = "270";
            Field<SimpleButton>(rotCtrl, "simpleButtonStart").PerformClick();
            Assert.Equal("rotator::bearing::270", Expect("rotator::bearing::"));
            Field<SimpleButton>(rotCtrl, "simpleButtonStop").PerformClick();
            Assert.Equal("rotator::stop", Expect("rotator::stop"));
        }
    

        /// <summary>
        /// Collects every Trace message in a concurrent queue, since tracing may happen on threads
        /// other than the test thread. Has scans all lines collected so far.
        /// </summary>
        private class ScriptLog : TraceListener
        {
            public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
            public override void Write(string message) { Lines.Enqueue(message); }
            public override void WriteLine(string message) { Lines.Enqueue(message); }
            public bool Has(string text) { return Lines.Any(l => l.Contains(text)); }
        }

        [Fact]
        public void HtmlRadio_PushesRadioStateToPage_PassesHostObjectCallsToRadio()
        {
            var log = new ScriptLog();
            // Trace.Listeners is global, so the listener is removed in finally to keep it from
            // collecting output from other tests.
            Trace.Listeners.Add(log);
            try
            {
                var radio = new RadioClient(client, new RadioState());
                var info = new ServerInfoClient(client);
                var html = Host(new HtmlRadioControl(dir));
                html.Init(radio, info);

                Send("radio::radio::K3", "radio::button::TX::0", "radio::dropdown::Mode::USB", "radio::frequency::14074000");
                // The control traces each script call it makes. The test waits until the calls
                // match the frequency and TX lines sent by the station.
                Assert.True(Pump(() => log.Has("updateFrequencyA(\"14074000\");") && log.Has("updateButton(\"TX\", \"0\");")));
                // Replaying the stored radio state must push the radio name, the button list and
                // the current dropdown value to the page.
                html.InitRadioDisplayFromRadioState();
                Assert.True(Pump(() => log.Has("updateRadioName(\"K3\");") && log.Has("updateButtons(\"TX\");") && log.Has("updateDropdown(\"Mode\", \"USB\");")));

                // The shipped page defines every function the control calls.
                var pageText = File.ReadAllText(Path.Combine(Path.GetDirectoryName(new Uri(typeof(ControlsTests).Assembly.CodeBase).LocalPath), "radio", "radio.html"));
                // Captures the function name between "WebView2: " and the opening parenthesis.
                // Lines that do not match yield an empty group and are filtered out.
                foreach (var name in log.Lines.Select(l => Regex.Match(l, @"WebView2: (update\w+)\(").Groups[1].Value).Where(n => n.Length > 0).Distinct())
                {
                    Assert.Contains("function " + name + "(", pageText);
                }

                var web = Field<Microsoft.Web.WebView2.WinForms.WebView2>(html, "webView");
                // Reads the private HostObjects map of CoreWebView2. Its "radiocontrol" entry is
                // the control itself as exposed to the page, so calling it here stands in for
                // calls from page script.
                var hostObjects = (System.Collections.IDictionary)web.CoreWebView2.GetType().GetField("HostObjects", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(web.CoreWebView2);
                var page = (HtmlRadioControl)hostObjects["radiocontrol"];
                page.SetFrequencyA("7100000");
                Assert.Equal("radio::frequency::7100000", Expect("radio::frequency::"));
                page.SetButton("TX", "1");
                Assert.Equal("radio::button::TX::1", Expect("radio::button::"));
                page.SetDropdown("Mode", "LSB");
                Assert.Equal("radio::dropdown::Mode::LSB", Expect("radio::dropdown::"));
            }
            finally
            {
                Trace.Listeners.Remove(log);
            }
        }
    }
}
