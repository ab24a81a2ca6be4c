/*
 * Runs the main ribbon window of a desktop client. The constructor shows a startup splash, loads
 * device, option and audio settings, creates the connection manager and wires its events, restores
 * the saved window bounds and ribbon layout, and subscribes to audio events that post meter and
 * delay values to the audio control on the UI thread. The static ShowWaitForm and CloseWaitForm
 * helpers share a lock, the instance held in __this and a one-shot timer, so any thread can show,
 * update or automatically close the wait form; the first ShowWaitForm call also closes the startup
 * splash. UpdateAvailable leads to AskToInstallUpdate and DownloadAndRunUpdate, which downloads
 * with throttled progress text, stores the file path for exit and closes the form. Dispose raises
 * the shutting-down flag so later focus and wait-form callbacks leave the UI alone.
 */
using DevExpress.XtraBars.Ribbon;
using RalsaRex.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraBars;
using System.IO;
using RalsaRex.Networking;
using RalsaRex.SCF;
using DevExpress.Internal;
using DevExpress.XtraBars.Docking;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.IO.Ports;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using RalsaRex.VoIP;
using DevExpress.LookAndFeel;
using DevExpress.XtraBars.Alerter;
using RalsaRex.VSP;
using System.Security.Permissions;
using RalsaRex.DB;
using RalsaRex.API;
using System.Runtime.CompilerServices;

