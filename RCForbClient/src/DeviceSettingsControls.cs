/*
 * Provides small settings panels for serial devices, audio and the virtual server, all built from
 * the SettingsLayout helpers. Each panel takes its current values in the constructor, lays out one
 * labelled row per editor, and exposes the edited values through read-only properties that read
 * the controls directly. SettingsLayout supplies the grid, combo boxes that always show the stored
 * value, clamped number editors and checkboxes. OrbDeviceSettings alone runs work of its own: it
 * searches ports on a background thread and hands the result back to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using RalsaRex.RCF;
using RalsaRex.RCF.Drivers;
using RalsaRex.VSP;

namespace RCForbClient
{
    /// <summary>
    /// Two-column label/editor layout shared by the small settings controls of the ribbon popups
    /// and dialogs.
    /// </summary>
    internal static class SettingsLayout
    {
        /// <summary>
        /// Input pins offered for PTT and CW sensing.
        /// </summary>
        public static readonly string[] Pins = new string[] { "CTS", "DSR", "DCD" };
        /// <summary>
        /// Offered baud rates. The combo built from them is editable, so other rates can be typed.
        /// </summary>
        public static readonly int[] BaudRates = new int[] { 4800, 9600, 19200, 38400, 57600, 115200 };

        /// <summary>
        /// The grid docks to the top and sizes to its rows. Column 0 fits the longest caption and
        /// column 1 takes the rest. The owner's size is also its minimum, so the panel never
        /// shrinks below the size passed in.
        /// </summary>
        public static TableLayoutPanel Create(UserControl owner, Size size)
        {
            TableLayoutPanel t = new TableLayoutPanel();
            t.Dock = DockStyle.Top;
            t.AutoSize = true;
            t.ColumnCount = 2;
            t.Padding = new Padding(4);
            t.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            t.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            owner.Controls.Add(t);
            owner.Size = size;
            owner.MinimumSize = size;
            return t;
        }

        /// <summary>
        /// Each call grows the grid by one auto-sized row. It puts the caption in column 0 and the
        /// editor, stretched across column 1, in that new last row. An empty caption leaves column
        /// 0 blank, as the checkbox rows use it.
        /// </summary>
        public static void AddRow(TableLayoutPanel t, string caption, Control editor)
        {
            Label label = new Label();
            label.Text = caption;
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Left;
            editor.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            t.RowCount++;
            t.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            t.Controls.Add(label, 0, t.RowCount - 1);
            t.Controls.Add(editor, 1, t.RowCount - 1);
        }

        /// <summary>
        /// A stored value missing from the items is appended so it still shows; for example,
        /// Ports("COM9") keeps COM9 when that port is absent. Non-editable lists are drop-down
        /// only, so their text is always one of the items. Editable lists also take the stored
        /// text, with null shown as empty.
        /// </summary>
        public static ComboBox List(IEnumerable<string> items, string selected, bool editable = false)
        {
            ComboBox c = new ComboBox();
            c.DropDownStyle = editable ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
            foreach (string s in items)
                c.Items.Add(s);
            if (!string.IsNullOrEmpty(selected) && !c.Items.Contains(selected))
                c.Items.Add(selected);
            c.SelectedItem = selected;
            if (editable)
                c.Text = selected ?? "";
            return c;
        }

        /// <summary>
        /// Port names come from SerialPortExtras in the order it returns them. The list is editable
        /// so a port can be typed by hand.
        /// </summary>
        public static ComboBox Ports(string selected)
        {
            return List(SerialPortExtras.OrderedPortNames(), selected, true);
        }

        /// <summary>
        /// A stored rate that is not in the list, such as 14400, is appended as text so it still
        /// shows.
        /// </summary>
        public static ComboBox Bauds(int selected)
        {
            List<string> l = new List<string>();
            foreach (int b in BaudRates)
                l.Add(b.ToString());
            return List(l, selected.ToString(), true);
        }

        /// <summary>
        /// Reads the typed text, not the selection. Text that is not a whole number returns the
        /// fallback; for example, "fast" with fallback 38400 gives 38400.
        /// </summary>
        public static int ToInt(ComboBox c, int fallback)
        {
            int v;
            return int.TryParse(c.Text, out v) ? v : fallback;
        }

        /// <summary>
        /// Bounds are set before the value, and the value is clamped into them, since NumericUpDown
        /// rejects a value outside its range. For example, Number(50, 5000, 20) shows 50. With
        /// decimals the arrows step by 0.01; otherwise they step by 1.
        /// </summary>
        public static NumericUpDown Number(decimal min, decimal max, decimal value, int decimals = 0)
        {
            NumericUpDown n = new NumericUpDown();
            n.Minimum = min;
            n.Maximum = max;
            n.DecimalPlaces = decimals;
            n.Increment = decimals > 0 ? 0.01M : 1;
            n.Value = Math.Max(min, Math.Min(max, value));
            return n;
        }

        public static CheckBox Check(string text, bool value)
        {
            CheckBox c = new CheckBox();
            c.Text = text;
            c.Checked = value;
            c.AutoSize = true;
            return c;
        }
    }

    /// <summary>
    /// Serial PTT sense: the port, the input pin that keys TX, and RTS as a power source.
    /// </summary>
    public class PttDetectComPortSettings : UserControl
    {
        private ComboBox port;
        private ComboBox pin;
        private CheckBox rts;

        /// <summary>
        /// Port text is trimmed. The pin comes from a drop-down-only list of Pins, or is the stored
        /// name if that was not among them.
        /// </summary>
        public string PortName { get { return port.Text.Trim(); } }
        public string Pin { get { return pin.Text; } }
        public bool RtsAsPower { get { return rts.Checked; } }

        public PttDetectComPortSettings(string portName, string pinName, bool rtsAsPower)
        {
            TableLayoutPanel t = SettingsLayout.Create(this, new Size(230, 95));
            SettingsLayout.AddRow(t, "COM Port", port = SettingsLayout.Ports(portName));
            SettingsLayout.AddRow(t, "PTT Pin", pin = SettingsLayout.List(SettingsLayout.Pins, pinName));
            SettingsLayout.AddRow(t, "", rts = SettingsLayout.Check("RTS as power", rtsAsPower));
        }
    }

    /// <summary>
    /// Serial CW paddle: the port, the straight key, dit and dah input pins, and RTS as power.
    /// </summary>
    public class CwDetectComPortSettings : UserControl
    {
        private ComboBox port;
        private ComboBox key;
        private ComboBox dit;
        private ComboBox dah;
        private CheckBox rts;

        public string PortName { get { return port.Text.Trim(); } }
        public string KEY_PIN { get { return key.Text; } }
        public string DIT_PIN { get { return dit.Text; } }
        public string DAH_PIN { get { return dah.Text; } }
        public bool RtsAsPower { get { return rts.Checked; } }

        public CwDetectComPortSettings(string portName, string keyPin, string ditPin, string dahPin, bool rtsAsPower)
        {
            TableLayoutPanel t = SettingsLayout.Create(this, new Size(230, 150));
            SettingsLayout.AddRow(t, "COM Port", port = SettingsLayout.Ports(portName));
            SettingsLayout.AddRow(t, "KEY Pin", key = SettingsLayout.List(SettingsLayout.Pins, keyPin));
            SettingsLayout.AddRow(t, "DIT Pin", dit = SettingsLayout.List(SettingsLayout.Pins, ditPin));
            SettingsLayout.AddRow(t, "DAH Pin", dah = SettingsLayout.List(SettingsLayout.Pins, dahPin));
            SettingsLayout.AddRow(t, "", rts = SettingsLayout.Check("RTS as power", rtsAsPower));
        }
    }

    /// <summary>
    /// Elecraft K3 remote head (K3-Terminal): port, baud rate and whether it is a K3 Mini.
    /// </summary>
    public class K3TerminalSettings : UserControl
    {
        private ComboBox port;
        private ComboBox baud;
        private CheckBox mini;

        public string PortName { get { return port.Text.Trim(); } }
        /// <summary>
        /// Typed text that is not a number reads back as 38400.
        /// </summary>
        public int BaudRate { get { return SettingsLayout.ToInt(baud, 38400); } }
        public bool IsK3Mini { get { return mini.Checked; } }

        public K3TerminalSettings(string portName, int baudRate, bool isK3Mini)
        {
            TableLayoutPanel t = SettingsLayout.Create(this, new Size(230, 95));
            SettingsLayout.AddRow(t, "COM Port", port = SettingsLayout.Ports(portName));
            SettingsLayout.AddRow(t, "Baud Rate", baud = SettingsLayout.Bauds(baudRate));
            SettingsLayout.AddRow(t, "", mini = SettingsLayout.Check("K3 Mini", isK3Mini));
        }
    }

    /// <summary>
    /// A port and baud rate, as for external CAT.
    /// </summary>
    public class SimpleComPortSelector : UserControl
    {
        private ComboBox port;
        private ComboBox baud;

        public string PortName { get { return port.Text.Trim(); } }
        public int BaudRate { get { return SettingsLayout.ToInt(baud, 38400); } }

        public SimpleComPortSelector(string portName, int baudRate)
        {
            TableLayoutPanel t = SettingsLayout.Create(this, new Size(230, 70));
            SettingsLayout.AddRow(t, "COM Port", port = SettingsLayout.Ports(portName));
            SettingsLayout.AddRow(t, "Baud Rate", baud = SettingsLayout.Bauds(baudRate));
        }
    }

    /// <summary>
    /// ORB control device port, picked by hand or found by testing every pair of ports for the
    /// device's echo (on a worker thread; BeginAutoDetect, TestingPair and EndAutoDetect report
    /// the progress).
    /// </summary>
    public class OrbDeviceSettings : UserControl
    {
        public event EventHandler BeginAutoDetect;
        public event EventHandler TestingPair;
        public event EventHandler EndAutoDetect;

        private ComboBox port;

        public string PortName { get { return port.Text.Trim(); } }

        public OrbDeviceSettings(string portName)
        {
            TableLayoutPanel t = SettingsLayout.Create(this, new Size(230, 70));
            SettingsLayout.AddRow(t, "COM Port", port = SettingsLayout.Ports(portName));
            Button detect = new Button();
            detect.Text = "Auto Detect";
            detect.Click += (o, e) => AutoDetect();
            SettingsLayout.AddRow(t, "", detect);
        }

        /// <summary>
        /// BeginAutoDetect is raised on the UI thread before the search starts. EndAutoDetect comes
        /// back on the UI thread after the search ends.
        /// </summary>
        private void AutoDetect()
        {
            if (BeginAutoDetect != null)
                BeginAutoDetect(this, EventArgs.Empty);

            // Relays the utility's TestingPair to this panel's subscribers without marshalling, so
            // they are called from the search and not on the UI thread.
            EventHandler testing = (o, e) =>
            {
                if (TestingPair != null)
                    TestingPair(o, e);
            };
            Thread t = new Thread(() =>
            {
                RalsaRex.RCF.Drivers.OrbDeviceSettings found = null;
                // The relay is attached only for this search and removed in finally, so a search
                // that throws does not leave it on the static event.
                OrbControlDeviceUtility.TestingPair += testing;
                try
                {
                    found = OrbControlDeviceUtility.FindFirstDevice();
                }
                finally
                {
                    OrbControlDeviceUtility.TestingPair -= testing;
                }
                // The result is handed to the UI thread. There the first port of the found pair
                // becomes the port text, or the user is told that nothing was found.
                BeginInvoke((MethodInvoker)(() =>
                {
                    if (EndAutoDetect != null)
                        EndAutoDetect(this, EventArgs.Empty);
                    if (found != null)
                        port.Text = found.ComA;
                    else
                        MessageBox.Show(this, "No ORB control device was found.", "Auto Detect");
                }));
            });
            // A background thread does not keep the process alive if the window closes mid-search.
            t.IsBackground = true;
            t.Start();
        }
    }

    /// <summary>
    /// VOX hang time and the level that counts as voice.
    /// </summary>
    public class VoxSettings : UserControl
    {
        private NumericUpDown delay;
        private NumericUpDown gain;

        public int Delay { get { return (int)delay.Value; } }
        /// <summary>
        /// The level runs from 0 to 1 in steps of 0.01.
        /// </summary>
        public float Gain { get { return (float)gain.Value; } }
        /// <summary>
        /// The delay in milliseconds as display text; for example, 250 gives "250ms".
        /// </summary>
        public string EditDisplayValue { get { return Delay.ToString() + "ms"; } }

        public VoxSettings(int delayMs, float activateGain)
        {
            TableLayoutPanel t = SettingsLayout.Create(this, new Size(220, 70));
            SettingsLayout.AddRow(t, "Delay (ms)", delay = SettingsLayout.Number(0, 10000, delayMs));
            SettingsLayout.AddRow(t, "Activate Level", gain = SettingsLayout.Number(0, 1, (decimal)activateGain, 2));
        }
    }

    /// <summary>
    /// Low latency playback and the largest playout delay kept before samples are dropped.
    /// </summary>
    public class VoIPLatencySettings : UserControl
    {
        private CheckBox low;
        private NumericUpDown delay;

        public bool LowLatency { get { return low.Checked; } }
        public int DesiredDelay { get { return (int)delay.Value; } }
        public string EditDisplayValue { get { return DesiredDelay.ToString() + "ms"; } }

        public VoIPLatencySettings(bool lowLatency, int desiredDelayMs)
        {
            TableLayoutPanel t = SettingsLayout.Create(this, new Size(220, 70));
            SettingsLayout.AddRow(t, "", low = SettingsLayout.Check("Low Latency", lowLatency));
            // Limited to 50..5000 ms. A stored value outside that range is clamped by
            // SettingsLayout.Number.
            SettingsLayout.AddRow(t, "Max Delay (ms)", delay = SettingsLayout.Number(50, 5000, desiredDelayMs));
        }
    }

    /// <summary>
    /// The TCP port and the HRD version that the virtual HRD server emulates.
    /// </summary>
    public class VirtualHrdSettings : UserControl
    {
        private NumericUpDown port;
        private ComboBox version;

        public int Port { get { return (int)port.Value; } }
        public VirtualHrdIpServer.EmulateVersion Version
        {
            // The list holds only the enum's names and is drop-down only, so the text parses back
            // to a member.
            get { return (VirtualHrdIpServer.EmulateVersion)Enum.Parse(typeof(VirtualHrdIpServer.EmulateVersion), version.Text); }
        }

        public VirtualHrdSettings(int tcpPort, VirtualHrdIpServer.EmulateVersion emulate)
        {
            TableLayoutPanel t = SettingsLayout.Create(this, new Size(220, 70));
            SettingsLayout.AddRow(t, "TCP Port", port = SettingsLayout.Number(1, 65535, tcpPort));
            SettingsLayout.AddRow(t, "HRD Version", version = SettingsLayout.List(Enum.GetNames(typeof(VirtualHrdIpServer.EmulateVersion)), emulate.ToString()));
        }
    }
}
