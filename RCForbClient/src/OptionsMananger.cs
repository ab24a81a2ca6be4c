/*
 * Keeps the client's interface settings in public static fields and stores them as strings under
 * one per-user registry key. SaveLayoutSettings writes every field in text form: booleans and the
 * window state through ToString, and points and sizes as comma-joined pairs. ReadSettings parses
 * them back. On read, an absent value generally leaves its field unchanged, so the field
 * initializers act as defaults. Both methods open the key through GetRegistryKey and close it
 * before returning.
 */
using Microsoft.Win32;
using System;
using System.Drawing;
using System.Windows.Forms;
using RalsaRex.RCF;

namespace RCForbClient {
    public static class OptionsMananger {

        #region Core

        /// <summary>
        /// Opens HKCU\SOFTWARE\RalsaRex\OptionsManager and creates the parent key and this key when
        /// they are missing. Returns null on any registry error, so every caller must check for
        /// null and close the key it gets.
        /// </summary>
        static public RegistryKey GetRegistryKey(bool writable = false) {
            RegistryKey r;
            try {
                r = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\\RalsaRex", writable);
                if (r == null)
                    r = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\RalsaRex");

                if (r != null) {
                    r.Close();
                    r = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\\RalsaRex\\OptionsManager", writable);
                    if (r == null)
                        r = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\RalsaRex\OptionsManager");
                }
            } catch (Exception) {
                r = null;
            }
            return r;
        }

        /// <summary>
        /// Removes only the OptionsManager subtree. Any exception, including the one the registry
        /// throws when the key does not exist, gives false.
        /// </summary>
        static public bool ClearSettings() {
            try {
                Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\\RalsaRex\\OptionsManager");
                return true;
            } catch {
                return false;
            }
        }

        #endregion

        #region Registry Managment
        /// <summary>
        /// Write errors are swallowed and reported as false. SaveLayoutSettings ignores this
        /// result, so it returns true even when a single write fails.
        /// </summary>
        static public bool RegSetValue(RegistryKey key, string name, object value) {
            try {
                key.SetValue(name, value);
            } catch (Exception ) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A missing name gives null from GetValue, and ReadSettings then keeps the current field.
        /// A read error gives an empty string instead, which passes the null checks and goes on to
        /// parsing.
        /// </summary>
        static public object RegGetValue(RegistryKey key, string name) {
            try {
                return key.GetValue(name);
            } catch (Exception ) {
                return "";
            }
        }
        #endregion

        #region Interface Settings

        public static string ThemeName = "Basic";
        public static bool TabletTouchMode = false;
        public static Point FormLocation = new Point(0, 0);
        public static Size FormSize = new Size(860, 645);
        public static FormWindowState WindowState = FormWindowState.Normal;
        public static bool KeepAspectRatio = true;
        public static bool DoNotAskToUpdate = false;
        public static bool AutoReconnect = false;

        public static bool SaveLayoutSettings() {
            var r = GetRegistryKey(true);
            if (r != null) {
                RegSetValue(r, "DoNotAskToUpdate", DoNotAskToUpdate.ToString());
                RegSetValue(r, "AutoReconnect", AutoReconnect.ToString());
                RegSetValue(r, "ThemeName", ThemeName);
                RegSetValue(r, "TouchMode", TabletTouchMode.ToString());
                RegSetValue(r, "WindowState", WindowState.ToString());
                // Stored as "x,y", so Point(100, 50) becomes "100,50". ReadSettings accepts the
                // value only when splitting on the comma gives exactly two parts.
                RegSetValue(r, "FormLocation", (FormLocation.X.ToString() + "," + FormLocation.Y.ToString()));
                RegSetValue(r, "FormSize", (FormSize.Width.ToString() + "," + FormSize.Height.ToString()));
                RegSetValue(r, "KeepAspectRatio", KeepAspectRatio.ToString());

                r.Close();
                return true;
            } else
                return false;
        }

        /// <summary>
        /// Returns false without touching any field when the key cannot be opened.
        /// </summary>
        public static bool ReadSettings() {
            var r = GetRegistryKey();
            if (r != null) {
                object v = RegGetValue(r, "DoNotAskToUpdate");
                if (v != null)
                    DoNotAskToUpdate = v.ToString().ToBool();

                v = RegGetValue(r, "AutoReconnect");
                if (v != null)
                    AutoReconnect = v.ToString().ToBool();

                v = RegGetValue(r, "ThemeName");
                if (v != null)
                    ThemeName = v.ToString();



                v = RegGetValue(r, "TouchMode");
                if (v != null)
                    TabletTouchMode = v.ToString().ToBool();

                string[] p = null;
                v = RegGetValue(r, "FormLocation");
                if (v != null)
                    p = v.ToString().Split(',');
                if (p != null && p.Length == 2)
                    FormLocation = new Point(p[0].ToInt(), p[1].ToInt());

                v = RegGetValue(r, "FormSize");
                if (v != null)
                    p = v.ToString().Split(',');
                if (p != null && p.Length == 2)
                    FormSize = new Size(p[0].ToInt(), p[1].ToInt());

                // WindowState is reset before reading, and only a stored "Maximized" is kept.
                // "Minimized", a missing value or anything else ends as Normal, so the window
                // never starts minimized.
                WindowState = FormWindowState.Normal;
                v = RegGetValue(r, "WindowState");
                if (v != null)
                    if (v.ToString() == FormWindowState.Maximized.ToString())
                        WindowState = FormWindowState.Maximized;


                v = RegGetValue(r, "KeepAspectRatio");
                if (v != null)
                    KeepAspectRatio = v.ToString().ToBool();

                r.Close();
                return true;
            } else
                return false;
        }
        #endregion
    }
}
