// Stand-in for the DevExpress UI suite: dock panels with captions that dock to the form's sides, share containers,
// auto-hide (collapse to their caption) and save/restore their layout as XML; document manager names.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace DevExpress.XtraBars.Docking
{
    public enum DockingStyle { Float, Top, Bottom, Left, Right, Fill }
    public enum DockVisibility { Visible, Hidden, AutoHide }

    public class DockPanelOptions
    {
        /// <summary>
        /// Never read: no panel here has a close button. In DevExpress, setting this to false hides
        /// the panel's close button.
        /// </summary>
        public bool ShowCloseButton { get; set; } = true;
    }

    public class ControlContainer : Panel { }

    // A panel caption; collapsed side panels show it as a vertical strip.
    class Caption : Label
    {
        internal bool Vertical;
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!Vertical)
            {
                base.OnPaint(e);
                return;
            }
            e.Graphics.TranslateTransform(Width, 0);
            e.Graphics.RotateTransform(90);
            using (var b = new SolidBrush(ForeColor))
                e.Graphics.DrawString(Text, Font, b, 4, 3);
        }
    }

    public class DockPanel : Panel
    {
        readonly Caption header = new Caption { Dock = System.Windows.Forms.DockStyle.Top, Height = 20, TextAlign = ContentAlignment.MiddleLeft, BackColor = SystemColors.ActiveCaption, ForeColor = SystemColors.ActiveCaptionText, Cursor = Cursors.Hand };
        DockingStyle dock;
        DockVisibility visibility;
        Size expanded;
        bool collapsed;
        internal DockManager Manager;
        bool container;
        internal bool IsContainer { get => container; set => header.Visible = !(container = value); }

        public DockPanel()
        {
            Controls.Add(ControlContainer);
            Controls.Add(header);
            header.Click += (s, e) => { if (visibility == DockVisibility.AutoHide) Collapse(!collapsed); };
        }

        public ControlContainer ControlContainer { get; } = new ControlContainer { Dock = System.Windows.Forms.DockStyle.Fill };
        public DockPanelOptions Options { get; } = new DockPanelOptions();
        public Guid ID { get; set; }
        public DockPanel ParentPanel { get; internal set; }
        public override string Text { get => header.Text; set => header.Text = value; }

        // Inside a container, panels of a top/bottom container sit side by side, others one above the other.
        public new DockingStyle Dock
        {
            get => dock;
            set
            {
                dock = value;
                // Float falls through to Fill here, so a floating panel stays docked inside its
                // host. In DevExpress, a floating panel sits in its own window.
                var h = value == DockingStyle.Top ? System.Windows.Forms.DockStyle.Top : value == DockingStyle.Bottom ? System.Windows.Forms.DockStyle.Bottom
                    : value == DockingStyle.Left ? System.Windows.Forms.DockStyle.Left : value == DockingStyle.Right ? System.Windows.Forms.DockStyle.Right : System.Windows.Forms.DockStyle.Fill;
                if (ParentPanel != null && ParentPanel.ControlContainer.Controls.OfType<DockPanel>().Count() > 1)
                    h = ParentPanel.dock == DockingStyle.Top || ParentPanel.dock == DockingStyle.Bottom ? System.Windows.Forms.DockStyle.Right
                        : h == System.Windows.Forms.DockStyle.Top ? h : System.Windows.Forms.DockStyle.Bottom;
                else if (ParentPanel != null)
                    h = System.Windows.Forms.DockStyle.Fill;
                base.Dock = h;
                DockManager.FillLast(Parent);
            }
        }

        /// <summary>
        /// AutoHide here shrinks the panel in place to its 20-pixel caption, which a click opens or
        /// closes. In DevExpress, an auto-hidden panel moves to a bar at the form's edge and slides
        /// out on demand.
        /// </summary>
        public DockVisibility Visibility
        {
            get => visibility;
            set
            {
                visibility = value;
                Visible = value != DockVisibility.Hidden;
                Collapse(value == DockVisibility.AutoHide);
            }
        }

        public DockPanel AddPanel() => Manager.AddInto(IsContainer ? this : Manager.Wrap(this));

        public void HideImmediately() => Collapse(visibility == DockVisibility.AutoHide);

        // A collapsed panel shows only its caption; clicking the caption opens or collapses it again.
        void Collapse(bool c)
        {
            if (c == collapsed)
                return;
            if (c)
                expanded = Size;
            collapsed = c;
            ControlContainer.Visible = !c;
            bool vertical = base.Dock == System.Windows.Forms.DockStyle.Top || base.Dock == System.Windows.Forms.DockStyle.Bottom;
            header.Vertical = c && !vertical;
            header.Dock = header.Vertical ? System.Windows.Forms.DockStyle.Fill : System.Windows.Forms.DockStyle.Top;
            if (c && vertical)
                Height = 20;
            else if (c)
                Width = 20;
            else
                Size = expanded;
            header.Invalidate();
        }

        internal XElement Save() => new XElement("Panel", new XAttribute("ID", ID), new XAttribute("Text", Text), new XAttribute("Dock", dock),
            new XAttribute("Visibility", visibility), new XAttribute("Width", collapsed ? expanded.Width : Width), new XAttribute("Height", collapsed ? expanded.Height : Height),
            new XAttribute("Container", IsContainer), ControlContainer.Controls.OfType<DockPanel>().Reverse().OrderBy(p => ((Control)p).Dock != System.Windows.Forms.DockStyle.Fill).Select(p => p.Save()));
    }

    public class DockManager : Component
    {
        int containers;
        public DockManager() { }
        public DockManager(IContainer container) { container?.Add(this); }
        public ContainerControl Form { get; set; }
        /// <summary>
        /// Never read here, so listing a name keeps no control above the dock panels as DevExpress
        /// does.
        /// </summary>
        public List<string> TopZIndexControls { get; } = new List<string>();
        public List<DockPanel> Panels { get; } = new List<DockPanel>();

        // New side panels go inside the ones already docked; fill controls are laid out last.
        internal static void FillLast(Control parent)
        {
            if (parent == null)
                return;
            foreach (var c in parent.Controls.Cast<Control>().Where(c => c.Dock == System.Windows.Forms.DockStyle.Fill).ToArray())
                c.BringToFront();
        }

        DockPanel Create(Control host, DockPanel parent)
        {
            var p = new DockPanel { Manager = this, ParentPanel = parent, Size = new Size(200, 200) };
            Panels.Add(p);
            host.Controls.Add(p);
            host.Controls.SetChildIndex(p, 0);
            return p;
        }

        public DockPanel AddPanel(DockingStyle style)
        {
            var p = Create(Form, null);
            p.Dock = style;
            return p;
        }

        internal DockPanel AddInto(DockPanel container) => Create(container.ControlContainer, container);

        // Puts a container in the panel's place and the panel into it.
        internal DockPanel Wrap(DockPanel p)
        {
            if (p.ParentPanel != null)
                return p.ParentPanel;
            var host = p.Parent;
            var c = new DockPanel { Manager = this, IsContainer = true, Text = "panelContainer" + ++containers, Size = p.Size };
            Panels.Add(c);
            host.Controls.Add(c);
            host.Controls.SetChildIndex(c, host.Controls.GetChildIndex(p));
            c.Dock = p.Dock;
            c.ControlContainer.Controls.Add(p);
            p.ParentPanel = c;
            p.Dock = p.Dock;
            return c;
        }

        public void RemovePanel(DockPanel p)
        {
            Panels.Remove(p);
            p.Parent?.Controls.Remove(p);
            p.Dispose();
        }

        public void Clear()
        {
            foreach (var p in Panels.ToArray())
                RemovePanel(p);
        }

        public void ForceInitialize() { }
        public void BeginUpdate() => Form?.SuspendLayout();
        public void EndUpdate() => Form?.ResumeLayout();

        /// <summary>
        /// The XML written here is its own simple format, not the DevExpress layout format, so a
        /// file saved by one is not read by the other.
        /// </summary>
        public void SaveLayoutToXml(string file)
            => new XElement("DockLayout", Form.Controls.OfType<DockPanel>().Reverse().Select(p => p.Save())).Save(file);

        public void RestoreLayoutFromXml(string file)
        {
            var x = XElement.Load(file);
            Clear();
            foreach (var e in x.Elements("Panel"))
                Load(e, Form, null);
        }

        void Load(XElement e, Control host, DockPanel parent)
        {
            var p = Create(host, parent);
            p.IsContainer = (bool)e.Attribute("Container");
            p.ID = (Guid)e.Attribute("ID");
            p.Text = (string)e.Attribute("Text");
            p.Size = new Size((int)e.Attribute("Width"), (int)e.Attribute("Height"));
            p.Dock = (DockingStyle)Enum.Parse(typeof(DockingStyle), (string)e.Attribute("Dock"));
            foreach (var c in e.Elements("Panel"))
                Load(c, p.ControlContainer, p);
            p.Visibility = (DockVisibility)Enum.Parse(typeof(DockVisibility), (string)e.Attribute("Visibility"));
        }

    }
}

