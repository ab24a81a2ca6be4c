// Stand-in for the DevExpress UI suite: rich edit control over a RichTextBox; takes simple HTML
// (b, i, u, br, p, font color, entities) and makes clickable hyperlinks.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.XtraRichEdit.API.Native;

namespace DevExpress.XtraRichEdit
{
    public enum DocumentCapability { Default, Disabled, Enabled, Hidden }
    public enum RichEditViewType { Simple, Draft, PrintLayout }
    public enum RichEditCommentVisibility { Auto, Visible, Hidden }
    public enum DocumentLayoutUnit { Document, Twip, Pixel }

    public class BehaviorOptions
    {
        public DocumentCapability Copy, CreateNew, Cut, Drag, Drop, Open, Paste, Printing, Save, SaveAs, ShowPopupMenu, Touch, Zooming;
        public float MinZoomFactor;
    }

    public class NumberingOptions { public DocumentCapability Bulleted, MultiLevel, Simple; }

    public class DocumentCapabilitiesOptions
    {
        public DocumentCapability Bookmarks, CharacterStyle, Comments, EndNotes, Fields, FloatingObjects, FootNotes, HeadersFooters, InlinePictures,
            ParagraphFormatting, ParagraphFrames, Paragraphs, ParagraphStyle, ParagraphTabs, Sections, Tables, TableStyle, TabSymbol, Undo;
        public NumberingOptions Numbering { get; } = new NumberingOptions();
    }

    public class CommentOptions { public RichEditCommentVisibility Visibility; }

    public class RichEditControlOptions
    {
        public BehaviorOptions Behavior { get; } = new BehaviorOptions();
        public DocumentCapabilitiesOptions DocumentCapabilities { get; } = new DocumentCapabilitiesOptions();
        public CommentOptions Comments { get; } = new CommentOptions();
    }

    public class SimpleView
    {
        internal RichTextBox Box;
        public bool AdjustColorsToSkins { get; set; }
        public Color BackColor { get => Box.BackColor; set => Box.BackColor = value; }
    }

    public class RichEditViews
    {
        public SimpleView SimpleView { get; } = new SimpleView();
    }

    public class RichEditControl : RichTextBox
    {
        public RichEditControl()
        {
            Document = new Document(this);
            Views.SimpleView.Box = this;
            DetectUrls = false;
            // Any plain left or right click inside a hyperlink's range starts its NavigateUri; by
            // default the DevExpress control follows a hyperlink only on Ctrl+click.
            MouseClick += (s, e) =>
            {
                int pos = GetCharIndexFromPosition(e.Location);
                var link = Document.Hyperlinks.FirstOrDefault(h => pos >= h.Range.Start.ToInt() && pos < h.Range.End.ToInt());
                if (link?.NavigateUri != null)
                    Process.Start(link.NavigateUri);
            };
        }
        public Document Document { get; }
        /// <summary>
        /// None of these options is read by the stub, so setting a capability such as Paste or
        /// Printing to Disabled changes nothing, unlike DevExpress, which enforces them.
        /// </summary>
        public RichEditControlOptions Options { get; } = new RichEditControlOptions();
        public RichEditViews Views { get; } = new RichEditViews();
        public RichEditViewType ActiveViewType { get; set; }
        public DocumentLayoutUnit LayoutUnit { get; set; }
    }
}

namespace DevExpress.XtraRichEdit.API.Native
{
    public class DocumentPosition
    {
        readonly int pos;
        internal DocumentPosition(int pos) { this.pos = pos; }
        public int ToInt() => pos;
    }

    public class DocumentRange
    {
        internal DocumentRange(int start, int length) { Start = new DocumentPosition(start); End = new DocumentPosition(start + length); Length = length; }
        public DocumentPosition Start { get; }
        public DocumentPosition End { get; }
        internal readonly int Length;
        public bool Contains(DocumentPosition p) => p.ToInt() >= Start.ToInt() && p.ToInt() < End.ToInt();
    }

    public class Hyperlink
    {
        internal Hyperlink(DocumentRange r) { Range = r; }
        public DocumentRange Range { get; }
        public string NavigateUri { get; set; }
    }

