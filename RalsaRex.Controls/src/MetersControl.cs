using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace RalsaRex.Controls
{
    /// <summary>
    /// One bar per meter name, stacked vertically. A meter value is "value,max,min unit", for
    /// example "250,900,0 W" or "1.5,4.0,0 :1"; a plain number is shown against the last max.
    /// </summary>
    public class MetersControl : XtraUserControl
    {
        private class Meter
        {
            public LabelControl Name;
            public LabelControl Value;
            public ProgressBarEx Bar;
            public double Max = 100;
            public double Min = 0;
        }

        private readonly Dictionary<string, Meter> _meters = new Dictionary<string, Meter>();

        private System.ComponentModel.IContainer components = null;

        public MetersControl()
        {
            InitializeComponent();
        }

        public void Clear()
        {
            SuspendLayout();
            foreach (Control c in ToList(Controls))
            {
                Controls.Remove(c);
                c.Dispose();
            }
            _meters.Clear();
            Height = 0;
            ResumeLayout();
        }

        private static List<Control> ToList(ControlCollection controls)
        {
            var list = new List<Control>();
            foreach (Control c in controls)
                list.Add(c);
            return list;
        }

        /// <summary>
        /// Adds a bar for each comma-separated name that has none yet.
        /// </summary>
        public void SetMeters(string list)
        {
            if (list == null)
                return;

            SuspendLayout();
            foreach (var name in list.Split(','))
            {
                if (name.Length == 0 || _meters.ContainsKey(name))
                    continue;

                var row = new Panel();
                row.Dock = DockStyle.Top;
                row.Height = 22;

                var meter = new Meter();
                meter.Name = new LabelControl();
                meter.Name.Text = name;
                meter.Name.AutoSize = false;
                meter.Name.Dock = DockStyle.Left;
                meter.Name.Width = 50;
                meter.Value = new LabelControl();
                meter.Value.Text = "";
                meter.Value.AutoSize = false;
                meter.Value.Dock = DockStyle.Right;
                meter.Value.Width = 60;
                meter.Bar = new ProgressBarEx();
                meter.Bar.Dock = DockStyle.Fill;
                meter.Bar.Minimum = 0;
                meter.Bar.Maximum = 1000;

                row.Controls.Add(meter.Bar);
                row.Controls.Add(meter.Value);
                row.Controls.Add(meter.Name);
                Controls.Add(row);
                row.BringToFront();
                _meters[name] = meter;
            }
            Height = _meters.Count * 22;
            ResumeLayout();
        }

        public void SetMeter(string name, string value)
        {
            Meter meter;
            if (value == null || !_meters.TryGetValue(name, out meter))
                return;

            var parts = value.Split(',');
            double val;
            if (!double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                return;

            var unit = "";
            if (parts.Length > 1)
            {
                double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out meter.Max);
            }
            if (parts.Length > 2)
            {
                var minUnit = parts[2].Split(new[] { ' ' }, 2);
                double.TryParse(minUnit[0], NumberStyles.Float, CultureInfo.InvariantCulture, out meter.Min);
                if (minUnit.Length > 1)
                    unit = minUnit[1];
            }

            var span = meter.Max - meter.Min;
            meter.Bar.Value = span > 0 ? Math.Min(Math.Max((val - meter.Min) / span, 0), 1) * meter.Bar.Maximum : 0;
            meter.Bar.Invalidate();
            meter.Value.Text = parts[0] + (unit.StartsWith(":") ? unit : " " + unit).TrimEnd();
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
            this.SuspendLayout();
            // 
            // MetersControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.MinimumSize = new System.Drawing.Size(150, 0);
            this.Name = "MetersControl";
            this.Size = new System.Drawing.Size(150, 0);
            this.ResumeLayout(false);
        }
    }
}
