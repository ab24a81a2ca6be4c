// Stand-in for the DevExpress UI suite: appearance, formats, menus, filters, skins and look-and-feel names.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
    public enum HorzAlignment { Default, Near, Center, Far }
    public enum FormatType { None, Numeric, DateTime, Custom }

    public class AppearanceOptions
    {
        public bool UseFont, UseForeColor, UseBackColor, UseTextOptions;
    }

    public class TextOptions
    {
        public HorzAlignment HAlignment;
    }

    // Colors and font of a control; applied to the owner control at once when there is one.
    public class AppearanceObject
    {
        readonly Control owner;
        Font font;
        Color fore, back;
        int delta;
        public AppearanceObject(Control owner = null) { this.owner = owner; }
        public AppearanceOptions Options { get; } = new AppearanceOptions();
        public TextOptions TextOptions { get; } = new TextOptions();
        public Color BackColor2 { get; set; }
        public Color BorderColor { get; set; }
        public Color ForeColor { get => fore; set { fore = value; if (owner != null) owner.ForeColor = value; } }
        public Color BackColor { get => back; set { back = value; if (owner != null) owner.BackColor = value; } }
        public Font Font { get => font; set { font = value; Apply(); } }
        public int FontSizeDelta { get => delta; set { delta = value; Apply(); } }
        internal Font GetFont(Font baseFont)
        {
            Font f = font ?? baseFont;
            return delta == 0 ? f : new Font(f.FontFamily, Math.Max(1f, f.Size + delta), f.Style);
        }
        void Apply()
        {
            if (owner != null)
                owner.Font = GetFont(font ?? owner.Parent?.Font ?? Control.DefaultFont);
        }
    }

    public class FormatInfo
    {
        public FormatType FormatType;
        public IFormatProvider Format;
        /// <summary>
        /// Only a Format provider that supplies an ICustomFormatter changes the value, otherwise it
        /// is returned as it came; DevExpress FormatInfo also formats by a FormatString according
        /// to FormatType, which this stub lacks.
        /// </summary>
        internal object Apply(object value)
        {
            var f = Format?.GetFormat(typeof(ICustomFormatter)) as ICustomFormatter;
            return f != null && value != null && !(value is DBNull) ? f.Format(null, value, Format) : value;
        }
    }

    public class DXMouseEventArgs : MouseEventArgs
    {
        public DXMouseEventArgs(MouseEventArgs e) : base(e.Button, e.Clicks, e.X, e.Y, e.Delta) { }
        /// <summary>
        /// Nothing in the stub reads Handled, so setting it suppresses no default handling, as it
        /// does in DevExpress.
        /// </summary>
        public bool Handled { get; set; }
        public static DXMouseEventArgs GetMouseArgs(MouseEventArgs e) => e as DXMouseEventArgs ?? new DXMouseEventArgs(e);
    }

    // Named images of the suite's gallery; the stand-in keeps only the name.
    public class DxImageUri
    {
        public string Uri { get; set; }
        public static implicit operator DxImageUri(string uri) => new DxImageUri { Uri = uri };
    }

    // Strips the suite's light HTML markup (<b>, <br>, <color=..> ...) for plain WinForms text.
    internal static class HtmlText
    {
        public static string Plain(string s) => s == null ? "" : System.Net.WebUtility.HtmlDecode(
            System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(s, "<br\\s*/?>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase), "<[^>]*>", ""));
    }
}

namespace DevExpress.Utils.Menu
{
    public class DXMenuItem
    {
        public DXMenuItem(string caption, EventHandler click) { Caption = caption; Click += click; }
        public string Caption { get; set; }
        public bool BeginGroup { get; set; }
        public event EventHandler Click;
        internal void OnClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class DXPopupMenu
    {
        public List<DXMenuItem> Items { get; } = new List<DXMenuItem>();
        internal void Show(Control c, Point p)
        {
            if (Items.Count == 0)
                return;
            var m = new ContextMenuStrip();
            foreach (var i in Items)
            {
                if (i.BeginGroup && m.Items.Count > 0)
                    m.Items.Add(new ToolStripSeparator());
                var item = i;
                m.Items.Add(i.Caption, null, (s, e) => item.OnClick());
            }
            m.Closed += (s, e) => c.BeginInvoke(new Action(m.Dispose));
            m.Show(c, p);
        }
    }
}

namespace DevExpress.Data
{
    public enum ColumnSortOrder { None, Ascending, Descending }
}

namespace DevExpress.Data.Filtering
{
    /// <summary>
    /// Only two of the DevExpress binary operator types exist here, and every type other than Equal
    /// is written as "&gt;".
    /// </summary>
    public enum BinaryOperatorType { Equal, Greater }

    // A filter expression; ToString gives the DataView.RowFilter syntax the grid applies.
    public abstract class CriteriaOperator
    {
        public static CriteriaOperator Or(params CriteriaOperator[] ops) => new GroupOperator("OR", ops);
        public static CriteriaOperator And(params CriteriaOperator[] ops) => new GroupOperator("AND", ops);
    }

    public class GroupOperator : CriteriaOperator
    {
        readonly string op;
        readonly CriteriaOperator[] ops;
        internal GroupOperator(string op, CriteriaOperator[] ops) { this.op = op; this.ops = ops; }
        public override string ToString() => "(" + string.Join(" " + op + " ", ops.Where(o => o != null).Select(o => o.ToString())) + ")";
    }

    public class BinaryOperator : CriteriaOperator
    {
        readonly string field, op;
        readonly object value;
        public BinaryOperator(string field, object value, BinaryOperatorType type)
        {
            this.field = field;
            this.value = value;
            op = type == BinaryOperatorType.Equal ? "=" : ">";
        }
        public override string ToString() => "[" + field + "] " + op + " " + (value is string s ? "'" + s.Replace("'", "''") + "'" : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
    }
}

namespace DevExpress.LookAndFeel
{
    public enum LookAndFeelStyle { Flat, UltraFlat, Style3D, Office2003, WindowsXP, Skin }

    public class UserLookAndFeel
    {
        /// <summary>
        /// Setting SkinName or Style restyles nothing in the stub; in DevExpress it changes how
        /// controls using this look-and-feel are painted.
        /// </summary>
        public string SkinName { get; set; } = "Basic";
        public LookAndFeelStyle Style { get; set; }
    }

    public class DefaultLookAndFeel : System.ComponentModel.Component
    {
        public DefaultLookAndFeel() { }
        public DefaultLookAndFeel(System.ComponentModel.IContainer container) { container?.Add(this); }
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();
    }
}

namespace DevExpress.Skins
{
    // Skin names only: the stand-in draws every form in plain WinForms style.
    public class SkinContainer
    {
        public string SkinName { get; internal set; }
    }

    public class SkinContainerCollection : List<SkinContainer> { }

    public class SkinManager
    {
        public static SkinManager Default { get; } = new SkinManager();
        public SkinContainerCollection Skins { get; } = new SkinContainerCollection { new SkinContainer { SkinName = "Basic" } };
        /// <summary>
        /// An empty body here, so title bars keep the standard Windows frame instead of being
        /// skinned as in DevExpress.
        /// </summary>
        public static void EnableFormSkins() { }
    }
}

namespace DevExpress.UserSkins
{
    public static class BonusSkins
    {
        public static void Register()
        {
            foreach (var n in new[] { "Office 2019 Colorful", "Office 2019 Black", "Visual Studio 2013 Dark" })
                DevExpress.Skins.SkinManager.Default.Skins.Add(new DevExpress.Skins.SkinContainer { SkinName = n });
        }
    }
}
