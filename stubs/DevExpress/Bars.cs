// Stand-in for the DevExpress UI suite: bar items, bars and bar manager, shown as plain WinForms controls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
    public enum BarItemVisibility { Always, Never }
    public enum BarItemLinkAlignment { Default, Left, Right }
    public enum BarItemPaintStyle { Standard, Caption, CaptionGlyph }
    public enum BarStaticItemSize { None, Content, Spring }
    public enum BarCheckStyles { Standard, Radio }
    public enum CheckBoxVisibility { None, BeforeText, AfterText }
    public enum BarDockStyle { None, Left, Top, Right, Bottom }
    public enum BarCanDockStyle { Top = 2, Bottom = 8 }

    public class ItemClickEventArgs : EventArgs { }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemCancelEventArgs : CancelEventArgs { }

    public delegate void ItemCancelEventHandler(object sender, ItemCancelEventArgs e);

    // An item shows one control per link (ribbon group, toolbar, status bar, menu); changes go to all of them.
    public class BarItem : Component
    {
        internal readonly List<Control> Views = new List<Control>();
        string caption = "";
        bool enabled = true;
        BarItemVisibility visibility;
        int updating;
        public int Id { get; set; }
        public string Name { get; set; }
        public BarItemLinkAlignment Alignment { get; set; }
        public BarItemPaintStyle PaintStyle { get; set; }
        /// <summary>
        /// ImageUri and PaintStyle are only stored here and no view draws an image, whereas
        /// DevExpress draws the item's glyph and uses PaintStyle to choose between caption and
        /// glyph.
        /// </summary>
        public DxImageUri ImageUri { get; set; } = new DxImageUri();
        public string Caption { get => caption; set { caption = value; Refresh(); } }
        public bool Enabled { get => enabled; set { enabled = value; Refresh(); } }
        public BarItemVisibility Visibility { get => visibility; set { visibility = value; Refresh(); } }
        public event ItemClickEventHandler ItemClick;
        public event ItemClickEventHandler ItemPress;
        public void BeginUpdate() => updating++;
        public void EndUpdate() { updating--; Refresh(); }

        internal Control CreateView()
        {
            var c = MakeView();
            Views.Add(c);
            UpdateView(c);
            return c;
        }

        internal virtual Control MakeView()
        {
            var b = new Button { AutoSize = true, FlatStyle = FlatStyle.Flat };
            b.FlatAppearance.BorderSize = 0;
            // A menu closes before the command runs (it may open a dialog).
            b.Click += (s, e) => { (b.Parent?.Parent as ToolStripDropDown)?.Close(); OnClick(); };
            return b;
        }

        internal virtual void UpdateView(Control c)
        {
            c.Text = HtmlText.Plain(caption);
            c.Enabled = enabled;
            c.Visible = visibility != BarItemVisibility.Never;
        }

        protected void Refresh()
        {
            if (updating > 0)
                return;
            foreach (var c in Views.ToArray())
                if (c.IsDisposed)
                    Views.Remove(c);
                else if (c.InvokeRequired)
                    c.BeginInvoke(new Action(() => UpdateView(c)));
                else
                    UpdateView(c);
        }

        internal void OnClick()
        {
            var e = new ItemClickEventArgs();
            ItemPress?.Invoke(this, e);
            ItemClick?.Invoke(this, e);
        }
    }

    public class BarButtonItem : BarItem { }

    public class BarHeaderItem : BarItem
    {
        internal override Control MakeView() => new Label { AutoSize = true, Font = new Font(Control.DefaultFont, FontStyle.Bold), Padding = new Padding(3) };
    }

    public class BarStaticItem : BarItem
    {
        public DefaultBoolean AllowHtmlText { get; set; }
        public bool ShowImageInToolbar { get; set; }
        /// <summary>
        /// AutoSize, TextAlignment, ShowImageInToolbar and AllowHtmlText are only stored here, and
        /// the label always sizes to its text. In DevExpress, Spring stretches the item to fill the
        /// bar's free space.
        /// </summary>
        public BarStaticItemSize AutoSize { get; set; }
        public StringAlignment TextAlignment { get; set; }
        internal override Control MakeView()
        {
            var l = new Label { AutoSize = true, Padding = new Padding(3, 6, 3, 3) };
            l.Click += (s, e) => OnClick();
            return l;
        }
    }

    // Opens a menu of its links.
    public class BarSubItem : BarItem
    {
        public BarSubItem() { ItemLinks = new BarItemLinkCollection(null); }
        public BarItemLinkCollection ItemLinks { get; }
        internal override Control MakeView()
        {
            var b = (Button)base.MakeView();
            b.Click += (s, e) => ItemLinks.ShowMenu(b);
            return b;
        }
        internal override void UpdateView(Control c)
        {
            base.UpdateView(c);
            c.Text += " \u25BE";
        }
    }

    public class BarCheckItem : BarItem
    {
        bool isChecked;
        public BarCheckStyles CheckStyle { get; set; }
        public CheckBoxVisibility CheckBoxVisibility { get; set; }
        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                Refresh();
                CheckedChanged?.Invoke(this, new ItemClickEventArgs());
            }
        }
        public event ItemClickEventHandler CheckedChanged;
        internal override Control MakeView()
        {
            var b = new CheckBox { AutoSize = true, Padding = new Padding(3, 3, 3, 0) };
            b.CheckedChanged += (s, e) => Checked = b.Checked;
            b.Click += (s, e) => OnClick();
            return b;
        }
        internal override void UpdateView(Control c)
        {
            base.UpdateView(c);
            ((CheckBox)c).Checked = isChecked;
        }
    }

    /// <summary>
    /// This item is shown as a plain check box here, not the toggle switch that DevExpress draws.
    /// </summary>
    public class BarToggleSwitchItem : BarCheckItem { }

    // Shows its caption and an editor made from its repository item; the editor's value is the item's EditValue.
    public class BarEditItem : BarItem
    {
        RepositoryItem edit;
        object value;
        int width = 100;
        public RepositoryItem Edit { get => edit; set { edit = value; Refresh(); } }
        public int EditWidth { get => width; set { width = value; Refresh(); } }
        /// <summary>
        /// AutoFillWidth is only stored here, and the editor keeps EditWidth or the link's Width.
        /// In DevExpress, AutoFillWidth stretches the editor to fill the free space.
        /// </summary>
        public bool AutoFillWidth { get; set; }
        public object EditValue
        {
            get => value;
            set
            {
                if (Equals(this.value, value))
                    return;
                this.value = value;
                Refresh();
                EditValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public event EventHandler EditValueChanged;
        public event ItemCancelEventHandler ShowingEditor;

        internal override Control MakeView()
        {
            var p = new Panel { Margin = new Padding(2) };
            p.ControlAdded += (s, e) => e.Control.FontChanged += (a, b) => UpdateView(p);
            return p;
        }

        internal override void UpdateView(Control c)
        {
            c.Enabled = Enabled;
            c.Visible = Visibility != BarItemVisibility.Never;
            if (c.Controls.Count == 0)
                c.Controls.Add(new Label { AutoSize = true, Location = new Point(0, 6) });
            c.Controls[0].Text = HtmlText.Plain(Caption);
            var ed = c.Controls.Count > 1 ? c.Controls[1] : null;
            if (edit != null && (ed == null || ed.Tag != edit))
            {
                ed?.Dispose();
                ed = edit.CreateEditor();
                ed.Tag = edit;
                if (ed is TrackBarControl)
                    ed.Height = 28;
                var ie = (IEditor)ed;
                ie.EditValue = value;
                ie.EditValueChanged += (s, e) => EditValue = ie.EditValue;
                // The handlers' Cancel is never read, so setting it does not stop the editor from
                // opening. In DevExpress, cancelling ShowingEditor prevents the editor from
                // activating.
                ie.Opening += (s, e) => ShowingEditor?.Invoke(this, new ItemCancelEventArgs());
                c.Controls.Add(ed);
            }
            if (ed == null)
                return;
            ed.Width = (c.Tag as int?) ?? width;
            ed.Location = new Point(c.Controls[0].PreferredSize.Width + 3, 2);
            c.Size = new Size(ed.Right, Math.Max(ed.Height + 4, 26));
            if (!Equals(((IEditor)ed).EditValue, value))
                ((IEditor)ed).EditValue = value;
        }
    }

    public class BarItemLink
    {
        internal Control View;
        internal BarItemLink(BarItem item) { Item = item; }
        internal readonly BarItem Item;
        // The editor width of this link only (bar edit items).
        public int Width
        {
            get => View?.Tag as int? ?? 0;
            set { if (View != null) { View.Tag = value; Item.UpdateView(View); } }
        }
    }

    // Links shown in a host panel; without a host (sub-menus) they are shown as a drop-down menu.
    public class BarItemLinkCollection : IEnumerable<BarItemLink>
    {
        readonly List<BarItemLink> links = new List<BarItemLink>();
        readonly Control host;
        internal BarItemLinkCollection(Control host) { this.host = host; }

        public BarItemLink Add(BarItem item)
        {
            var l = new BarItemLink(item);
            links.Add(l);
            if (host != null)
            {
                l.View = item.CreateView();
                host.Controls.Add(l.View);
            }
            return l;
        }

        public void Clear()
        {
            foreach (var l in links.Where(l => l.View != null))
            {
                l.Item.Views.Remove(l.View);
                l.View.Dispose();
            }
            links.Clear();
        }

        public IEnumerator<BarItemLink> GetEnumerator() => links.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => links.GetEnumerator();

        ToolStripDropDown menu;
        ToolStripControlHost menuHost;
        /// <summary>
        /// The menu is built on the first show only. Links added or cleared later don't change it,
        /// whereas DevExpress shows the current links.
        /// </summary>
        internal void ShowMenu(Control owner)
        {
            if (menu == null)
            {
                var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, Font = owner.Font };
                foreach (var l in links)
                {
                    var v = l.Item.CreateView();
                    v.Click += (s, e) => menu.Close();
                    panel.Controls.Add(v);
                }
                menu = new ToolStripDropDown { Padding = Padding.Empty };
                menuHost = new ToolStripControlHost(panel) { Margin = Padding.Empty, Padding = Padding.Empty };
                menu.Items.Add(menuHost);
                owner.Disposed += (s, e) => menu.Dispose();
            }
            // Sized by hand: Mono's host doesn't follow an AutoSize control.
            menuHost.Control.Size = menuHost.Control.PreferredSize;
            menu.Show(owner, new Point(0, owner.Height));
        }
    }

    public class LinkPersistInfo
    {
        internal BarItem Item;
        /// <summary>
        /// beginGroup is ignored here, so no separator is drawn before the link as DevExpress does
        /// for BeginGroup.
        /// </summary>
        public LinkPersistInfo(BarItem item, bool beginGroup = false) { Item = item; }
    }

    public class LinksInfo : List<LinkPersistInfo> { }

    public class BarOptions
    {
        /// <summary>
        /// Only Hidden is read, in BarManager's EndInit; the other options have no effect here.
        /// </summary>
        public bool DisableClose, DrawBorder, MultiLine, UseWholeRow, AllowQuickCustomization, DrawDragBorder, Hidden, DisableCustomization;
    }

    // A toolbar: a row of its links, left-aligned links first, right-aligned ones at the right end.
    public class Bar
    {
        internal readonly Panel View = new Panel { Dock = System.Windows.Forms.DockStyle.Top, Height = 30 };
        public string BarName { get; set; }
        public string Text { get; set; }
        public BarCanDockStyle CanDockStyle { get; set; }
        /// <summary>
        /// DockCol, DockRow, CanDockStyle and FloatLocation are only stored. Bars are stacked in
        /// list order, so unlike DevExpress they cannot share a row or float.
        /// </summary>
        public int DockCol { get; set; }
        public int DockRow { get; set; }
        public BarDockStyle DockStyle { get; set; }
        public LinksInfo LinksPersistInfo { get; } = new LinksInfo();
        public BarOptions OptionsBar { get; } = new BarOptions();
        public bool Visible { get => View.Visible; set => View.Visible = value; }
        public Point FloatLocation { get; set; }

        internal void Build()
        {
            var left = new FlowLayoutPanel { Dock = System.Windows.Forms.DockStyle.Fill, WrapContents = false };
            var right = new FlowLayoutPanel { Dock = System.Windows.Forms.DockStyle.Right, AutoSize = true, FlowDirection = FlowDirection.RightToLeft, WrapContents = false };
            foreach (var p in LinksPersistInfo)
                (p.Item.Alignment == BarItemLinkAlignment.Right ? right : left).Controls.Add(p.Item.CreateView());
            View.Controls.Add(left);
            View.Controls.Add(right);
        }
    }

    public class BarDockControl : Panel
    {
        public BarDockControl() { AutoSize = true; AutoSizeMode = AutoSizeMode.GrowAndShrink; }
    }

    // Puts each bar into the dock control on its side once initialization ends.
    public class BarManager : Component, ISupportInitialize
    {
        public BarManager() { }
        public BarManager(IContainer container) { container?.Add(this); }
        public List<Bar> Bars { get; } = new List<Bar>();
        public List<BarDockControl> DockControls { get; } = new List<BarDockControl>();
        public List<BarItem> Items { get; } = new List<BarItem>();
        public List<RepositoryItem> RepositoryItems { get; } = new List<RepositoryItem>();
        public Control Form { get; set; }
        public int MaxItemId { get; set; }
        /// <summary>
        /// StatusBar, Form and the Allow switches are only stored here. A status bar is placed like
        /// any other bar by its DockStyle, whereas DevExpress docks it at the bottom.
        /// </summary>
        public Bar StatusBar { get; set; }
        public bool AllowCustomization { get; set; }
        public bool AllowQuickCustomization { get; set; }
        public bool AllowShowToolbarsPopup { get; set; }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit()
        {
            foreach (var b in Bars)
            {
                b.Build();
                // A bar docked Left, Right or None goes into the top dock control here; DevExpress
                // would dock it on that side or float it.
                var side = b.DockStyle == BarDockStyle.Bottom ? DockStyle.Bottom : DockStyle.Top;
                var dc = DockControls.FirstOrDefault(d => d.Dock == side);
                dc?.Controls.Add(b.View);
                b.Visible = !b.OptionsBar.Hidden;
            }
        }
    }
}