    public class HyperlinkCollection : List<Hyperlink>
    {
        readonly Document doc;
        internal HyperlinkCollection(Document doc) { this.doc = doc; }
        public Hyperlink Create(DocumentRange r)
        {
            var h = new Hyperlink(r);
            Add(h);
            doc.Format(r, FontStyle.Underline, Color.Blue);
            return h;
        }
    }

    public class Document
    {
        readonly XtraRichEdit.RichEditControl box;
        internal Document(XtraRichEdit.RichEditControl box) { this.box = box; Hyperlinks = new HyperlinkCollection(this); }
        public HyperlinkCollection Hyperlinks { get; }
        public DocumentRange Range => new DocumentRange(0, box.TextLength);
        public DocumentPosition CaretPosition { get => new DocumentPosition(box.SelectionStart); set => box.Select(value.ToInt(), 0); }
        /// <summary>
        /// Only WinForms layout is suspended, so the text box still updates as each change is made;
        /// DevExpress batches the document changes until EndUpdate.
        /// </summary>
        public void BeginUpdate() => box.SuspendLayout();
        public void EndUpdate() => box.ResumeLayout();
        public string GetText(DocumentRange r) => box.Text.Substring(r.Start.ToInt(), r.Length);
        public DocumentRange[] FindAll(Regex regex) => regex.Matches(box.Text).Cast<Match>().Select(m => new DocumentRange(m.Index, m.Length)).ToArray();

        public string HtmlText
        {
            // The getter gives the plain text, without any markup, whereas DevExpress returns the
            // document exported as HTML.
            get => box.Text;
            set { box.Clear(); Hyperlinks.Clear(); AppendHtmlText(value); }
        }

        internal void Format(DocumentRange r, FontStyle style, Color color)
        {
            int s = box.SelectionStart, l = box.SelectionLength;
            box.Select(r.Start.ToInt(), r.Length);
            box.SelectionFont = new Font(box.Font, style);
            box.SelectionColor = color;
            box.Select(s, l);
        }

        // Appends text run by run with the bold/italic/underline/color state of the tags around it.
        public void AppendHtmlText(string html)
        {
            var colors = new Stack<Color>();
            bool b = false, i = false, u = false;
            foreach (Match m in Regex.Matches(html ?? "", "<(/?)([a-zA-Z]+)([^>]*)>|[^<]+|<"))
            {
                if (!m.Groups[2].Success)
                {
                    // Line breaks inside a text run are removed outright, so "a", newline, "b"
                    // appends "ab"; HTML rendering, and DevExpress import, collapse such
                    // whitespace to one space instead.
                    var text = WebUtility.HtmlDecode(Regex.Replace(m.Value, "[\\r\\n]+", ""));
                    box.Select(box.TextLength, 0);
                    box.SelectionFont = new Font(box.Font, (b ? FontStyle.Bold : 0) | (i ? FontStyle.Italic : 0) | (u ? FontStyle.Underline : 0));
                    box.SelectionColor = colors.Count > 0 ? colors.Peek() : box.ForeColor;
                    box.AppendText(text);
                    continue;
                }
                bool open = m.Groups[1].Value == "";
                switch (m.Groups[2].Value.ToLowerInvariant())
                {
                    case "b": case "strong": b = open; break;
                    case "i": case "em": i = open; break;
                    case "u": u = open; break;
                    case "br": box.AppendText("\n"); break;
                    case "p": case "div": if (box.TextLength > 0) box.AppendText("\n"); break;
                    case "font": case "span":
                        if (!open)
                        {
                            if (colors.Count > 0)
                                colors.Pop();
                            break;
                        }
                        var c = Regex.Match(m.Groups[3].Value, "color\\s*[=:]\\s*[\"']?([#\\w]+)");
                        colors.Push(c.Success ? ColorTranslator.FromHtml(c.Groups[1].Value) : colors.Count > 0 ? colors.Peek() : box.ForeColor);
                        break;
                }
            }
        }
    }
}
