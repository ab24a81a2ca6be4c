/*
 * Hosts a horizontal row of SliderControl instances built from a comma-separated name list and
 * addresses them by name. SetSliders creates one layout item per name and wires each slider's
 * SliderChanged to this control's SliderChanged, which re-raises the same string array of name and
 * value. SetSlider and SetSliderRange look up a slider by the Text given at creation and silently
 * ignore unknown names. SetSliders appends to any existing items, and Clear empties the layout.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraLayout;
using DevExpress.XtraLayout.Customization;
using DevExpress.XtraLayout.HitInfo;
using DevExpress.XtraLayout.Utils;
using DevExpress.XtraLayout.ViewInfo;

namespace RalsaRex.Controls
{
    public class SlidersControl :XtraUserControl
    {
        private IContainer components;
        private LayoutControl layoutControl1;
        private LayoutControlGroup layoutControlGroup1;

        public event EventHandler SliderChanged;
        /// <summary>
        /// Horizontal default layout places the added sliders side by side, and customization is
        /// disabled so users cannot rearrange them.
        /// </summary>
        public SlidersControl()
        {
            InitializeComponent();

            layoutControlGroup1.DefaultLayoutType = DevExpress.XtraLayout.Utils.LayoutType.Horizontal;
            layoutControl1.OptionsFocus.ActivateSelectedControlOnGotFocus = false;
            layoutControl1.AllowCustomization = false;
            layoutControl1.Visible = true;
            layoutControl1.CreateControl();
        }

        public void Clear()
        {
            layoutControl1.Clear(true, true);
        }

        /// <summary>
        /// Scans only the root group's direct items and matches on Text, not on Name. If a name
        /// appears twice in the list, the first slider wins.
        /// </summary>
        private SliderControl GetSlider(string name)
        {
            SliderControl ctrl = null;
            for (var i = 0; i < layoutControlGroup1.Items.Count; i++)
            {
                var item = layoutControlGroup1.Items[i] as LayoutControlItem;
                if (item != null)
                {
                    ctrl = item.Control as SliderControl;
                    if (ctrl != null)
                    {
                        if (ctrl.Text == name)
                            return ctrl;
                    }
                }
            }
            return null;
        }

        public void SetSliderRange(string name, string range)
        {
            var slider = GetSlider(name);
            if (slider != null)
                slider.SetRange(range);
        }

        public void SetSlider(string name, string val)
        {
            var slider = GetSlider(name);
            if (slider != null)
                slider.SetValue(val);
        }

        /// <summary>
        /// A null list does nothing. An empty string still yields one slider with an empty name.
        /// BeginUpdate and EndUpdate batch the layout recalculation across all the added items.
        /// </summary>
        public void SetSliders(string list)
        {
            if (list != null)
            {
                var num = 0;
                layoutControlGroup1.BeginUpdate();
                foreach (var s in list.Split(','))
                {
                    var item = layoutControlGroup1.AddItem();
                    // The running index keeps item and control names unique even for repeated
                    // slider names, for example "Gain0" and "Gain1".
                    item.Name = s + num.ToString();
                    var sldr = new SliderControl();
                    sldr.Name = s + num.ToString();
                    EventHandler eh = null;
                    // The handler unsubscribes itself while forwarding, so a change made by a
                    // receiver on this same slider during the callback is not forwarded again. It
                    // resubscribes afterwards. Senders that are not string[] are dropped.
                    eh = new EventHandler(delegate (object o, EventArgs e) {
                        sldr.SliderChanged -= eh;
                        var val = o as string[];
                        if (val != null && SliderChanged != null)
                            SliderChanged(val, EventArgs.Empty);
                        sldr.SliderChanged += eh;
                    });
                    
                    sldr.SliderChanged += eh;
                    sldr.Tag = eh;
                    sldr.Text = s;
                    sldr.SetName(s);
                    item.Control = sldr;
                    item.TextVisible = false;
                    num++;
                }
                layoutControlGroup1.EndUpdate();
            }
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
            layoutControl1 = new LayoutControl();
            layoutControlGroup1 = new LayoutControlGroup();
            ((ISupportInitialize)layoutControl1).BeginInit();
            ((ISupportInitialize)layoutControlGroup1).BeginInit();
            SuspendLayout();
            // 
            // layoutControl1
            // 
            layoutControl1.Dock = DockStyle.Fill;
            layoutControl1.Location = new Point(0, 0);
            layoutControl1.Name = "layoutControl1";
            layoutControl1.Root = layoutControlGroup1;
            layoutControl1.Size = new Size(150, 150);
            layoutControl1.TabIndex = 0;
            layoutControl1.Text = "layoutControl1";
            // 
            // layoutControlGroup1
            // 
            layoutControlGroup1.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            layoutControlGroup1.GroupBordersVisible = false;
            layoutControlGroup1.Location = new Point(0, 0);
            layoutControlGroup1.Name = "layoutControlGroup1";
            layoutControlGroup1.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            layoutControlGroup1.Size = new Size(150, 150);
            layoutControlGroup1.TextVisible = false;
            // 
            // SlidersControl
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(layoutControl1);
            Name = "SlidersControl";
            ((ISupportInitialize)layoutControl1).EndInit();
            ((ISupportInitialize)layoutControlGroup1).EndInit();
            ResumeLayout(false);
        }
    }
}
