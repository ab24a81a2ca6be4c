// Stand-in for Microsoft.Web.WebView2 (WinForms control and core members): the browser renderer is Windows-only,
// so this control only initializes, "navigates" to existing files, keeps host objects and writes every script
// it is given to System.Diagnostics.Trace (and shows the last ones), so a run shows what the page was told.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core
{
    /// <summary>
    /// Both folders are ignored and an empty environment is returned at once; WebView2 uses them to
    /// find the runtime and throws when none is installed.
    /// </summary>
    public class CoreWebView2Environment
    {
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder, string userDataFolder)
            => Task.FromResult(new CoreWebView2Environment());
    }

    /// <summary>
    /// Every setting starts false in this stub, whereas in WebView2 most of them, IsScriptEnabled
    /// among them, start true.
    /// </summary>
    public class CoreWebView2Settings
    {
        public bool AreDefaultContextMenusEnabled { get; set; }
        public bool AreBrowserAcceleratorKeysEnabled { get; set; }
        public bool AreDefaultScriptDialogsEnabled { get; set; }
        public bool AreDevToolsEnabled { get; set; }
        public bool AreHostObjectsAllowed { get; set; }
        public bool IsScriptEnabled { get; set; }
        public bool IsGeneralAutofillEnabled { get; set; }
        public bool IsPasswordAutosaveEnabled { get; set; }
        public bool IsStatusBarEnabled { get; set; }
        public bool IsSwipeNavigationEnabled { get; set; }
        public bool IsZoomControlEnabled { get; set; }
    }

    public class CoreWebView2
    {
        internal readonly Dictionary<string, object> HostObjects = new Dictionary<string, object>();
        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        public void AddHostObjectToScript(string name, object rawObject) => HostObjects[name] = rawObject;
        public void OpenDevToolsWindow() => Trace.WriteLine("WebView2: developer tools are not available in this stand-in");
        public void OpenTaskManagerWindow() => Trace.WriteLine("WebView2: task manager is not available in this stand-in");
    }

    public enum CoreWebView2WebErrorStatus { Unknown, ConnectionAborted }

    public class CoreWebView2InitializationCompletedEventArgs : EventArgs
    {
        public bool IsSuccess { get; internal set; }
        public Exception InitializationException { get; internal set; }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        public bool IsSuccess { get; internal set; }
        public CoreWebView2WebErrorStatus WebErrorStatus { get; internal set; }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class CoreWebView2CreationProperties { }

    public class WebView2 : Control, ISupportInitialize
    {
        readonly List<string> shown = new List<string>();
        Uri source;

        public CoreWebView2 CoreWebView2 { get; private set; }
        public CoreWebView2CreationProperties CreationProperties { get; set; }
        public Color DefaultBackgroundColor { get => BackColor; set => BackColor = value; }
        public double ZoomFactor { get; set; } = 1;
        public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        /// <summary>
        /// The event fires synchronously, before the already completed task is returned, whereas
        /// WebView2 raises it later, once the browser process is up.
        /// </summary>
        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            if (CoreWebView2 == null)
            {
                CoreWebView2 = new CoreWebView2();
                CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs { IsSuccess = true });
            }
            return Task.CompletedTask;
        }

        // Navigation succeeds when the page is an existing file.
        public Uri Source
        {
            get => source;
            set
            {
                source = value;
                var s = value.OriginalString;
                var path = Uri.UnescapeDataString(s.StartsWith("file:///") ? s.Substring(8).Split('?')[0] : value.LocalPath).Replace('\\', '/');
                bool ok = !value.IsFile || File.Exists(path) || File.Exists("/" + path);
                Show("navigate " + s);
                NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs { IsSuccess = ok, WebErrorStatus = ok ? 0 : CoreWebView2WebErrorStatus.ConnectionAborted });
            }
        }

        /// <summary>
        /// No script runs and the result is always the JSON text null, whereas WebView2 returns the
        /// script's own result as JSON.
        /// </summary>
        public Task<string> ExecuteScriptAsync(string script)
        {
            Show(script);
            return Task.FromResult("null");
        }

        void Show(string line)
        {
            Trace.WriteLine("WebView2: " + line);
            shown.Add(line);
            if (shown.Count > 40)
                shown.RemoveAt(0);
            Invalidate();
        }

        // The browser window exists even while hidden: the handle follows the parent's.
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            if (Parent != null)
                Parent.HandleCreated += (s, a) => { if (!IsHandleCreated && !IsDisposed) CreateHandle(); };
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int n = Math.Max(1, ClientSize.Height / Font.Height);
            TextRenderer.DrawText(e.Graphics, string.Join("\n", shown.Skip(Math.Max(0, shown.Count - n))), Font, ClientRectangle, Color.DimGray, TextFormatFlags.Left);
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }
}
