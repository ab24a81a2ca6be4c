// Stand-in for the DevExpress UI suite: the ribbon, shown as a quick access toolbar above a tab strip of pages holding groups of items.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars.Ribbon
{
    public class RibbonForm : XtraForm
    {
        public RibbonControl Ribbon { get; set; }
        public RibbonStatusBar StatusBar { get; set; }
    }

    public class RibbonOptionsTouch
    {
        internal RibbonControl Owner;
        DefaultBoolean touch = DefaultBoolean.Default;
        // Touch mode gives the ribbon a larger font.
        public DefaultBoolean TouchUI
        {
            get => touch;
            set { touch = value; Owner.Font = new Font(Control.DefaultFont.FontFamily, Control.DefaultFont.Size * (value == DefaultBoolean.True ? 1.4f : 1f)); }
        }
    }

    public class RibbonControl : Panel
    {
        readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill };
        readonly FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 30, WrapContents = false };
        ApplicationMenu appMenu;

        public RibbonControl()
        {
            Dock = DockStyle.Top;
            Height = 180;
            Controls.Add(tabs);
            Controls.Add(top);
            Toolbar = new RibbonQuickAccessToolbar(this, top);
            Pages = new RibbonPageCollection(tabs);
            OptionsTouch = new RibbonOptionsTouch { Owner = this };
        }

        public List<BarItem> Items { get; } = new List<BarItem>();
        public List<RepositoryItem> RepositoryItems { get; } = new List<RepositoryItem>();
        public RibbonPageCollection Pages { get; }
        public RibbonQuickAccessToolbar Toolbar { get; }
        public RibbonStatusBar StatusBar { get; set; }
        public RibbonOptionsTouch OptionsTouch { get; }

        // The application menu opens from a button at the left of the quick access toolbar.
        public ApplicationMenu ApplicationButtonDropDownControl
        {
            get => appMenu;
            // Every assignment adds another application button at the left of the toolbar, so
            // setting this twice shows two buttons; the DevExpress ribbon has a single application
            // button whose drop-down is replaced.
            set
            {
                appMenu = value;
                var b = new Button { Text = "File \u25BE", AutoSize = true, FlatStyle = FlatStyle.Flat };
                b.Click += (s, e) => appMenu.ItemLinks.ShowMenu(b);
                top.Controls.Add(b);
                top.Controls.SetChildIndex(b, 0);
            }
        }

        // The layout kept is the selected page.
        public void SaveLayoutToXml(string file) => new XElement("Ribbon", new XAttribute("Page", tabs.SelectedTab?.Name ?? "")).Save(file);

        public void RestoreLayoutFromXml(string file)
        {
            var name = (string)XElement.Load(file).Attribute("Page");
            var p = Pages.FirstOrDefault(x => x.Name == name);
            if (p != null)
                tabs.SelectedTab = p;
        }

    }

    public class RibbonPageCollection : List<RibbonPage>
    {
        readonly TabControl tabs;
        internal RibbonPageCollection(TabControl tabs) { this.tabs = tabs; }
        /// <summary>
        /// Add hides the List method rather than overriding it, so pages added, inserted or removed
        /// through a List&lt;RibbonPage&gt; reference or other List methods do not reach the tab
        /// strip; DevExpress keeps its page collection and the shown pages in step.
        /// </summary>
        public new void Add(RibbonPage p) { base.Add(p); tabs.TabPages.Add(p); }
        public new void AddRange(IEnumerable<RibbonPage> pages) { foreach (var p in pages) Add(p); }
    }

    public class RibbonQuickAccessToolbar
    {
        readonly RibbonControl ribbon;
        internal RibbonQuickAccessToolbar(RibbonControl ribbon, Control host) { this.ribbon = ribbon; ItemLinks = new BarItemLinkCollection(host); }
        public BarItemLinkCollection ItemLinks { get; }

        // Saved by item name with each link's width.
        public void SaveLayoutToXml(string file)
            => new XElement("Toolbar", ItemLinks.Where(l => l.Item.Name != null).Select(l => new XElement("Item", new XAttribute("Name", l.Item.Name), new XAttribute("Width", l.Width)))).Save(file);

        public void RestoreLayoutFromXml(string file)
        {
            foreach (var x in XElement.Load(file).Elements("Item"))
            {
                var item = ribbon.Items.FirstOrDefault(i => i.Name == (string)x.Attribute("Name"));
                if (item != null)
                {
                    var l = ItemLinks.Add(item);
                    if ((int)x.Attribute("Width") > 0)
                        l.Width = (int)x.Attribute("Width");
                }
            }
        }
    }

    public class RibbonPage : TabPage
    {
        readonly FlowLayoutPanel flow = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, AutoScroll = true };
        public RibbonPage() { Controls.Add(flow); }
        /// <summary>
        /// Each read wraps the page's panel in a new collection that can only add; the DevExpress
        /// page returns one persistent group collection that can also be enumerated and removed
        /// from.
        /// </summary>
        public RibbonPageGroupCollection Groups => new RibbonPageGroupCollection(flow);
    }

    public class RibbonPageGroupCollection
    {
        readonly Control host;
        internal RibbonPageGroupCollection(Control host) { this.host = host; }
        public void Add(RibbonPageGroup g) => host.Controls.Add(g);
        public void AddRange(RibbonPageGroup[] groups) { foreach (var g in groups) Add(g); }
    }

    // A captioned box whose items are stacked in columns.
    public class RibbonPageGroup : GroupBox
    {
        readonly Panel items = new Panel { Location = new Point(4, 16) };
        public RibbonPageGroup()
        {
            Controls.Add(items);
            ItemLinks = new BarItemLinkCollection(items);
            items.ControlAdded += (s, e) =>
            {
                e.Control.SizeChanged += (a, b) => Arrange();
                e.Control.VisibleChanged += (a, b) => Arrange();
                Arrange();
            };
        }
        public BarItemLinkCollection ItemLinks { get; }

        void Arrange()
        {
            int x = 0, y = 0, w = 0;
            foreach (var l in ItemLinks.Where(l => l.Item.Visibility != BarItemVisibility.Never))
            {
                if (y > 0 && y + l.View.Height > 92)
                {
                    x += w + 6;
                    y = w = 0;
                }
                l.View.Location = new Point(x, y);
                y += l.View.Height + 2;
                w = Math.Max(w, l.View.Width);
            }
            items.Size = new Size(x + w, 92);
            Size = new Size(Math.Max(x + w + 10, TextRenderer.MeasureText(Text, Font).Width + 16), 114);
        }
    }

    public class RibbonStatusBar : Panel
    {
        public RibbonStatusBar()
        {
            Dock = DockStyle.Bottom;
            Height = 28;
            var flow = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };
            Controls.Add(flow);
            ItemLinks = new BarItemLinkCollection(flow);
        }
        public RibbonControl Ribbon { get; set; }
        public BarItemLinkCollection ItemLinks { get; }
    }

    public class ApplicationMenu : Component
    {
        public ApplicationMenu(IContainer container) { container?.Add(this); }
        public string Name { get; set; }
        public RibbonControl Ribbon { get; set; }
        public BarItemLinkCollection ItemLinks { get; } = new BarItemLinkCollection(null);
    }
}
