/*
 * Ribbon event handlers that turn the form's device and audio settings into values on
 * DeviceManager and AudioManager. Each toggle handler first checks that its port or config editor
 * holds a value. If the editor is empty, or its port clashes with another enabled device, the
 * toggle is switched back off and a message box is shown; otherwise the flag and the ON/OFF
 * caption are set. Each ShowingEditor handler builds a new settings control inside a popup and
 * attaches a one-shot CloseUp handler. That handler writes the chosen values back and sets the
 * editor's display value, which the toggle handlers later test. Most changes end in
 * ReconnectAlertMessage, which only alerts while a client connection is up.
 */
using System;
using DevExpress.XtraBars.Ribbon;
using RalsaRex.VoIP;
using RalsaRex.RCF;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraSplashScreen;
using System.Security.Permissions;
using System.Windows.Forms;
using RalsaRex.Networking;
using DevExpress.XtraGrid.Views.Layout;
using RalsaRex.VSP;
using RalsaRex.Controls;
using System.Threading;
using Timer = System.Threading.Timer;
using DevExpress.XtraBars;
using DevExpress.XtraLayout;
using DevExpress.XtraLayout.Utils;
using DevExpress.XtraBars.Alerter;
using System.Net.Sockets;
using RalsaRex.SCF;

namespace RCForbClient
{
    public partial class Form1 : RibbonForm
    {
        /// <summary>
        /// Serial PTT detection can only be turned on once barEditItemSerialPTT has a value, which
        /// the PTT popup's close-up handler sets to the chosen port name.
        /// </summary>
        private void barToggleSwitchItemSerialPtt_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            if (!barEditItemSerialPTT.EditValue.IsEmpty())
            {
                // The flag follows the switch in both directions, so switching off also reaches
                // DeviceManager and raises the reconnect alert.
                DeviceManager.SerialPTTDetect_Enabled = barToggleSwitchItemSerialPtt.Checked;
                barToggleSwitchItemSerialPtt.Caption = barToggleSwitchItemSerialPtt.Checked ? " ON" : "OFF";
                ReconnectAlertMessage();
                return;
            }

            // When no port is selected, the switch is forced back off, its own handler is passed
            // along, and the user is told to pick a port first.
            barToggleSwitchItemSerialPtt.SetChecked(false, barToggleSwitchItemSerialPtt_CheckedChanged);
            XtraMessageBox.Show(this, "Please select a com port before enabling this feature.", "Config Required");
        }

        /// <summary>
        /// Works like the PTT toggle, but is gated on barEditItemSerialCW, whose value comes from
        /// the CW popup.
        /// </summary>
        private void barToggleSwitchItemSerialCW_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            if (!barEditItemSerialCW.EditValue.IsEmpty())
            {
                DeviceManager.SerialCWDetect_Enabled = barToggleSwitchItemSerialCW.Checked;
                barToggleSwitchItemSerialCW.Caption = barToggleSwitchItemSerialCW.Checked ? " ON" : "OFF";
                ReconnectAlertMessage();
                return;
            }

