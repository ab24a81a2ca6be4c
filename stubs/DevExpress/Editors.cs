// Stand-in for the DevExpress UI suite: editors, panels, dialogs and repository items on plain WinForms controls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles { Default, NoBorder, Simple }
    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }
    public enum ButtonPredefines { Combo, Glyph }

    public class EditorButton
    {
        public EditorButton() { }
        public EditorButton(ButtonPredefines kind) { }
    }

    public class EditorButtonCollection : List<EditorButton> { }

    public class RadioGroupItem
    {
        public RadioGroupItem(object value, string description) { }
    }

    public class CloseUpEventArgs : EventArgs
    {
        public CloseUpEventArgs(object value) { Value = value; }
        public object Value { get; set; }
        public bool AcceptValue { get; set; } = true;
    }

    public delegate void CloseUpEventHandler(object sender, CloseUpEventArgs e);
}

namespace DevExpress.XtraEditors.Repository
{
    // Settings of an editor, shared by every editor made from it (a bar edit item makes one per link).
    public class RepositoryItem : Component, ISupportInitialize
    {
        internal event EventHandler Changed;
        bool readOnly;
        public string Name { get; set; }
        public bool AutoHeight { get; set; }
        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public BorderStyles BorderStyle { get; set; }
        public bool ReadOnly { get => readOnly; set { readOnly = value; OnChanged(); } }
        protected void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
        internal virtual Control CreateEditor() => new TextEdit { Properties = this as RepositoryItemTextEdit ?? new RepositoryItemTextEdit() };
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        int max;
        public int MaxLength { get => max; set { max = value; OnChanged(); } }
        public TextEditStyles TextEditStyle { get; set; }
    }

    public class ComboBoxItemCollection : Collection<object>
    {
        internal event EventHandler Changed;
        public void AddRange(object[] items) { foreach (var i in items) Add(i); }
        protected override void InsertItem(int index, object item) { base.InsertItem(index, item); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void ClearItems() { base.ClearItems(); Changed?.Invoke(this, EventArgs.Empty); }
    }

    public class RepositoryItemComboBox : RepositoryItemTextEdit
    {
        public RepositoryItemComboBox() { Items.Changed += (s, e) => OnChanged(); }
        public ComboBoxItemCollection Items { get; } = new ComboBoxItemCollection();
        public string GetDisplayText(object value) => value?.ToString() ?? "";
        internal override Control CreateEditor() => new ComboBoxEdit { Properties = this };
    }

    public class RepositoryItemTrackBar : RepositoryItem
    {
        int min, max = 10;
        public int Minimum { get => min; set { min = value; OnChanged(); } }
        public int Maximum { get => max; set { max = value; OnChanged(); } }
        public TickStyle TickStyle { get; set; } = TickStyle.BottomRight;
        /// <summary>
        /// Ignored: no tooltip shows the value while dragging, unlike DevExpress.
        /// </summary>
        public bool ShowValueToolTip { get; set; }
        public bool AutoSize { get; set; }
        public Orientation Orientation { get; set; }
        public AppearanceObject LabelAppearance { get; } = new AppearanceObject();
        // Raised by every editor made from this item, the editor being the sender.
        public event EventHandler EditValueChanged;
        internal void OnEditValueChanged(object editor) => EditValueChanged?.Invoke(editor, EventArgs.Empty);
        internal override Control CreateEditor() => new TrackBarControl { Properties = this };
    }

    public class RepositoryItemSpinEdit : RepositoryItemTextEdit
    {
        /// <summary>
        /// The SpinEdit made here is not given this item, so ReadOnly set on the item never reaches
        /// the editor. DevExpress builds each editor from its repository item.
        /// </summary>
        internal override Control CreateEditor() => new SpinEdit();
    }

    public class RepositoryItemPopupContainerEdit : RepositoryItemTextEdit
    {
        public PopupContainerControl PopupControl { get; set; }
        public Size PopupFormMinSize { get; set; }
        public Size PopupFormSize { get; set; }
        public DefaultBoolean AllowDropDownWhenReadOnly { get; set; }
        public event CloseUpEventHandler CloseUp;
        internal void OnCloseUp(object sender, CloseUpEventArgs e) => CloseUp?.Invoke(sender, e);
        internal override Control CreateEditor() => new PopupContainerEdit { Properties = this };
    }

