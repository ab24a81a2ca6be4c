/*
 * Shows eight rows, each a label box limited to five characters and a text box, filled from stored
 * "label,text" strings and read back in that same form. The constructor passes each of its eight
 * strings through ParseMacro and fills the matching row. The MacroF1 to MacroF8 properties join
 * the current contents of a row with a comma. The Pro-Signs group only displays a fixed reference
 * text.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace RalsaRex.Controls
    {
    public partial class CwMacroSettings : XtraUserControl
        {
        public CwMacroSettings(string macro1, string macro2, string macro3, string macro4, string macro5, string macro6, string macro7, string macro8)
            {
            this.InitializeComponent();
            // Layout stays suspended while the sixteen boxes are filled, and the ResumeLayout call
            // below then lays the control out once.
            this.SuspendLayout();
            ParseMacro(macro1, out string name, out string val);
            this.textEditName1.Text = name;
            this.textEdit1.Text = val;

            ParseMacro(macro2, out name, out val);
            this.textEditName2.Text = name;
            this.textEdit2.Text = val;

            ParseMacro(macro3, out name, out val);
            this.textEditName3.Text = name;
            this.textEdit3.Text = val;

            ParseMacro(macro4, out name, out val);
            this.textEditName4.Text = name;
            this.textEdit4.Text = val;

            ParseMacro(macro5, out name, out val);
            this.textEditName5.Text = name;
            this.textEdit5.Text = val;

            ParseMacro(macro6, out name, out val);
            this.textEditName6.Text = name;
            this.textEdit6.Text = val;

            ParseMacro(macro7, out name, out val);
            this.textEditName7.Text = name;
            this.textEdit7.Text = val;

            ParseMacro(macro8, out name, out val);
            this.textEditName8.Text = name;
            this.textEdit8.Text = val;

            this.ResumeLayout();
            }

        /// <summary>
        /// Splits a stored "label,text" string into a label and the text to send. Data must not be
        /// null. With no comma the whole string serves as both label and text, so "CQ" gives "CQ"
        /// and "CQ". Everything after the first comma becomes the value. An empty
        /// string gives an empty label and value.
        /// </summary>
        public static void ParseMacro(string data, out string name, out string value)
            {
            var items = data.Split(new[] { ',' }, 2);
            name = items[0];
            // The value is taken before the label is shortened, so a long comma-free entry keeps
            // its full text as the value.
            value = items[0];
            if (items.Length > 1)
                {
                value = items[1];
                }

            // This matches the MaxLength of 5 on the label boxes. For example, "QRZ?xyz" gives the
            // label "QRZ?x" and the value "QRZ?xyz".
            if (name.Length > 5)
                {
                name = name.Substring(0, 5);
                }
            }

        /// <summary>
        /// ParseMacro splits only at the first comma, so commas inside the value come back
        /// unchanged. An empty row yields ",", which parses back to an empty label and an empty
        /// value.
        /// </summary>
        public string MacroF1 => this.textEditName1.Text + "," + this.textEdit1.Text;
        public string MacroF2 => this.textEditName2.Text + "," + this.textEdit2.Text;
        public string MacroF3 => this.textEditName3.Text + "," + this.textEdit3.Text;
        public string MacroF4 => this.textEditName4.Text + "," + this.textEdit4.Text;
        public string MacroF5 => this.textEditName5.Text + "," + this.textEdit5.Text;
        public string MacroF6 => this.textEditName6.Text + "," + this.textEdit6.Text;
        public string MacroF7 => this.textEditName7.Text + "," + this.textEdit7.Text;
        public string MacroF8 => this.textEditName8.Text + "," + this.textEdit8.Text;
        }
    }
