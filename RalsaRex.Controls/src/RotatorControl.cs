using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using RalsaRex.RCF;

namespace RalsaRex.Controls
{
    /// <summary>
    /// Shows the remote rotator's bearing and turns it to a typed bearing, or stops it.
    /// </summary>
    public class RotatorControl : XtraUserControl
    {
        /// <summary>
        /// Holds the most recently constructed instance, so the static Init and Disable only reach
        /// that one.
        /// </summary>
        private static RotatorControl _control;
        private IRotator _client;

        private System.ComponentModel.IContainer components = null;
        private LabelControl labelControlBearing;
        private LabelControl labelControlStatus;
        private TextEdit textEditBearing;
        private SimpleButton simpleButtonStart;
        private SimpleButton simpleButtonStop;

        /// <summary>
        /// The new title is passed as the sender and raised on the UI thread.
        /// </summary>
        public event EventHandler TitleChanged;

        public static void Init(IRotator client)
        {
            if (_control != null)
                _control.InitControl(client);
        }

        public static void Disable()
        {
            if (_control != null)
                _control.DisableControl();
        }

        public RotatorControl()
        {
            _control = this;
            InitializeComponent();

            simpleButtonStart.Click += SimpleButtonStart_Click;
            simpleButtonStop.Click += SimpleButtonStop_Click;
            textEditBearing.KeyDown += TextEditBearing_KeyDown;
        }

        public void InitControl(IRotator client)
        {
            _client = client;
            _client.RotatorState().StateReady += RotatorControl_StateReady;
            _client.RotatorState().BearingChanged += RotatorControl_BearingChanged;
            _client.RotatorState().Started += RotatorControl_Started;
            _client.RotatorState().Stopped += RotatorControl_Stopped;

            this.InvokeIfRequired(() =>
            {
                Enabled = true;
            });
            if (_client.RotatorState().IsStateReady())
            {
                RotatorControl_StateReady(null, EventArgs.Empty);
            }
        }

        public void DisableControl()
        {
            try
            {
                if (_client != null)
                {
                    _client.RotatorState().StateReady -= RotatorControl_StateReady;
                    _client.RotatorState().BearingChanged -= RotatorControl_BearingChanged;
                    _client.RotatorState().Started -= RotatorControl_Started;
                    _client.RotatorState().Stopped -= RotatorControl_Stopped;
                }
            }
            catch { }
            _client = null;

            this.InvokeIfRequired(() =>
            {
                labelControlBearing.Text = "---°";
                labelControlStatus.Text = "";
                Enabled = false;
                SetTitle("Rotator");
            });
        }

        private void RotatorControl_StateReady(object sender, EventArgs e)
        {
            var client = _client;
            if (client == null)
                return;
            SetTitle(client.RotatorState().GetName());
            SetBearing(client.RotatorState().GetBearing());
        }

        private void RotatorControl_BearingChanged(object sender, EventArgs e)
        {
            SetBearing(Convert.ToInt32(sender));
        }

        private void RotatorControl_Started(object sender, EventArgs e)
        {
            this.BeginInvokeIfRequired(() => { labelControlStatus.Text = "Moving"; });
        }

        private void RotatorControl_Stopped(object sender, EventArgs e)
        {
            this.BeginInvokeIfRequired(() => { labelControlStatus.Text = "Stopped"; });
        }

        private void SetBearing(int bearing)
        {
            this.BeginInvokeIfRequired(() => { labelControlBearing.Text = bearing.ToString() + "°"; });
        }

        private void SetTitle(string title)
        {
            this.InvokeIfRequired(() =>
            {
                TitleChanged?.Invoke(title, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Bearings outside 0 to 360 or text that is not a number are not sent.
        /// </summary>
        private void SimpleButtonStart_Click(object sender, EventArgs e)
        {
            var text = textEditBearing.Text.Trim();
            if (_client != null && text.IsNumeric() && text.ToInt() >= 0 && text.ToInt() <= 360)
            {
                _client.SetBearing(text.ToInt().ToString());
            }
        }

        private void SimpleButtonStop_Click(object sender, EventArgs e)
        {
            if (_client != null)
            {
                _client.SetButton("Stop", "1");
            }
        }

        private void TextEditBearing_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                SimpleButtonStart_Click(sender, e);
                e.SuppressKeyPress = true;
                e.Handled = true;
            }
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
            this.labelControlBearing = new DevExpress.XtraEditors.LabelControl();
            this.labelControlStatus = new DevExpress.XtraEditors.LabelControl();
            this.textEditBearing = new DevExpress.XtraEditors.TextEdit();
            this.simpleButtonStart = new DevExpress.XtraEditors.SimpleButton();
            this.simpleButtonStop = new DevExpress.XtraEditors.SimpleButton();
            this.SuspendLayout();
            // 
            // labelControlBearing
            // 
            this.labelControlBearing.AutoSize = false;
            this.labelControlBearing.Appearance.Font = new System.Drawing.Font("Tahoma", 20F);
            this.labelControlBearing.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelControlBearing.Location = new System.Drawing.Point(0, 0);
            this.labelControlBearing.Name = "labelControlBearing";
            this.labelControlBearing.Size = new System.Drawing.Size(166, 36);
            this.labelControlBearing.TabIndex = 0;
            this.labelControlBearing.Text = "---°";
            // 
            // labelControlStatus
            // 
            this.labelControlStatus.AutoSize = false;
            this.labelControlStatus.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelControlStatus.Location = new System.Drawing.Point(0, 36);
            this.labelControlStatus.Name = "labelControlStatus";
            this.labelControlStatus.Size = new System.Drawing.Size(166, 16);
            this.labelControlStatus.TabIndex = 1;
            this.labelControlStatus.Text = "";
            // 
            // textEditBearing
            // 
            this.textEditBearing.Dock = System.Windows.Forms.DockStyle.Top;
            this.textEditBearing.Location = new System.Drawing.Point(0, 52);
            this.textEditBearing.Name = "textEditBearing";
            this.textEditBearing.Properties.MaxLength = 3;
            this.textEditBearing.Size = new System.Drawing.Size(166, 20);
            this.textEditBearing.TabIndex = 2;
            // 
            // simpleButtonStart
            // 
            this.simpleButtonStart.Dock = System.Windows.Forms.DockStyle.Top;
            this.simpleButtonStart.Location = new System.Drawing.Point(0, 72);
            this.simpleButtonStart.Name = "simpleButtonStart";
            this.simpleButtonStart.Size = new System.Drawing.Size(166, 24);
            this.simpleButtonStart.TabIndex = 3;
            this.simpleButtonStart.Text = "Set Bearing";
            // 
            // simpleButtonStop
            // 
            this.simpleButtonStop.Dock = System.Windows.Forms.DockStyle.Top;
            this.simpleButtonStop.Location = new System.Drawing.Point(0, 96);
            this.simpleButtonStop.Name = "simpleButtonStop";
            this.simpleButtonStop.Size = new System.Drawing.Size(166, 24);
            this.simpleButtonStop.TabIndex = 4;
            this.simpleButtonStop.Text = "Stop";
            // 
            // RotatorControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.simpleButtonStop);
            this.Controls.Add(this.simpleButtonStart);
            this.Controls.Add(this.textEditBearing);
            this.Controls.Add(this.labelControlStatus);
            this.Controls.Add(this.labelControlBearing);
            this.Name = "RotatorControl";
            this.Size = new System.Drawing.Size(166, 156);
            this.ResumeLayout(false);
        }
    }
}
