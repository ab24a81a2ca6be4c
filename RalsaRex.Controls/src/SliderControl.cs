/*
 * A reusable labelled slider: a name label, a DevExpress track bar and a value label side by side.
 * Callers set the name, the integer range and the current value as strings, and each setter
 * re-invokes itself on the UI thread when called from another thread. SliderChanged is raised only
 * by user-driven changes, because the setters detach the track bar handler while they move the
 * value.
 */
using DevExpress.XtraEditors;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using RalsaRex.API;
using RalsaRex.RCF;
using DevExpress.XtraEditors.Filtering;
using RalsaRex.Networking;


namespace RalsaRex.Controls
{
    public class SliderControl : XtraUserControl
    {
        private IContainer components;
        private LabelControl labelControl1;
        private LabelControl labelControl2;
        private TrackBarControl trackBarControl1;

        public event EventHandler SliderChanged;

        /// <summary>
        /// The designer leaves sample texts in both labels, so they are blanked here until SetName
        /// and SetValue fill them.
        /// </summary>
        public SliderControl()
        {
            InitializeComponent();
            labelControl1.Text = "";
            labelControl2.Text = "";

            trackBarControl1.EditValueChanged += TrackBarControl1_EditValueChanged;
        }

        /// <summary>
        /// The sender is a two-element string array: the control's Text, which is the slider's key,
        /// followed by the track bar value as text. Receivers cast the sender back to string[]
        /// instead of treating it as a control.
        /// </summary>
        private void TrackBarControl1_EditValueChanged(object sender, EventArgs e)
        {
            if (SliderChanged != null)
                SliderChanged(new[] { this.Text, trackBarControl1.EditValue.ToString() }, EventArgs.Empty);
        }

        public void SetName(string name)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => { SetName(name); }));

                return;
            }

            labelControl1.Text = name;
        }

        /// <summary>
        /// Expects exactly three comma-separated parts, otherwise nothing changes. For "0,100,5
        /// dB", min is 0 and max is 100, and the slider resets to min.
        /// </summary>
        public void SetRange(string value)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => { SetRange(value); }));

                return;
            }

            var arr = value.Split(',');
            if (arr.Length == 3)
            {
                var min = arr[0].ToInt();
                var max = arr[1].ToInt();
                var num = arr[2].Split(' ')[0].ToInt();

                // Detached so that the reset to min, and the clamping by the new bounds, do not
                // report a user change.
                trackBarControl1.EditValueChanged -= TrackBarControl1_EditValueChanged;
                trackBarControl1.Properties.Minimum = min;
                trackBarControl1.Properties.Maximum = max;
                trackBarControl1.Value = min;

                labelControl2.Text = min.ToString();
                trackBarControl1.EditValueChanged += TrackBarControl1_EditValueChanged;
            }
        }

        /// <summary>
        /// Clamps into the current range, so with range 0..10 a value of "15" puts the track bar at
        /// 10. The value label shows the passed string.
        /// </summary>
        public void SetValue(string value)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => { SetValue(value); }));

                return;
            }

            trackBarControl1.EditValueChanged -= TrackBarControl1_EditValueChanged;
            var val = Math.Min(Math.Max(value.ToInt(), trackBarControl1.Properties.Minimum), trackBarControl1.Properties.Maximum);
            trackBarControl1.Value = val;
            labelControl2.Text = value;
            trackBarControl1.EditValueChanged += TrackBarControl1_EditValueChanged;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            labelControl1 = new LabelControl();
            labelControl2 = new LabelControl();
            trackBarControl1 = new TrackBarControl();
            ((ISupportInitialize)trackBarControl1).BeginInit();
            ((ISupportInitialize)trackBarControl1.Properties).BeginInit();
            SuspendLayout();
            // 
            // labelControl1
            // 
            labelControl1.Dock = DockStyle.Left;
            labelControl1.Location = new Point(0, 0);
            labelControl1.Name = "labelControl1";
            labelControl1.Padding = new Padding(0, 6, 3, 0);
            labelControl1.Size = new Size(58, 19);
            labelControl1.TabIndex = 0;
            labelControl1.Text = "Filter Width";
            // 
            // labelControl2
            // 
            labelControl2.Dock = DockStyle.Right;
            labelControl2.Location = new Point(96, 0);
            labelControl2.Name = "labelControl2";
            labelControl2.Padding = new Padding(3, 6, 0, 0);
            labelControl2.Size = new Size(39, 19);
            labelControl2.TabIndex = 1;
            labelControl2.Text = "2.8 kHz";
            // 
            // trackBarControl1
            // 
            trackBarControl1.Dock = DockStyle.Top;
            trackBarControl1.EditValue = null;
            trackBarControl1.Location = new Point(58, 0);
            trackBarControl1.Name = "trackBarControl1";
            trackBarControl1.Properties.AutoSize = false;
            trackBarControl1.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            trackBarControl1.Properties.LabelAppearance.Options.UseTextOptions = true;
            trackBarControl1.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            trackBarControl1.Properties.ShowValueToolTip = true;
            trackBarControl1.Properties.TickStyle = TickStyle.None;
            trackBarControl1.Size = new Size(38, 32);
            trackBarControl1.TabIndex = 2;
            // 
            // SliderControl
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(trackBarControl1);
            Controls.Add(labelControl2);
            Controls.Add(labelControl1);
            MinimumSize = new Size(135, 28);
            Name = "SliderControl";
            Size = new Size(135, 28);
            ((ISupportInitialize)trackBarControl1.Properties).EndInit();
            ((ISupportInitialize)trackBarControl1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
