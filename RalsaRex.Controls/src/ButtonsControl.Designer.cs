using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using DevExpress.XtraLayout.Utils;
using RalsaRex.RCF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RalsaRex.Controls
{
    public class ButtonsControl : XtraUserControl
    {
        private volatile bool _defaultLayoutTypeChanged;
        private volatile bool _columnWidthChanged;
        private volatile int _lastColumnWidth;

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraLayout.LayoutControl layoutControl1;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup1;

        public event System.EventHandler CheckButtonClicked;

        private volatile int minButnWidth = 5;
        public bool AllowVertical = true;
        public bool DisableAutoButtonToggle = true; // by default we toggle on/off our selves, mode buttons need this to be false
        private readonly List<BaseLayoutItem> items = new List<BaseLayoutItem>();

        public ButtonsControl()
        {
            InitializeComponent();
            layoutControlGroup1.DefaultLayoutType = DevExpress.XtraLayout.Utils.LayoutType.Horizontal;
            layoutControl1.OptionsFocus.ActivateSelectedControlOnGotFocus = false;
            Resize += Control_Resize;
            layoutControl1.AllowCustomization = false;
            layoutControl1.Visible = true;
            layoutControl1.CreateControl();
        }

        public void EnableAutoSize()
        {
            layoutControl1.AutoSize = true;
            layoutControl1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            layoutControl1.AutoScroll = false;
            layoutControl1.Dock = DockStyle.Top;
        }

        public void Clear()
        {
            layoutControl1.Clear(true, true);
        }

        public void SetButtons(string buttons)
        {
            if (buttons != null)
            {
                int i = 0;
                minButnWidth = 5;
                layoutControlGroup1.BeginUpdate();
                foreach (string s in buttons.Split(','))
                {
                    if (!s.ToLower().Contains("disable"))
                    {
                        var li = layoutControlGroup1.AddItem();
                        li.Name = s + i.ToString();
                        var btn = new CheckButton
                        {
                            AllowHtmlDraw = DefaultBoolean.True,
                            AllowFocus = false,
                            Name = s + i.ToString(),
                            Checked = false,
                            Tag = s,
                            Text = s
                        };
                        btn.CheckedChanged += Btn_CheckedChanged;
                        btn.Text = btn.Tag.ToString();
                        btn.Update();

                        // calculate the min button width
                        var x = System.Windows.Forms.TextRenderer.MeasureText(btn.Text, btn.Font).Width + (btn.Margin.Left + btn.Padding.Left + btn.Margin.Right + btn.Padding.Right);
                        if (x > minButnWidth)
                            minButnWidth = x;

                        li.Control = btn;
                        li.TextVisible = false;
                        i++;
                    }
                }
                layoutControlGroup1.EndUpdate();
                Control_Resize(this, EventArgs.Empty);
                PlaceItems();
            }
        }

        private void Btn_CheckedChanged(object sender, EventArgs e)
        {
            var btn = sender as CheckButton;
            if (btn != null)
            {
                var a = new string[] { btn.Tag.ToString(), btn.Checked.ToInt().ToString() };
                CheckButtonClicked?.Invoke(a, EventArgs.Empty);

                if (DisableAutoButtonToggle)
                {
                    // set it's value back without firing the event
                    SetButton(btn.Tag.ToString(), !btn.Checked);
                }
            }
        }

        private CheckButton GetButton(string name)
        {
            for (int i = 0; i < layoutControlGroup1.Items.Count; i++)
            {
                var li = layoutControlGroup1.Items[i] as LayoutControlItem;
                if (li != null)
                {
                    var btn = li.Control as CheckButton;
                    if (btn != null && btn.Tag.ToString() == name)
                    {
                        return btn;
                    }
                }
            }
            return null;
        }

        public void SetButton(string name, bool on)
        {
            var btn = GetButton(name);
            if (btn != null)
            {
                btn.CheckedChanged -= Btn_CheckedChanged;
                if (btn.Checked != on)
                {
                    if (on)
                    {
                        btn.Text = "<b><u>" + btn.Tag.ToString() + "</u></b>";
                    }
                    else
                    {
                        btn.Text = btn.Tag.ToString();
                    }
                }
                btn.Checked = on;
                btn.Invalidate();
                btn.CheckedChanged += Btn_CheckedChanged;
            }
        }

        private void PlaceItems()
        {
            if (_lastColumnWidth == 0)
                _lastColumnWidth = Math.Max(Width / minButnWidth, 1);

            PerformBestFitByOrientation(layoutControlGroup1.Items.Count);
            layoutControl1.BestFit();
        }

        /// <summary>
        /// reorders all items to fit best for horizontal or vertical rows
        /// </summary>
        /// <param name="itemsCount"></param>
        private void PerformBestFitByOrientation(int itemsCount)
        {
            layoutControlGroup1.BeginUpdate();
            // take all items off the panel so the structure can be rebuilt
            items.Clear();
            for (int i = itemsCount - 1; i >= 0; i--)
            {
                items.Insert(0, layoutControlGroup1.Items[i]);
                layoutControlGroup1.Items[i].HideToCustomization();
            }

            if (layoutControlGroup1.DefaultLayoutType == DevExpress.XtraLayout.Utils.LayoutType.Vertical)
            {
                for (int curItemIndex = 0; curItemIndex < itemsCount; curItemIndex++)
                {
                    items[curItemIndex].RestoreFromCustomization(layoutControlGroup1);
                }
            }
            else
            {
                var colCount = Math.Max(_lastColumnWidth, 1);
                for (int curItemIndex = 0; curItemIndex < itemsCount; curItemIndex++)
                {
                    LayoutControlItem itemAbove;
                    if (curItemIndex < colCount)
                    {
                        itemAbove = items[curItemIndex] as LayoutControlItem;
                        items[curItemIndex].RestoreFromCustomization(layoutControlGroup1);
                    }
                    else
                    {
                        itemAbove = items[curItemIndex - colCount] as LayoutControlItem;
                        items[curItemIndex].RestoreFromCustomization(itemAbove, InsertType.Bottom);
                    }
                }
            }
            layoutControlGroup1.EndUpdate();
        }

        private void Control_Resize(object sender, EventArgs e)
        {
            if (AllowVertical == false || Width > Height)
            {
                // horizontal
                if (Width > 20 && Height > 1)
                {
                    if (layoutControlGroup1.DefaultLayoutType != DevExpress.XtraLayout.Utils.LayoutType.Horizontal)
                    {
                        layoutControlGroup1.DefaultLayoutType = DevExpress.XtraLayout.Utils.LayoutType.Horizontal;
                        _defaultLayoutTypeChanged = true;
                    }
                    else
                    {
                        var width = Width / minButnWidth;
                        if (_lastColumnWidth != width)
                        {
                            _lastColumnWidth = Math.Max(width, 1);
                            _columnWidthChanged = true;
                        }
                    }
                }
            }
            else
            {
                if (Width > 20 && Height > 1 && AllowVertical && layoutControlGroup1.DefaultLayoutType != DevExpress.XtraLayout.Utils.LayoutType.Vertical)
                {
                    layoutControlGroup1.DefaultLayoutType = DevExpress.XtraLayout.Utils.LayoutType.Vertical;
                    _defaultLayoutTypeChanged = true;
                }
            }

            if (_defaultLayoutTypeChanged || _columnWidthChanged)
            {
                _columnWidthChanged = false;
                _defaultLayoutTypeChanged = false;

                PlaceItems();
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.layoutControl1 = new DevExpress.XtraLayout.LayoutControl();
            this.layoutControlGroup1 = new DevExpress.XtraLayout.LayoutControlGroup();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).BeginInit();
            this.SuspendLayout();
            // 
            // layoutControl1
            // 
            this.layoutControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutControl1.Location = new System.Drawing.Point(0, 0);
            this.layoutControl1.Name = "layoutControl1";
            this.layoutControl1.Root = this.layoutControlGroup1;
            this.layoutControl1.Size = new System.Drawing.Size(150, 150);
            this.layoutControl1.TabIndex = 0;
            this.layoutControl1.Text = "layoutControl1";
            // 
            // layoutControlGroup1
            // 
            this.layoutControlGroup1.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.False;
            this.layoutControlGroup1.GroupBordersVisible = false;
            this.layoutControlGroup1.Location = new System.Drawing.Point(0, 0);
            this.layoutControlGroup1.Name = "layoutControlGroup1";
            this.layoutControlGroup1.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            this.layoutControlGroup1.Size = new System.Drawing.Size(150, 150);
            this.layoutControlGroup1.TextVisible = false;
            // 
            // ButtonsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.layoutControl1);
            this.Name = "ButtonsControl";
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
