using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace RCForbClient
{
    /// <summary>
    /// Message boxes requested from any thread: the box is queued onto the owner's UI thread, so a
    /// worker never waits on it.
    /// </summary>
    public static class SystemMessageDialog
    {
        public static void ShowMessageSafe(Form owner, string title, string text)
        {
            if (owner == null || owner.IsDisposed || !owner.IsHandleCreated)
            {
                XtraMessageBox.Show(null, text, title);
                return;
            }

            owner.BeginInvoke((MethodInvoker)(() =>
            {
                XtraMessageBox.Show(owner, text, title);
            }));
        }
    }
}
