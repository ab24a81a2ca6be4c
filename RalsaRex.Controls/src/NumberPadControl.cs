using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using RalsaRex.RCF;

namespace RalsaRex.Controls
{
    /// <summary>
    /// Direct frequency entry: digits and a decimal point are collected and sent to the radio's
    /// VFO A in MHz or kHz.
    /// </summary>
    public class NumberPadControl : XtraUserControl
    {
        /// <summary>
        /// Holds the last instance constructed, so the static Init and Disable reach only that one.
        /// </summary>
        private static NumberPadControl _control;
        private IRadio _client;

        private System.ComponentModel.IContainer components = null;
        private LabelControl labelControlEntry;
        private TableLayoutPanel tableLayoutPanel1;

        public static void Init(IRadio client)
        {
            if (_control != null)
                _control.InitControl(client);
        }

        public static void Disable()
        {
            if (_control != null)
                _control.DisableControl();
        }

        public NumberPadControl()
        {
            InitializeComponent();

            foreach (var key in new[] { "7", "8", "9", "4", "5", "6", "1", "2", "3", ".", "0", "CLR", "kHz", "MHz", "<" })
            {
                var btn = new SimpleButton();
                btn.Text = key;
                btn.Dock = DockStyle.Fill;
                btn.Click += Key_Click;
                tableLayoutPanel1.Controls.Add(btn);
            }
            KeyPress += NumberPadControl_KeyPress;
            _control = this;
        }

        public void InitControl(IRadio client)
        {
            _client = client;
            this.InvokeIfRequired(() =>
            {
                Enabled = true;
            });
        }

        public void DisableControl()
        {
            _client = null;
            this.InvokeIfRequired(() =>
            {
                labelControlEntry.Text = "";
                Enabled = false;
            });
        }

        private void Key_Click(object sender, EventArgs e)
        {
            PressKey(((SimpleButton)sender).Text);
        }

        private void NumberPadControl_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (char.IsDigit(e.KeyChar) || e.KeyChar == '.')
            {
                PressKey(e.KeyChar.ToString());
            }
            else if (e.KeyChar == '\b')
            {
                PressKey("<");
            }
            else if (e.KeyChar == '\r')
            {
                PressKey("kHz");
            }
        }

        /// <summary>
        /// "kHz" and "MHz" send the entry in that unit as Hz and clear it. Only one decimal point
        /// is taken.
        /// </summary>
        private void PressKey(string key)
        {
            var entry = labelControlEntry.Text;
            switch (key)
            {
                case "CLR":
                    entry = "";
                    break;
                case "<":
                    if (entry.Length > 0)
                        entry = entry.Substring(0, entry.Length - 1);
                    break;
                case "kHz":
                case "MHz":
                    if (_client != null && _client.IsConnected() && entry.IsNumeric())
                    {
                        _client.SetFrequencyA(Frequency.Convert(entry, key == "kHz" ? Frequency.FreqFormat.kHz : Frequency.FreqFormat.MHz, Frequency.FreqFormat.Hz));
                    }
                    entry = "";
                    break;
                case ".":
                    if (!entry.Contains("."))
                        entry += key;
                    break;
                default:
                    if (entry.Length < 12)
                        entry += key;
                    break;
            }
            labelControlEntry.Text = entry;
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
            this.labelControlEntry = new DevExpress.XtraEditors.LabelControl();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.SuspendLayout();
            // 
            // labelControlEntry
            // 
            this.labelControlEntry.AutoSize = false;
            this.labelControlEntry.Appearance.Font = new System.Drawing.Font("Tahoma", 14F);
            this.labelControlEntry.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelControlEntry.Location = new System.Drawing.Point(0, 0);
            this.labelControlEntry.Name = "labelControlEntry";
            this.labelControlEntry.Size = new System.Drawing.Size(180, 28);
            this.labelControlEntry.TabIndex = 0;
            this.labelControlEntry.Text = "";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33F));
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 28);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            for (int i = 0; i < 5; i++)
            {
                this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            }
            this.tableLayoutPanel1.Size = new System.Drawing.Size(180, 172);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // NumberPadControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.labelControlEntry);
            this.Name = "NumberPadControl";
            this.Size = new System.Drawing.Size(180, 200);
            this.ResumeLayout(false);
        }
    }
}
