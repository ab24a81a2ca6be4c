/*
 * Builds a two-row credential editor with a link row beneath it, laid out through SettingsLayout,
 * and exposes the entered values for the owning dialog to read back. The link does not navigate by
 * itself; it passes an address to whoever subscribes to UrlClicked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RCForbClient
{
    /// <summary>
    /// Username and password for the login dialog. UrlClicked is raised with the clicked address as
    /// the sender.
    /// </summary>
    public class LoginControl : UserControl
    {
        public event EventHandler UrlClicked;

        private TextBox textUser = new TextBox();
        private TextBox textPass = new TextBox();

        /// <summary>
        /// Leading and trailing whitespace is removed from the username, but the password is
        /// returned exactly as typed, so spaces in a password are kept.
        /// </summary>
        public string Username { get { return textUser.Text.Trim(); } }
        public string Password { get { return textPass.Text; } }

        public LoginControl(string user, string pass)
        {
            TableLayoutPanel t = SettingsLayout.Create(this, new Size(320, 110));
            // A null argument leaves its box empty.
            textUser.Text = user ?? "";
            textPass.Text = pass ?? "";
            textPass.UseSystemPasswordChar = true;
            SettingsLayout.AddRow(t, "Username", textUser);
            SettingsLayout.AddRow(t, "Password", textPass);

            LinkLabel link = new LinkLabel();
            link.Text = "Create or manage your account";
            link.AutoSize = true;
            link.LinkClicked += (o, e) =>
            {
                // With no subscriber the click does nothing.
                if (UrlClicked != null)
                    UrlClicked("http://www.ralsarex.com/account2.html", EventArgs.Empty);
            };
            SettingsLayout.AddRow(t, "", link);
        }
    }
}
