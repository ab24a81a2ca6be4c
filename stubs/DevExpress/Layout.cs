// Stand-in for the DevExpress UI suite: layout control whose groups are flow panels (vertical groups
// stretch their items to the width, horizontal groups wrap them in rows).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraLayout.Utils;

namespace DevExpress.XtraLayout.Utils
{
    public enum LayoutType { Horizontal, Vertical }
    public enum LayoutVisibility { Always, Never }
    public enum InsertType { Left, Right, Top, Bottom }

    public struct Padding
    {
        public Padding(int left, int right, int top, int bottom) { Left = left; Right = right; Top = top; Bottom = bottom; }
        public int Left, Right, Top, Bottom;
    }
}

namespace DevExpress.XtraLayout
{
    public class OptionsFocus
    {
        public bool ActivateSelectedControlOnGotFocus { get; set; }
    }

    public abstract class BaseLayoutItem : Component
    {
        LayoutVisibility visibility;
        internal LayoutControlGroup Group;
        internal abstract Control View { get; }
        public string Name { get; set; }
        public bool TextVisible { get; set; }
        public LayoutVisibility Visibility { get => visibility; set { visibility = value; if (View != null) View.Visible = value != LayoutVisibility.Never; } }
        public void HideToCustomization() => Group?.Remove(this);
        public void RestoreFromCustomization(LayoutControlGroup group) => group.Insert(group.Items.Count, this);
        public void RestoreFromCustomization(BaseLayoutItem near, InsertType type)
            => near.Group.Insert(near.Group.Items.IndexOf(near) + (type == InsertType.Right || type == InsertType.Bottom ? 1 : 0), this);
    }

    public class LayoutControlItem : BaseLayoutItem
    {
        Control control;
        internal override Control View => control;
        public Control Control
        {
            get => control;
            set
            {
                var g = Group;
                int i = g?.Items.IndexOf(this) ?? -1;
                g?.Remove(this);
                control = value;
                g?.Insert(i, this);
            }
        }
    }

    public class LayoutControlGroup : BaseLayoutItem, ISupportInitialize
    {
        readonly FlowLayoutPanel panel = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Margin = new System.Windows.Forms.Padding(0) };
        LayoutType type;
        public LayoutControlGroup() { DefaultLayoutType = LayoutType.Vertical; }
        internal override Control View => panel;
        public List<BaseLayoutItem> Items { get; } = new List<BaseLayoutItem>();
        public LayoutType DefaultLayoutType
        {
            get => type;
            set { type = value; panel.FlowDirection = value == LayoutType.Vertical ? FlowDirection.TopDown : FlowDirection.LeftToRight; panel.WrapContents = value == LayoutType.Horizontal; Stretch(panel.MaximumSize.Width); }
        }
        public bool GroupBordersVisible { get; set; }
        public bool AllowDrawBackground { get; set; }
        public bool AllowCustomizeChildren { get; set; }
        public bool BackgroundImageVisible { get; set; }
        public ImageLayout BackgroundImageLayout { get; set; }
        public DefaultBoolean EnableIndentsWithoutBorders { get; set; }
        public Point Location { get; set; }
        public Size Size { get; set; }
        public Utils.Padding Padding { get => default(Utils.Padding); set => panel.Padding = new System.Windows.Forms.Padding(value.Left, value.Top, value.Right, value.Bottom); }

        public LayoutControlItem AddItem()
        {
            var i = new LayoutControlItem();
            Insert(Items.Count, i);
            return i;
        }

        internal LayoutControlGroup AddGroup()
        {
            var g = new LayoutControlGroup();
            Insert(Items.Count, g);
            return g;
        }

        internal void Insert(int index, BaseLayoutItem item)
        {
            index = Math.Max(0, Math.Min(index, Items.Count));
            Items.Insert(index, item);
            item.Group = this;
            if (item.View == null)
                return;
            panel.Controls.Add(item.View);
            panel.Controls.SetChildIndex(item.View, Items.Take(index).Count(x => x.View != null));
            Stretch(panel.MaximumSize.Width);
        }

        internal void Remove(BaseLayoutItem item)
        {
            Items.Remove(item);
            if (item.View != null)
                panel.Controls.Remove(item.View);
        }

        internal void Clear(bool dispose)
        {
            foreach (var i in Items.ToArray())
            {
                Remove(i);
                if (dispose)
                    i.View?.Dispose();
            }
        }

        // Fixes the group to the width; a vertical group gives each item the full width.
        internal void Stretch(int width)
        {
            if (width <= 0)
                return;
            panel.MinimumSize = panel.MaximumSize = new Size(width, 0);
            int inner = width - panel.Padding.Horizontal;
            foreach (var i in Items.Where(x => x.View != null))
            {
                var m = i.View.Margin.Horizontal;
                if (i is LayoutControlGroup g)
                    g.Stretch(type == LayoutType.Vertical ? inner - m : Math.Min(inner - m, g.panel.PreferredSize.Width));
                else if (type == LayoutType.Vertical)
                    i.View.Width = inner - m;
                else
                    i.View.Width = Math.Min(inner - m, Math.Max(i.View.PreferredSize.Width, i.View.MinimumSize.Width));
            }
        }

        public void BeginUpdate() => panel.SuspendLayout();
        public void EndUpdate() { Stretch(panel.MaximumSize.Width); panel.ResumeLayout(); }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class LayoutControl : Panel, ISupportInitialize
    {
        LayoutControlGroup root;
        public LayoutControl() { Root = new LayoutControlGroup(); }
        public OptionsFocus OptionsFocus { get; } = new OptionsFocus();
        public bool AllowCustomization { get; set; }
        public LayoutControlGroup Root
        {
            get => root;
            set
            {
                if (root != null)
                    Controls.Remove(root.View);
                root = value;
                Controls.Add(root.View);
                root.Stretch(ClientSize.Width);
            }
        }
        public LayoutControlGroup AddGroup() => root.AddGroup();
        public void Clear(bool clearHiddenItems, bool disposeControls) => root.Clear(disposeControls);
        public void BestFit() { root.Stretch(ClientSize.Width); PerformLayout(); }
        public void BeginUpdate() => SuspendLayout();
        public void EndUpdate() { root.Stretch(ClientSize.Width); ResumeLayout(); }
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            root?.Stretch(ClientSize.Width);
        }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }
}
