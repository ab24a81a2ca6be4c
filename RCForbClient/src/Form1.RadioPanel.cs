/*
 * Adds the htmlradio control to panelControl1 while layout is suspended, then closes the wait
 * form; it also reports the user as online through UserManager and logs any error message.
 */
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils.Drawing;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Columns;
using RalsaRex.Controls;
using RalsaRex.DB;
using RalsaRex.Networking;
using RalsaRex.NLua;
using RalsaRex.RCF;
using RalsaRex.SCF;
using RalsaRex.VoIP;
using RalsaRex.VSP;
using RalsaRex.API;

namespace RCForbClient
{
    public partial class Form1 : DevExpress.XtraBars.Ribbon.RibbonForm
    {
        private void AttachHtmlRadioControl()
        {
            // Form and panel layout are suspended so that adding the control triggers one layout
            // pass on resume, resuming the inner panel first.
            SuspendLayout();
            panelControl1.SuspendLayout();

            panelControl1.Controls.Add(htmlradio);

            panelControl1.ResumeLayout();
            ResumeLayout();

            CloseWaitForm(false);
        }

        private void DecentralRadioDirectoryBackgroundRadioSend(RemoteConnection rmt)
        {
            string errorMessage = null;
            // A null rmt passes a null OrbId; a false result is logged, not thrown.
            if (!UserManager.TrackUserOnline(_username, _password, out errorMessage, rmt?.OrbId))
            {
                DebugControl.Error("API.UserManager", errorMessage);
            }
        }
    }
}