namespace RCForbClient
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public partial class Form1 : RibbonForm
    {
        /// <summary>
        /// Guards Dispose so that only the first call tears down audio devices, disposes components
        /// and calls the base class; later calls do nothing beyond setting shuttingDown.
        /// </summary>
        private bool _disposed = false;
        protected override void Dispose(bool disposing) // gets called all the time during application close!!
        {
            // Set on every call, before the guard, so LostFocus and CloseWaitForm stop touching
            // controls as soon as disposal has started.
            shuttingDown = true;
            if (!_disposed)
            {
                _disposed = true;
                // Audio devices are destroyed before the designer components and the base form are
                // disposed, and only once because this sits inside the guard.
                AudioManager.DestroyDevices(false);
                if (disposing && (components != null))
                {
                    components.Dispose();
                }

                base.Dispose(disposing);
            }
        }
        private object remoteConnectionLock = new object();
        /// <summary>
        /// Created only outside design mode, so it stays null in the designer.
        /// </summary>
        private ConnectionManager netmgr;

        private RalsaRex.Controls.HtmlRadioControl htmlradio;
        /// <summary>
        /// True while the startup splash is open; ShowWaitForm clears it and closes the splash, and
        /// the exception handlers there set it back to true so the next call closes the form again
        /// before going on.
        /// </summary>
        private static volatile bool isSplashScreenShown; // variable accessed from two or more separate threads
        /// <summary>
        /// Assigned first in the constructor; the static wait-form helpers return at once while it
        /// is null and otherwise use it as the parent form and to marshal work onto the UI thread.
        /// </summary>
        private static Form1 __this;

        public Form1()
        {
            // Assigned before the splash is shown so that ShowWaitForm and CloseWaitForm already
            // work if they are called while startup is still running.
            __this = this;
            if (!DesignMode)
            {
                DevExpress.XtraSplashScreen.SplashScreenManager.ActivateParentOnSplashFormClosing = true;
                DevExpress.XtraSplashScreen.SplashScreenManager.ActivateParentOnWaitFormClosing = true;
                isSplashScreenShown = true;
                // The splash is shown before InitializeComponent and the settings loads, so it
                // covers the slow part of startup; it stays up until a ShowWaitForm or
                // CloseWaitForm call closes it.
                DevExpress.XtraSplashScreen.SplashScreenManager.ShowForm(this, typeof(RCForbClient.SplashScreen1), true, false, false);
                DeviceManager.InitVSP();                
            }

            InitializeComponent();
            DoubleBuffered = true;

            panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            panelControl1.Padding = new System.Windows.Forms.Padding(3,0,3,3);

            if (!DesignMode)
            {
                // Settings are read before RestoreSavedFormState, because that method reads the
                // saved location, size and window state from OptionsMananger.
                DeviceManager.ReadSettings();
                OptionsMananger.ReadSettings();
                AudioManager.ReadAudioDeviceSettings();

                // The manager takes this form as its owner; its Connected, ConnectionFailed and
                // ConnectionLost handlers are members of this partial class.
                netmgr = new ConnectionManager(this);
                netmgr.Connected += netmgr_Connected;
                netmgr.ConnectionFailed += netmgr_ConnectionFailed;
                netmgr.ConnectionLost += netmgr_ConnectionLost;

                // Bounds are restored before the Load and Shown handlers are attached and before
                // the form is shown, so it opens in its saved place.
                RestoreSavedFormState();
                RestoreRibbonLayout();

                FormClosing += Form1_FormClosing;
                LostFocus += Form1_LostFocus;
                Load += Form1_Load;
                Shown += Form1_Shown;

                Move += Form1_Move;
                ResizeBegin += Form1_ResizeBegin;
                ResizeEnd += Form1_ResizeEnd;

                // AudioManager passes its payload as the sender object; here the sender is the
                // exception, and the event is ignored if it is anything else.
                AudioManager.DeviceStoppedOnException += (object? o, EventArgs ea) =>
                {
                    if (o is Exception)
                        DebugControl.Exception("AudioManager", (Exception)o!);
                };
                // The delay comes in as a double sender; BeginInvoke posts the update to the UI
                // thread without blocking the raising thread.
                AudioManager.VoipDelay += (object? o, EventArgs ea) =>
                {
                    if (o is double)
                        audioControl1.BeginInvoke(new Action(() => audioControl1.UpdateDelay((double)o!)));
                };
                // The amplitude comes in as a float sender; RaiseMicrophoneDataEvents is read when
                // the posted action runs on the UI thread, not when the event is raised.
                AudioManager.AmplitudeMeter += (object? o, EventArgs ea) =>
                {
                  if (o is float)
                        audioControl1.BeginInvoke(new Action(() => audioControl1.AddAmplitude((float)o!, AudioManager.RaiseMicrophoneDataEvents)));
                };
                // Clear requests raised by the audio control are passed straight to
                // AudioManager.ClearBuffer.
                AudioControl.ClearBufferRequest += (object? o, EventArgs ea) =>
                {
                    AudioManager.ClearBuffer();
                };
            }
        }

        /// <summary>
        /// Repaints the ribbon when the form loses focus, except once shutdown has begun and the
        /// control may already be disposed.
        /// </summary>
        private void Form1_LostFocus(object? sender, EventArgs e)
        {
            if (!shuttingDown)
                ribbonControl1.Refresh();
        }

        /// <summary>
        /// Restores the ribbon and the quick access toolbar, each from its own XML file and
        /// independently of the other. A file that fails to load is deleted, and a failed delete is
        /// ignored, so the next start falls back to the designer layout. If the toolbar was not
        /// restored, because the file is missing or broken, the volume and microphone trackbars are
        /// added as the default.
        /// </summary>
        private void RestoreRibbonLayout()
        {
            ribbonControl1.SuspendLayout();
            bool rLayout = false;
            if (File.Exists(RibbonLayoutXmlFile))
            {
                try
                {
                    ribbonControl1.RestoreLayoutFromXml(RibbonLayoutXmlFile);
                    rLayout = true;
                }
                catch (Exception)
                {
                    rLayout = false;
                }
                if (!rLayout)
                    try
                    {
                        File.Delete(RibbonLayoutXmlFile);
                    }
                    catch (Exception) { }
            }

            bool tbLayout = false;
            if (File.Exists(QuickAccessBarXmlFile))
            {
                try
                {
                    // The existing links are cleared first so the saved links replace the
                    // designer's toolbar items instead of being added to them.
                    ribbonControl1.Toolbar.ItemLinks.Clear();
                    ribbonControl1.Toolbar.RestoreLayoutFromXml(QuickAccessBarXmlFile);
                    tbLayout = true;
                }
                catch (Exception)
                {
                    tbLayout = false;
                }
                if (!tbLayout)
                    try
                    {
                        File.Delete(QuickAccessBarXmlFile);
                    }
                    catch (Exception) { }
            }
            // only default layout:
            if (!tbLayout)
            {
                // Default toolbar: the volume trackbar and then the microphone trackbar, each 100
                // pixels wide.
                ribbonControl1.Toolbar.ItemLinks.Add(barEditItemVolumeTrackBar).Width=100;
                ribbonControl1.Toolbar.ItemLinks.Add(barEditItemMicTrackBar).Width=100;
            }

            ribbonControl1.ResumeLayout();
        }

        /// <summary>
        /// Applies the saved bounds only if they overlap a screen and fit inside the best-matching
        /// screen; otherwise the form stays centered at its designer size. Example: a screen at
        /// (0,0) sized 1920x1080 and a saved rectangle at (100,100) sized 1900x900 gives a right
        /// edge of 2000 &gt; 1920, so isTooBig is set and the form is centered.
        /// </summary>
        private void RestoreSavedFormState()
        {
            // Centered placement is the default and remains in effect whenever the saved rectangle
            // is rejected below.
            this.StartPosition = FormStartPosition.CenterScreen;
            Rectangle r = new Rectangle(OptionsMananger.FormLocation, OptionsMananger.FormSize);
            // Any overlap with the working area of any screen counts; full containment is checked
            // next against the screen's full bounds.
            if (IsVisibleOnAnyScreen(r))
            {
                bool isTooBig = false;
                Screen screen = Screen.FromRectangle(r);
                // A saved location of exactly (0,0) is treated like an oversized rectangle and
                // also leaves the form centered.
                if (r.Top == 0 && r.Left == 0)
                    isTooBig = true;

                if (screen.Bounds.Right < r.Right)
                    isTooBig = true;
                if (screen.Bounds.Bottom < r.Bottom)
                    isTooBig = true;

                if (!isTooBig)
                {
                    StartPosition = FormStartPosition.Manual;
                    this.Location = r.Location;
                    this.Size = r.Size;
                    // Only the top and left edges are clamped here; the right and bottom edges
                    // have already been checked against the screen bounds.
                    if (screen.Bounds.Top > r.Top)
                        Top = screen.Bounds.Top;
                    if (screen.Bounds.Left > r.Left)
                        Left = screen.Bounds.Left;
                }
            }

            // A saved minimized state is never restored, so the form does not start minimized; it
            // opens as Normal instead.
            if (OptionsMananger.WindowState != FormWindowState.Minimized)
                WindowState = OptionsMananger.WindowState;
            else
                WindowState = FormWindowState.Normal;
        }
        /// <summary>
        /// Uses WorkingArea, which leaves out taskbars, and returns true on the first screen that
        /// overlaps the rectangle; it returns false when no screen does.
        /// </summary>
        private bool IsVisibleOnAnyScreen(Rectangle rect)
        {
            foreach (var screen in Screen.AllScreens)
            {
                if (screen.WorkingArea.IntersectsWith(rect))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Stores the window state and the normal-state bounds in OptionsMananger. For minimized or
        /// maximized windows RestoreBounds supplies the un-maximized size, so restoring a maximized
        /// window later still has a sensible normal size; a minimized window is stored as Normal.
        /// </summary>
        private void CacheFormState()
        {
            switch (WindowState)
            {
                case FormWindowState.Minimized:
                    OptionsMananger.WindowState = FormWindowState.Normal;
                    OptionsMananger.FormLocation = RestoreBounds.Location;
                    OptionsMananger.FormSize = RestoreBounds.Size;
                    break;
                case FormWindowState.Maximized:
                    OptionsMananger.WindowState = WindowState;
                    OptionsMananger.FormLocation = RestoreBounds.Location;
                    OptionsMananger.FormSize = RestoreBounds.Size;
                    break;
                default:
                    OptionsMananger.WindowState = WindowState;
                    OptionsMananger.FormLocation = DesktopBounds.Location;
                    OptionsMananger.FormSize = DesktopBounds.Size;
                    break;
            }
        }

        /// <summary>
        /// Makes UpdateAvailable act only once for the lifetime of this form.
        /// </summary>
        private bool _updateAvailableDisplayed = false;

        /// <summary>
        /// On the first call it adds a toolbar item that asks again when clicked, then asks right
        /// away; later calls with any version do nothing.
        /// </summary>
        private void UpdateAvailable(string url, Version version)
        {
            if (!_updateAvailableDisplayed)
            {
                _updateAvailableDisplayed = true;
                BarStaticItem UpdateAvailableMessage = new BarStaticItem();
                UpdateAvailableMessage.Caption = "Update Available";
                UpdateAvailableMessage.ImageUri.Uri = "Recurrence";
                UpdateAvailableMessage.ShowImageInToolbar = true;
                UpdateAvailableMessage.ItemClick += (o, e) =>
                {
                    AskToInstallUpdate(version, url);
                };

                // The item is added to the quick access toolbar, the same link collection that
                // RestoreRibbonLayout and SaveRibbonLayout work on.
                ribbonControl1.Toolbar.ItemLinks.Add(UpdateAvailableMessage);

                AskToInstallUpdate(version, url);
            }
        }

        /// <summary>
        /// Builds an HTML-formatted message using b, br and i tags that shows the offered and the
        /// current version. Only a Yes answer starts DownloadAndRunUpdate; any other answer returns
        /// without further action in this method.
        /// </summary>
        private void AskToInstallUpdate(Version version, string url)
        {
            string txt = "<b>An update is available (New Version: " + version.ToString() + ")</b>" +
                "<br>  Your Version: " + Utils.GetVersion().ToString() +
                "<br><br>";
            if (XtraMessageBox.Show(this, txt + "<b>Do you want to download and install the available update?</b>" + "<br>" +
                "<i>(Choose <b>No to disable</b> future update notifications.)</i>", "Update Available", MessageBoxButtons.YesNo,
                MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                DownloadAndRunUpdate(url);
            }
        }

        /// <summary>
        /// Estimates bytes per second from the byte totals it is given. The first call, while
        /// lastBytes is 0, records a baseline and returns 0. ts.Seconds is the whole-seconds part
        /// of the interval, so calls less than a second apart return 0 and keep the old baseline.
        /// Example: baseline 100000 bytes, then 600000 bytes 2.3 s later gives Seconds = 2 and
        /// (600000 - 100000) / 2 = 250000.
        /// </summary>
        private long downloadProgressChanged(long bytes)
        {
            long res = 0;
            if (lastBytes == 0)
            {
                lastUpdate = DateTime.Now;
                lastBytes = bytes;
                return 0;
            }

            var nowTime = DateTime.Now;
            TimeSpan ts = nowTime - lastUpdate;
            if (ts.Seconds > 0)
            {
                res = (bytes - lastBytes) / ts.Seconds;
                lastBytes = bytes;
                lastUpdate = nowTime;
                return res;
            }
            return 0;
        }

        /// <summary>
        /// Baseline time and byte count shared between successive downloadProgressChanged calls.
        /// </summary>
        private DateTime lastUpdate;
        private long lastBytes;

        /// <summary>
        /// Saves the file named after the last '/' of the URL into the user data folder, reports
        /// progress through a handler attached to Tools.DownloadProgress, and detaches that handler
        /// on both success and failure. On success it stores the file path for Program to run on
        /// exit and closes the form; on failure it closes the wait form and shows an error.
        /// </summary>
        private void DownloadAndRunUpdate(string url)
        {
            ShowWaitForm("Auto-Update", "Starting download...");
            
            // Example: a URL ending in "/setup.exe" gives file "setup.exe"; a URL with no '/' uses
            // the whole string, because LastIndexOf returns -1 and +1 gives 0.
            string file = url.Substring(url.LastIndexOf("/") + 1);
            string newVersionFile = Utils.GetUserDataPath() + Path.DirectorySeparatorChar + file;
            long bps = 0;
            double lastKbsp = 0;
            // Counts progress events so the wait form is rewritten only about once every 11
            // events. After an update resets it to 0 and then increments it to 1, ten more events
            // bring it to 11, and the next event with a nonzero rate updates again.
            int eventThrottle = 0;
            System.Net.DownloadProgressChangedEventHandler e = null; // declaration only!!
            // The handler is kept in a variable so the same delegate instance can be removed from
            // Tools.DownloadProgress afterwards.
            e = new System.Net.DownloadProgressChangedEventHandler((object s, System.Net.DownloadProgressChangedEventArgs r) =>
            {
                bps = downloadProgressChanged(r.BytesReceived);
                // Above 95 percent the counter is forced past the threshold, so every event with a
                // nonzero rate updates the display and the final figures are shown.
                if (r.ProgressPercentage > 95) // set to max when nearing the end
                    eventThrottle = 11;
                if (eventThrottle > 10 && bps > 0)
                {
                    eventThrottle = 0;

                    bool mb = false;
                    // The received amount uses decimal megabytes (10^6 bytes, two decimals), while
                    // the speed uses 1024-based kB. The speed is averaged with the previous kB
                    // value, and lastKbsp is stored before any MB conversion so it stays in kB.
                    // Example: bps 2097152 gives 2048 kB; averaged with a previous 2048 it stays
                    // 2048, which is above 1024, so 2 MB/s is shown.
                    double received = Math.Round(r.BytesReceived / 1000000.0, 2);
                    double kbsp = Math.Round(((bps / 1024.0) + lastKbsp) / 2.0, 0);

                    lastKbsp = kbsp;
                    if (kbsp > 1024)
                    {
                        mb = true;
                        kbsp = Math.Round(kbsp / 1024.0, 2);
                    }

                    // The caption is the sender's string form followed by a percent sign and the
                    // megabytes received; the description shows the smoothed speed.
                    ShowWaitForm($"{s.ToString()}% {received.ToString()}MB...", "Speed: " + kbsp.ToString() + (mb ? " MB/s" : " kB/s"));
                }
                eventThrottle++;
            });
            // The handler is attached before the download starts so that no progress events are
            // missed.
            Tools.DownloadProgress += e;


            // The returned bool decides between closing the application to install and reporting a
            // failure.
            if(Tools.DownloadUrl(url, newVersionFile, 20000))
            {
                Tools.DownloadProgress -= e;
                // Run after the appication has closed via any means!
                Program.RunUpdateExeOnExit = newVersionFile;                

                // Closing the main form starts shutdown; the file path was set just before so it
                // is in place however the application then exits.
                this.Close();
            }
            else
            {
                Tools.DownloadProgress -= e;
                // The wait form is closed and the main form enabled before the message box
                // appears, so nothing covers the box.
                CloseWaitForm();
                XtraMessageBox.Show(this, "Failed to download update. Please try again later.", "Update Download Failed");
            }
        }

        /// <summary>
        /// Set by Dispose; LostFocus and CloseWaitForm check it so they skip UI work on a form
        /// being torn down.
        /// </summary>
        private static volatile bool shuttingDown;
        /// <summary>
        /// Serializes ShowWaitForm and CloseWaitForm, which may be called from different threads,
        /// around the splash manager and the timer.
        /// </summary>
        private static volatile object splashLock = new object();
        /// <summary>
        /// True from the moment a wait-form show is posted until CloseWaitForm runs; combined with
        /// IsSplashFormVisible to decide whether to update the open form or show a new one.
        /// </summary>
        private static volatile bool splashShown;
        /// <summary>
        /// Created on the first ShowWaitForm call; each Change uses an infinite period, so it fires
        /// at most once per arming and then closes the wait form.
        /// </summary>
        private static volatile System.Threading.Timer _waitFormTimedClosed;

        /// <summary>
        /// Runs on a thread-pool thread, so CloseWaitForm has to reach the form through
        /// InvokeIfRequired.
        /// </summary>
        private static void closeWaitFormOnTimeOut(object? o)
        {
            CloseWaitForm();
        }

        // not sure why this is - 
        // some exception is thrown in the called methods, no ideas
        [MethodImpl(MethodImplOptions.NoOptimization)]
        public static void ShowWaitForm(string title, string message, bool disableForm = false, int closeOnTimeoutMs = 0)
        {
            // Returns at once, showing nothing, when no Form1 has been constructed yet.
            if (__this == null)
                return;
            lock (splashLock)
            {
                if (_waitFormTimedClosed == null)
                    _waitFormTimedClosed = new System.Threading.Timer(closeWaitFormOnTimeOut);

                // The first call after startup closes the startup splash before any wait form is
                // shown.
                if (isSplashScreenShown)
                {
                    isSplashScreenShown = false;
                    DevExpress.XtraSplashScreen.SplashScreenManager.CloseForm(false, 0, __this, true);
                }

                // A timeout below 500 ms is raised to 500, for example 200 becomes 500; zero or a
                // negative value cancels any pending automatic close.
                if (closeOnTimeoutMs > 0)
                    _waitFormTimedClosed.Change(Math.Max(500, closeOnTimeoutMs), Timeout.Infinite);
                else
                    _waitFormTimedClosed.Change(Timeout.Infinite, Timeout.Infinite);

                bool IsVisible = false;
                // https://www.devexpress.com/Support/Center/Question/Details/Q623327
                // evil fix from devexpress team:
                try
                {
                    // Querying the splash manager can throw; a failure counts as not visible, so a
                    // new wait form is shown.
                    IsVisible = splashShown && DevExpress.XtraSplashScreen.SplashScreenManager.Default != null && DevExpress.XtraSplashScreen.SplashScreenManager.Default.IsSplashFormVisible;
                }
                catch (Exception)
                {
                    IsVisible = false;
                }
                // If a wait form is already open only its texts change, and disableForm has no
                // effect in this branch.
                if (IsVisible)
                {
                    try
                    {
                        DevExpress.XtraSplashScreen.SplashScreenManager.Default.SetWaitFormCaption(title);
                        DevExpress.XtraSplashScreen.SplashScreenManager.Default.SetWaitFormDescription(message);
                    }
                    catch (Exception e2)
                    {
                        // Set so the next ShowWaitForm call runs CloseForm first and resets the
                        // splash state.
                        isSplashScreenShown = true;
                        DebugControl.Exception("SplashScreenManager.Default.SetWaitForm", e2);
                    }
                }
                else
                {
                    // wait form is not displayed:
                    __this.InvokeIfRequired(() => {
                        // Set before the show attempt, so it stays true even if ShowForm throws.
                        splashShown = true;
                        try
                        {
                            DevExpress.XtraSplashScreen.SplashScreenManager.ShowForm(__this, typeof(RCForbClient.WaitForm1), false, true, false);
                            DevExpress.XtraSplashScreen.SplashScreenManager.Default.SetWaitFormCaption(title);
                            DevExpress.XtraSplashScreen.SplashScreenManager.Default.SetWaitFormDescription(message);
                        }
                        catch (Exception e2)
                        {
                            isSplashScreenShown = true;
                            DebugControl.Exception("SplashScreenManager.ShowDefaultWaitForm", e2);
                        }
                    });
                    // Disables input to the main window while the wait form is up; CloseWaitForm
                    // enables it again. Invalidate followed by Update repaints it immediately in
                    // the disabled look.
                    if (disableForm)
                        __this.InvokeIfRequired(() => {
                            __this.Enabled = false;
                            __this.Invalidate();
                            __this.Update();
                        });
                }
                // The timer is armed a second time after the form has been shown or updated, so
                // the countdown is measured from this point.
                if (closeOnTimeoutMs > 0)
                    _waitFormTimedClosed.Change(Math.Max(500, closeOnTimeoutMs), Timeout.Infinite);
                else
                    _waitFormTimedClosed.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        public static void CloseWaitForm(bool activate = false)
        {
            // Like ShowWaitForm, does nothing before a Form1 exists.
            if (__this == null)
                return;
            lock (splashLock)
            {
                // Called without any visibility check, so it also closes the startup splash if
                // that is still open.
                DevExpress.XtraSplashScreen.SplashScreenManager.CloseForm(false, 0, __this, true);
                splashShown = false;

                if (_waitFormTimedClosed != null)
                    _waitFormTimedClosed.Change(Timeout.Infinite, Timeout.Infinite);
            }
            // Runs outside the lock; during shutdown the form is left as it is, since it may
            // already be disposed.
            if (!shuttingDown)
            {
                if (activate)
                    __this.InvokeIfRequired(() =>
                    {
                        // Any exception from enabling, activating or bringing the form to the
                        // front is ignored.
                        try
                        {
                            __this.Enabled = true;
                            __this.Activate();
                            __this.BringToFront();
                        }
                        catch (Exception) { }
                    });
                else
                    __this.InvokeIfRequired(() => { __this.Enabled = true; });
            }
        }

        /// <summary>
        /// Writes the two files that RestoreRibbonLayout reads: the toolbar layout first, then the
        /// ribbon layout.
        /// </summary>
        private void SaveRibbonLayout()
        {
            ribbonControl1.Toolbar.SaveLayoutToXml(QuickAccessBarXmlFile);
            ribbonControl1.SaveLayoutToXml(RibbonLayoutXmlFile);
        }

        /// <summary>
        /// Path of the ribbon layout XML; a file at this path that fails to load is deleted at
        /// startup.
        /// </summary>
        public static readonly string RibbonLayoutXmlFile;
        public static readonly string QuickAccessBarXmlFile;
        private string _username;
        private string _password;
        private bool connectOnStartupBusy;
        private RemoteConnection _lastRemote;
        private volatile bool _reconnecting;
        private System.Threading.Thread waitForRadioStateThread;
        private RalsaRex.SCF.ServerInfoClient serverinfo;
        private RalsaRex.SCF.RadioClient radio;
        private RalsaRex.SCF.RotatorClient rotator;
        private RalsaRex.SCF.RelayClient relay;
        private RalsaRex.SCF.AmpClient amp;
        private RemoteConnection _addRemoteToDatabaseOnSuccessConnect;
        /// <summary>
        /// Designer component container; Dispose disposes it when disposing is true and it is not
        /// null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraBars.Ribbon.RibbonControl ribbonControl1;
        private DevExpress.XtraBars.Docking.DockManager dockManager1;
        private DevExpress.XtraBars.Docking2010.Views.Tabbed.Document document1;
        private DevExpress.XtraBars.Ribbon.RibbonPage ribbonPage2;
        private DevExpress.XtraBars.Ribbon.ApplicationMenu fileMenu;
        private DevExpress.XtraBars.BarButtonItem barButtonItem2;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup1;
        private DevExpress.XtraBars.Ribbon.RibbonPage ribbonPage1;
        private DevExpress.XtraBars.Ribbon.RibbonPage ribbonPage4;
        private DevExpress.XtraBars.Ribbon.RibbonPage ribbonPage3;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup6;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup5;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup7;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup2;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup3;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup4;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup10;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup11;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup12;
        private DevExpress.XtraBars.BarButtonItem barButtonItem6;
        private DevExpress.XtraBars.BarSubItem barSubItemMyAccount;
        private DevExpress.XtraBars.BarButtonItem barButtonItem7;
        private DevExpress.XtraBars.BarButtonItem barButtonItem8;
        private DevExpress.XtraBars.BarButtonItem barButtonItem1;
        private DevExpress.XtraEditors.Repository.RepositoryItemTrackBar repositoryItemTrackBar1;
        private DevExpress.XtraEditors.Repository.RepositoryItemTrackBar repositoryItemTrackBar2;
        private DevExpress.XtraEditors.Repository.RepositoryItemTrackBar repositoryItemTrackBar3;
        private DevExpress.XtraBars.BarButtonItem barButtonItem9;
        private DevExpress.XtraEditors.Repository.RepositoryItemTrackBar repositoryItemTrackBar4;
        private DevExpress.XtraBars.BarEditItem barEditItem1;
        private DevExpress.XtraBars.Docking2010.DocumentManager documentManager1;
        private DevExpress.XtraBars.Docking2010.Views.Tabbed.TabbedView tabbedView1;
        private DevExpress.XtraBars.Ribbon.RibbonPage ribbonPage5;
        private DevExpress.XtraBars.Docking2010.Views.NoDocuments.NoDocumentsView noDocumentsView1;
        private LobbyUserControl lobbyUserControl1;
        private DevExpress.XtraEditors.PanelControl panelControl1;
        private DevExpress.XtraBars.BarToggleSwitchItem barToggleSwitchItemAudioVox;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageEdit repositoryItemImageEdit1;
        private DevExpress.XtraEditors.Repository.RepositoryItemTrackBar repositoryItemTrackBar5;
        private DevExpress.XtraEditors.Repository.RepositoryItemTrackBar repositoryItemTrackBar6;
        private DevExpress.XtraEditors.Repository.RepositoryItemTimeSpanEdit repositoryItemTimeSpanEdit1;
        private DevExpress.XtraEditors.Repository.RepositoryItemSpinEdit repositoryItemSpinEdit1;
        private DevExpress.XtraEditors.Repository.RepositoryItemSpinEdit repositoryItemSpinEdit2;
        private DevExpress.XtraBars.BarEditItem barEditItemSpeakerComboBox;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox1;
        private DevExpress.XtraBars.BarEditItem barEditItemMicrophoneComboBox;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox2;
        private DevExpress.XtraBars.BarToggleSwitchItem barToggleSwitchItemAudioLowLatency;
        private DevExpress.XtraEditors.Repository.RepositoryItemTimeSpanEdit repositoryItemTimeSpanEdit2;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup8;
        private DevExpress.XtraEditors.Repository.RepositoryItemRadioGroup repositoryItemRadioGroup1;
        private DevExpress.XtraEditors.Repository.RepositoryItemProgressBar repositoryItemProgressBar1;
        private DevExpress.XtraBars.BarToggleSwitchItem barToggleSwitchItemK3Remote;
        private DevExpress.XtraBars.BarToggleSwitchItem barToggleSwitchItemOrbDevice;
        private DevExpress.XtraBars.BarToggleSwitchItem barToggleSwitchItemSerialCAT;
        private DevExpress.XtraBars.BarToggleSwitchItem barToggleSwitchItemSerialPtt;
        private DevExpress.XtraBars.BarToggleSwitchItem barToggleSwitchItemSerialCW;
        private DevExpress.XtraBars.BarButtonItem barButtonItem12;
        private DevExpress.XtraBars.BarToggleSwitchItem barToggleSwitchItemVirtualRadio;
        private DevExpress.XtraBars.BarToggleSwitchItem barToggleSwitchItemVirtualRotator;
        private DevExpress.XtraBars.BarToggleSwitchItem barToggleSwitchItemVirtualWinkey;
        private DevExpress.XtraEditors.Repository.RepositoryItemTrackBar repositoryItemTrackBar7;
        /// <summary>
        /// Together with barEditItemMicTrackBar, added to the quick access toolbar whenever no
        /// saved toolbar layout was restored.
        /// </summary>
        private DevExpress.XtraBars.BarEditItem barEditItemVolumeTrackBar;
        private DevExpress.XtraEditors.Repository.RepositoryItemTrackBar repositoryItemTrackBar8;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup9;
        private DevExpress.XtraBars.BarEditItem barEditItemMicTrackBar;
        private DevExpress.XtraEditors.Repository.RepositoryItemTrackBar repositoryItemTrackBar9;
        private DevExpress.XtraEditors.Repository.RepositoryItemTrackBar repositoryItemTrackBar10;
        private DevExpress.XtraEditors.Repository.RepositoryItemSpinEdit repositoryItemSpinEdit3;
        private DevExpress.XtraEditors.Repository.RepositoryItemTrackBar repositoryItemTrackBar11;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageEdit repositoryItemImageEdit2;
        private DevExpress.XtraEditors.Repository.RepositoryItemRadioGroup repositoryItemRadioGroup2;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageEdit repositoryItemImageEdit3;
        private DevExpress.XtraBars.BarHeaderItem barHeaderItem2;
        private DevExpress.XtraBars.BarEditItem barEditItemAudioVoxStatus;
        private DevExpress.XtraEditors.Repository.RepositoryItemProgressBar repositoryItemProgressBar2;
        private DevExpress.XtraEditors.Repository.RepositoryItemRangeTrackBar repositoryItemRangeTrackBar1;
        private DevExpress.LookAndFeel.DefaultLookAndFeel defaultLookAndFeel1;
        private DevExpress.XtraBars.BarEditItem barEditItemFormStyleComboBox;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox3;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroupTheme;
        private DevExpress.XtraBars.BarToggleSwitchItem barToggleSwitchItemTouchMode;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup13;
        private DevExpress.XtraBars.BarEditItem barEditItemRadioSkinComboBox;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox4;
        private DevExpress.XtraBars.BarEditItem barEditItemSerialPTT;
        private DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit repositoryItemPopupContainerEdit1;
        private DevExpress.XtraBars.BarEditItem barEditItemK3Remote;
        private DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit repositoryItemPopupContainerEdit2;
        private DevExpress.XtraBars.BarEditItem barEditItemOrbDevice;
        private DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit repositoryItemPopupContainerEdit3;
        private DevExpress.XtraBars.BarEditItem barEditItemSerialCAT;
        private DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit repositoryItemPopupContainerEdit4;
        private DevExpress.XtraBars.BarEditItem barEditItemSerialCW;
        private DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit repositoryItemPopupContainerEdit5;
        private DevExpress.XtraBars.BarEditItem barEditItemVoxOptions;
        private DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit repositoryItemPopupContainerEdit6;
        private DevExpress.XtraBars.BarEditItem barEditItemLatencySettings;
        private DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit repositoryItemPopupContainerEdit7;
        private DevExpress.XtraBars.Alerter.AlertControl alertControl1;
        private DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit repositoryItemPopupContainerEdit8;
        private DevExpress.XtraBars.BarEditItem barEditItemVirtualRadioPort;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox5;
        private DevExpress.XtraBars.BarEditItem barEditItemVirtualRotatorPort;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox6;
        private DevExpress.XtraBars.BarEditItem barEditItemVirtualWinkeyPort;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox7;
        /// <summary>
        /// Receives delay and amplitude updates posted from AudioManager events, and raises
        /// ClearBufferRequest, which the constructor forwards to AudioManager.ClearBuffer.
        /// </summary>
        private RalsaRex.Controls.AudioControl audioControl1;
        private DevExpress.XtraBars.BarCheckItem barCheckItemKeepAspectRatio;
        private DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit repositoryItemPopupContainerEdit9;
        private DevExpress.XtraBars.BarToggleSwitchItem barToggleSwitchItemVirtualHRD;
        private DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit repositoryItemPopupContainerEdit10;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup15;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox8;
        private DevExpress.XtraBars.BarSubItem barSubItem2;
        private DevExpress.XtraBars.BarButtonItem barButtonItem10;
        private DevExpress.XtraBars.BarButtonItem barButtonItem13;
        private DevExpress.XtraBars.BarButtonItem barButtonItem14;
        private DevExpress.XtraBars.BarButtonItem barButtonItem3;
        private DevExpress.XtraBars.BarButtonItem barButtonItemSignIn;
        private DevExpress.XtraBars.BarButtonItem barButtonItem4;
        private DevExpress.XtraBars.BarButtonItem barButtonItem5;
        private DevExpress.XtraBars.BarEditItem barEditItemVirtualHRD_Config;
        private DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit repositoryItemPopupContainerEdit11;
        private DevExpress.XtraBars.BarToggleSwitchItem barToggleSwitchItemAutoReconnect;
        private DevExpress.XtraBars.BarEditItem barEditItemRestoreLayout;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox9;
        private DevExpress.XtraBars.BarButtonItem barButtonItem11;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup14;
        private DevExpress.XtraBars.BarStaticItem barStaticItem1;
    }
}
