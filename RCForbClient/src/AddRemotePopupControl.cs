/*
 * Collects the fields for a hand-entered station in a two-column grid built by SettingsLayout. The
 * caller reads them back through the read-only properties once the dialog closes, as
 * NewConnectionDialog does.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RCForbClient
{
    /// <summary>
    /// A station typed in by hand: name, domain or IP, radio port, optional VoIP port (older
    /// servers) and grid square.
    /// </summary>
    public class AddRemotePopupControl : UserControl
    {
        private TextBox textName = new TextBox();
        private TextBox textDomain = new TextBox();
        private NumericUpDown numPort = SettingsLayout.Number(1, 65535, 4525);
        /// <summary>
        /// Zero is allowed and is the default. NewConnectionDialog treats any value above zero as
        /// an older server and picks the Speex path.
        /// </summary>
        private NumericUpDown numVoip = SettingsLayout.Number(0, 65535, 0);
        private TextBox textGrid = new TextBox();

        /// <summary>
        /// Text values are trimmed on every read, so leading and trailing spaces never reach the
        /// address or the saved station.
        /// </summary>
        public string RemoteName { get { return textName.Text.Trim(); } }
        public string DomainOrIP { get { return textDomain.Text.Trim(); } }
        public int RadioPort { get { return (int)numPort.Value; } }
        public int VoipPort { get { return (int)numVoip.Value; } }
        public string Grid { get { return textGrid.Text.Trim(); } }

        public AddRemotePopupControl()
        {
            TableLayoutPanel t = SettingsLayout.Create(this, new Size(340, 170));
            SettingsLayout.AddRow(t, "Remote Name", textName);
            SettingsLayout.AddRow(t, "Domain / IP", textDomain);
            SettingsLayout.AddRow(t, "Radio Port", numPort);
            SettingsLayout.AddRow(t, "VoIP Port (V7, 0 = none)", numVoip);
            SettingsLayout.AddRow(t, "Grid Square", textGrid);
        }
    }
}
