/*
 * Builds a fixed-size About window holding one text label, with the version and user data folder
 * taken from Utils, and a single OK button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RCForbClient
{
    /// <summary>
    /// Program name, version and the folder that holds the user's data.
    /// </summary>
    public class AboutBox1 : Form
    {
        public AboutBox1()
        {
            Text = "About RCForb Client";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 170);

            // The label fills the window and is added before the button, so docking gives the
            // label whatever the bottom-docked button does not take.
            Label label = new Label();
            label.Dock = DockStyle.Fill;
            label.Padding = new Padding(12);
            label.Text = "RCForb Client by RalsaRex.com" + Environment.NewLine + Environment.NewLine +
                "Version " + Utils.GetVersionNumber() + Environment.NewLine +
                "Remote control of amateur radio stations." + Environment.NewLine + Environment.NewLine +
                "User data: " + Utils.GetUserDataPath();

            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.Dock = DockStyle.Bottom;
            // The one button is both the accept and the cancel button, so Enter and Esc each close
            // the window with OK.
            AcceptButton = ok;
            CancelButton = ok;

            Controls.Add(label);
            Controls.Add(ok);
        }
    }
}