            barToggleSwitchItemSerialCW.SetChecked(false, barToggleSwitchItemSerialCW_CheckedChanged);
            XtraMessageBox.Show(this, "Please select a com port before enabling this feature.", "Config Required");
        }

        /// <summary>
        /// The CAT toggle checks for an empty port first, then for a clash with the K3 terminal.
        /// The clash check only blocks switching on: it needs this switch and the K3 switch both
        /// checked and the same port text in both editors, e.g. "COM5" and "COM5".
        /// </summary>
        private void barToggleSwitchItemSerialCAT_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            if (barEditItemSerialCAT.EditValue.IsEmpty())
            {
                barToggleSwitchItemSerialCAT.SetChecked(false, barToggleSwitchItemSerialCAT_CheckedChanged);
                XtraMessageBox.Show(this, "Please select a com port before enabling this feature.", "Config Required");
                return;
            }

            // The editors' ToString() values are compared, not DeviceManager's fields, so the test
            // uses what the ribbon currently shows.
            if (barToggleSwitchItemSerialCAT.Checked && barToggleSwitchItemK3Remote.Checked && barEditItemSerialCAT.EditValue.ToString() == barEditItemK3Remote.EditValue.ToString())
            {
                barToggleSwitchItemSerialCAT.SetChecked(false, barToggleSwitchItemSerialCAT_CheckedChanged);
                XtraMessageBox.Show(this, $"Before enabling External CAT support, please fix the following conflict:\nElecraft K3-Terminal is using the selected com port ({DeviceManager.SerialK3_Port})", "Config Conflict Detected");
                return;
            }


            // DeviceManager is only written once both guards have passed, so a rejected enable
            // leaves SerialCAT_Enabled unchanged.
            DeviceManager.SerialCAT_Enabled = barToggleSwitchItemSerialCAT.Checked;
            barToggleSwitchItemSerialCAT.Caption = barToggleSwitchItemSerialCAT.Checked ? " ON" : "OFF";
            ReconnectAlertMessage();
        }

        /// <summary>
        /// The ORB toggle uses the same empty-port and K3-clash guards as the CAT toggle. It also
        /// points both serial PTT and CW detection at the ORB port with a fixed pin map.
        /// </summary>
        private void barToggleSwitchItemOrbDevice_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            if (barEditItemOrbDevice.EditValue.IsEmpty())
            {
                barToggleSwitchItemOrbDevice.SetChecked(false, barToggleSwitchItemOrbDevice_CheckedChanged);
                XtraMessageBox.Show(this, "Please select a com port before enabling this feature.", "Config Required");
                return;
            }

            if (barToggleSwitchItemOrbDevice.Checked && barToggleSwitchItemK3Remote.Checked && barEditItemOrbDevice.EditValue.ToString() == barEditItemK3Remote.EditValue.ToString())
            {
                barToggleSwitchItemOrbDevice.SetChecked(false, barToggleSwitchItemOrbDevice_CheckedChanged);
                XtraMessageBox.Show(this, $"Before enabling ORB Control Device, please fix the following conflict:\nElecraft K3-Terminal is using the selected com port ({DeviceManager.SerialK3_Port})", "Config Conflict Detected");
                return;
            }


            DeviceManager.OrbDeviceEnabled = barToggleSwitchItemOrbDevice.Checked;
            barToggleSwitchItemOrbDevice.Caption = barToggleSwitchItemOrbDevice.Checked ? " ON" : "OFF";

            // With the ORB device, PTT is read on CTS and RTS is not used as power. Switching ORB
            // off also turns PTT and CW detection off, because they copy OrbDeviceEnabled.
            DeviceManager.SerialPTTDetect_Enabled = DeviceManager.OrbDeviceEnabled;
            DeviceManager.SerialPTTDetect_Port = DeviceManager.OrbDevicePort;
            DeviceManager.SerialPTTDetect_PIN = "CTS";
            DeviceManager.SerialPTTDetect_RTSPOWER = false;

            // ORB pin map: DIT on DSR, DAH on DCD. The K3 Mini map further down swaps these two.
            DeviceManager.SerialCWDetect_Enabled = DeviceManager.OrbDeviceEnabled;
            DeviceManager.SerialCWDetect_Port = DeviceManager.OrbDevicePort;
            DeviceManager.SerialCWDetect_DIT_PIN = "DSR";
            DeviceManager.SerialCWDetect_DAH_PIN = "DCD";
            DeviceManager.SerialCWDetect_RTSPOWER = false;

            // UpdateRibbonPageSettings is called only after every DeviceManager write above, so it
            // runs against the finished PTT/CW values.
            UpdateRibbonPageSettings();

            ReconnectAlertMessage();
        }

        /// <summary>
        /// Mirror of the ORB toggle. Enabling the K3 terminal is refused when the ORB device is on
        /// and both editors show the same port.
        /// </summary>
        private void barToggleSwitchItemK3Remote_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            if (barEditItemK3Remote.EditValue.IsEmpty())
            {
                barToggleSwitchItemK3Remote.SetChecked(false, barToggleSwitchItemK3Remote_CheckedChanged);
                XtraMessageBox.Show(this, "Please select a com port before enabling this feature.", "Config Required");
                return;
            }

            if (barToggleSwitchItemK3Remote.Checked && barToggleSwitchItemOrbDevice.Checked && barEditItemK3Remote.EditValue.ToString() == barEditItemOrbDevice.EditValue.ToString())
            {
                barToggleSwitchItemK3Remote.SetChecked(false, barToggleSwitchItemK3Remote_CheckedChanged);
                XtraMessageBox.Show(this, $"Before enabling Elecraft K3-Remote, please fix the following conflict:\nORB Control Device is using the selected com port ({DeviceManager.OrbDevicePort})", "Config Conflict Detected");
                return;
            }


            // Only the K3 Mini variant takes over PTT/CW detection. For other K3 settings, just
            // the K3 flag and caption change.
            DeviceManager.SerialK3_Enabled = barToggleSwitchItemK3Remote.Checked;
            barToggleSwitchItemK3Remote.Caption = barToggleSwitchItemK3Remote.Checked ? " ON" : "OFF";
            if (DeviceManager.SerialK3_IsK3Mini)
            {
                // The K3 Mini reuses the K3 port for detection: PTT on CTS, DIT on DCD, DAH on
                // DSR, with RTS not used as power. Disabling K3 disables both detectors too.
                DeviceManager.SerialPTTDetect_Enabled = DeviceManager.SerialK3_Enabled;
                DeviceManager.SerialPTTDetect_Port = DeviceManager.SerialK3_Port;
                DeviceManager.SerialPTTDetect_PIN = "CTS";
                DeviceManager.SerialPTTDetect_RTSPOWER = false;

                DeviceManager.SerialCWDetect_Enabled = DeviceManager.SerialK3_Enabled;
                DeviceManager.SerialCWDetect_Port = DeviceManager.SerialK3_Port;
                DeviceManager.SerialCWDetect_DIT_PIN = "DCD";
                DeviceManager.SerialCWDetect_DAH_PIN = "DSR";
                DeviceManager.SerialCWDetect_RTSPOWER = false;

                UpdateRibbonPageSettings();
            }

            ReconnectAlertMessage();
        }

        /// <summary>
        /// Runs each time the PTT editor opens. It builds a new settings control seeded from
        /// DeviceManager's current port, pin and RTS-power values, so the popup always starts from
        /// the stored state.
        /// </summary>
        private void barEditItem17_ShowingEditor(object sender, ItemCancelEventArgs e)
        {
            var rtb = new PttDetectComPortSettings(DeviceManager.SerialPTTDetect_Port, DeviceManager.SerialPTTDetect_PIN, DeviceManager.SerialPTTDetect_RTSPOWER);
            rtb.Dock = DockStyle.Fill;

            var popup = new PopupContainerControl();
            popup.Controls.Add(rtb);

            // The popup is only wired when the editor's repository item is a popup container edit.
            // For any other kind, nothing is attached.
            if (barEditItemSerialPTT.Edit is RepositoryItemPopupContainerEdit buttonEdit)
            {
                // This local function captures this opening's settings control and repository
                // item.
                void popupCloseUp(object o, CloseUpEventArgs ev)
                {
                    // The handler unsubscribes itself first. Without this, every opening would add
                    // one more handler, and a later close-up would also run older handlers that
                    // write values from stale controls.
                    buttonEdit.CloseUp -= popupCloseUp;

                    // Any close-up accepts the value. Setting the port name as the editor value is
                    // what makes the PTT toggle's empty check pass afterwards.
                    ev.AcceptValue = true;
                    ev.Value = rtb.PortName;

                    DeviceManager.SerialPTTDetect_Port = rtb.PortName;
                    DeviceManager.SerialPTTDetect_PIN = rtb.Pin;
                    DeviceManager.SerialPTTDetect_RTSPOWER = rtb.RtsAsPower;

                    ReconnectAlertMessage();
                }

                buttonEdit.CloseUp += popupCloseUp;
                buttonEdit.PopupFormAdjustedMinSize(rtb.MinimumSize);
                buttonEdit.PopupControl = popup;
            }
        }

        /// <summary>
        /// Same popup pattern for the K3 terminal: port, baud and the K3 Mini flag are loaded from
        /// DeviceManager and written back on close-up.
        /// </summary>
        private void barEditItem18_ShowingEditor(object sender, ItemCancelEventArgs e)
        {
            var rtb = new K3TerminalSettings(DeviceManager.SerialK3_Port, DeviceManager.SerialK3_Baud, DeviceManager.SerialK3_IsK3Mini);
            rtb.Dock = DockStyle.Fill;

            var popup = new PopupContainerControl();
            popup.Controls.Add(rtb);

            if (barEditItemK3Remote.Edit is RepositoryItemPopupContainerEdit buttonEdit)
            {
                void popupCloseUp(object o, CloseUpEventArgs ev)
                {
                    buttonEdit.CloseUp -= popupCloseUp;

                    ev.AcceptValue = true;
                    ev.Value = rtb.PortName;

                    DeviceManager.SerialK3_Port = rtb.PortName;
                    DeviceManager.SerialK3_Baud = rtb.BaudRate;
                    DeviceManager.SerialK3_IsK3Mini = rtb.IsK3Mini;

                    // The detection pin map is reapplied only when K3 is already enabled and the
                    // Mini option is chosen. This keeps PTT/CW detection on the K3 port after a
                    // port change. In all other cases, the detector settings are left as they
                    // were.
                    if (DeviceManager.SerialK3_Enabled && DeviceManager.SerialK3_IsK3Mini)
                    {
                        DeviceManager.SerialPTTDetect_Enabled = true;
                        DeviceManager.SerialPTTDetect_Port = DeviceManager.SerialK3_Port;
                        DeviceManager.SerialPTTDetect_PIN = "CTS";
                        DeviceManager.SerialPTTDetect_RTSPOWER = false;

                        DeviceManager.SerialCWDetect_Enabled = true;
                        DeviceManager.SerialCWDetect_Port = DeviceManager.SerialK3_Port;
                        DeviceManager.SerialCWDetect_DIT_PIN = "DCD";
                        DeviceManager.SerialCWDetect_DAH_PIN = "DSR";
                        DeviceManager.SerialCWDetect_RTSPOWER = false;

                        UpdateRibbonPageSettings();
                    }

                    ReconnectAlertMessage();
                }

                buttonEdit.CloseUp += popupCloseUp;
                buttonEdit.PopupFormAdjustedMinSize(rtb.MinimumSize);
                buttonEdit.PopupControl = popup;
            }
        }

        /// <summary>
        /// Same popup pattern for CW detection. Port, KEY, DIT and DAH pins and RTS-as-power are
        /// round-tripped through DeviceManager.
        /// </summary>
        private void barEditItem21_ShowingEditor(object sender, ItemCancelEventArgs e)
        {
            var rtb = new CwDetectComPortSettings(DeviceManager.SerialCWDetect_Port, DeviceManager.SerialCWDetect_KEY_PIN, DeviceManager.SerialCWDetect_DIT_PIN, DeviceManager.SerialCWDetect_DAH_PIN, DeviceManager.SerialCWDetect_RTSPOWER);
            rtb.Dock = DockStyle.Fill;

            var popup = new PopupContainerControl();
            popup.Controls.Add(rtb);

            if (barEditItemSerialCW.Edit is RepositoryItemPopupContainerEdit buttonEdit)
            {
                void popupCloseUp(object o, CloseUpEventArgs ev)
                {
                    buttonEdit.CloseUp -= popupCloseUp;

                    ev.AcceptValue = true;
                    ev.Value = rtb.PortName;

                    // Values typed here overwrite the pins that the ORB or K3 Mini handlers
                    // assigned. Those handlers overwrite them again the next time they run.
                    DeviceManager.SerialCWDetect_Port = rtb.PortName;
                    DeviceManager.SerialCWDetect_KEY_PIN = rtb.KEY_PIN;
                    DeviceManager.SerialCWDetect_DIT_PIN = rtb.DIT_PIN;
                    DeviceManager.SerialCWDetect_DAH_PIN = rtb.DAH_PIN;
                    DeviceManager.SerialCWDetect_RTSPOWER = rtb.RtsAsPower;

                    ReconnectAlertMessage();
                }

                buttonEdit.CloseUp += popupCloseUp;
                buttonEdit.PopupFormAdjustedMinSize(rtb.MinimumSize);
                buttonEdit.PopupControl = popup;
            }
        }

        /// <summary>
        /// Shows a bottom-right alert only while alertControl1, netmgr and netmgr.Client all exist
        /// and the client reports it is connected. When offline, the call does nothing, so callers
        /// can call it without checking.
        /// </summary>
        void ReconnectAlertMessage(string message = "You must reconnect for any changes to take effect.")
        {
            if (alertControl1 != null && netmgr != null && netmgr.Client != null && netmgr.Client.IsConnected())
            {
                AlertInfo info = new AlertInfo("Reconnect Required", message);
                alertControl1.FormLocation = AlertFormLocation.BottomRight;
                alertControl1.Show(this, info);
            }
        }

        private void barEditItemVoxOptions_ShowingEditor(object sender, ItemCancelEventArgs e)
        {
            // VoxDelay is a TimeSpan, but the control takes whole milliseconds. Convert.ToInt32
            // rounds half to even, so 250.5 ms is shown as 250.
            var rtb = new VoxSettings(Convert.ToInt32(AudioManager.VoxDelay.TotalMilliseconds), AudioManager.VoxActivateGain);
            rtb.Dock = DockStyle.Fill;

            var popup = new PopupContainerControl();
            popup.Controls.Add(rtb);

            if (barEditItemVoxOptions.Edit is RepositoryItemPopupContainerEdit buttonEdit)
            {
                // Unlike most popups here, VOX changes only update AudioManager and do not raise
                // the reconnect alert.
                void popupCloseUp(object o, CloseUpEventArgs ev)
                {
                    buttonEdit.CloseUp -= popupCloseUp;

                    ev.AcceptValue = true;
                    // The editor shows the control's EditDisplayValue rather than a port name.
                    ev.Value = rtb.EditDisplayValue;

                    // The delay goes back through TimeSpan.FromMilliseconds, so e.g. 300 becomes a
                    // 0.3 s VoxDelay.
                    AudioManager.VoxDelay = TimeSpan.FromMilliseconds(rtb.Delay);
                    AudioManager.VoxActivateGain = rtb.Gain;
                }

                buttonEdit.CloseUp += popupCloseUp;
                buttonEdit.PopupFormAdjustedMinSize(rtb.MinimumSize);
                buttonEdit.PopupControl = popup;
            }
        }

        /// <summary>
        /// The ORB popup also links its auto-detect events to the form's wait form. This opening's
        /// control is what raises them.
        /// </summary>
        private void barEditItemOrbDevice_ShowingEditor(object sender, ItemCancelEventArgs e)
        {
            var rtb = new OrbDeviceSettings(DeviceManager.OrbDevicePort);
            rtb.Dock = DockStyle.Fill;
            // Auto-detect start opens the wait form with a generic searching caption.
            rtb.BeginAutoDetect += (o,ea) =>
            {
                ShowWaitForm("Please Wait..", "Searching...");
            };
            // While each candidate is tested, the wait form's text is replaced with the sender's
            // ToString(), so the control decides what text appears.
            rtb.TestingPair += (o, ea) =>
            {
                ShowWaitForm("Please Wait..", o.ToString());
            };
            // The wait form is closed when auto-detect ends. It stays open if that event is never
            // raised.
            rtb.EndAutoDetect += (o, ea) =>
            {
                CloseWaitForm();
            };

            var popup = new PopupContainerControl();
            popup.Controls.Add(rtb);

            if (barEditItemOrbDevice.Edit is RepositoryItemPopupContainerEdit buttonEdit)
            {
                void popupCloseUp(object o, CloseUpEventArgs ev)
                {
                    buttonEdit.CloseUp -= popupCloseUp;

                    ev.AcceptValue = true;
                    ev.Value = rtb.PortName;

                    // Only the ORB port is stored here. The enable flag is left to the ORB toggle.
                    DeviceManager.OrbDevicePort = rtb.PortName;

                    // When ORB is already on, PTT/CW detection is moved to the new port with the
                    // ORB pin map (CTS, DSR, DCD). Otherwise, the detectors are left alone.
                    if (DeviceManager.OrbDeviceEnabled)
                    {
                        DeviceManager.SerialPTTDetect_Enabled = true;
                        DeviceManager.SerialPTTDetect_Port = DeviceManager.OrbDevicePort;
                        DeviceManager.SerialPTTDetect_PIN = "CTS";
                        DeviceManager.SerialPTTDetect_RTSPOWER = false;

                        DeviceManager.SerialCWDetect_Enabled = true;
                        DeviceManager.SerialCWDetect_Port = DeviceManager.OrbDevicePort;
                        DeviceManager.SerialCWDetect_DIT_PIN = "DSR";
                        DeviceManager.SerialCWDetect_DAH_PIN = "DCD";
                        DeviceManager.SerialCWDetect_RTSPOWER = false;

                        UpdateRibbonPageSettings();
                    }
                }

                buttonEdit.CloseUp += popupCloseUp;
                buttonEdit.PopupFormAdjustedMinSize(rtb.MinimumSize);
                buttonEdit.PopupControl = popup;
            }
        }

        /// <summary>
        /// CAT popup: port and baud rate are read from DeviceManager, and both are written back on
        /// close-up.
        /// </summary>
        private void barEditItemSerialCAT_ShowingEditor(object sender, ItemCancelEventArgs e)
        {
            var rtb = new SimpleComPortSelector(DeviceManager.SerialCAT_Port, DeviceManager.SerialCAT_Baud);
            rtb.Dock = DockStyle.Fill;

            var popup = new PopupContainerControl();
            popup.Controls.Add(rtb);

            if (barEditItemSerialCAT.Edit is RepositoryItemPopupContainerEdit buttonEdit)
            {
                void popupCloseUp(object o, CloseUpEventArgs ev)
                {
                    buttonEdit.CloseUp -= popupCloseUp;

                    ev.AcceptValue = true;
                    ev.Value = rtb.PortName;

                    DeviceManager.SerialCAT_Port = rtb.PortName;
                    DeviceManager.SerialCAT_Baud = rtb.BaudRate;

                    ReconnectAlertMessage();
                }

                buttonEdit.CloseUp += popupCloseUp;
                buttonEdit.PopupFormAdjustedMinSize(rtb.MinimumSize);
                buttonEdit.PopupControl = popup;
            }
        }

        /// <summary>
        /// The list of virtual ports is rebuilt from PopulateAvailableVirtualComPorts every time
        /// the editor opens, so the list reflects the ports present at that moment.
        /// </summary>
        private void barEditItemVirtualRadioPort_ShowingEditor(object sender, ItemCancelEventArgs e)
        {
            PopulateAvailableVirtualComPorts(barEditItemVirtualRadioPort);
        }

        private void barEditItemVirtualRotatorPort_ShowingEditor(object sender, ItemCancelEventArgs e)
        {
            PopulateAvailableVirtualComPorts(barEditItemVirtualRotatorPort);
        }

        private void barEditItemVirtualWinkeyPort_ShowingEditor(object sender, ItemCancelEventArgs e)
        {
            PopulateAvailableVirtualComPorts(barEditItemVirtualWinkeyPort);
        }

        /// <summary>
        /// The text form of the selected value is stored straight away. The enable flag is handled
        /// separately by the matching toggle.
        /// </summary>
        private void barEditItemVirtualRadioPort_EditValueChanged(object sender, EventArgs e)
        {
            DeviceManager.VirtualRadio_Port = barEditItemVirtualRadioPort.EditValue.ToString();
        }

        private void barEditItemVirtualRotatorPort_EditValueChanged(object sender, EventArgs e)
        {
            DeviceManager.VirtualRotator_Port = barEditItemVirtualRotatorPort.EditValue.ToString();
        }

        private void barEditItemVirtualWinkeyPort_EditValueChanged(object sender, EventArgs e)
        {
            DeviceManager.VirtualWinkey_Port = barEditItemVirtualWinkeyPort.EditValue.ToString();
        }


        /// <summary>
        /// Virtual radio can only be enabled with a port selected. Its caption is "ON" with no
        /// leading space, unlike the serial toggles above.
        /// </summary>
        private void barToggleSwitchItemVirtualRadio_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            if (!barEditItemVirtualRadioPort.EditValue.IsEmpty())
            {
                DeviceManager.VirtualRadio_Enabled = barToggleSwitchItemVirtualRadio.Checked;
                barToggleSwitchItemVirtualRadio.Caption = barToggleSwitchItemVirtualRadio.Checked ? "ON" : "OFF";
                ReconnectAlertMessage();
                return;
            }
            barToggleSwitchItemVirtualRadio.SetChecked(false, barToggleSwitchItemVirtualRadio_CheckedChanged);
            XtraMessageBox.Show(this, "Please select a com port before enabling this feature.", "Config Required");
        }

        /// <summary>
        /// Same guard for the virtual rotator, keyed on barEditItemVirtualRotatorPort.
        /// </summary>
        private void barToggleSwitchItemVirtualRotator_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            if (!barEditItemVirtualRotatorPort.EditValue.IsEmpty())
            {
                DeviceManager.VirtualRotator_Enabled = barToggleSwitchItemVirtualRotator.Checked;
                barToggleSwitchItemVirtualRotator.Caption = barToggleSwitchItemVirtualRotator.Checked ? "ON" : "OFF";
                ReconnectAlertMessage();
                return;
            }
            barToggleSwitchItemVirtualRotator.SetChecked(false, barToggleSwitchItemVirtualRotator_CheckedChanged);
            XtraMessageBox.Show(this, "Please select a com port before enabling this feature.", "Config Required");
        }

        /// <summary>
        /// Same guard for the virtual Winkey, keyed on barEditItemVirtualWinkeyPort.
        /// </summary>
        private void barToggleSwitchItemVirtualWinkey_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            if (!barEditItemVirtualWinkeyPort.EditValue.IsEmpty())
            {
                DeviceManager.VirtualWinkey_Enabled = barToggleSwitchItemVirtualWinkey.Checked;
                barToggleSwitchItemVirtualWinkey.Caption = barToggleSwitchItemVirtualWinkey.Checked ? "ON" : "OFF";
                ReconnectAlertMessage();
                return;
            }
            barToggleSwitchItemVirtualWinkey.SetChecked(false, barToggleSwitchItemVirtualWinkey_CheckedChanged);
            XtraMessageBox.Show(this, "Please select a com port before enabling this feature.", "Config Required");
        }

        /// <summary>
        /// The HRD toggle is gated on barEditItemVirtualHRD_Config instead of a COM port editor, so
        /// its message asks for a TCP port.
        /// </summary>
        private void barToggleSwitchItemVirtualHRD_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            if (!barEditItemVirtualHRD_Config.EditValue.IsEmpty())
            {
                DeviceManager.VirtualHRD_Enabled = barToggleSwitchItemVirtualHRD.Checked;
                barToggleSwitchItemVirtualHRD.Caption = barToggleSwitchItemVirtualHRD.Checked ? "ON" : "OFF";
                ReconnectAlertMessage();
                return;
            }
            barToggleSwitchItemVirtualHRD.SetChecked(false, barToggleSwitchItemVirtualHRD_CheckedChanged);
            XtraMessageBox.Show(this, "Please select a TCP port before enabling this feature.", "Config Required");
        }

        private void barEditItemLatencySettings_ShowingEditor(object sender, ItemCancelEventArgs e)
        {
            // Latency popup: it starts from AudioManager's LowLatency flag and
            // MaxDesiredVoipLatency.
            var rtb = new VoIPLatencySettings(AudioManager.LowLatency, AudioManager.MaxDesiredVoipLatency);
            rtb.Dock = DockStyle.Fill;

            var popup = new PopupContainerControl();
            popup.Controls.Add(rtb);

            if (barEditItemLatencySettings.Edit is RepositoryItemPopupContainerEdit buttonEdit)
            {
                void popupCloseUp(object o, CloseUpEventArgs ev)
                {
                    buttonEdit.CloseUp -= popupCloseUp;

                    ev.AcceptValue = true;
                    ev.Value = rtb.EditDisplayValue;

                    // Both latency values are written on every close-up, then the reconnect alert
                    // is raised.
                    AudioManager.LowLatency = rtb.LowLatency;
                    AudioManager.MaxDesiredVoipLatency = rtb.DesiredDelay;

                    ReconnectAlertMessage();
                }

                buttonEdit.CloseUp += popupCloseUp;
                buttonEdit.PopupFormAdjustedMinSize(rtb.MinimumSize);
                buttonEdit.PopupControl = popup;
            }
        }

        private void barCheckItemKeepAspectRatio_CheckedChanged(object sender, ItemClickEventArgs e)
        {
        }

        private void barButtonItem10_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Passes the user data path from Utils.GetUserDataPath to Utils.StartProcess with an
            // empty argument string.
            Utils.StartProcess(Utils.GetUserDataPath(), "");
        }
    }
}
