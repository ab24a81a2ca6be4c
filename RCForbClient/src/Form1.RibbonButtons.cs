/*
 * Ribbon click and editor handlers for the main form. Most are thin: they open web pages, show the
 * sign-in form or modal dialogs, or forward a value to a settings class. The ones with more logic
 * point the registry editor at the application's key, build a popup editor for the virtual HRD
 * port and version, restore a layout only while disconnected, and save both the ribbon and docking
 * layouts.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using Microsoft.Win32;
using RalsaRex.Controls;
using RalsaRex.Networking;
using RalsaRex.RCF;
using RalsaRex.SCF;
using RalsaRex.VoIP;
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;

namespace RCForbClient
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public partial class Form1 : DevExpress.XtraBars.Ribbon.RibbonForm
    {
        private void barButtonItem13_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Nothing happens unless the user answers Yes. Then the form sets the exit flag before
            // closing, so the flag is already set when shutdown runs.
            if (XtraMessageBox.Show(this, $"Are you sure you want to clear all saved data & settings files?{Environment.NewLine}{Environment.NewLine}This will erase all data & settings, including your login data.", "Confirm Clear Data & Settings", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                Program.RunCleanWipeOnExit = true;
                Close();
            }
        }

        private void barButtonItem14_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            Utils.OpenUrl("http://www.ralsarex.com/verify.html");
        }

        private void barButtonItem7_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            Utils.OpenUrl("http://www.ralsarex.com/forums/index.php?action=profile");
        }

        private void barButtonItem8_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            Utils.OpenUrl("http://www.ralsarex.com/account2.html");
        }

        private void barButtonItem3_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Find the registry key location
            RegistryKey k = Registry.CurrentUser;
            // OpenSubKey gives null when the key does not exist, and any exception is also turned
            // into null, so the single check below covers both cases.
            try
            {
                k = k.OpenSubKey("SOFTWARE\\\\" + "RalsaRex");
            }
            catch (Exception)
            {
                k = null;
            }

            if (k != null)
            {
                // This writes the LastKey value that the registry editor reads to pick the key it
                // opens at, using the full name of the opened key. The registry editor starts only
                // if this call, given 5 * 1000 as its limit, returns a non-negative value.
                if (Utils.StartProcess("reg", "add hkcu\\software\\microsoft\\windows\\currentversion\\applets\\regedit /v lastkey /d \"" + k.Name + "\" /f", 5 * 1000) >= 0)
                {
                    Utils.StartProcess("regedit.exe", "", 0);
                }
            }
        }

        private void barButtonItemSignIn_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Passes null for both arguments, as the other sign-in button does.
            ShowLoginForm(null, null);
        }

        private void barButtonItem4_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            ShowLoginForm(null, null);
        }

        private void barButtonItem5_ItemClick_1(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The using block disposes the dialog once ShowDialog returns.
            using (AboutBox1 dlg = new AboutBox1())
            {
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.ShowDialog(this);
            }
        }

        private void barEditItem2_ShowingEditor(object sender, DevExpress.XtraBars.ItemCancelEventArgs e)
        {
            // A new settings control is built each time the editor is shown, starting from the
            // port and version currently held by DeviceManager.
            VirtualHrdSettings ctrl = new VirtualHrdSettings(DeviceManager.VirtualHRD_Port, DeviceManager.VirtualHRD_Version);
            var popupControl = new PopupContainerControl();
            popupControl.Controls.Add(ctrl);
            ctrl.Dock = DockStyle.Fill;

            if (barEditItemVirtualHRD_Config.Edit is DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit cb)
            {
                DevExpress.XtraEditors.Controls.CloseUpEventHandler handler = null;
                // The handler closes over this popup's own control. Detaching itself on the first
                // close-up keeps an old control from being read when the editor is shown again.
                handler = (o, ev) =>
                {
                    // Detatch the handler because the RepositoryItem can be reused and attached to an other barEdit concurrently.
                    cb.CloseUp -= handler;

                    ev.AcceptValue = true;
                    // The port becomes the editor's displayed value. Both port and version are
                    // written back to DeviceManager right away.
                    ev.Value = ctrl.Port; // Update the popup value

                    // Save the value
                    DeviceManager.VirtualHRD_Port = ctrl.Port;
                    DeviceManager.VirtualHRD_Version = ctrl.Version;
                };
                cb.CloseUp += handler;

                // The popup is given the control's minimum size before the control is attached as
                // its content.
                cb.PopupFormAdjustedMinSize(ctrl.MinimumSize);

                cb.PopupControl = popupControl;
            }
        }

        private void barToggleSwitchItemAutoReconnect_CheckedChanged(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            OptionsMananger.AutoReconnect = barToggleSwitchItemAutoReconnect.Checked;
            // The caption follows the toggle state, for example Checked true gives "Auto Reconnect
            // (ON)".
            barToggleSwitchItemAutoReconnect.Caption = "Auto Reconnect (" + (barToggleSwitchItemAutoReconnect.Checked ? "ON" : "OFF") + ")";
        }

        private void barEditItemSpeakerComboBox_ShowingEditor(object sender, DevExpress.XtraBars.ItemCancelEventArgs e)
        {
            // The device lists are refreshed every time either combo box opens, so newly added
            // devices show up.
            UpdateAudioDeviceComboBoxes();
        }

        private void barEditItemMicrophoneComboBox_ShowingEditor(object sender, DevExpress.XtraBars.ItemCancelEventArgs e)
        {
            UpdateAudioDeviceComboBoxes();
        }

        private void barEditItemRestoreLayout_EditValueChanged(object sender, EventArgs e)
        {
            // The edit value works as a one-shot command: an empty value is ignored, and any other
            // value picks a layout to restore.
            if (!barEditItemRestoreLayout.EditValue.IsEmpty(false))
            {
                // No changing layout while connected
                if (!netmgr.IsConnected)
                {
                    // Any value other than "Default" restores the saved layout.
                    if (barEditItemRestoreLayout.EditValue.ToString() == "Default")
                    {
                        // Restore default layout
                        DockingManager.RestoreDefaultLayout(this, documentManager1, dockManager1);
                    }
                    else
                    {
                        // Restore saved layout
                        DockingManager.RestoreSavedLayout(this, documentManager1, dockManager1);
                    }
                }
                else
                {
                    XtraMessageBox.Show(this, "Layout may not be restored when connected.", "Disconnect Required");
                }
                // The value is cleared whether or not a restore happened, so the same entry can be
                // picked again and still count as a change.
                barEditItemRestoreLayout.EditValue = "";
            }
        }

        private void barButtonItemSaveLayout_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The ribbon layout and the docking layout are saved separately, in that order.
            SaveRibbonLayout();
            DockingManager.SaveDockingLayout(dockManager1);
        }

        private void barButtonItem15_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Shown modally and centered on this form, then disposed when it closes.
            using (AudioConfigDialog frm = new AudioConfigDialog())
            {
                frm.StartPosition = FormStartPosition.CenterParent;
                frm.ShowDialog(this);
            }
        }
    }
}
