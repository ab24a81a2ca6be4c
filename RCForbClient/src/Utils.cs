/*
 * Static helpers for version text, program and user-data paths, wiping user files and registry
 * settings, and launching processes or URLs. Most failures are caught and turned into return codes
 * or booleans rather than passed on as exceptions.
 */
using Microsoft.Win32;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace RCForbClient
{
	public static class Utils
	{
		public static Version GetVersion(){
			return new Version(Subversion.Info.Version + "." + Subversion.Info.Revision);
		}

		public static string GetVersionNumber() {
			return Subversion.Info.Version + "." + Subversion.Info.Revision;
		}
		
		public static string GetApplicationPath(){
			string filename=AppDomain.CurrentDomain.BaseDirectory;	
			return filename;			
		}

		public static string GetApplicationPathExe() {
			string filename = AppDomain.CurrentDomain.BaseDirectory;
			return filename + Path.DirectorySeparatorChar + "RCForbClient.exe";
		}
		
		public static string GetUserDataPath() {
			string filename = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			filename = Path.Combine(filename, "RCForb_Client_v10");
			// If creating the folder fails, the user sees a message box and the path is still
			// returned.
			if (!Directory.Exists(filename)) {
				try {
					Directory.CreateDirectory(filename);
				} catch (Exception f) {
					MessageBox.Show("Unable to create the local application data directory!" + System.Environment.NewLine + System.Environment.NewLine + f.Message);
				}
			}
			return filename;
		}

		public static string CleanUserDataPath() {
			string userPath = GetUserDataPath();
			// Only files directly inside the folder are deleted, and subfolders are left alone. A
			// file whose delete fails is recorded in locked and skipped.
			string[] files = Directory.GetFiles(userPath, "*.*");
			List<string> locked = new List<string>();
			foreach (string f in files) {
				var path = f;
				if (!f.Contains(userPath))
					path = userPath + Path.DirectorySeparatorChar + f;
				try {
					File.Delete(path);
				} catch {
					locked.Add(path);
				}
			}
			return userPath;
		}

		/// <summary>
		/// Deletes the whole RalsaRex tree, which is wider than OptionsMananger.ClearSettings.
		/// </summary>
		public static bool ClearRegistrySettings() {
			try {
				Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\\RalsaRex");
				return true;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// Returns -1 when starting the process throws. Returns 1 when the process exits within
		/// waitForExitMs, and 0 when it is still running then or when no wait was asked for.
		/// </summary>
		public static int StartProcess(string pathOrExe, string args = "", int waitForExitMs = 0) {
			Process callProcess = null;
			try {
				callProcess = Process.Start(pathOrExe, args);
			} catch {
				return -1;
			}
			if (waitForExitMs > 0)
				return (callProcess.WaitForExit(waitForExitMs) == false) ? 0 : 1;
			return 0;
		}

		public static bool OpenUrl(string url) {
			// The WebBrowser fallback runs only when StartProcess returned -1.
			return (StartProcess(url) >= 0) || OpenUrlInIE(url);
		}

		public static bool OpenUrlInIE(string url) {
			using (System.Windows.Forms.WebBrowser browser = new System.Windows.Forms.WebBrowser()) {
				try {
					browser.Navigate(url, true);
					return true;
				} catch (Exception) {
					return false;
				}
			}
		}
	}
}