namespace DevExpress.XtraBars.Docking2010.Views
{
    public class BaseView : Component { }
    public class BaseDocument : Component { }
}

namespace DevExpress.XtraBars.Docking2010.Views.Tabbed
{
    public class TabbedView : BaseView
    {
        public TabbedView(IContainer container) { container?.Add(this); }
        public List<BaseDocument> Documents { get; } = new List<BaseDocument>();
    }

    public class Document : BaseDocument
    {
        public Document(IContainer container) { container?.Add(this); }
    }
}

namespace DevExpress.XtraBars.Docking2010.Views.NoDocuments
{
    public class NoDocumentsView : BaseView
    {
        public NoDocumentsView(IContainer container) { container?.Add(this); }
    }
}

namespace DevExpress.XtraBars.Docking2010
{
    // No documents are opened by the client; the manager only frames updates of its container.
    public class DocumentManager : Component
    {
        public DocumentManager(IContainer container) { container?.Add(this); }
        public Control ContainerControl { get; set; }
        public Views.BaseView View { get; set; }
        public List<Views.BaseView> ViewCollection { get; } = new List<Views.BaseView>();
        public void BeginUpdate() => ContainerControl?.SuspendLayout();
        public void EndUpdate() => ContainerControl?.ResumeLayout();
    }
}
