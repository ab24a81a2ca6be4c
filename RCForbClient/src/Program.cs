using System;
using System.Windows.Forms;
using System.Diagnostics;
using DevExpress.Skins;
using DevExpress.UserSkins;
using DevExpress.XtraEditors;

namespace RCForbClient {
    static class Program {

        public static DateTime StartedAt { get; private set; }
        public static TimeSpan Uptime { get { return DateTime.Now - StartedAt; } }
        public static string RunUpdateExeOnExit { get; set; }
        public static bool RunCleanWipeOnExit { get; set; }
        public static RemoteConnection ConnectToRemoteOnStartup { get; set; }
        public static bool RestartRequested = false;
        public static volatile bool HasUnhandledException = false;

        [STAThread]
        static void Main(string[] args) {
            StartedAt = DateTime.Now;
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Application.ThreadException += Application_ThreadException;

            RunUpdateExeOnExit = null;
            RunCleanWipeOnExit = false;
            ConnectToRemoteOnStartup = null;
            processArgs(args);

            if (RunCleanWipeOnExit) {
                // The flag is cleared once the wipe is done. The check after the form closes then
                // relaunches only if something sets the flag again during this session; otherwise
                // every cleanup run would start another.
                RunCleanWipeOnExit = false;
                Utils.CleanUserDataPath();
                Utils.ClearRegistrySettings();
            }

            Application.EnableVisualStyles();
            SkinManager.EnableFormSkins();
            BonusSkins.Register();
            Control.CheckForIllegalCrossThreadCalls = true;
            XtraMessageBox.SmartTextWrap = true;
            Application.Run(new Form1());

            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
            Application.ThreadException -= Application_ThreadException;
            

            GC.Collect();
            try { GC.WaitForFullGCComplete(5000); } catch (NotImplementedException) { } // not implemented under Mono
            // Cleanup is handed to a fresh process started with PerformCleanUp, which does the
            // wipe at its own startup. When cleanup is requested, RunUpdateExeOnExit is skipped.
            if (RunCleanWipeOnExit) {
                var path = Utils.GetApplicationPathExe();
                try { Process.Start(path, "PerformCleanUp"); } catch (Exception) { }
            } else {
                if (RunUpdateExeOnExit != null) {
                    try { Process.Start(RunUpdateExeOnExit); } catch (Exception) { }
                }
            }

            if (RestartRequested) {
                Application.Restart();
            } else {
                Application.Exit();
            }
        }

        /// <summary>
        /// Abort kills the process and Retry restarts it. Any other dialog result lets the message
        /// loop continue.
        /// </summary>
        static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e) {
            HasUnhandledException = true;
            var dr = ExceptionDialog.ShowError(e.Exception, "Application.ThreadException", false);
            if (dr == DialogResult.Abort) {
                killApplication();
            } else if (dr == DialogResult.Retry) {
                restartApplication();
            }
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            // Unhooks itself first, so a second unhandled exception while the dialog is open does
            // not show another dialog. Any result other than Retry ends in a kill.
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
            HasUnhandledException = true;
            var dr = ExceptionDialog.ShowError(e.ExceptionObject as Exception, "AppDomain.UnhandledException", true);
            if (dr == DialogResult.Retry) {
                restartApplication();
            } else {
                killApplication();
            }
        }

        static void killApplication() {
            Process.GetCurrentProcess().Kill();
        }

        static void restartApplication() {
            // The new instance starts before this one is killed, and it gets no command-line
            // arguments.
            Process.Start(Application.ExecutablePath);
            Process.GetCurrentProcess().Kill();
        }

        static void processArgs(string[] args) {
            foreach (string arg in args) {
                if (arg.StartsWith("rcforb://")) {
                    ConnectToRemoteOnStartup = processUrlArg(arg);
                }

                if (arg == "PerformCleanUp") {
                    RunCleanWipeOnExit = true;
                }
            }
        }

        private static RemoteConnection processUrlArg(string url) {
            // This local named RestartRequested is the RemoteConnection being built; it is
            // separate from the static flag.
            var RestartRequested = new RemoteConnection();

            var parts = url.Substring("rcforb://".Length).TrimEnd('/');
            if (parts.Split(':').Length > 1) {
                RestartRequested.OrbId = "0";
                RestartRequested.Type = ConnectionManager.ServerType.V10_Opus;
                RestartRequested.Domain = parts.Split(':')[0].TrimEnd('/');
                if (parts.Split(':').Length > 1) {
                    if (!int.TryParse(parts.Split(':')[1].Split(',')[0].Split('/')[0].TrimEnd('/'), out RestartRequested.Port))
                        RestartRequested.Port = 4525;
                }

                if (parts.Split(',').Length > 1)
                    if (int.TryParse(parts.Split(',')[1].Split('/')[0].TrimEnd('/'), out RestartRequested.VoipPort))
                        RestartRequested.Type = ConnectionManager.ServerType.V7_Speex;

                if (parts.Split('/').Length > 1) {
                    var callsign = parts.Split('/')[1];
                    if (parts.Split('/').Length > 2)
                        callsign = parts.Split('/')[2];

                    // A callsign of 0, 1, true or false is treated as a flag rather than a name,
                    // and leaves RemoteName empty.
                    if (callsign == "0" || callsign == "1" || callsign.ToLower() == "true" || callsign.ToLower() == "false")
                        RestartRequested.RemoteName = "";
                    else
                        RestartRequested.RemoteName = callsign;
                }
            } else {
                // Without a colon, a number such as 1234 becomes OrbId. Any other text is
                // HTML-decoded and then unescaped, so My%20Radio gives RemoteName My Radio.
                int orbId;
                if (int.TryParse(parts, out orbId)) {
                    RestartRequested.OrbId = orbId.ToString();
                } else {
                    RestartRequested.RemoteName = Uri.UnescapeDataString(System.Net.WebUtility.HtmlDecode(parts));
                }
            }
            return RestartRequested;
        }
    }
}
