/*
 * Runs the main window's lifecycle and keeps its ribbon settings page in step with the stored
 * options. On Load, the ribbon editors are set up and then filled from OptionsMananger,
 * AudioManager and DeviceManager. On Shown, the form subscribes to device and lobby events,
 * restores the saved login or prompts for one, tries the startup connection, and queues an update
 * check off the UI thread. On closing, layouts and settings are saved before the remote session
 * and a background thread are shut down. The shuttingDown flag is shared across the lifecycle
 * handlers, and Program.ConnectToRemoteOnStartup carries a pending connection request until a
 * connection to it is begun.
 */
namespace RCForbClient
{
	using System;
	using System.Windows.Forms;

	using DevExpress.Utils;
	using DevExpress.XtraBars;
	using DevExpress.XtraBars.Ribbon;
	using DevExpress.XtraEditors;
	using DevExpress.XtraEditors.Repository;
	using DevExpress.Skins;
	using DevExpress.LookAndFeel;

	using RalsaRex.RCF;
	using RalsaRex.VSP;
	using RalsaRex.Controls;
	using RalsaRex.Networking;
	using RalsaRex.VoIP;
	using RalsaRex.SCF;
	using RalsaRex.DB;    
	using RalsaRex.API;
	using RalsaRex.NLua;

    public partial class Form1 : RibbonForm
	{
        #region *** Event Handlers *** 

        /// <summary>
        /// Saves every layout and setting first, so they persist even when an unhandled exception
        /// skips the teardown that follows. The close is never cancelled here.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A second close request during shutdown returns at once, so the saves and teardown
            // run only once. The same flag stops Move and ResizeEnd from caching window state
            // while the form closes.
            if (shuttingDown)
            {
                return;
            }

            shuttingDown = true;

            ShowWaitForm("Saving ...", "Saving settings, then closing ...", false, 0);

            SaveRibbonLayout();

            DockingManager.SaveDockingLayout(this.dockManager1);

            OptionsMananger.SaveLayoutSettings();

            AudioManager.SaveAudioDeviceSettings();

            DeviceManager.SaveSettings();

