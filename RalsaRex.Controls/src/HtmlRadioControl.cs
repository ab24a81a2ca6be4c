/*
 * Hosts a radio control panel written in HTML inside a WebView2 browser and keeps it in sync with
 * an IRadio and a ServerInfoClient. The constructor starts the browser asynchronously in the given
 * user data folder. Init stores the radio and client, subscribes once to their change events,
 * copies the bundled page files and navigates to radio.html; if the browser is not ready yet, that
 * navigation is parked in _pendingSource. The first successful navigation raises ControlReady,
 * after which InitRadioDisplayFromRadioState pushes a full snapshot and each later event pushes
 * one change through ExternalHtmlCall. The page calls back through the "radiocontrol" host object
 * into the public Set methods and Log.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using RalsaRex.RCF;
using RalsaRex.SCF;
using RalsaRex.VoIP;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;

namespace RalsaRex.Controls
{
    /// <summary>
    /// WebView2 only accepts COM-visible classes as host objects, and AddHostObjectToScript passes
    /// this instance.
    /// </summary>
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class HtmlRadioControl : UserControl
    {
        private const int DefaultWidth = 160;
        private const int DefaultHeight = 75;

        /// <summary>
        /// Makes Init subscribe only once and makes RemoveEvents unsubscribe only when a
        /// subscription exists.
        /// </summary>
        private bool _eventsAttached = false;

        /// <summary>
        /// Serves as the browser's user data folder and as the parent of the "radio" folder that
        /// LoadHtmlPage fills with the page files.
        /// </summary>
        private string _userDataPath;
        /// <summary>
        /// Holds a page URI that was requested while CoreWebView2 was still null; InitializeBrowser
        /// navigates to it and clears it.
        /// </summary>
        private Uri _pendingSource = null;
        private IRadio _radio = null;
        private ServerInfoClient _client = null;

        public IRadio Radio
        {
            get { return _radio; }
        }

        public ServerInfoClient Client
        {
            get { return _client; }
        }
        public ButtonsControl buttons;
        public DropdownsControl dropdowns;
        public SlidersControl sliders;
        public MetersControl meters;

        private System.ComponentModel.IContainer components = null;
        private Microsoft.Web.WebView2.WinForms.WebView2 webView;

        /// <summary>
        /// Shared by every instance. A due time of 0 with an Infinite period runs the callback once
        /// right after creation; after that it fires only when OnButtonChanged reschedules it.
        /// </summary>
        public static System.Threading.Timer localCwSideToneTimer = new System.Threading.Timer(new System.Threading.TimerCallback(localCwSideToneTimerElapsed), null, 0, System.Threading.Timeout.Infinite);

        /// <summary>
        /// Raised by Log with the message string as the sender.
        /// </summary>
        public event EventHandler DebugInfo;
        /// <summary>
        /// Raised with the navigation's sender and args, at most once, when the first navigation
        /// succeeds.
        /// </summary>
        public event EventHandler ControlReady;

        /// <summary>
        /// The handlers are attached before InitializeBrowser runs so its completion events are
        /// caught. CreateControl makes the browser's window handle exist before the browser is
        /// started.
        /// </summary>
        public HtmlRadioControl(string userDataPath)
        {
            InitializeComponent();
            _userDataPath = userDataPath;

            webView.CoreWebView2InitializationCompleted += WebView21_CoreWebView2InitializationCompleted;
            webView.NavigationCompleted += WebView21_NavigationCompleted;
            webView.KeyUp += WebView_KeyUp;
            webView.Visible = true;
            webView.CreateControl();
            // This is async void, so the constructor returns before the browser is ready and any
            // failure is only logged.
            InitializeBrowser();
        }

        /// <summary>
        /// Works only once CoreWebView2 exists: F11 or F12 opens DevTools and F10 opens the browser
        /// task manager. Other keys pass through.
        /// </summary>
        private void WebView_KeyUp(object sender, KeyEventArgs e)
        {
            if (webView != null && webView.CoreWebView2 != null)
            {
                switch (e.KeyCode)
                {
                    case Keys.F12:
                    case Keys.F11:
                        webView.CoreWebView2.OpenDevToolsWindow();
                        e.Handled = true; // no Ding!
                        break;
                    case Keys.F10:
                        webView.CoreWebView2.OpenTaskManagerWindow();
                        e.Handled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Passing null as the browser folder uses the installed runtime, while _userDataPath holds
        /// profile data. If anything here throws, CoreWebView2 stays null, the error is logged, and
        /// every later script call is skipped.
        /// </summary>
        private async void InitializeBrowser()
        {
            try
            {
                var env = await CoreWebView2Environment.CreateAsync(null, _userDataPath);
                await webView.EnsureCoreWebView2Async(env);
                // The page stays hidden until _initRadioDisplayFromRadioState has sent the
                // snapshot and sets Visible back to true.
                webView.Visible = false;
                // A page requested before the browser was ready is loaded now.
                if (_pendingSource != null)
                {
                    webView.Source = _pendingSource;
                    _pendingSource = null;
                }
            }
            catch (Exception ex)
            {
                DebugControl.Error("HtmlRadioControl", "EnsureCoreWebView2Async Failed " + ex.Message);
            }
        }

        /// <summary>
        /// Detaches itself so the settings and host object are applied only once.
        /// AreHostObjectsAllowed must be true for page script to reach the object registered below.
        /// DevTools stay enabled, which WebView_KeyUp relies on.
        /// </summary>
        private void WebView21_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            webView.CoreWebView2InitializationCompleted -= WebView21_CoreWebView2InitializationCompleted;

            if (e.IsSuccess)
            {
                try
                {
                    webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                    webView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
                    webView.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = true;
                    webView.CoreWebView2.Settings.AreDevToolsEnabled = true;
                    webView.CoreWebView2.Settings.AreHostObjectsAllowed = true;
                    webView.CoreWebView2.Settings.IsScriptEnabled = true;
                    webView.CoreWebView2.Settings.IsGeneralAutofillEnabled = false;
                    webView.CoreWebView2.Settings.IsPasswordAutosaveEnabled = false;
                    webView.CoreWebView2.Settings.IsStatusBarEnabled = false;
                    webView.CoreWebView2.Settings.IsSwipeNavigationEnabled = false;
                    webView.CoreWebView2.Settings.IsZoomControlEnabled = false;
                    // Page script reaches this instance under the name "radiocontrol" and can call
                    // its public members, such as SetButton and Log.
                    webView.CoreWebView2.AddHostObjectToScript("radiocontrol", this);
                }
                catch (Exception ex)
                {
                    DebugControl.Error("HtmlRadioControl", "CoreWebView2 failed to apply settings " + ex.Message);
                }
            }
            else
            {
                if (e.InitializationException != null)
                {

                    DebugControl.Error("HtmlRadioControl", "CoreWebView2Init Exception " + e.InitializationException.Message);
                }
                else
                {
                    DebugControl.Error("HtmlRadioControl", "CoreWebView2Init failed without exception.");
                }
            }
        }

        /// <summary>
        /// Detaches itself, so ControlReady can be raised only for the first completed navigation.
        /// A failed first navigation is logged, and later navigations from LoadHtmlPage never raise
        /// ControlReady.
        /// </summary>
        private void WebView21_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            webView.NavigationCompleted -= WebView21_NavigationCompleted;
            if (e.IsSuccess)
            {
                if (ControlReady != null)
                {
                    ControlReady(sender, e);
                }
            }
            else
            {
                DebugControl.Error("HtmlRadioControl", "Failed to load radio.html (" + e.WebErrorStatus.ToString() + ")");
            }

        }

        /// <summary>
        /// The references are stored even when null; if either is null, nothing is subscribed and
        /// no page loads. A second call while subscribed only replaces the stored references: it
        /// neither subscribes to the new objects nor reloads the page. RemoveEvents later
        /// unsubscribes from whatever is stored at that time.
        /// </summary>
        public void Init(IRadio radio, ServerInfoClient client)
        {
            _radio = radio;
            _client = client;

            if (_radio == null || _client == null)
            {
                return;
            }


            if (!_eventsAttached)
            {
                _eventsAttached = true;

                _radio.RadioState().FrequencyAChanged += OnFrequencyAChanged;
                _radio.RadioState().FrequencyBChanged += OnFrequencyBChanged;
                _radio.RadioState().MeterChanged += OnMeterChanged;
                _radio.RadioState().ButtonChanged += OnButtonChanged;
                _radio.RadioState().DropdownChanged += OnDropdownChanged;
                _radio.RadioState().ListChanged += OnListChanged;
                _radio.RadioState().SliderChanged += OnSliderChanged;
                _radio.RadioState().RangeChanged += OnRangeChanged;
                _radio.RadioState().MessageChanged += OnMessageChanged;
                _radio.RadioState().StatusChanged += OnStatusChanged;

                _client.ServerVersion += _client_ServerVersion;
                _client.ServerTime += _client_ServerTime;
                _client.ServerHeartbeat += _client_ServerHeartbeat;
                _client.ServerLastUser += _client_ServerLastUser;
                _client.ServerAlpha += _client_ServerAlpha;
                _client.ServerOpen += _client_ServerOpen;
                _client.ServerInUse += _client_ServerInUse;
                _client.ServerClosed += _client_ServerClosed;
                _client.ServerTOT += _client_ServerTOT;

                // The page is loaded only on the call that first attaches the events.
                LoadHtmlPage();

            }
        }

        /// <summary>
        /// Dispose calls this. It detaches every handler Init attached, from the radio state and
        /// client currently stored.
        /// </summary>
        public void RemoveEvents()
        {
            if (_eventsAttached)
            {
                _eventsAttached = false;

                _radio.RadioState().FrequencyAChanged -= OnFrequencyAChanged;
                _radio.RadioState().FrequencyBChanged -= OnFrequencyBChanged;
                _radio.RadioState().MeterChanged -= OnMeterChanged;
                _radio.RadioState().ButtonChanged -= OnButtonChanged;
                _radio.RadioState().DropdownChanged -= OnDropdownChanged;
                _radio.RadioState().ListChanged -= OnListChanged;
                _radio.RadioState().SliderChanged -= OnSliderChanged;
                _radio.RadioState().RangeChanged -= OnRangeChanged;
                _radio.RadioState().MessageChanged -= OnMessageChanged;
                _radio.RadioState().StatusChanged -= OnStatusChanged;

                _client.ServerVersion -= _client_ServerVersion;
                _client.ServerTime -= _client_ServerTime;
                _client.ServerHeartbeat -= _client_ServerHeartbeat;
                _client.ServerLastUser -= _client_ServerLastUser;
                _client.ServerAlpha -= _client_ServerAlpha;
                _client.ServerOpen -= _client_ServerOpen;
                _client.ServerInUse -= _client_ServerInUse;
                _client.ServerClosed -= _client_ServerClosed;
                _client.ServerTOT -= _client_ServerTOT;
            }
        }

        /// <summary>
        /// Wraps the two paths as DirectoryInfo objects and delegates to the recursive CopyAll.
        /// </summary>
        public static void CopyDir(string sourceDirectory, string targetDirectory)
        {
            var diSource = new DirectoryInfo(sourceDirectory);
            var diTarget = new DirectoryInfo(targetDirectory);

            CopyAll(diSource, diTarget);
        }

        /// <summary>
        /// Copies the whole tree, overwriting files that already exist. Files present only in the
        /// target are left in place. Each copied file is logged to the console.
        /// </summary>
        public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {

            // Does nothing if the target already exists, so repeated loads can reuse the same
            // folder.
            Directory.CreateDirectory(target.FullName);



            // Copy each file into the new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                Console.WriteLine(@"Copying {0}\{1}", target.FullName, fi.Name);
                fi.CopyTo(Path.Combine(target.FullName, fi.Name), true);
            }



            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {

                // Returns the existing subdirectory if it is already there, so the recursion can
                // reapply a copy over earlier files.
                DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);

                CopyAll(diSourceSubDir, nextTargetSubDir);

            }

        }



        /// <summary>
        /// On every call, copies the "radio" folder next to the executable into the user data
        /// folder, then navigates to the copied radio.html. A timestamp is appended as the query,
        /// so each load uses a different URL, for example ...\radio\radio.html?12345.
        /// </summary>
        public void LoadHtmlPage()
        {
            string path = _userDataPath + @"\radio";
            string htmlPath = _userDataPath + @"\radio\radio.html";
            string localPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Application.ExecutablePath), "radio");
            
            // The user folder is created before the bundled folder is checked. If the bundled
            // files are missing, an empty folder remains, there is no navigation, and ControlReady
            // is never raised.
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }

            if (!Directory.Exists(localPath))
            {
                Console.WriteLine("ERROR: Missing default html radio control files!");
                return;
            }

            CopyDir(localPath, path);

            long ticks = DateTime.UtcNow.TotalMiliseconds();

            var source = new Uri($@"file:///{htmlPath}?"+ticks.ToString());
            // CoreWebView2 is null while InitializeBrowser is still awaiting, so the URI is parked
            // for it to use.
            if (webView.CoreWebView2 == null)
            {
                // The browser is still starting; InitializeBrowser navigates once it is ready.
                _pendingSource = source;
            }
            else
            {
                webView.Source = source;
            }

        }



        /// <summary>
        /// Sends the full current state to the page. Name lists are comma-separated strings; each
        /// name gets its own update call. Dropdown lists go out before dropdown values, and slider
        /// ranges before slider values. For example, a button list "TX,ATT" results in
        /// updateButtons("TX,ATT"), then updateButton("TX", …) and updateButton("ATT", …).
        /// </summary>
        private void _initRadioDisplayFromRadioState()
        {
            ExternalHtmlCall("updateVersion", new object[] { _client.Version }, true);
            ExternalHtmlCall("updateRadioName", new[] { _radio.GetName() }, true);
            ExternalHtmlCall("updateDriver", new[] { _radio.GetFullName() + " v" + _radio.GetVersion() }, true);
            ExternalHtmlCall("updateAlphaText", new object[] { _client.AlphaText }, true);
            ExternalHtmlCall("updateControlOp", new object[] { _client.LastUser }, true);
            ExternalHtmlCall("updateUptime", new object[] { _client.Uptime }, true);
            ExternalHtmlCall("updateTime", new object[] { _client.Time }, true);

            // Frequencies are sent only when not null; the other values are sent even if null.
            if (_radio.RadioState().GetFrequencyA() != null)
            {
                ExternalHtmlCall("updateFrequencyA", new[] { _radio.RadioState().GetFrequencyA() }, true);
            }

            if (_radio.RadioState().GetFrequencyB() != null)
            {
                ExternalHtmlCall("updateFrequencyB", new[] { _radio.RadioState().GetFrequencyB() }, true);
            }

            ExternalHtmlCall("updateButtons", new[] { _radio.RadioState().GetButtons() }, true);
            ExternalHtmlCall("updateDropdowns", new[] { _radio.RadioState().GetDropdowns() }, true);
            ExternalHtmlCall("updateSliders", new[] { _radio.RadioState().GetSliders() }, true);
            ExternalHtmlCall("updateMessages", new[] { _radio.RadioState().GetMessages() }, true);
            ExternalHtmlCall("updateStatuses", new[] { _radio.RadioState().GetStatuses() }, true);
            ExternalHtmlCall("updateMeters", new[] { _radio.RadioState().GetMeters() }, true);


            // The null-conditional makes this false for both null and empty lists, so Split is
            // never called on null.
            if (_radio.RadioState().GetButtons()?.Length > 0)
            {
                foreach (string btn in _radio.RadioState().GetButtons().Split(','))
                {
                    ExternalHtmlCall("updateButton", new[] { btn, _radio.RadioState().GetButton(btn) }, true);
                }
            }

            if (_radio.RadioState().GetDropdowns()?.Length > 0)
            {
                foreach (string ddn in _radio.RadioState().GetDropdowns().Split(','))
                {
                    ExternalHtmlCall("updateDropdownList", new[] { ddn, _radio.RadioState().GetList(ddn) }, true);
                }
            }

			if (_radio.RadioState().GetDropdowns()?.Length > 0)
			{
				foreach (string ddn in _radio.RadioState().GetDropdowns().Split(','))
				{
					ExternalHtmlCall("updateDropdown", new[] { ddn, _radio.RadioState().GetDropdown(ddn) }, true);
				}
			}

			if (_radio.RadioState().GetSliders()?.Length > 0)
            {
                foreach (string sli in _radio.RadioState().GetSliders().Split(','))
                {
                    ExternalHtmlCall("updateRange", new[] { sli, _radio.RadioState().GetRange(sli) }, true);
                }
            }

            if (_radio.RadioState().GetSliders()?.Length > 0)
            {
                foreach (string sli in _radio.RadioState().GetSliders().Split(','))
                {
                    ExternalHtmlCall("updateSlider", new[] { sli, _radio.RadioState().GetSlider(sli) }, true);
                }
            }

            if (_radio.RadioState().GetStatuses()?.Length > 0)
            {
                foreach (string sta in _radio.RadioState().GetStatuses().Split(','))
                {
                    ExternalHtmlCall("updateStatus", new[] { sta, _radio.RadioState().GetStatus(sta) }, true);
                }
            }

            if (_radio.RadioState().GetMessages()?.Length > 0)
            {
                foreach (string msg in _radio.RadioState().GetMessages().Split(','))
                {
                    ExternalHtmlCall("updateMessage", new[] { msg, _radio.RadioState().GetMessage(msg) }, true);
                }
            }

            if (_radio.RadioState().GetMeters()?.Length > 0)
            {
                foreach (string met in _radio.RadioState().GetMeters().Split(','))
                {
                    // These names are matched exactly, case-sensitive, here. OnMeterChanged
                    // lowercases the key before comparing.
                    if (met == "smeter")
                    {
                        ExternalHtmlCall("updateSmeter", new[] { _radio.RadioState().GetMeter(met) }, true);
                    }
                    else if (met == "smeterb")
                    {
                        ExternalHtmlCall("updateSmeterB", new[] { _radio.RadioState().GetMeter(met) }, true);
                    }
                    else
                    {
                        ExternalHtmlCall("updateMeter", new[] { met, _radio.RadioState().GetMeter(met) }, true);
                    }
                }
            }

            // The page is shown after every update call has been issued. The script calls
            // themselves are not awaited, so some may still be running.
            webView.Visible = true;
        }

        /// <summary>
        /// Public entry point for the snapshot. It sends the private method through
        /// webView.InvokeIfRequired, the same path every single update takes.
        /// </summary>
        public void InitRadioDisplayFromRadioState()
        {
            webView.InvokeIfRequired(new MethodInvoker(() => { _initRadioDisplayFromRadioState(); }));
        }

        /// <summary>
        /// Every push to the page goes through here. The page function named by name receives args
        /// as its parameters.
        /// </summary>
        private void ExternalHtmlCall(string name, object[] args, bool beginInvoke = true)
        {
            webView.InvokeIfRequired(new MethodInvoker(() =>
            {
                ExternalHtmlCallASync(name, args);
            }));
        }

        /// <summary>
        /// Calls made before CoreWebView2 exists are dropped, not queued. The snapshot sent after
        /// ControlReady brings the page up to date.
        /// </summary>
        private async void ExternalHtmlCallASync(string name, object[] args)
        {
            if (webView != null && webView.CoreWebView2 != null)
            {
                await webView.ExecuteScriptFunctionAsync(name, args);
            }
        }

        /// <summary>
        /// Radio state events pass the new value as the sender; the EventArgs are unused. The
        /// client handlers below work the same way.
        /// </summary>
        private void OnFrequencyAChanged(object sender, EventArgs e)
        {
            ExternalHtmlCall("updateFrequencyA", new[] { sender }, true);
        }

        private void OnFrequencyBChanged(object sender, EventArgs e)
        {
            ExternalHtmlCall("updateFrequencyB", new[] { sender }, true);
        }

        private void OnMeterChanged(object sender, EventArgs e)
        {
            // Senders that are not a KeyValuePair<string, string> are ignored. Keys are compared
            // lowercased, so "SMeter" also goes to updateSmeter.
            if (sender is KeyValuePair<string, string>)
            {
                KeyValuePair<string, string> kv = (KeyValuePair<string, string>)sender;
                if (kv.Key.ToLower() == "smeter")
                {
                    ExternalHtmlCall("updateSmeter", new[] { kv.Value }, true);

                }
                else if (kv.Key.ToLower() == "smeterb")
                {
                    ExternalHtmlCall("updateSmeterB", new[] { kv.Value }, true);
                }
                else
                {
                    ExternalHtmlCall("updateMeter", new[] { kv.Key, kv.Value }, true);
                }
            }
        }
        
        /// <summary>
        /// A "TX" value of true stops the shared timer. A value of false schedules one firing 1000
        /// ms later, and each further false restarts that delay. The page then receives the button
        /// value. If the key is the radio's TX button and the value is false, updateTOT is also
        /// sent with "180".
        /// </summary>
        private void OnButtonChanged(object sender, EventArgs e)
        {
            if (sender is KeyValuePair<string, string>)
            {
                KeyValuePair<string, string> kv = (KeyValuePair<string, string>)sender;
                if (kv.Key == "TX" && kv.Value.ToBool() == true){
                    localCwSideToneTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                }
                else if (kv.Key == "TX" && kv.Value.ToBool() == false)
                {
                    localCwSideToneTimer.Change(1000, System.Threading.Timeout.Infinite);
                }
                ExternalHtmlCall("updateButton", new[] { kv.Key, kv.Value }, true);

                if (_radio.RadioState().GetTXButton() == kv.Key && kv.Value.ToBool() == false)
                {
                    ExternalHtmlCall("updateTOT", new[] { "180" });
                }
            }
            
        }

        /// <summary>
        /// Runs on a thread-pool thread. It is static and touches no instance state, so it serves
        /// every control that shares the timer.
        /// </summary>
        private static void localCwSideToneTimerElapsed(object state)
        {
            CwPaddleDecoder.stopCwString();
        }

        /// <summary>
        /// Sends a dropdown's selected value, keyed by dropdown name.
        /// </summary>
        private void OnDropdownChanged(object sender, EventArgs e)
        {
            if (sender is KeyValuePair<string, string>)
            {
                KeyValuePair<string, string> kv = (KeyValuePair<string, string>)sender;
                ExternalHtmlCall("updateDropdown", new[] { kv.Key, kv.Value }, true);
            }
        }

        /// <summary>
        /// Sends the option list for the named dropdown.
        /// </summary>
        private void OnListChanged(object sender, EventArgs e)
        {
            if (sender is KeyValuePair<string, string>)
            {
                KeyValuePair<string, string> kv = (KeyValuePair<string, string>)sender;
                ExternalHtmlCall("updateDropdownList", new[] { kv.Key, kv.Value }, true);
            }
        }

        private void OnSliderChanged(object sender, EventArgs e)
        {
            if (sender is KeyValuePair<string, string>)
            {
                KeyValuePair<string, string> kv = (KeyValuePair<string, string>)sender;
                ExternalHtmlCall("updateSlider", new[] { kv.Key, kv.Value }, true);
            }
        }

        /// <summary>
        /// Sends a slider's range, separately from its value in OnSliderChanged.
        /// </summary>
        private void OnRangeChanged(object sender, EventArgs e)
        {
            if (sender is KeyValuePair<string, string>)
            {
                KeyValuePair<string, string> kv = (KeyValuePair<string, string>)sender;
                ExternalHtmlCall("updateRange", new[] { kv.Key, kv.Value }, true);
            }
        }

        private void OnMessageChanged(object sender, EventArgs e)
        {
            if (sender is KeyValuePair<string, string>)
            {
                KeyValuePair<string, string> kv = (KeyValuePair<string, string>)sender;
                ExternalHtmlCall("updateMessage", new[] { kv.Key, kv.Value }, true);
            }
        }

        /// <summary>
        /// Only KeyValuePair&lt;string, string&gt; senders are forwarded as name and value; others
        /// are ignored.
        /// </summary>
        private void OnStatusChanged(object sender, EventArgs e)
        {
            if (sender is KeyValuePair<string, string>)
            {
                KeyValuePair<string, string> kv = (KeyValuePair<string, string>)sender;
                ExternalHtmlCall("updateStatus", new[] { kv.Key, kv.Value }, true);
            }
        }

        /// <summary>
        /// The client handlers forward their sender unchanged, each to a fixed page function.
        /// </summary>
        private void _client_ServerTOT(object sender, EventArgs e)
        {
            ExternalHtmlCall("updateTOT", new[] { sender }, true);
        }

        private void _client_ServerClosed(object sender, EventArgs e)
        {
            ExternalHtmlCall("updateClosed", new[] { sender }, true);
        }

        private void _client_ServerInUse(object sender, EventArgs e)
        {
            ExternalHtmlCall("updateInUse", new[] { sender }, true);
        }

        private void _client_ServerOpen(object sender, EventArgs e)
        {
            ExternalHtmlCall("updateOpen", new[] { sender }, true);
        }

        private void _client_ServerAlpha(object sender, EventArgs e)
        {
            ExternalHtmlCall("updateAlphaText", new[] { sender }, true);
        }

        private void _client_ServerLastUser(object sender, EventArgs e)
        {
            ExternalHtmlCall("updateControlOp", new[] { sender }, true);
        }

        /// <summary>
        /// The heartbeat's payload goes to updateUptime, the same function the snapshot fills from
        /// _client.Uptime.
        /// </summary>
        private void _client_ServerHeartbeat(object sender, EventArgs e)
        {
            ExternalHtmlCall("updateUptime", new[] { sender }, true);
        }

        private void _client_ServerTime(object sender, EventArgs e)
        {
            ExternalHtmlCall("updateTime", new[] { sender }, true);
        }

        private void _client_ServerVersion(object sender, EventArgs e)
        {
            ExternalHtmlCall("updateVersion", new[] { sender }, true);
        }

        // implementing external function


        public void Log(string msg)
        {
            if (DebugInfo != null)
            {
                DebugInfo?.Invoke(msg, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called from page script. It forwards to the radio without updating the page; the display
        /// changes only when the radio state raises its change event. If Init has not stored a
        /// radio, this throws.
        /// </summary>
        public void SetFrequencyA(string freq)
        {
            _radio.SetFrequencyA(freq);
        }

        public void SetFrequencyB(string freq)
        {
            _radio.SetFrequencyB(freq);
        }

        /// <summary>
        /// The value is passed to the radio as a string; OnButtonChanged later sees whatever the
        /// radio reports back.
        /// </summary>
        public void SetButton(string name, string value)
        {
            _radio.SetButton(name, value);
            
        }

        public void SetDropdown(string name, string value)
        {
            _radio.SetDropdown(name, value);
        }

        public void SetSlider(string name, string value)
        {
            _radio.SetSlider(name, value);
        }

        public void SetMessage(string name, string value)
        {
            _radio.SetMessage(name, value);
        }


        /// <summary>
        /// Dock Fill makes the browser fill the control, so the fixed 150×150 size is only a
        /// starting value.
        /// </summary>
        private void InitializeComponent()
        {
            this.webView = new Microsoft.Web.WebView2.WinForms.WebView2();
            ((System.ComponentModel.ISupportInitialize)(this.webView)).BeginInit();
            this.SuspendLayout();
            // 
            // webView
            // 
            this.webView.CreationProperties = null;
            this.webView.DefaultBackgroundColor = System.Drawing.Color.White;
            this.webView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webView.Location = new System.Drawing.Point(0, 0);
            this.webView.Name = "webView";
            this.webView.Size = new System.Drawing.Size(150, 150);
            this.webView.TabIndex = 1;
            this.webView.ZoomFactor = 1D;
            // 
            // HtmlRadioControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.webView);
            this.Name = "HtmlRadioControl";
            ((System.ComponentModel.ISupportInitialize)(this.webView)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Handlers are removed before the browser is disposed, so radio or client events cannot
        /// reach a disposed WebView2. The static side-tone timer is shared by all instances and is
        /// left running.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                RemoveEvents();

                if (!webView.Disposing && !webView.IsDisposed)
                {
                    webView.Dispose();
                }
            }
            if (disposing && components != null) { components.Dispose(); }
            base.Dispose(disposing);
        }
    }
}