namespace DevExpress.XtraBars.Alerter
{
    public enum AlertFormLocation { TopLeft, TopRight, BottomLeft, BottomRight }

    public class AlertInfo
    {
        internal readonly string Caption, Text;
        public AlertInfo(string caption, string text) { Caption = caption; Text = text; }
    }

    // A small window near a screen corner that closes itself after a few seconds.
    public class AlertControl : Component
    {
        public AlertControl() { }
        public AlertControl(IContainer container) { container?.Add(this); }
        public AlertFormLocation FormLocation { get; set; } = AlertFormLocation.BottomRight;
        public void Show(Form owner, AlertInfo info)
        {
            var f = new Form { FormBorderStyle = FormBorderStyle.FixedToolWindow, Text = HtmlText.Plain(info.Caption), ShowInTaskbar = false, TopMost = true, StartPosition = FormStartPosition.Manual, Size = new Size(300, 100) };
            f.Controls.Add(new Label { Dock = DockStyle.Fill, Text = HtmlText.Plain(info.Text), Padding = new Padding(8) });
            var wa = Screen.FromControl(owner ?? f).WorkingArea;
            bool right = FormLocation == AlertFormLocation.BottomRight || FormLocation == AlertFormLocation.TopRight;
            bool bottom = FormLocation == AlertFormLocation.BottomRight || FormLocation == AlertFormLocation.BottomLeft;
            f.Location = new Point(right ? wa.Right - f.Width : wa.Left, bottom ? wa.Bottom - f.Height : wa.Top);
            var t = new Timer { Interval = 5000 };
            t.Tick += (s, e) => { t.Dispose(); f.Close(); };
            if (owner != null)
                owner.Disposed += (s, e) => f.Dispose();
            f.Show(owner);
            t.Start();
        }
    }
}
