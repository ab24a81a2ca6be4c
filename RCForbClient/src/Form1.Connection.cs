/*
 * Drives the main window through a station session. A lobby click or the New Connection dialog
 * reaches BeginConnection, which creates any enabled virtual COM ports and starts
 * ConnectionManager. On Connected, the UI thread builds the server info, radio, rotator, relay and
 * amp clients over the one network client. A worker then waits for the radio state, sends the
 * login, and hands back to the UI thread to open external devices and load the HTML radio control.
 * ConnectionFailed and ConnectionLost arrive off the UI thread; they wait for that worker, tear
 * everything down and return to the lobby, optionally reconnecting to the last station. The
 * remaining handlers push ribbon settings into AudioManager and OptionsMananger.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using RalsaRex.API;
using RalsaRex.Controls;
using RalsaRex.NLua;
using RalsaRex.Networking;
using RalsaRex.RCF;
using RalsaRex.SCF;
using RalsaRex.VoIP;


namespace RCForbClient
{
    public partial class Form1 : DevExpress.XtraBars.Ribbon.RibbonForm
    {
        #region Events

        /// <summary>
        /// Device requests may come from other threads, so each change is made on the ribbon
        /// control's thread.
        /// </summary>
        private void DeviceManager_DeviceRequestVoxToggle(object sender, EventArgs e)
        {
            ribbonControl1.InvokeIfRequired(new MethodInvoker(delegate
            {
                barToggleSwitchItemAudioVox.Checked = !barToggleSwitchItemAudioVox.Checked;
            }));
        }

        private void DeviceManager_DeviceRequestMicLevelDn(object sender, EventArgs e)
        {
            ribbonControl1.InvokeIfRequired(new MethodInvoker(delegate
            {
                // Levels run 0..200 in steps of 1. At 0 a further step down is ignored, and the
                // track bar and AudioManager are always set to the same value.
                int vol = barEditItemMicTrackBar.EditValue.ToString().ToInt();
                if (vol > 0)
                {
                    barEditItemMicTrackBar.EditValue = vol - 1;
                    AudioManager.MicrophoneLevel = vol - 1;
                    ShowWaitForm(AudioManager.MicrophoneLevel + "% MIC LVL", "RCForb Client", false, 750);
                }
            }));
        }

        private void DeviceManager_DeviceRequestMicLevelUp(object sender, EventArgs e)
        {
            ribbonControl1.InvokeIfRequired(new MethodInvoker(delegate
            {
                int vol = barEditItemMicTrackBar.EditValue.ToString().ToInt();
                // At 200 a further step up is ignored; for example, 199 becomes 200 and the next
                // request does nothing.
                if (vol < 200)
                {
                    barEditItemMicTrackBar.EditValue = vol + 1;
                    AudioManager.MicrophoneLevel = vol + 1;
                    ShowWaitForm(AudioManager.MicrophoneLevel + "% MIC LVL", "RCForb Client", false, 750);
                }
            }));
        }

        private void DeviceManager_DeviceRequestVolumeChange(object sender, EventArgs e)
        {
            // The volume arrives as text in the sender, a fraction such as 0.35, which is shown on
            // the track bar as 35.
            float vol = sender.ToString().ToSingle();
            ribbonControl1.InvokeIfRequired(new MethodInvoker(delegate
            {
                barEditItemVolumeTrackBar.EditValue = (vol * 100f).ToString().ToInt();
                AudioManager.Volume = vol;
            }));
        }

        private void lobbyUserControl1_RemoteClicked(object sender, EventArgs e)
        {
            // Clicks are ignored while a connection is being made or is up.
            if (!netmgr.IsConnectingOrConnected)
            {
                RemoteConnection rmt = sender as RemoteConnection;
                this.BeginConnection(rmt);
            }
            else
            {
                DebugControl.Error("Form1", "Already connected or still connecting.");
            }
        }

        private void TrackUserOnlineQueueWork(RemoteConnection rmt = null)
        {
            // Reports the user as online off the UI thread. The message returned by the call is
            // discarded.
            ThreadPool.QueueUserWorkItem((Object o) => { string m; UserManager.TrackUserOnline(rmt.Username, rmt.Password, out m, rmt.OrbId); });
        }

        private void BeginConnection(RemoteConnection rmt)
        {
            // Serializes connection starts from the lobby, the New Connection dialog and the
            // reconnect path.
            lock (remoteConnectionLock)
            {
                if (rmt != null)
                {
                    // assignments
                    if (!_username.IsEmpty(false) && !_password.IsEmpty(false))
                    {
                        // Only when signed in with both a name and a password does the station get
                        // those credentials, with the password as its MD5 hash. Otherwise the
                        // connection keeps the credentials it already carried.
                        rmt.Username = _username;
                        rmt.Password = Encryption.GetMD5(_password);
                        TrackUserOnlineQueueWork(rmt);
                    }
                    // Remembered for automatic reconnect and for the memories control's ORB id
                    // once connected.
                    _lastRemote = rmt;

                    // Virtual ports are created before connecting. The shutdown check follows
                    // because the preparation pumps window messages, and the window may have
                    // started closing meanwhile.
                    prepareVirtualComPorts();

                    if (shuttingDown) return;

                    // setup
                    this.Text = rmt.RemoteName;
                    barButtonItem6.BeginUpdate();
                    barButtonItem6.ImageUri = "Delete";
                    barButtonItem6.Caption = "Disconnect";
                    barButtonItem6.EndUpdate();

                    // Older servers show both the radio port and the VoIP port, for example
                    // host:4525,4526.
                    if (rmt.Type == ConnectionManager.ServerType.V7_Speex)
                    {
                        ShowWaitForm("Connecting...", rmt.Domain + ":" + rmt.Port + "," + rmt.VoipPort, false);
                    }
                    else
                    {
                        ShowWaitForm("Connecting...", rmt.Domain + ":" + rmt.Port, false);
                    }

                    // Credentials must be set before BeginConnect, because SendLogin reads them
                    // once the radio state has arrived.
                    netmgr.SetCredentials(rmt.Username, rmt.Password);
                    netmgr.BeginConnect(rmt.Domain, rmt.Port, rmt.Type, rmt.VoipPort);
                }
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoOptimization)]
        private void prepareVirtualComPorts()
        {
            //Sometimes we get duplicates on repeat connects and look like duplicate device ports and check validation refuses to create virtual serial port
            //It seems to take the OS a amoment to recognize that the device is gone but we opened a new virtual port number
            //so we will put a few wait empty tasks
            //we also show any exceptions we got
            List<Exception> exceptions = new List<Exception>();
            // Each enabled virtual device gets its port created, then ten rounds of message
            // pumping with 10 ms sleeps, about 100 ms, before the next device. The setup methods
            // all receive the one shared exception list.
            if (DeviceManager.VirtualRadio_Enabled)
            {
                ShowWaitForm("Preparing...", "Creating " + DeviceManager.VirtualRadio_Port + " for Virtual Radio", false);
                DeviceManager.SetupVirtualRadio(exceptions);
                for (int i = 0; i < 10; i++)
                {
                    Application.DoEvents(); // wait a split second
                    Thread.Sleep(10);       // idle for a few miliseconds
                }
            }
            if (DeviceManager.VirtualRotator_Enabled)
            {
                ShowWaitForm("Preparing...", "Creating " + DeviceManager.VirtualRotator_Port + " for Virtual Rotator", false);
                DeviceManager.SetupVirtualRotator(exceptions);
                for (int i = 0; i < 10; i++)
                {
                    Application.DoEvents(); // wait a split second
                    Thread.Sleep(10);       // idle for a few miliseconds
                }
            }
            if (DeviceManager.VirtualWinkey_Enabled)
            {
                ShowWaitForm("Preparing...", "Creating " + DeviceManager.VirtualWinkey_Port + " for Virtual WinKey", false);
                DeviceManager.SetupVirtualWinKey(exceptions);
                for (int i = 0; i < 10; i++)
                {
                    Application.DoEvents(); // wait a split second
                    Thread.Sleep(10);       // idle for a few miliseconds
                }
            }
            if (exceptions != null && exceptions.Count > 0)
            {
                foreach (Exception ex in exceptions)
                {
                    // Where an exception wraps another, the inner exception's type is the title
                    // and both messages are shown.
                    if (ex.InnerException != null)
                    {
                        SystemMessageDialog.ShowMessageSafe(this, ex.InnerException.GetType().ToString(), ex.Message + Environment.NewLine + ex.InnerException.Message);
                    }
                    else
                    {
                        SystemMessageDialog.ShowMessageSafe(this, ex.GetType().ToString(), ex.Message);
                    }
                }
            }
        }

        private void netmgr_ConnectionLost(object sender, EventArgs e)
        {
            // A station typed into New Connection is saved only on success, so a drop clears the
            // pending save.
            _addRemoteToDatabaseOnSuccessConnect = null;

            // The radio-state worker is joined before teardown, so it does not keep running
            // against clients that are being disconnected.
            if (waitForRadioStateThread != null)
            {
                if (waitForRadioStateThread.IsAlive)
                {
                    ShowWaitForm("ConnectionLost", "WaitForRadioStateThread...", false);
                    waitForRadioStateThread.Join();
                }
                waitForRadioStateThread = null;
            }

            if (!shuttingDown)
            {
                lobbyUserControl1.RemoteClicked += new EventHandler(lobbyUserControl1_RemoteClicked);

                // Compared by reference: EventArgs.Empty marks a user disconnect, which neither
                // reconnects nor warns. Any other drop either sets up an automatic reconnect or
                // tells the user.
                if (e != System.EventArgs.Empty)
                {
                    if (OptionsMananger.AutoReconnect)
                    {
                        _reconnecting = true;
                    }
                    else
                    {
                        SystemMessageDialog.ShowMessageSafe(this, "Connection Lost", "Your connection to the server was dropped.");
                    }
                }

                // Teardown runs on the UI thread.
                this.BeginInvokeIfRequired(new MethodInvoker(connectionFailedLost_DoInvokedWork));
            }
        }

        private void netmgr_ConnectionFailed(object sender, EventArgs e)
        {
            _addRemoteToDatabaseOnSuccessConnect = null;

            if (waitForRadioStateThread != null)
            {
                if (waitForRadioStateThread.IsAlive)
                {
                    ShowWaitForm("ConnectionFailed", "WaitForRadioStateThread...", false);
                    waitForRadioStateThread.Join();
                }
                waitForRadioStateThread = null;
            }

            if (!shuttingDown)
            {
                // The sender is the reason array raised by ConnectionManager.
                ConnectionManager.ConnectionFailedReason[] conFailReasons = sender as ConnectionManager.ConnectionFailedReason[];
                if (sender != null)
                {
                    string message = "";
                    // show exception
                    string msg_Exception = "";
                    if (netmgr.LastSocketException != null)
                    {
                        msg_Exception += netmgr.LastSocketException.Message + Environment.NewLine;
                    }

                    // show failure reasons
                    string msg_ConnectionFailedReasons = "";
                    foreach (ConnectionManager.ConnectionFailedReason fail in conFailReasons)
                    {
                        msg_ConnectionFailedReasons +=
                            "  " + fail.ToString() + Environment.NewLine;
                    }

                    {
                        // build the overall message
                        message = "";
                        // Reasons come first, and two or more reasons give "errors" in the
                        // heading. The socket exception's message follows, with its own heading
                        // only when there were no reasons.
                        if (msg_ConnectionFailedReasons.Length > 0)
                        {
                            message += "Connection failed with the following error" + ((conFailReasons.Length > 1) ? "s" : "") + ":" + Environment.NewLine;
                            message += msg_ConnectionFailedReasons + Environment.NewLine;
                        }
                        if (msg_Exception.Length > 0)
                        {
                            if (message.Length == 0)
                            {
                                message += "Connection failed with the following exception:" + Environment.NewLine;
                            }
                            message += msg_Exception;
                        }
                    }

                    // Invoke blocks this thread until the message box, shown on the UI thread, is
                    // dismissed.
                    this.Invoke((System.Action)(() =>
                    {
                        CloseWaitForm();
                        XtraMessageBox.Show(this, message, "Connection Failure", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }));
                }

                lobbyUserControl1.RemoteClicked += new EventHandler(lobbyUserControl1_RemoteClicked);

                this.BeginInvokeIfRequired(new MethodInvoker(connectionFailedLost_DoInvokedWork));
            }
        }

        private void connectionFailedLost_DoInvokedWork()
        {
            // Devices are told first, then each network-side client is disconnected and dropped,
            // and then the controls that used those clients are disabled.
            DeviceManager.OnRemoteDisconnected();

            if (serverinfo != null)
            {
                serverinfo.Disconnect();
                serverinfo = null;
            }

            if (radio != null)
            {
                radio.Disconnect();
                radio = null;
            }

            if (rotator != null)
            {
                rotator.Disconnect();
                rotator = null;
            }

            if (relay != null)
            {
                relay.Disconnect();
                relay = null;
            }

            if (amp != null)
            {
                amp.Disconnect();
                amp = null;
            }

            MemoriesControl.Disable();
            NumberPadControl.Disable();
            ChatControl.Disable();
            CwKeyingControl.Disable();
            RotatorControl.Disable();
            RelayControl.Disable();
            AmpControl.Disable();

            panelControl1.InvokeIfRequired(new MethodInvoker(delegate
            {
                this.EnableLobbyControls();
            }));

            // Set by netmgr_ConnectionLost for an unplanned drop while auto reconnect is on. It is
            // cleared here so the reconnect is started once.
            if (_reconnecting)
            {
                _reconnecting = false;
                ShowWaitForm("Connection Lost", "Automatically reconnecting...", false);
                ThreadPool.QueueUserWorkItem(new WaitCallback(DoReconnectWorkItem));
            }
            else
            {
                CloseWaitForm();
            }
        }

        private void DoReconnectWorkItem(object o)
        {
            ShowWaitForm("Please Wait", "Reconnecting...", false);
            // Waits a second, then reconnects only if the window is not closing, a previous
            // station exists and nothing is already connecting. BeginConnection itself runs on the
            // UI thread.
            Thread.Sleep(1000);
            if (!shuttingDown)
            {
                if (_lastRemote != null)
                {
                    if (!netmgr.IsConnectingOrConnected)
                    {
                        panelControl1.InvokeIfRequired(new MethodInvoker(delegate
                        {
                            BeginConnection(_lastRemote);
                        }));
                    }
                }
            }
        }

        private void netmgr_Connected(object sender, EventArgs e)
        {
            // Raised on ConnectionManager's worker thread, while the setup below must run on the
            // UI thread.
            panelControl1.InvokeIfRequired(new MethodInvoker(netmgr_Connected_DoInvokedWork));
        }

        private void netmgr_Connected_DoInvokedWork()
        {
            // A station from New Connection is added to the lobby database once connected, unless
            // one with the same domain, radio port and VoIP port already exists.
            if (_addRemoteToDatabaseOnSuccessConnect != null)
            {
                RemoteConnection rmt = _addRemoteToDatabaseOnSuccessConnect;
                _addRemoteToDatabaseOnSuccessConnect = null;
                if (!lobbyUserControl1.rDB.RemoteExists(rmt.Domain, rmt.Port, rmt.VoipPort))
                {
                    lobbyUserControl1.rDB.AddRemote(rmt.RemoteName,
                        rmt.Domain, rmt.Port,
                        rmt.VoipPort,
                        rmt.GridSquare, "0.7.0000");
                }
            }

            ShowWaitForm("Connected", "Initializing Objects...", false);
            // Leftover clients are disconnected before all five are recreated over the same
            // network client.
            if (serverinfo != null) serverinfo.Disconnect();
            if (radio != null) radio.Disconnect();
            if (rotator != null) rotator.Disconnect();
            if (relay != null) relay.Disconnect();
            if (amp != null) amp.Disconnect();
            serverinfo = new ServerInfoClient(netmgr.Client);
            radio = new RadioClient(netmgr.Client, new RadioState());
            rotator = new RotatorClient(netmgr.Client, new RotatorState());
            relay = new RelayClient(netmgr.Client, new RelayState());
            amp = new AmpClient(netmgr.Client, new AmpState());

            RalsaRex.NLua.Interface.AddRadioToLua(radio);
            RalsaRex.NLua.Interface.AddRotatorToLua(rotator);
            RalsaRex.NLua.Interface.AddRelayToLua(relay);
            RalsaRex.NLua.Interface.AddAmpToLua(amp);

            // DeviceManager gets the new network, radio and rotator clients before the controls
            // are initialized.
            DeviceManager.Init(netmgr, radio, rotator);

            // setup controls
            MemoriesControl.Init(radio, serverinfo, _lastRemote.OrbId);
            NumberPadControl.Init(radio);
            BandsControl.Init(radio);
            // Without a signed-in name, chat and CW keying run as guest.
            ChatControl.Init(netmgr.Client, _username.IsEmpty(false) ? "guest" : _username);
            CwKeyingControl.Init(_username.IsEmpty(false) ? "guest" : _username, radio);
            RotatorControl.Init(rotator);
            RelayControl.Init(relay);
            AmpControl.Init(amp);

            // Errors, warnings and info messages from every state object go to the debug log,
            // tagged with their source.
            radio.RadioState().Error += new EventHandler((s, ea) => { DebugControl.Error("RadioState.Error", s.ToString()); });
            radio.RadioState().Warn += new EventHandler((s, ea) => { DebugControl.Warning("RadioState.Warn", s.ToString()); });
            radio.RadioState().Info += new EventHandler((s, ea) => { DebugControl.Trace("RadioState.Info", s.ToString()); });
            rotator.RotatorState().Error += new EventHandler((s, ea) => { DebugControl.Error("RotatorState.Error", s.ToString()); });
            rotator.RotatorState().Warn += new EventHandler((s, ea) => { DebugControl.Warning("RotatorState.Warn", s.ToString()); });
            rotator.RotatorState().Info += new EventHandler((s, ea) => { DebugControl.Trace("RotatorState.Info", s.ToString()); });
            relay.RelayState().Error += new EventHandler((s, ea) => { DebugControl.Error("RelayState.Error", s.ToString()); });
            relay.RelayState().Warn += new EventHandler((s, ea) => { DebugControl.Warning("RelayState.Warn", s.ToString()); });
            relay.RelayState().Info += new EventHandler((s, ea) => { DebugControl.Trace("RelayState.Info", s.ToString()); });
            amp.AmpState().Error += new EventHandler((s, ea) => { DebugControl.Error("AmpState.Error", s.ToString()); });
            amp.AmpState().Warn += new EventHandler((s, ea) => { DebugControl.Warning("AmpState.Warn", s.ToString()); });
            amp.AmpState().Info += new EventHandler((s, ea) => { DebugControl.Trace("AmpState.Info", s.ToString()); });

            lobbyUserControl1.Visible = false;
            audioControl1.Visible = true;

            ShowWaitForm("Connected", "Waiting for Radio State...", false);
            // Waiting for the radio state blocks, so it runs on a background thread. Its handle is
            // kept so that the failure and loss paths can join it.
            waitForRadioStateThread = new Thread(new ParameterizedThreadStart(waitForRadioStateThreadWorker));
            waitForRadioStateThread.IsBackground = true;
            waitForRadioStateThread.Start(radio);
        }

        private void waitForRadioStateThreadWorker(object r)
        {
            RadioClient radio = r as RadioClient;
            if (radio != null)
            {
                if (radio.IsConnected())
                {
                    bool didtimeout = false;
                    if (!radio.RadioState().IsStateReady())
                    {
                        //wait for it
                        AutoResetEvent waitForRadioState = new AutoResetEvent(false);
                        // Subscribed before SetProtocolRCS asks for the state, so a quick reply
                        // still sets the event.
                        radio.RadioState().StateReady += new EventHandler(delegate
                        {
                            DebugControl.Trace("MainForm", "RadioClient.RadioState().StateReady Setting waitForRadioState");
                            waitForRadioState.Set();
                        });
                        serverinfo.SetProtocolRCS();
                        // Waits at most 15 s. On timeout the login is still sent, and the user is
                        // warned afterwards.
                        if (!waitForRadioState.WaitOne(TimeSpan.FromSeconds(15), true))
                        {
                            didtimeout = true;
                        }
                    }
                    // Nothing more is done once the window is closing.
                    if (shuttingDown) return;
                    netmgr.SendLogin();
                    if (didtimeout)
                    {
                        SystemMessageDialog.ShowMessageSafe(this, "RadioState Timeout", "Radio State data is not flowing properly between the server and client. If you have anti-virus or firewall software running, temporarily disabling it may resolve the issue.");
                    }
                    this.BeginInvokeIfRequired(new MethodInvoker(afterWaitingForRadioState_DoInvokedWork));
                }
            }
            waitForRadioStateThread = null;
        }

        private void afterWaitingForRadioState_DoInvokedWork()
        {
            // check if devices are ready to enable
            Exception[] exceptions = null;
            bool showErrorMessage = false;
            // Runs only while the radio client held by DeviceManager is connected. A link that
            // dropped during the wait leaves teardown to the loss path.
            if (DeviceManager.RadioClient != null && DeviceManager.RadioClient.IsConnected())
            {
                if (shuttingDown) return;
                ShowWaitForm("Connected", "Loading Devices...", false);

                // SetupK3Remote, serial CAT, PTT and CW are set up before OnRemoteConnected. If
                // that call fails, each exception it returned is shown, or a generic message when
                // it returned none.
                DeviceManager.SetupK3Remote();
                DeviceManager.SetupSerialCAT();
                DeviceManager.SetupSerialPTT();
                DeviceManager.SetupSerialCW();
                if (!DeviceManager.OnRemoteConnected(out exceptions))
                {
                    showErrorMessage = true;
                }

                // Shutdown is rechecked after each stage that can take time or show messages.
                if (shuttingDown) return;

                if (showErrorMessage)
                {
                    if (exceptions != null)
                    {
                        foreach (Exception ex in exceptions)
                        {
                            if (ex.InnerException != null)
                            {
                                SystemMessageDialog.ShowMessageSafe(this, ex.InnerException.GetType().ToString(), ex.Message + Environment.NewLine + ex.InnerException.Message);
                            }
                            else
                            {
                                SystemMessageDialog.ShowMessageSafe(this, ex.GetType().ToString(), ex.Message);
                            }
                        }
                    }
                    else
                    {
                        SystemMessageDialog.ShowMessageSafe(this, "External Device Error", "Unknown fault opening an external device.");
                    }
                }

                if (shuttingDown) return;
                panelControl1.InvokeIfRequired(new MethodInvoker(delegate
                {
                    this.EnableRadioControls();
                }));
            }
        }

        private void EnableRadioControls()
        {
            if (!shuttingDown)
            {
                ShowWaitForm("Loading...", "Enabling Radio Controls...", false);
                CreateHtmlRadioControl();
            }
        }

        /// <summary>
        /// Detaches the events, takes the control out of the panel with layout suspended, and
        /// disposes it. It does nothing when no control exists.
        /// </summary>
        private void RemoveHtmlRadioControl()
        {
            if (htmlradio != null)
            {
                htmlradio.ControlReady -= new EventHandler(onHtmlRadioControlReady);
                htmlradio.DebugInfo -= new EventHandler(htmlradio_DebugInfo);
                htmlradio.RemoveEvents();
                panelControl1.SuspendLayout();
                if (panelControl1.Controls.Contains(htmlradio))
                {
                    panelControl1.Controls.Remove(htmlradio);
                }
                panelControl1.ResumeLayout();
                htmlradio.Dispose();
                htmlradio = null;
            }
        }
        private void CreateHtmlRadioControl(bool addToPanel = true)
        {
            // Any previous control is removed first, so only one exists at a time.
            this.RemoveHtmlRadioControl();
            htmlradio = new HtmlRadioControl(Utils.GetUserDataPath());
            htmlradio.ControlReady += new EventHandler(onHtmlRadioControlReady);
            htmlradio.DebugInfo += new EventHandler(htmlradio_DebugInfo);
            htmlradio.Visible = true;
            htmlradio.Dock = DockStyle.Fill;
            // The control is created before Init hands it the radio and server info clients.
            // Readiness comes back through ControlReady.
            htmlradio.CreateControl();
            htmlradio.Init(radio, serverinfo);
        }

        public void onHtmlRadioControlReady(object sender, EventArgs args)
        {
            // ControlReady may be raised off the UI thread, so the work is marshalled to the
            // panel's thread.
            panelControl1.InvokeIfRequired(new MethodInvoker(delegate
            {
                HtmlRadioControlReady();
            }));
        }

        private void htmlradio_DebugInfo(object sender, EventArgs e)
        {
            if (!shuttingDown)
            {
                DebugControl.Trace("HtmlRadio", sender.ToString());
            }
        }

        private void EnableLobbyControls()
        {
            if (!shuttingDown)
            {
                // Restores the lobby view and switches the ribbon button back to New Connection;
                // barButtonItem6_ItemClick reads that caption to pick its action.
                this.Text = "RCForb Client by RalsaRex.com";
                audioControl1.Visible = false;
                lobbyUserControl1.Visible = true;
                lobbyUserControl1.Enabled = true;
                barButtonItem6.BeginUpdate();
                barButtonItem6.ImageUri = "Add";
                barButtonItem6.Caption = "New Connection";
                barButtonItem6.EndUpdate();
                this.RemoveHtmlRadioControl();
            }
        }

        private void barButtonItem6_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The caption records the state: BeginConnection sets Disconnect and
            // EnableLobbyControls sets New Connection. The result of a disconnect arrives later as
            // ConnectionLost with EventArgs.Empty.
            if (barButtonItem6.Caption == "Disconnect")
            {
                ShowWaitForm("Disconnecting", "Please wait for things to close...", false);
                netmgr.Disconnect();
            }
            else
            {
                NewConnectionDialog();
            }
        }

        private void NewConnectionDialog()
        {
            using (AddRemotePopupControl ctrl = new AddRemotePopupControl())
            {
                if (XtraDialog.Show(ctrl, "New Connection", MessageBoxButtons.OKCancel) == DialogResult.OK)
                {
                    // An empty domain offers Retry, which reopens the dialog through BeginInvoke
                    // after this one has been disposed.
                    if (ctrl.DomainOrIP.IsEmpty(false))
                    {
                        if (XtraMessageBox.Show(this, "The remote domain/ip can not be empty.", "Missing Data", MessageBoxButtons.RetryCancel) == DialogResult.Retry)
                        {
                            this.BeginInvoke((MethodInvoker)(() =>
                            {
                                this.NewConnectionDialog();
                            }));
                        }
                    }
                    else
                    {
                        if (!netmgr.IsConnectingOrConnected)
                        {
                            RemoteConnection rmt = new RemoteConnection();
                            rmt.Domain = ctrl.DomainOrIP;

                            // Any VoIP port above zero means an older Speex server; zero means a
                            // current Opus one.
                            rmt.Type = ConnectionManager.ServerType.V10_Opus;
                            if (ctrl.VoipPort > 0)
                            {
                                rmt.Type = ConnectionManager.ServerType.V7_Speex;
                            }
                            rmt.Port = ctrl.RadioPort;
                            rmt.VoipPort = ctrl.VoipPort;
                            rmt.GridSquare = ctrl.Grid;
                            // A blank name leaves the connection's default name in place.
                            if (!ctrl.RemoteName.IsEmpty(false))
                            {
                                rmt.RemoteName = ctrl.RemoteName;
                            }
                            // Saved to the lobby database only if the connection succeeds; a
                            // failure or loss clears it.
                            _addRemoteToDatabaseOnSuccessConnect = rmt;
                            this.BeginConnection(rmt);
                        }
                    }
                }
            }
        }

        private void barStaticItem1_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            ShowLoginForm(null, null);
        }

        private void barButtonItem2_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            this.Close();
        }

        private void barButtonItem1_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The dock layout goes to layout.xml, a relative path resolved against the process's
            // current directory.
            this.dockManager1.SaveLayoutToXml("layout.xml");
        }

        private void barButtonItem9_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (XtraMessageBox.Show(this, "Are you sure you want you sign out? " + Environment.NewLine + Environment.NewLine + "This will erase all saved login information.", "Confirm", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Clears the stored and in-memory credentials, then disconnects any live
                // connection.
                UserManager.ClearSavedLogin();
                _username = null;
                _password = null;
                UpdateDisplayAfterLoginChanges();
                if (netmgr != null)
                {
                    if (netmgr.Client != null && netmgr.Client.IsConnected())
                    {
                        netmgr.Disconnect();
                    }
                }
            }
        }

        private void barToggleSwitchItemAudioVox_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            // ConnectionManager reads VOX detection each time the VOX state changes, so the switch
            // takes effect at once.
            AudioManager.VoxDetection = barToggleSwitchItemAudioVox.Checked;
            barToggleSwitchItemAudioVox.Caption = barToggleSwitchItemAudioVox.Checked ? " ON" : "OFF";
        }

        private void barEditItemSpeakerComboBox_EditValueChanged(object sender, System.EventArgs e)
        {
            BarEditItem item = sender as BarEditItem;
            if (item != null)
            {
                RepositoryItemComboBox cbox = item.Edit as RepositoryItemComboBox;
                if (cbox != null)
                {
                    // Devices are picked by their display name and are only opened when a
                    // connection starts voice, hence the reconnect notice.
                    AudioManager.PlaybackDevice = cbox.GetDisplayText(item.EditValue);
                    ReconnectAlertMessage("You must reconnect for any changes to take effect.");
                }
            }
        }

        private void barEditItemMicrophoneComboBox_EditValueChanged(object sender, System.EventArgs e)
        {
            BarEditItem item = sender as BarEditItem;
            if (item != null)
            {
                RepositoryItemComboBox cbox = item.Edit as RepositoryItemComboBox;
                if (cbox != null)
                {
                    AudioManager.CaptureDevice = cbox.GetDisplayText(item.EditValue);
                    ReconnectAlertMessage("You must reconnect for any changes to take effect.");
                }
            }
        }

        private void barEditItemVolumeTrackBar_EditValueChanged(object sender, System.EventArgs e)
        {
            TrackBarControl ctrl = sender as TrackBarControl;
            if (ctrl != null)
            {
                // Volume is the fraction of the track bar's range; for example, 50 of a maximum of
                // 100 gives 0.5.
                AudioManager.Volume = Convert.ToSingle(ctrl.Value) / Convert.ToSingle(ctrl.Properties.Maximum);
            }
        }

        private void barEditItemMicTrackBar_EditValueChanged(object sender, System.EventArgs e)
        {
            TrackBarControl ctrl = sender as TrackBarControl;
            if (ctrl != null)
            {
                AudioManager.MicrophoneLevel = ctrl.Value;
            }
        }

        private void barEditItemVolumeTrackBar_EditValueChanged_1(object sender, EventArgs e)
        {

        }

        private void barEditItemMicTrackBar_EditValueChanged_1(object sender, EventArgs e)
        {

        }

        private void barEditItemAudioDelaySpinEdit_EditValueChanged(object sender, EventArgs e)
        {
            SpinEdit ctrl = sender as SpinEdit;
            if (ctrl != null)
            {
                // The latency is rounded to whole milliseconds.
                AudioManager.MaxDesiredVoipLatency = Convert.ToInt32(ctrl.Value);
            }
        }

        private void barToggleSwitchItemAudioLowLatency_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            AudioManager.LowLatency = barToggleSwitchItemAudioLowLatency.Checked;
            barToggleSwitchItemAudioLowLatency.Caption = barToggleSwitchItemAudioLowLatency.Checked ? " ON" : "OFF";
        }

        private void barToggleSwitchItemTouchMode_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            // Errors from applying touch mode are swallowed, so the toggle handler never throws.
            try
            {
                OptionsMananger.TabletTouchMode = barToggleSwitchItemTouchMode.Checked;
                ribbonControl1.OptionsTouch.TouchUI = OptionsMananger.TabletTouchMode.ToDefaultBool();
            }
            catch (Exception)
            {
            }
        }

        #endregion

    }
}
