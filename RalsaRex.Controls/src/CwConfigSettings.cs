/*
 * Builds a two-column form at run time with one labelled editor per CW setting, each seeded from a
 * constructor argument. The designer code creates only an empty table. AddCheck and AddNumber
 * create the editors and pass them to AddRow, which appends a fixed-height row. The properties
 * read the controls live, so they reflect every edit made before the caller reads them, and they
 * convert back to the caller's units.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using RalsaRex.VoIP;

namespace RalsaRex.Controls
{
    /// <summary>
    /// Editor for the CW typing, sidetone and paddle settings shown in the CONFIG popup. The
    /// values are read back by the caller when the popup closes.
    /// </summary>
    public class CwConfigSettings : XtraUserControl
    {
        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private CheckBox checkSendOnKeyPress;
        private CheckBox checkSendOnSpace;
        private CheckBox checkMakeCpuHurt;
        private CheckBox checkSidetone;
        private CheckBox checkKeyboardSidetone;
        private CheckBox checkFollowRemote;
        private NumericUpDown numTypingDelay;
        private NumericUpDown numVolume;
        private NumericUpDown numWPM;
        private NumericUpDown numPitch;
        private NumericUpDown numWeight;
        private ComboBox comboMode;

        public bool SendOnKeyPress { get { return checkSendOnKeyPress.Checked; } }
        public int TypingDelay { get { return (int)numTypingDelay.Value; } }
        public bool SendOnSpace { get { return checkSendOnSpace.Checked; } }
        public bool MakeCpuHurt { get { return checkMakeCpuHurt.Checked; } }
        /// <summary>
        /// Divides the percent shown by 100, so 75 becomes 0.75f, the reverse of the scaling in the
        /// constructor.
        /// </summary>
        public float Volume { get { return (float)numVolume.Value / 100f; } }
        public int WPM { get { return (int)numWPM.Value; } }
        public int Pitch { get { return (int)numPitch.Value; } }
        public float Weight { get { return (float)numWeight.Value; } }
        public bool EnableSidetone { get { return checkSidetone.Checked; } }
        public bool EnableKeyboardSidetone { get { return checkKeyboardSidetone.Checked; } }
        /// <summary>
        /// The combo holds boxed enum values, so the selected item casts straight back to the enum.
        /// </summary>
        public CwPaddleDecoder.IambicMode Mode { get { return (CwPaddleDecoder.IambicMode)comboMode.SelectedItem; } }
        public bool FollowRemoteCwSpeed { get { return checkFollowRemote.Checked; } }

        /// <summary>
        /// Volume is 0 to 1 and shown in percent. Values outside an editor's range are clamped.
        /// </summary>
        public CwConfigSettings(bool sendOnKeyPress, int typingDelay, bool sendOnSpace, bool makeCpuHurt, float volume, int wpm, int pitch, float weight, bool enableSidetone, bool enableKeyboardSidetone, CwPaddleDecoder.IambicMode mode, bool followRemoteCwSpeed)
        {
            // Must run first, because every Add helper appends to tableLayoutPanel1, which
            // InitializeComponent creates.
            InitializeComponent();

            checkSendOnKeyPress = AddCheck("Send on keypress", sendOnKeyPress);
            numTypingDelay = AddNumber("Typing delay (ms)", 0, 5000, 0, typingDelay);
            checkSendOnSpace = AddCheck("Send on space", sendOnSpace);
            checkSidetone = AddCheck("Paddle sidetone", enableSidetone);
            checkKeyboardSidetone = AddCheck("Keyboard sidetone", enableKeyboardSidetone);
            // The 0 to 1 volume is scaled to percent and rounded before clamping, so 0.456 is
            // shown as 46.
            numVolume = AddNumber("Sidetone volume (%)", 0, 100, 0, (decimal)Math.Round(volume * 100));
            numPitch = AddNumber("Sidetone pitch (Hz)", 200, 1500, 0, pitch);
            numWPM = AddNumber("Speed (WPM)", 8, 50, 0, wpm);
            // Weight is shown with two decimals and clamped to 0.9–1.25, so a weight of 1.5 is
            // shown as 1.25.
            numWeight = AddNumber("Weight", 0.9m, 1.25m, 2, (decimal)weight);
            comboMode = new ComboBox();
            comboMode.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (CwPaddleDecoder.IambicMode m in Enum.GetValues(typeof(CwPaddleDecoder.IambicMode)))
            {
                comboMode.Items.Add(m);
            }
            // Selecting by value works because the items are boxed values of the same enum type,
            // which compare equal by value.
            comboMode.SelectedItem = mode;
            AddRow("Paddle mode", comboMode);
            checkFollowRemote = AddCheck("Follow remote CW speed", followRemoteCwSpeed);
            checkMakeCpuHurt = AddCheck("Precise timing (more CPU)", makeCpuHurt);

            // Allows 26 px per row, the same as the absolute row height in AddRow; the 12 rows
            // added here give 312 px, the designer height.
            MinimumSize = new System.Drawing.Size(260, tableLayoutPanel1.RowCount * 26);
        }

        private void AddRow(string caption, Control editor)
        {
            // The post-increment returns the old count as the new row's index, and the designer
            // starts RowCount at 0, so rows are numbered from 0.
            var row = tableLayoutPanel1.RowCount++;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 26F));
            var label = new LabelControl();
            label.Text = caption;
            label.AutoSize = false;
            label.Dock = DockStyle.Fill;
            editor.Dock = DockStyle.Fill;
            // The caption goes in column 0 (60% of the width) and the editor in column 1 (40%).
            tableLayoutPanel1.Controls.Add(label, 0, row);
            tableLayoutPanel1.Controls.Add(editor, 1, row);
        }

        private CheckBox AddCheck(string caption, bool value)
        {
            var check = new CheckBox();
            check.Checked = value;
            AddRow(caption, check);
            return check;
        }

        private NumericUpDown AddNumber(string caption, decimal min, decimal max, int decimals, decimal value)
        {
            var num = new NumericUpDown();
            num.Minimum = min;
            num.Maximum = max;
            num.DecimalPlaces = decimals;
            // Editors with decimal places step by 0.01 and the others by 1; here only Weight has
            // decimals.
            num.Increment = decimals > 0 ? 0.01m : 1;
            // The value is clamped before assignment because NumericUpDown throws for a value
            // outside Minimum..Maximum; a typing delay of 6000 becomes 5000.
            num.Value = Math.Min(Math.Max(value, min), max);
            AddRow(caption, num);
            return num;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 60F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 0;
            this.tableLayoutPanel1.Size = new System.Drawing.Size(260, 312);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // CwConfigSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "CwConfigSettings";
            this.Size = new System.Drawing.Size(260, 312);
            this.ResumeLayout(false);
        }
    }
}
