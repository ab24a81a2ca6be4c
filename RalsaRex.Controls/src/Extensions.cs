/*
 * Extension helpers for WebView2, DevExpress and WinForms controls, with no shared state, so each
 * method can be called on its own. One builds a JavaScript call from a function name and
 * arguments, runs it in a WebView2, and returns the result string, or an empty string on failure.
 * Others map a bool to DefaultBoolean, change a bar item's checked state while a given handler is
 * detached, and size a popup form with a fixed margin. The invoke helpers run a delegate on a
 * control's UI thread, or do nothing when the control is null, disposing, disposed or has no
 * handle.
 */
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Repository;

namespace RalsaRex.Controls
{
    public static class Extensions
    {
        public static async Task<string> ExecuteScriptFunctionAsync(this WebView2 webView2, string functionName, params object[] parameters)
        {
            try
            {
                string script = functionName + "(";
                // Every argument becomes a quoted string literal: backslashes are doubled, double
                // quotes become single quotes, CR/LF become escapes, and null becomes "". For
                // example, functionName "show" with ("a\"b", null) yields show("a'b", "");.
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (parameters[i] != null)
                    {
                        script += "\"";
                        script += parameters[i].ToString().Replace("\\", "\\\\").Replace("\"", "'").Replace("\r", "\\r").Replace("\n", "\\n");
                        script += "\"";
                        if (i < parameters.Length - 1) { script += ", "; }
                    }
                    else
                    {
                        script += "\"\"";
                        if (i < parameters.Length - 1) { script += ", "; }
                    }
                }
                script += ");";
                // Any exception from building or running the script is caught below, so callers
                // get "" rather than an exception.
                return await webView2.ExecuteScriptAsync(script);
            }
            catch (Exception ex)
            {
                DebugControl.Error("ExecuteScriptFunctionAsync", functionName + " failed " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Only False or True is produced; DefaultBoolean.Default never results.
        /// </summary>
        public static DefaultBoolean ToDefaultBool(this bool data) => data == false ? DefaultBoolean.False : DefaultBoolean.True;

        /// <summary>
        /// Allows setting checked to a new setting wihout triggering the event handler
        /// </summary>
        public static void SetChecked(this BarCheckItem data, bool value, ItemClickEventHandler eventHandlerToPrevent)
        {
            // Nothing happens when the state already matches. Otherwise the handler is removed
            // before Checked changes, so that handler does not run for this change, and then added
            // back.
            if (data.Checked != value)
            {
                data.BeginUpdate();
                data.CheckedChanged -= eventHandlerToPrevent;
                data.Checked = value;
                data.CheckedChanged += eventHandlerToPrevent;
                data.EndUpdate();
            }
        }
        /// <summary>
        /// Allows setting checked to a new setting wihout triggering the event handler
        /// </summary>
        public static void SetChecked(this BarToggleSwitchItem data, bool value, ItemClickEventHandler eventHandlerToPrevent)
        {
            // Same sequence as the BarCheckItem overload, applied to a toggle switch.
            if (data.Checked != value)
            {
                data.BeginUpdate();
                data.CheckedChanged -= eventHandlerToPrevent;
                data.Checked = value;
                data.CheckedChanged += eventHandlerToPrevent;
                data.EndUpdate();
            }
        }
        public static void PopupFormAdjustedMinSize(this RepositoryItemPopupContainerEdit c, System.Drawing.Size s)
        {
            // Adds 4 to the width and 26 to the height, so 200x100 becomes 204x126, and the
            // popup's current size is set to that minimum.
            c.PopupFormMinSize = new System.Drawing.Size(s.Width + 4, s.Height + 26);
            c.PopupFormSize = c.PopupFormMinSize;
        }

        public static void BeginInvokeIfRequired(this Form form, MethodInvoker action)
        {
            try
            {
                // Calls on null, disposing, disposed or handle-less forms are silently skipped,
                // and any exception is only written to the console with the stack trace.
                if (form != null && !form.Disposing && !form.IsDisposed && form.IsHandleCreated)
                {
                    // Hidden forms are always marshalled, even from the UI thread. BeginInvoke
                    // queues the delegate and returns without waiting.
                    if (!form.Visible || form.InvokeRequired) { form.BeginInvoke(action); } else { action.Invoke(); }
                }
            }
            catch (Exception)
            {
                Console.WriteLine("EXCEPTION!!! BeginInvokeIfRequired ->" + Environment.StackTrace);
            }
        }
        public static void InvokeIfRequired(this Form form, MethodInvoker action)
        {
            try
            {
                if (form != null && !form.Disposing && !form.IsDisposed && form.IsHandleCreated)
                {
                    // Invoke blocks until the delegate has run on the form's thread.
                    if (!form.Visible || form.InvokeRequired) { form.Invoke(action); } else { action.Invoke(); }
                }
            }
            catch (Exception)
            {
                Console.WriteLine("EXCEPTION!!! InvokeIfRequired ->" + Environment.StackTrace);
            }
        }

        public static void BeginInvokeIfRequired(this Control control, MethodInvoker action)
        {
            try
            {
                if (control != null && !control.Disposing && !control.IsDisposed && control.IsHandleCreated)
                {
                    // Control counterpart of the Form overload. For Form receivers the Form
                    // overload is chosen as the more specific match.
                    if (!control.Visible || control.InvokeRequired) { control.BeginInvoke(action); } else { action.Invoke(); }
                }
            }
            catch (Exception)
            {
                Console.WriteLine("EXCEPTION!!! BeginInvokeIfRequired ->" + Environment.StackTrace);
            }
        }
        public static void InvokeIfRequired(this Control control, MethodInvoker action)
        {
            try
            {
                if (control != null && !control.Disposing && !control.IsDisposed && control.IsHandleCreated)
                {
                    if (!control.Visible || control.InvokeRequired) { control.Invoke(action); } else { action.Invoke(); }
                }
            }
            catch (Exception)
            {
                Console.WriteLine("EXCEPTION!!! InvokeIfRequired ->" + Environment.StackTrace);
            }
        }
    }
}
