/*
 * Shows an error report window with the exception's full text and returns the button the user
 * picked as a DialogResult. The caller can then quit on Abort, restart on Retry or carry on with
 * Ignore. ShowError owns the window's lifetime and catches anything thrown while showing it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RCForbClient
{
    /// <summary>
    /// Shown for an unhandled exception. Abort quits, Retry restarts the client, Ignore (offered
    /// only when the error is not fatal) carries on.
    /// </summary>
    public class ExceptionDialog : Form
    {
        public static DialogResult ShowError(Exception ex, string source, bool fatal)
        {
            try
            {
                using (ExceptionDialog dlg = new ExceptionDialog(ex, source, fatal))
                {
                    return dlg.ShowDialog();
                }
            }
            catch (Exception)
            {
                // If the window itself cannot be shown, a fatal error still answers Abort and any
                // other error answers Ignore, so the caller always gets a decision.
                return fatal ? DialogResult.Abort : DialogResult.Ignore;
            }
        }

        private ExceptionDialog(Exception ex, string source, bool fatal)
        {
            Text = "RCForb Client - " + (fatal ? "Fatal Error" : "Error");
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(640, 420);
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = true;
            TopMost = true;

            Label label = new Label();
            label.Dock = DockStyle.Top;
            label.Height = 48;
            label.Padding = new Padding(8);
            label.Text = "An unexpected error occurred in " + source + "." + Environment.NewLine +
                (fatal ? "The client must quit or restart." : "You may continue, restart or quit the client.");

            TextBox details = new TextBox();
            details.Multiline = true;
            details.ReadOnly = true;
            details.ScrollBars = ScrollBars.Both;
            details.WordWrap = false;
            details.Dock = DockStyle.Fill;
            // A null exception still yields a readable report.
            details.Text = ex == null ? "(no exception information)" : ex.ToString();

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            // Buttons flow right to left, so Quit sits at the right edge, then Restart, then
            // Continue when it is offered.
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Height = 36;
            buttons.Controls.Add(MakeButton("Quit", DialogResult.Abort));
            buttons.Controls.Add(MakeButton("Restart", DialogResult.Retry));
            // A fatal error offers no way to carry on, and Enter picks Continue only when it is
            // shown. Closing the window from its title bar returns Cancel, which is none of the
            // three answers.
            if (!fatal)
            {
                Button cont = MakeButton("Continue", DialogResult.Ignore);
                buttons.Controls.Add(cont);
                AcceptButton = cont;
            }

            // The filling text box is added first so it is docked last and takes only the space
            // left between the label and the button bar.
            Controls.Add(details);
            Controls.Add(label);
            Controls.Add(buttons);
        }

        private static Button MakeButton(string text, DialogResult result)
        {
            Button b = new Button();
            b.Text = text;
            b.DialogResult = result;
            b.Width = 90;
            return b;
        }
    }
}