    // The search box of a grid: typing filters the client grid's rows.
    public class RepositoryItemSearchControl : RepositoryItemTextEdit
    {
        public XtraGrid.GridControl Client { get; set; }
        internal override Control CreateEditor()
        {
            var t = new TextEdit { Properties = this };
            t.TextChanged += (s, e) => (Client?.MainView as XtraGrid.Views.Grid.GridView)?.SetFindText(t.Text);
            return t;
        }
    }

    /// <summary>
    /// No editor of its own here: CreateEditor falls back to a TextEdit on a new
    /// RepositoryItemTextEdit, so these settings are lost. DevExpress creates a PictureEdit.
    /// </summary>
    public class RepositoryItemPictureEdit : RepositoryItem
    {
        public bool ShowMenu { get; set; }
        public bool AllowFocused { get; set; }
        public double ZoomAccelerationFactor { get; set; }
        public Image InitialImage { get; set; }
    }

    public class RepositoryItemSearchLookUpEdit : RepositoryItemTextEdit
    {
        public XtraGrid.Views.Grid.GridView View { get; set; }
    }

    /// <summary>
    /// This also falls back to a TextEdit, so the Items are never shown. DevExpress creates a
    /// RadioGroup with them.
    /// </summary>
    public class RepositoryItemRadioGroup : RepositoryItem
    {
        public List<RadioGroupItem> Items { get; } = new List<RadioGroupItem>();
    }

    public class RepositoryItemHyperLinkEdit : RepositoryItemTextEdit { }
    public class RepositoryItemImageEdit : RepositoryItemTextEdit { }
    public class RepositoryItemTimeSpanEdit : RepositoryItemTextEdit { }
    public class RepositoryItemProgressBar : RepositoryItem { }
    public class RepositoryItemRangeTrackBar : RepositoryItemTrackBar { }
    public class ClearButton : EditorButton { }
    public class SearchButton : EditorButton { }
}

namespace DevExpress.XtraEditors
{
    // What a bar edit item needs of the editor it hosts.
    internal interface IEditor
    {
        object EditValue { get; set; }
        event EventHandler EditValueChanged;
        event EventHandler Opening;
    }

    public class TextEdit : TextBox, IEditor
    {
        RepositoryItemTextEdit props;
        public TextEdit() { Properties = new RepositoryItemTextEdit(); }
        public RepositoryItemTextEdit Properties
        {
            get => props;
            set { props = value; props.Changed += (s, e) => { if (!IsDisposed) Apply(); }; Apply(); }
        }
        void Apply()
        {
            if (props.MaxLength > 0)
                MaxLength = props.MaxLength;
            ReadOnly = props.ReadOnly;
        }
        object IEditor.EditValue { get => Text; set => Text = value?.ToString() ?? ""; }
        event EventHandler IEditor.EditValueChanged { add { TextChanged += value; } remove { TextChanged -= value; } }
        event EventHandler IEditor.Opening { add { Enter += value; } remove { Enter -= value; } }
    }

