/*
 * A wait window with two labels that mirror the caption and description set through the WaitForm
 * API. Each override passes the text to the base class first and then shows it in its own label.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraWaitForm;

namespace RCForbClient
{
    /// <summary>
    /// The small "please wait" window shown by Form1.ShowWaitForm: a caption over a description.
    /// </summary>
    public class WaitForm1 : WaitForm
    {
        private Label labelCaption;
        private Label labelDescription;

        public WaitForm1()
        {
            labelCaption = new Label();
            labelCaption.Dock = DockStyle.Top;
            labelCaption.Height = 26;
            labelCaption.Font = new Font(Font.FontFamily, 11F, FontStyle.Bold);
            labelCaption.Text = "Please Wait";

            labelDescription = new Label();
            labelDescription.Dock = DockStyle.Fill;
            labelDescription.Text = "Loading ...";

            Padding = new Padding(12, 8, 12, 8);
            ClientSize = new Size(260, 66);
            // The fill label is added before the top label because docking is applied from the
            // last-added control backwards. Added in the other order, the description would cover
            // the area where the caption should sit.
            Controls.Add(labelDescription);
            Controls.Add(labelCaption);
        }

        public override void SetCaption(string caption)
        {
            base.SetCaption(caption);
            labelCaption.Text = caption;
        }

        public override void SetDescription(string description)
        {
            base.SetDescription(description);
            labelDescription.Text = description;
        }
    }
}
