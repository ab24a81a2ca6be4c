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
        public LayoutVisibility Visibility { get => visibility; set { visibility = value; if (View != null) View.Visible = value != LayoutVisibility.Never; Group?.Arrange(); } }
        public void HideToCustomization() => Group?.Remove(this);
        public void RestoreFromCustomization(LayoutControlGroup group) => group.Insert(group.Items.Count, this);
        // Below an item means the next row, which in these flowing rows comes after every item placed so far.
        public void RestoreFromCustomization(BaseLayoutItem near, InsertType type)
            => near.Group.Insert(type == InsertType.Bottom ? near.Group.Items.Count : near.Group.Items.IndexOf(near) + (type == InsertType.Right ? 1 : 0), this);
    }

    public class LayoutControlItem : BaseLayoutItem
    {
        Control control;
        internal int NaturalWidth;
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
                NaturalWidth = value == null ? 0 : Math.Max(value.PreferredSize.Width, value.MinimumSize.Width);
                g?.Insert(i, this);
            }
        }
    }

    public class LayoutControlGroup : BaseLayoutItem, ISupportInitialize
    {
        readonly Panel panel = new Panel { Margin = new System.Windows.Forms.Padding(0) };
        int width, updating;
        bool arranging;
        internal override Control View => panel;
        public List<BaseLayoutItem> Items { get; } = new List<BaseLayoutItem>();
        public LayoutType DefaultLayoutType { get; set; } = LayoutType.Vertical;
        /// <summary>
        /// These flags are only stored: this stub never draws borders or backgrounds or allows
        /// child customization, unlike DevExpress, where they change how the group looks and
        /// behaves.
        /// </summary>
        public bool GroupBordersVisible { get; set; }
        public bool AllowDrawBackground { get; set; }
        public bool AllowCustomizeChildren { get; set; }
        public bool BackgroundImageVisible { get; set; }
        public ImageLayout BackgroundImageLayout { get; set; }
        public DefaultBoolean EnableIndentsWithoutBorders { get; set; }
        public Point Location { get; set; }
        public Size Size { get; set; }
        /// <summary>
        /// The getter always returns default(Padding) whatever was set, unlike DevExpress, which
        /// returns the padding last assigned; the setter reorders Left, Right, Top, Bottom into the
        /// WinForms order left, top, right, bottom.
        /// </summary>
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
            Items.Insert(Math.Max(0, Math.Min(index, Items.Count)), item);
            item.Group = this;
            if (item.View != null)
            {
                panel.Controls.Add(item.View);
                item.View.SizeChanged += Changed;
            }
            Arrange();
        }

        internal void Remove(BaseLayoutItem item)
        {
            Items.Remove(item);
            if (item.View != null)
            {
                item.View.SizeChanged -= Changed;
                panel.Controls.Remove(item.View);
            }
            Arrange();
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

        void Changed(object sender, EventArgs e) => Arrange();

        // Vertical groups stack their items at the full width; horizontal ones put them in rows of equal columns
        // as wide as the widest item needs.
        internal void Arrange(int w = -1)
        {
            if (w >= 0)
                width = w;
            if (arranging || updating > 0 || width <= 0)
                return;
            arranging = true;
            var pad = panel.Padding;
            int inner = width - pad.Horizontal, x = pad.Left, y = pad.Top, row = 0;
            var shown = Items.Where(i => i.View != null && i.Visibility != LayoutVisibility.Never).ToList();
            int cols = DefaultLayoutType == LayoutType.Vertical ? 1 : Math.Max(1, Math.Min(shown.Count, inner / Math.Max(1, shown.Select(i => (i as LayoutControlItem)?.NaturalWidth ?? inner).DefaultIfEmpty(1).Max())));
            foreach (var i in shown)
            {
                var c = i.View;
                var g = i as LayoutControlGroup;
                int cw = inner / cols;
                if (g != null)
                    g.Arrange(cw);
                else
                    c.Width = cw;
                if (x + cw > width - pad.Right && x > pad.Left)
                {
                    x = pad.Left;
                    y += row;
                    row = 0;
                }
                c.Location = new Point(x, y);
                x += cw;
                row = Math.Max(row, c.Height);
            }
            panel.Size = new Size(width, y + row + pad.Bottom);
            arranging = false;
        }

        public void BeginUpdate() => updating++;
        public void EndUpdate() { updating--; Arrange(); }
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
                root.View.SizeChanged += (s, e) => { if (AutoSize) Height = root.View.Height; };
                root.Arrange(ClientSize.Width);
            }
        }
        public LayoutControlGroup AddGroup() => root.AddGroup();
        /// <summary>
        /// clearHiddenItems is ignored in this stub: items hidden to customization are already out
        /// of Items, so they are never cleared, whereas DevExpress clears them too when it is true.
        /// </summary>
        public void Clear(bool clearHiddenItems, bool disposeControls) => root.Clear(disposeControls);
        public void BestFit() => root.Arrange(ClientSize.Width);
        public void BeginUpdate() => SuspendLayout();
        public void EndUpdate() { root.Arrange(ClientSize.Width); ResumeLayout(); }
        // Docked at a side edge it takes the parent's width; auto-sized it takes the height of its groups.
        public override Size GetPreferredSize(Size proposedSize)
            => new Size(Parent != null && Dock != DockStyle.None ? Parent.ClientSize.Width : Width, root.View.Height);
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            root?.Arrange(ClientSize.Width);
        }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }
}
