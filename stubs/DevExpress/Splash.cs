// Stand-in for the DevExpress UI suite: splash screen and wait form shown by the splash screen manager.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace DevExpress.XtraSplashScreen
{
    public class SplashScreen : XtraForm
    {
        public virtual void ProcessCommand(Enum cmd, object arg) { }
    }

    // One splash or wait form at a time, borderless, centered on its parent; callable from any thread.
    public class SplashScreenManager
    {
        static Form current;
        public static bool ActivateParentOnSplashFormClosing { get; set; }
        public static bool ActivateParentOnWaitFormClosing { get; set; }
        public static SplashScreenManager Default { get; } = new SplashScreenManager();

        public bool IsSplashFormVisible => current != null && !current.IsDisposed && current.Visible;

        public void SetWaitFormCaption(string caption) => Run(f => (f as XtraWaitForm.WaitForm)?.SetCaption(caption));
        public void SetWaitFormDescription(string description) => Run(f => (f as XtraWaitForm.WaitForm)?.SetDescription(description));

        static void Run(Action<Form> a)
        {
            var f = current;
            if (f == null || f.IsDisposed)
                return;
            if (f.InvokeRequired)
                f.BeginInvoke(a, f);
            else
                a(f);
        }

        /// <summary>
        /// The form is created and shown on the calling thread and only refreshed once, so it
        /// repaints only when that thread pumps messages, and the fade flags are ignored;
        /// DevExpress runs splash forms on a separate thread.
        /// </summary>
        public static void ShowForm(Form parent, Type type, bool useFadeIn, bool useFadeOut, bool throwExceptionIfAlreadyOpened)
        {
            if (Default.IsSplashFormVisible)
            {
                if (throwExceptionIfAlreadyOpened)
                    throw new InvalidOperationException("A splash form is already shown.");
                return;
            }
            var f = (Form)Activator.CreateInstance(type);
            f.FormBorderStyle = FormBorderStyle.None;
            f.ShowInTaskbar = false;
            f.StartPosition = FormStartPosition.Manual;
            var r = parent != null && parent.Visible ? parent.Bounds : Screen.PrimaryScreen.WorkingArea;
            f.Location = new Point(r.X + (r.Width - f.Width) / 2, r.Y + (r.Height - f.Height) / 2);
            current = f;
            f.Show();
            f.Refresh();
        }

        /// <summary>
        /// closingDelay and waitForSplashFormClose are ignored here.
        /// </summary>
        public static void CloseForm(bool throwExceptionIfAlreadyClosed, int closingDelay, Form parentForm, bool waitForSplashFormClose)
        {
            var f = current;
            if (f == null && throwExceptionIfAlreadyClosed)
                throw new InvalidOperationException("No splash form is shown.");
            Run(x =>
            {
                x.Close();
                if (parentForm != null && !parentForm.IsDisposed && (ActivateParentOnSplashFormClosing || ActivateParentOnWaitFormClosing))
                    parentForm.Activate();
            });
            current = null;
        }
    }
}

namespace DevExpress.XtraWaitForm
{
    public class WaitForm : XtraForm
    {
        public virtual void SetCaption(string caption) { }
        public virtual void SetDescription(string description) { }
    }
}