            // After an unhandled exception, only the saves above run: devices, network and the
            // radio-state thread are left alone.
            if (!Program.HasUnhandledException)
            {
                // Devices are told the remote has gone before the network link is dropped.
                DeviceManager.OnRemoteDisconnected();

                if (netmgr != null)
                {
                    // Disconnect is called only when a client exists and reports itself connected,
                    // so closing while offline does nothing here.
                    if (netmgr.Client != null && netmgr.Client.IsConnected())
                    {
                        netmgr.Disconnect();
                    }
                }

                this.audioControl1.Visible = false;

                this.RemoveHtmlRadioControl();

                #region Virtual Disclosures

                string[] disclosures = { "Support this project by donating...", "Please wait while shutting down..." };

                Random random = new Random();

                ShowWaitForm("Shutting Down...", disclosures[random.Next(1, disclosures.Length) - 1], false, 0);

                #endregion

                try
                {
                    // Gives the radio-state thread up to one second to finish on its own, and
                    // aborts it only if it is still running after that. Any exception from Join or
                    // Abort is swallowed so it cannot block the close.
                    if (waitForRadioStateThread != null)
                    {
                        if (waitForRadioStateThread.IsAlive)
                        {
                            if (!waitForRadioStateThread.Join(1000))
                            {
                                if (waitForRadioStateThread != null)
                                {
                                    waitForRadioStateThread.Abort();
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                { 
                }
            }
        }

        /// <summary>
        /// Records the window position on every move, except once shutdown has begun.
        /// </summary>
        private void Form1_Move(object sender, EventArgs e)
        {
            if (shuttingDown)
            {
                return;
            }

            this.CacheFormState();
        }

        private void Form1_ResizeBegin(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Records the new size only when a resize ends, not during the drag, and never once
        /// shutdown has begun.
        /// </summary>
        private void Form1_ResizeEnd(object sender, EventArgs e)
        {
            if (shuttingDown)
            {
                return;
            }

            this.CacheFormState();
        }

        /// <summary>
        /// Stores the chosen skin's display text as the theme name, then applies it to the whole
        /// form. The event is ignored if the sender is not a BarEditItem or its editor is not a
        /// combo box.
        /// </summary>
        private void barEditItemFormStyleComboBox_EditValueChanged(object sender, EventArgs e)
        {
            BarEditItem bei = (sender as BarEditItem);

            if (bei != null)
            {
                RepositoryItemComboBox combo = (bei.Edit as RepositoryItemComboBox);

                if (combo != null)
                {
                    OptionsMananger.ThemeName = combo.GetDisplayText(bei.EditValue);
                     
                    this.defaultLookAndFeel1.LookAndFeel.SkinName = OptionsMananger.ThemeName;
                }
            }
        }
        #endregion

        #region *** Starts and Stops ***

        /// <summary>
        /// Copies the stored option values into the ribbon's toggles, combo boxes and track bars.
        /// Form1_Load calls this after the device and theme lists are filled, so the values it sets
        /// can match existing items. Each toggle is passed its own CheckedChanged handler along
        /// with the value.
        /// </summary>
        void UpdateRibbonPageSettings()
        {
            // * Networking

            this.barToggleSwitchItemAutoReconnect.SetChecked(OptionsMananger.AutoReconnect, this.barToggleSwitchItemAutoReconnect_CheckedChanged);

            // The caption shows the current state, for example "Auto Reconnect (ON)".
            this.barToggleSwitchItemAutoReconnect.Caption = "Auto Reconnect (" + (OptionsMananger.AutoReconnect ? "ON" : "OFF") + ")";

            // * Audio 

            this.barEditItemSpeakerComboBox.BeginUpdate();

            // An empty stored playback device leaves whatever the combo box already shows.
            // UpdateAudioDeviceComboBoxes has already put "Default" there in that case.
            if (AudioManager.PlaybackDevice.Length > 0)
            {
                this.barEditItemSpeakerComboBox.EditValue = AudioManager.PlaybackDevice;
            }

            this.barEditItemSpeakerComboBox.EndUpdate();

            this.barEditItemMicrophoneComboBox.BeginUpdate();

            if (AudioManager.CaptureDevice.Length > 0)
            {
                this.barEditItemMicrophoneComboBox.EditValue = AudioManager.CaptureDevice;
            }

            this.barEditItemMicrophoneComboBox.EndUpdate();

            this.barEditItemVolumeTrackBar.BeginUpdate();

            RepositoryItemTrackBar track = (this.barEditItemVolumeTrackBar.Edit as RepositoryItemTrackBar);

            if (track != null)
            {
                // Volume is capped at 1.0 and scaled to the track bar's range. With Maximum 100
                // (set in Form1_Load), a volume of 0.75 gives 75, and a volume of 1.3 is capped to
                // 1.0 and gives 100. Convert.ToInt32 rounds to the nearest integer.
                this.barEditItemVolumeTrackBar.EditValue = Convert.ToInt32(Math.Min(AudioManager.Volume, 1.0f) * track.Maximum);
            }

            this.barEditItemVolumeTrackBar.EndUpdate();

            this.barEditItemMicTrackBar.BeginUpdate();

            // The mic level is used as is, with no scaling. It is expected to fit the 0 to 200
            // range set in Form1_Load.
            this.barEditItemMicTrackBar.EditValue = AudioManager.MicrophoneLevel;

            this.barEditItemMicTrackBar.EndUpdate();

            this.barToggleSwitchItemAudioLowLatency.SetChecked(AudioManager.LowLatency, this.barToggleSwitchItemAudioLowLatency_CheckedChanged);

            // The leading space makes " ON" the same three characters long as "OFF".
            this.barToggleSwitchItemAudioLowLatency.Caption = (this.barToggleSwitchItemAudioLowLatency.Checked ? " ON" : "OFF");

            this.barEditItemLatencySettings.BeginUpdate();

            // The latency is shown as text with an "ms" suffix, for example 200 becomes "200ms".
            this.barEditItemLatencySettings.EditValue = AudioManager.MaxDesiredVoipLatency.ToString() + "ms";

            this.barEditItemLatencySettings.EndUpdate();

            this.barToggleSwitchItemAudioVox.SetChecked(AudioManager.VoxDetection, this.barToggleSwitchItemAudioVox_CheckedChanged);

            this.barToggleSwitchItemAudioVox.Caption = (this.barToggleSwitchItemAudioVox.Checked ? " ON" : "OFF");

            // * Devices

            this.barToggleSwitchItemK3Remote.SetChecked(DeviceManager.SerialK3_Enabled, this.barToggleSwitchItemK3Remote_CheckedChanged);

            this.barToggleSwitchItemK3Remote.Caption = (this.barToggleSwitchItemK3Remote.Checked ? " ON" : "OFF");

            this.barEditItemK3Remote.BeginUpdate();

            // Each serial device toggle is followed by its port editor, which receives the stored
            // port name as is.
            this.barEditItemK3Remote.EditValue = DeviceManager.SerialK3_Port;

            this.barEditItemK3Remote.EndUpdate();

            this.barToggleSwitchItemOrbDevice.SetChecked(DeviceManager.OrbDeviceEnabled, this.barToggleSwitchItemOrbDevice_CheckedChanged);

            this.barToggleSwitchItemOrbDevice.Caption = (this.barToggleSwitchItemOrbDevice.Checked ? " ON" : "OFF");

            this.barEditItemOrbDevice.BeginUpdate();

            this.barEditItemOrbDevice.EditValue = DeviceManager.OrbDevicePort;

            this.barEditItemOrbDevice.EndUpdate();

            this.barToggleSwitchItemSerialCAT.SetChecked(DeviceManager.SerialCAT_Enabled, this.barToggleSwitchItemSerialCAT_CheckedChanged);

            this.barToggleSwitchItemSerialCAT.Caption = (this.barToggleSwitchItemSerialCAT.Checked ? " ON" : "OFF");

            this.barEditItemSerialCAT.BeginUpdate();

            this.barEditItemSerialCAT.EditValue = DeviceManager.SerialCAT_Port;

            this.barEditItemSerialCAT.EndUpdate();

            this.barToggleSwitchItemSerialPtt.SetChecked(DeviceManager.SerialPTTDetect_Enabled, this.barToggleSwitchItemSerialPtt_CheckedChanged);

            this.barToggleSwitchItemSerialPtt.Caption = (this.barToggleSwitchItemSerialPtt.Checked ? " ON" : "OFF");

            this.barEditItemSerialPTT.BeginUpdate();

            this.barEditItemSerialPTT.EditValue = DeviceManager.SerialPTTDetect_Port;

            this.barEditItemSerialPTT.EndUpdate();

            this.barToggleSwitchItemSerialCW.SetChecked(DeviceManager.SerialCWDetect_Enabled, this.barToggleSwitchItemSerialCW_CheckedChanged);

            this.barToggleSwitchItemSerialCW.Caption = (this.barToggleSwitchItemSerialCW.Checked ? " ON" : "OFF");

            this.barEditItemSerialCW.BeginUpdate();

            this.barEditItemSerialCW.EditValue = DeviceManager.SerialCWDetect_Port;

            this.barEditItemSerialCW.EndUpdate();

            this.barToggleSwitchItemVirtualHRD.SetChecked(DeviceManager.VirtualHRD_Enabled, this.barToggleSwitchItemVirtualHRD_CheckedChanged);

            this.barToggleSwitchItemVirtualHRD.Caption = (this.barToggleSwitchItemVirtualHRD.Checked ? " ON" : "OFF");

            this.barEditItemVirtualHRD_Config.BeginUpdate();

            this.barEditItemVirtualHRD_Config.EditValue = DeviceManager.VirtualHRD_Port;

            this.barEditItemVirtualHRD_Config.EndUpdate();

            // The three virtual COM devices are set in two passes: all toggles and captions first,
            // then all three port editors.
            this.barToggleSwitchItemVirtualRadio.SetChecked(DeviceManager.VirtualRadio_Enabled, this.barToggleSwitchItemVirtualRadio_CheckedChanged);

            this.barToggleSwitchItemVirtualRadio.Caption = (this.barToggleSwitchItemVirtualRadio.Checked ? " ON" : "OFF");

            this.barToggleSwitchItemVirtualRotator.SetChecked(DeviceManager.VirtualRotator_Enabled, this.barToggleSwitchItemVirtualRotator_CheckedChanged);

            this.barToggleSwitchItemVirtualRotator.Caption = (this.barToggleSwitchItemVirtualRotator.Checked ? " ON" : "OFF");

            this.barToggleSwitchItemVirtualWinkey.SetChecked(DeviceManager.VirtualWinkey_Enabled, this.barToggleSwitchItemVirtualWinkey_CheckedChanged);

            this.barToggleSwitchItemVirtualWinkey.Caption = (this.barToggleSwitchItemVirtualWinkey.Checked ? " ON" : "OFF");

            this.barEditItemVirtualRadioPort.BeginUpdate();

            this.barEditItemVirtualRadioPort.EditValue = DeviceManager.VirtualRadio_Port;

            this.barEditItemVirtualRadioPort.EndUpdate();

            this.barEditItemVirtualRotatorPort.BeginUpdate();

            this.barEditItemVirtualRotatorPort.EditValue = DeviceManager.VirtualRotator_Port;

            this.barEditItemVirtualRotatorPort.EndUpdate();

            this.barEditItemVirtualWinkeyPort.BeginUpdate();

            this.barEditItemVirtualWinkeyPort.EditValue = DeviceManager.VirtualWinkey_Port;

            this.barEditItemVirtualWinkeyPort.EndUpdate();

            // * Misc

            this.barToggleSwitchItemTouchMode.SetChecked(OptionsMananger.TabletTouchMode, this.barToggleSwitchItemTouchMode_CheckedChanged);

            this.barCheckItemKeepAspectRatio.SetChecked(OptionsMananger.KeepAspectRatio, this.barCheckItemKeepAspectRatio_CheckedChanged);
        }

        void PopulateThemeListComboBox()
        {
            // Only the form-style item is wrapped in Begin/EndUpdate. The radio-skin combo box
            // below is filled outside that batching.
            this.barEditItemFormStyleComboBox.BeginUpdate();

            // Get and populate a list of available themes...
            RepositoryItemComboBox combo = (barEditItemFormStyleComboBox.Edit as RepositoryItemComboBox);

            if (combo != null)
            {
                combo.Items.Clear();

                SkinContainerCollection skinCollection = SkinManager.Default.Skins;

                // With no registered skins the list stays empty and no theme is selected.
                if (skinCollection.Count > 0)
                {
                    string[] skins = new string[skinCollection.Count];

                    for (int i = 0; i < skinCollection.Count; i++)
                    {
                        skins[i] = skinCollection[i].SkinName;
                    }

                    // The skin names are sorted alphabetically with the default string comparison
                    // before being added.
                    Array.Sort(skins);

                    foreach (string skin in skins)
                    {
                        combo.Items.Add(skin);
                    }

                    // Selects the stored theme name in the freshly filled list.
                    this.barEditItemFormStyleComboBox.EditValue = OptionsMananger.ThemeName;
                }
            }

            combo = (this.barEditItemRadioSkinComboBox.Edit as RepositoryItemComboBox);

            if (combo != null)
            {
                combo.Items.Clear();

                // The radio-skin list always has exactly one entry, "Default", and it is selected.
                combo.Items.Add("Default");

                this.barEditItemRadioSkinComboBox.EditValue = "Default";
            }

            this.barEditItemFormStyleComboBox.EndUpdate();
        }

        /// <summary>
        /// Rebuilds both audio device lists from AudioManager, then selects the stored devices or
        /// "Default" when none is stored. Both items stay in update mode until both lists and
        /// values are set.
        /// </summary>
        void UpdateAudioDeviceComboBoxes()
        {
            this.barEditItemSpeakerComboBox.BeginUpdate();

            (this.barEditItemSpeakerComboBox.Edit as RepositoryItemComboBox).Items.Clear();

            foreach (string s in AudioManager.PlaybackDevices())
            {
                (this.barEditItemSpeakerComboBox.Edit as RepositoryItemComboBox).Items.Add(s);
            }

            this.barEditItemMicrophoneComboBox.BeginUpdate();

            (this.barEditItemMicrophoneComboBox.Edit as RepositoryItemComboBox).Items.Clear();

            foreach (string s in AudioManager.MicrophoneDevices())
            {
                (this.barEditItemMicrophoneComboBox.Edit as RepositoryItemComboBox).Items.Add(s);
            }

            // Unlike UpdateRibbonPageSettings, an empty stored device here is replaced by the
            // literal "Default".
            if (!AudioManager.PlaybackDevice.IsEmpty())
            {
                this.barEditItemSpeakerComboBox.EditValue = AudioManager.PlaybackDevice;
            }
            else
            {
                this.barEditItemSpeakerComboBox.EditValue = "Default";
            }

            if (!AudioManager.CaptureDevice.IsEmpty())
            {
                this.barEditItemMicrophoneComboBox.EditValue = AudioManager.CaptureDevice;
            }
            else
            {
                this.barEditItemMicrophoneComboBox.EditValue = "Default";
            }

            this.barEditItemSpeakerComboBox.EndUpdate();

            this.barEditItemMicrophoneComboBox.EndUpdate();
        }

        /// <summary>
        /// A port name counts as free only if no existing port has that name and none of the three
        /// virtual devices is already assigned it. Matching is exact string equality, so "com5"
        /// would not match "COM5".
        /// </summary>
        bool IsVirtualComAvailable(string com)
        {
            foreach (string s in SerialPortExtras.OrderedPortNames())
            {
                if (s == com)
                {
                    return false;
                }
            }

            if (DeviceManager.VirtualRadio_Port == com)
            {
                return false;
            }

            if (DeviceManager.VirtualRotator_Port == com)
            {
                return false;
            }

            if (DeviceManager.VirtualWinkey_Port == com)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills a port combo box with the names COM1 through COM99 that IsVirtualComAvailable
        /// accepts.
        /// </summary>
        void PopulateAvailableVirtualComPorts(BarEditItem ei)
        {
            RepositoryItemComboBox combo = (ei.Edit as RepositoryItemComboBox);

            if (combo != null)
            {
                combo.Items.Clear();

                // The loop stops at COM99; higher port numbers are never offered.
                for (int i = 1; i < 100; i++)
                {
                    string com = "COM" + i.ToString();

                    if (IsVirtualComAvailable(com))
                    {
                        combo.Items.Add(com);
                    }
                }

                // The item's current port is always assigned to a virtual device, so the check
                // above leaves it out. It is put back at the top of the list. For example, if the
                // radio uses COM20, COM20 is filtered out of the loop and then inserted at index 0
                // for the radio's editor.
                if ((ei.EditValue != null) && (!combo.Items.Contains(ei.EditValue.ToString())))
                {
                    combo.Items.Insert(0, ei.EditValue.ToString());
                }
            }
        }

        #endregion
        
        /// <summary>
        /// Unsubscribes itself first so the setup runs only once, and skips everything in the
        /// designer.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            this.Load -= new EventHandler(Form1_Load);

            if (!this.DesignMode)
            {
                this.defaultLookAndFeel1.LookAndFeel.SkinName = OptionsMananger.ThemeName;

                // Turns the ribbon's touch layout on or off to match the stored tablet mode.
                this.ribbonControl1.OptionsTouch.TouchUI = OptionsMananger.TabletTouchMode.ToDefaultBool();

                (this.barEditItemVolumeTrackBar.Edit as RepositoryItemTrackBar).BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
                (this.barEditItemMicTrackBar.Edit as RepositoryItemTrackBar).BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;

                (this.barEditItemVolumeTrackBar.Edit as RepositoryItemTrackBar).TickStyle = TickStyle.None;
                (this.barEditItemMicTrackBar.Edit as RepositoryItemTrackBar).TickStyle = TickStyle.None;

                (this.barEditItemVolumeTrackBar.Edit as RepositoryItemTrackBar).Minimum = 0;
                (this.barEditItemVolumeTrackBar.Edit as RepositoryItemTrackBar).Maximum = 100;

                (this.barEditItemMicTrackBar.Edit as RepositoryItemTrackBar).Minimum = 0;
                (this.barEditItemMicTrackBar.Edit as RepositoryItemTrackBar).Maximum = 200;

                (this.barEditItemVolumeTrackBar.Edit as RepositoryItemTrackBar).EditValueChanged += new EventHandler(barEditItemVolumeTrackBar_EditValueChanged);
                (this.barEditItemMicTrackBar.Edit as RepositoryItemTrackBar).EditValueChanged += new EventHandler(barEditItemMicTrackBar_EditValueChanged);

                // The VOX delay is shown in whole milliseconds with an "ms" suffix.
                this.barEditItemVoxOptions.EditValue = AudioManager.VoxDelay.TotalMilliseconds.ToString() + "ms";

                // HTML text must be on for the bold user name that UpdateDisplayAfterLoginChanges
                // writes into this caption.
                this.barStaticItem1.AllowHtmlText = true.ToDefaultBool();

                // The order matters: themes and device lists are filled first, so the stored
                // values that UpdateRibbonPageSettings selects can match existing items.
                this.PopulateThemeListComboBox();

                this.UpdateAudioDeviceComboBoxes();

                this.UpdateRibbonPageSettings();

                this.audioControl1.Visible = false;

                DockingManager.InitDocumentsAndPanels(this, this.documentManager1, this.dockManager1, false);

                Interface.Init();
            }
        }

        /// <summary>
        /// Shows the login dialog, checks the entered credentials, and on success stores and saves
        /// them. On failure it offers a retry, which reopens the dialog with the same username and
        /// an empty password argument. An empty argument falls back to the stored _username or
        /// _password.
        /// </summary>
        void ShowLoginForm(string user = null, string pass = null)
        {
            string status =  "";

            bool success = false;

            using (XtraDialogForm dlg = new XtraDialogForm())
            {
                using (LoginControl lc = new LoginControl(user.IsEmpty() ? _username : user, pass.IsEmpty() ? _password : pass))
                {
                    // Clicking a link in the login control opens that URL and closes the dialog.
                    // No login check runs in that case.
                    lc.UrlClicked += (o, e) =>
                    {
                        ShowWaitForm("Please Wait...", "Launching URL...", false, 1000);
                        
                        Utils.OpenUrl(o.ToString());

                        dlg.Close();
                    };

                    XtraDialogArgs a = new XtraDialogArgs(this, lc, "radioportal.example Login", new DialogResult[] { DialogResult.OK, DialogResult.Cancel }, 0);

                    // Nothing happens when the dialog is cancelled.
                    if (dlg.ShowMessageBoxDialog(a) == DialogResult.OK)
                    {
                        if (!lc.Username.IsEmpty() && !lc.Password.IsEmpty())
                        {
                            ShowWaitForm("Please Wait", "Checking Login Information...", false, 0);

                            // The credentials are checked once with the fourth argument false, and
                            // again with it true only if the first check fails. Either success is
                            // treated the same way.
                            if (UserManager.CheckLogin(lc.Username, lc.Password, out status, false, false))
                            {
                                ShowWaitForm("Please Wait", "Login Successful", false, 0);

                                success = true;

                                // The one-second pause keeps the "Login Successful" message on
                                // screen before the wait form closes.
                                System.Threading.Thread.Sleep(1000);
                            }
                            else if (UserManager.CheckLogin(lc.Username, lc.Password, out status, true, false))
                            {
                                ShowWaitForm("Please Wait", "Login Successful", false, 0);

                                success = true;

                                System.Threading.Thread.Sleep(1000);
                            }

                            CloseWaitForm(false);
                        }
                        else
                        {
                            // A blank field skips the check entirely and sets an HTML-formatted
                            // reason for the failure box.
                            if (lc.Username.IsEmpty())
                                status = "<b><color=red>Username is blank!</color></b>";
                            else if (lc.Password.IsEmpty())
                                status = "<b><color=red>Password is blank!</color></b>";
                        }

                        if (success)
                        {
                            _username = lc.Username;

                            _password = lc.Password;

                            // The new credentials are already held in memory even if saving them
                            // fails. A reconnect is requested only after a successful save.
                            if (UserManager.SaveLogin(lc.Username, lc.Password))
                            {
                                this.UpdateDisplayAfterLoginChanges();
                                
                                this.ReconnectAlertMessage("You must reconnect for any changes to take effect.");
                            }
                            else
                            {
                                XtraMessageBox.Show(this, "There was an error saving your login information.", "Error Saving");
                            }
                        }
                        else
                        {
                            // When no status text was returned, a generic reason is shown instead.
                            if (XtraMessageBox.Show(this, status.Length > 0 ? status : "Unknown reason for login failure.", "Login Failed", MessageBoxButtons.RetryCancel, DefaultBoolean.Default) == DialogResult.Retry)
                            {
                                this.ShowLoginForm(lc.Username, null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows either a guest greeting with the sign-in button, or the user's name with the
        /// account menu. Exactly one of the two is visible at a time.
        /// </summary>
        void UpdateDisplayAfterLoginChanges()
        {
            if (_username.IsEmpty())
            {
                this.barStaticItem1.Caption = "Welcome, Guest";

                this.barButtonItemSignIn.Visibility = BarItemVisibility.Always;
                this.barSubItemMyAccount.Visibility = BarItemVisibility.Never;
            }
            else
            {
                // The name is placed inside HTML bold tags, which render because Form1_Load turned
                // on HTML text for this caption.
                this.barStaticItem1.Caption = "Welcome, <b>" + _username + "</b>";

                this.barButtonItemSignIn.Visibility = BarItemVisibility.Never;
                this.barSubItemMyAccount.Visibility = BarItemVisibility.Always;
            }
        }

        /// <summary>
        /// Runs once, after the window first appears: it unsubscribes itself and then subscribes to
        /// the device and lobby events.
        /// </summary>
        private void Form1_Shown(object sender, EventArgs e)
        {
            this.Shown -= new EventHandler(Form1_Shown);

            DeviceManager.DeviceRequestVolumeChange += new EventHandler(DeviceManager_DeviceRequestVolumeChange);
            DeviceManager.DeviceRequestMicLevelUp += new EventHandler(DeviceManager_DeviceRequestMicLevelUp);
            DeviceManager.DeviceRequestMicLevelDn += new EventHandler(DeviceManager_DeviceRequestMicLevelDn);
            DeviceManager.DeviceRequestVoxToggle += new EventHandler(DeviceManager_DeviceRequestVoxToggle);

            DeviceManager.DeviceRequestCwSpeedUp += new EventHandler(DeviceManager_DeviceRequestCwSpeedUp);
            DeviceManager.DeviceRequestCwSpeedDn += new EventHandler(DeviceManager_DeviceRequestCwSpeedDn);

            this.lobbyUserControl1.RemoteClicked += new EventHandler(lobbyUserControl1_RemoteClicked);
            this.lobbyUserControl1.RemoteListUpdated += new EventHandler(LobbyUserControl1_RemoteListUpdated);

            // Logs the time in seconds from Program.StartedAt to the form being shown.
            TimeSpan span = DateTime.Now - Program.StartedAt;

            DebugControl.Trace("MainForm", "LoadTime: " + span.TotalSeconds.ToString());

            bool HideLogin = false;

            // With no saved login, the wait form is closed right away so the login dialog can be
            // shown. With a saved login, the wait form is closed only after the greeting is
            // updated.
            if (!UserManager.ReadSavedLogin(out _username, out _password))
            {
                HideLogin = true;

                CloseWaitForm(false);

                this.ShowLoginForm();
            }

            UpdateDisplayAfterLoginChanges();

            if (!HideLogin)
            {
                CloseWaitForm(true);
            }

            #region Connect on Startup...

            // May do nothing yet if the remote has to be looked up in a lobby list that has not
            // arrived. LobbyUserControl1_RemoteListUpdated retries once the list comes in.
            this.ConnectToRemoteOnStartup();

            #endregion

            #region Check For Updates

            // The update check runs on a thread-pool thread so it does not hold up the UI thread.
            // Any result is passed back to the UI thread through InvokeIfRequired.
            System.Threading.ThreadPool.QueueUserWorkItem(
                new System.Threading.WaitCallback(delegate (object o) {
                    string url = null;

                    Version latestVersion = null;

                    if (Tools.IsUpdateAvailable(Tools.ApplicationType.RCForbClientv09, Utils.GetVersion(), out url, out latestVersion))
                    {
                        this.InvokeIfRequired(() =>
                        {
                            this.UpdateAvailable(url, latestVersion);
                        });

                    }
                })
            );


            #endregion
        }

        /// <summary>
        /// Starts a connection to the remote requested at startup, if any and if not already
        /// connected. A remote is chosen by domain directly, or else found in the lobby by name, or
        /// else by its Orb id. The busy flag keeps a second call from running while one is in
        /// progress.
        /// </summary>
        private void ConnectToRemoteOnStartup()
        {
            if (connectOnStartupBusy)
            {
                return;
            }

            connectOnStartupBusy = true;

            if (Program.ConnectToRemoteOnStartup != null)
            {
                if (!netmgr.IsConnected)
                {
                    RemoteConnection remote = Program.ConnectToRemoteOnStartup;

                    // A request with a domain needs no lookup. The pending request is cleared
                    // before the connection begins, so it is attempted only once.
                    if (!remote.Domain.IsEmpty())
                    {
                        Program.ConnectToRemoteOnStartup = null;

                        DebugControl.Trace("ConnectToRemoteOnStart", remote.RemoteName);

                        this.InvokeIfRequired(() =>
                        {
                            this.BeginConnection(remote);
                        });
                    }
                    else if (!remote.RemoteName.IsEmpty())
                    {
                        DebugControl.Trace("LookupRemoteByName", remote.RemoteName);

                        // If the lobby has no match yet, the request is left in
                        // Program.ConnectToRemoteOnStartup so a later call can try again.
                        remote = this.lobbyUserControl1.FindRemote(remote.RemoteName);

                        if (remote != null)
                        {
                            Program.ConnectToRemoteOnStartup = null;

                            DebugControl.Trace("ConnectToRemoteOnStart", remote.RemoteName);

                            this.InvokeIfRequired(() =>
                            {
                                this.BeginConnection(remote);
                            });
                        }
                    }
                    else if (!remote.OrbId.IsEmpty())
                    {
                        DebugControl.Trace("LookupRemoteByOrbId", remote.OrbId);

                        // The Orb id is passed to the same FindRemote call that the name lookup
                        // uses.
                        remote = this.lobbyUserControl1.FindRemote(remote.OrbId);

                        if (remote != null)
                        {
                            Program.ConnectToRemoteOnStartup = null;

                            DebugControl.Trace("ConnectToRemoteOnStart", remote.OrbId);

                            this.InvokeIfRequired(() =>
                            {
                                this.BeginConnection(remote);
                            });
                        }
                    }
                }
            }

            connectOnStartupBusy = false;
        }

        /// <summary>
        /// Unsubscribes after the first list update, so the startup connection is retried only
        /// once, when the lobby list first arrives.
        /// </summary>
        private void LobbyUserControl1_RemoteListUpdated(object sender, EventArgs e)
        {
            this.lobbyUserControl1.RemoteListUpdated -= new EventHandler(LobbyUserControl1_RemoteListUpdated);

            ConnectToRemoteOnStartup();
        }

        /// <summary>
        /// Lowers the CW speed by one WPM, but never below 8. The new value is always shown, even
        /// when the limit kept it unchanged.
        /// </summary>
        private void DeviceManager_DeviceRequestCwSpeedDn(object sender, EventArgs e)
        {
            if (AudioManager.CwSideToneWPM > 8)
            {
                AudioManager.CwSideToneWPM--;
            }

            ShowWaitForm(AudioManager.CwSideToneWPM.ToString() + " WPM", "RCForb Client", false, 750);
        }

        /// <summary>
        /// Raises the CW speed by one WPM, but never above 50. For example, at 50 it stays 50 and
        /// "50 WPM" is still shown.
        /// </summary>
        private void DeviceManager_DeviceRequestCwSpeedUp(object sender, EventArgs e)
        {
            if (AudioManager.CwSideToneWPM < 50)
            {
                AudioManager.CwSideToneWPM++;
            }

            ShowWaitForm(AudioManager.CwSideToneWPM.ToString() + " WPM", "RCForb Client", false, 750);
        }
    }
}