    public class ComboBoxEdit : ComboBox, IEditor
    {
        RepositoryItemComboBox props;
        object value;
        public ComboBoxEdit()
        {
            Properties = new RepositoryItemComboBox();
            SelectedIndexChanged += (s, e) => { if (SelectedIndex >= 0) EditValue = SelectedItem; };
            Leave += (s, e) => { if (DropDownStyle == ComboBoxStyle.DropDown) EditValue = Text; };
            // Drawn by hand so that a value missing from the list still shows, as in the real editor.
            DrawMode = DrawMode.OwnerDrawFixed;
            DrawItem += (s, e) =>
            {
                e.DrawBackground();
                TextRenderer.DrawText(e.Graphics, e.Index < 0 ? value?.ToString() : GetItemText(Items[e.Index]), e.Font, e.Bounds, e.ForeColor, TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            };
        }
        public RepositoryItemComboBox Properties
        {
            get => props;
            set { props = value; props.Changed += (s, e) => { if (!IsDisposed) Apply(); }; Apply(); }
        }
        void Apply()
        {
            var style = props.TextEditStyle == TextEditStyles.Standard ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
            if (DropDownStyle != style)
                DropDownStyle = style;
            if (!Items.Cast<object>().SequenceEqual(props.Items))
            {
                BeginUpdate();
                Items.Clear();
                Items.AddRange(props.Items.ToArray());
                EndUpdate();
            }
            Show(value);
        }
        void Show(object v)
        {
            int i = v == null ? -1 : Items.IndexOf(v);
            if (i < 0 && v != null)
                i = Items.Cast<object>().ToList().FindIndex(o => o?.ToString() == v.ToString());
            if (i >= 0 || DropDownStyle == ComboBoxStyle.DropDownList)
                SelectedIndex = i;
            else
                Text = v?.ToString() ?? "";
            Invalidate();
        }
        public object EditValue
        {
            get => value;
            set
            {
                if (Equals(this.value, value))
                    return;
                this.value = value;
                Show(value);
                EditValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public event EventHandler EditValueChanged;
        EventHandler opening;
        event EventHandler IEditor.Opening { add { opening += value; } remove { opening -= value; } }
        // Raised before Mono opens the list, so that a list filled here is shown at once.
        protected override void OnMouseDown(MouseEventArgs e)
        {
            opening?.Invoke(this, e);
            Apply();
            base.OnMouseDown(e);
        }
    }

    public class SpinEdit : NumericUpDown, IEditor
    {
        /// <summary>
        /// Minimum stays at NumericUpDown's 0 with no decimals, so negative or fractional values
        /// cannot be entered, and a negative EditValue throws. DevExpress's SpinEdit is unbounded
        /// while both of its limits are 0.
        /// </summary>
        public SpinEdit() { Maximum = int.MaxValue; }
        object IEditor.EditValue { get => Value; set => Value = Convert.ToDecimal(value ?? 0); }
        event EventHandler IEditor.EditValueChanged { add { ValueChanged += value; } remove { ValueChanged -= value; } }
        event EventHandler IEditor.Opening { add { Enter += value; } remove { Enter -= value; } }
    }

    public class TrackBarControl : TrackBar, IEditor
    {
        RepositoryItemTrackBar props;
        public TrackBarControl() { AutoSize = false; Properties = new RepositoryItemTrackBar(); ValueChanged += (s, e) => { EditValueChanged?.Invoke(this, e); props.OnEditValueChanged(this); }; }
        public RepositoryItemTrackBar Properties
        {
            get => props;
            set { props = value; props.Changed += (s, e) => { if (!IsDisposed) Apply(); }; Apply(); }
        }
        void Apply()
        {
            SetRange(props.Minimum, props.Maximum);
            TickStyle = props.TickStyle;
            Orientation = props.Orientation;
            TickFrequency = Math.Max(1, (props.Maximum - props.Minimum) / 10);
        }
        public object EditValue { get => Value; set => Value = Math.Max(Minimum, Math.Min(Maximum, Convert.ToInt32(value ?? 0))); }
        public event EventHandler EditValueChanged;
        event EventHandler IEditor.Opening { add { Enter += value; } remove { Enter -= value; } }
    }

    // A read-only box with a drop-down button that opens the repository's popup control.
    public class PopupContainerEdit : UserControl, IEditor
    {
        readonly Button button = new Button { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, FlatStyle = FlatStyle.Flat };
        object value;
        public PopupContainerEdit()
        {
            Height = 22;
            Controls.Add(button);
            button.Click += (s, e) => ShowPopup();
        }
        public RepositoryItemPopupContainerEdit Properties { get; set; } = new RepositoryItemPopupContainerEdit();
        public object EditValue
        {
            get => value;
            set { this.value = value; button.Text = (value?.ToString() ?? "") + " \u25BE"; changed?.Invoke(this, EventArgs.Empty); }
        }
        EventHandler changed, opening;
        event EventHandler IEditor.EditValueChanged { add { changed += value; } remove { changed -= value; } }
        event EventHandler IEditor.Opening { add { opening += value; } remove { opening -= value; } }
        public event CancelEventHandler QueryPopUp;
        void ShowPopup()
        {
            opening?.Invoke(this, EventArgs.Empty);
            var ce = new CancelEventArgs();
            QueryPopUp?.Invoke(this, ce);
            var content = Properties.PopupControl;
            if (ce.Cancel || content == null)
                return;
            var size = Properties.PopupFormSize.IsEmpty ? content.Size : Properties.PopupFormSize;
            content.Size = size;
            content.Font = Font;
            content.Visible = true;
            var host = new ToolStripControlHost(content) { AutoSize = false, Size = size, Margin = Padding.Empty };
            var drop = new ToolStripDropDown { Padding = Padding.Empty };
            drop.Items.Add(host);
            drop.Closed += (s, e) =>
            {
                drop.Items.Remove(host);
                drop.Dispose();
                // Kept, hidden, in the form so that it is disposed with it (Mono's finalizers fail after exit).
                content.Visible = false;
                FindForm()?.Controls.Add(content);
                var a = new CloseUpEventArgs(EditValue);
                Properties.OnCloseUp(this, a);
                if (a.AcceptValue)
                    EditValue = a.Value;
            };
            // Opens upwards when there is no room below, as the real popup does.
            bool up = PointToScreen(new Point(0, Height + size.Height)).Y > Screen.FromControl(this).WorkingArea.Bottom;
            drop.Show(this, new Point(0, up ? -size.Height : Height));
        }
    }

    public class PopupContainerControl : Panel { }

    public class PictureEdit : PictureBox
    {
        public PictureEdit() { SizeMode = PictureBoxSizeMode.Zoom; }
        public RepositoryItemPictureEdit Properties { get; } = new RepositoryItemPictureEdit();
        public object EditValue { get => Image; set => Image = value as Image; }
    }

    // Text may hold the suite's light HTML when AllowHtmlString is set; it is shown as plain text.
    public class LabelControl : Label
    {
        string text;
        bool oneLine;
        public LabelControl() { AutoSize = true; Appearance = new AppearanceObject(this); }
        public AppearanceObject Appearance { get; }
        public bool AllowHtmlString { get; set; }
        public new BorderStyles BorderStyle { get; set; }
        public override string Text
        {
            get => text;
            set
            {
                text = value;
                base.Text = AllowHtmlString ? HtmlText.Plain(value) : value;
                // A docked label keeps its text on one line, as wide as it needs.
                if ((AutoSize || oneLine) && (Dock == DockStyle.Left || Dock == DockStyle.Right))
                {
                    AutoSize = false;
                    oneLine = true;
                    Width = Math.Max(MinimumSize.Width, TextRenderer.MeasureText(base.Text, Font).Width + Padding.Horizontal + 8);
                }
            }
        }
    }

    // Mono's Button drops a caption that doesn't fit its inner margins (a docked 21px button); this one always centres it.
    public class SimpleButton : Button
    {
        bool painting;
        public override string Text { get => painting ? "" : base.Text; set => base.Text = value; }
        protected override void OnPaint(PaintEventArgs e)
        {
            painting = true;
            base.OnPaint(e);
            painting = false;
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, Enabled ? ForeColor : SystemColors.GrayText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }

    public class CheckButton : CheckBox
    {
        public CheckButton() { Appearance = System.Windows.Forms.Appearance.Button; TextAlign = ContentAlignment.MiddleCenter; }
        public DefaultBoolean AllowHtmlDraw { get; set; }
        /// <summary>
        /// Ignored: the button still takes focus, whereas in DevExpress false keeps it out of
        /// focus.
        /// </summary>
        public bool AllowFocus { get; set; }
        // With AllowHtmlDraw the caption's light HTML (e.g. <b><u>) is drawn, here as plain text.
        public override string Text { get => base.Text; set => base.Text = AllowHtmlDraw == DefaultBoolean.True ? HtmlText.Plain(value) : value; }
    }

    public class ListBoxControl : ListBox, ISupportInitialize
    {
        public ListBoxControl() { Appearance = new AppearanceObject(this); }
        public AppearanceObject Appearance { get; }
        public object GetItem(int index) => index >= 0 && index < Items.Count ? Items[index] : null;
        protected override void OnMouseUp(MouseEventArgs e) { base.OnMouseUp(e); if (e.Button == MouseButtons.Right) OnMouseClick(e); }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        public PanelControl() { Appearance = new AppearanceObject(this); }
        public AppearanceObject Appearance { get; }
        /// <summary>
        /// Only stored: no border is drawn whatever the value, while DevExpress's PanelControl
        /// draws one unless it is NoBorder.
        /// </summary>
        public new BorderStyles BorderStyle { get; set; }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class GroupControl : GroupBox, ISupportInitialize
    {
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class XtraScrollableControl : Panel
    {
        public XtraScrollableControl() { AutoScroll = true; }
        public bool AllowTouchScroll { get; set; }
        public bool FireScrollEventOnMouseWheel { get; set; }
    }

    public class XtraUserControl : UserControl
    {
        public XtraUserControl() { Appearance = new AppearanceObject(this); }
        public AppearanceObject Appearance { get; }
    }

    public class XtraForm : Form { }

    public class SplitterControl : Splitter { }

    public class MarqueeProgressBarControl : ProgressBar
    {
        public MarqueeProgressBarControl() { Style = ProgressBarStyle.Marquee; }
        public RepositoryItem Properties { get; } = new RepositoryItem();
        public object EditValue { get; set; }
    }

    public static class XtraMessageBox
    {
        public static bool SmartTextWrap { get; set; }
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.None, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
            => MessageBox.Show(owner, HtmlText.Plain(text), caption, buttons, icon, defaultButton);
        /// <summary>
        /// allowHtml is ignored. Both overloads pass the text through HtmlText.Plain, while
        /// DevExpress renders the markup when allowHtml is True.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, DefaultBoolean allowHtml)
            => Show(owner, text, caption, buttons);
    }

    // Shows a control in a modal dialog with the given buttons.
    public static class XtraDialog
    {
        public static DialogResult Show(Control content, string caption, MessageBoxButtons buttons)
        {
            // Any value other than OKCancel gives a single OK button: YesNo shows only OK here,
            // while DevExpress shows Yes and No.
            var results = buttons == MessageBoxButtons.OKCancel ? new[] { DialogResult.OK, DialogResult.Cancel } : new[] { DialogResult.OK };
            using (var f = new XtraDialogForm())
                return f.ShowMessageBoxDialog(new XtraDialogArgs(null, content, caption, results, 0));
        }
    }

    public class XtraDialogArgs
    {
        internal IWin32Window Owner;
        internal Control Content;
        internal string Caption;
        internal DialogResult[] Buttons;
        internal int DefaultButton;
        public XtraDialogArgs(IWin32Window owner, Control content, string caption, DialogResult[] buttons, int defaultButton)
        {
            Owner = owner;
            Content = content;
            Caption = caption;
            Buttons = buttons;
            DefaultButton = defaultButton;
        }
    }

    public class XtraDialogForm : XtraForm
    {
        public DialogResult ShowMessageBoxDialog(XtraDialogArgs a)
        {
            Text = a.Caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            var bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            for (int i = a.Buttons.Length - 1; i >= 0; i--)
            {
                // Captions are the DialogResult names, such as OK and Cancel, not the localized
                // captions DevExpress uses.
                var b = new Button { Text = a.Buttons[i].ToString(), DialogResult = a.Buttons[i] };
                bar.Controls.Add(b);
                if (i == a.DefaultButton)
                    AcceptButton = b;
            }
            a.Content.Dock = DockStyle.Fill;
            Controls.Add(a.Content);
            Controls.Add(bar);
            ClientSize = new Size(Math.Max(a.Content.Width, 200), a.Content.Height + 40);
            try
            {
                return ShowDialog(a.Owner);
            }
            finally
            {
                Controls.Remove(a.Content);
            }
        }
    }
}
