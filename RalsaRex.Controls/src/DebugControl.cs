/*
 * Collects log entries from a static API in a thread-safe queue and moves them, on the UI thread,
 * into the list of the registered instance and into a log file. Each static call writes the entry
 * to the console, queues it and, if an instance is registered, schedules Flush through
 * BeginInvokeIfRequired. Entries queued before an instance or its handle exists stay in the queue,
 * and the HandleCreated handler shows them. Disposing the instance unregisters it, so later calls
 * only write to the console and queue.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace RalsaRex.Controls
{
    /// <summary>
    /// Lists traces, warnings, errors and exceptions. The static calls may come from any thread;
    /// entries are queued and added to the list on the UI thread, and appended to debug.log in the
    /// user data folder.
    /// </summary>
    public class DebugControl : XtraUserControl
    {
        /// <summary>
        /// Beyond this count the oldest rows are removed from the list; the log file is not
        /// trimmed.
        /// </summary>
        private const int MaxEntries = 2000;

        /// <summary>
        /// Only the most recently constructed instance receives entries.
        /// </summary>
        private static DebugControl _control;
        private static readonly ConcurrentQueue<string[]> _pending = new ConcurrentQueue<string[]>();

        private string _logFile;

        private System.ComponentModel.IContainer components = null;
        private ListView listView1;
        private ContextMenu contextMenu1;

        public static void Trace(string category, string message)
        {
            Add("Trace", category, message);
        }

        public static void Warning(string category, string message)
        {
            Add("Warning", category, message);
        }

        public static void Error(string category, string message)
        {
            Add("Error", category, message);
        }

        public static void Exception(string category, Exception ex)
        {
            Add("Exception", category, ex == null ? "" : ex.ToString());
        }

        private static void Add(string type, string category, string message)
        {
            // The four columns are in list-column order: time, type, category, message. Flush
            // relies on index 1 holding the type.
            var entry = new string[] { DateTime.Now.ToString("HH:mm:ss.fff"), type, category, message };
            Console.WriteLine(string.Join(" ", entry));
            _pending.Enqueue(entry);

            // Copying the field to a local makes the null check and the call use the same
            // instance, even if Dispose clears the field on another thread.
            var ctrl = _control;
            if (ctrl != null)
            {
                ctrl.BeginInvokeIfRequired(delegate { ctrl.Flush(); });
            }
        }

        public DebugControl(string userDataPath)
        {
            InitializeComponent();
            _logFile = Path.Combine(userDataPath, "debug.log");

            contextMenu1.MenuItems.Add("Clear", delegate { listView1.Items.Clear(); });
            contextMenu1.MenuItems.Add("Copy", delegate
            {
                var text = "";
                foreach (ListViewItem item in listView1.SelectedItems)
                {
                    // Each selected row becomes one line, with its four columns joined by spaces.
                    text += item.Text + " " + item.SubItems[1].Text + " " + item.SubItems[2].Text + " " + item.SubItems[3].Text + Environment.NewLine;
                }
                // Clipboard.SetText rejects an empty string, so nothing is copied when no rows are
                // selected.
                if (text.Length > 0)
                {
                    Clipboard.SetText(text);
                }
            });

            HandleCreated += delegate { Flush(); };
            _control = this;
        }

        /// <summary>
        /// Moves the queued entries into the list, newest at the bottom.
        /// </summary>
        private void Flush()
        {
            // A call scheduled before disposal can still arrive afterwards; returning here leaves
            // the queue untouched.
            if (IsDisposed)
            {
                return;
            }

            string[] entry;
            StreamWriter log = null;
            try
            {
                listView1.BeginUpdate();
                // Drains everything queued, including entries that other threads add while the
                // loop runs.
                while (_pending.TryDequeue(out entry))
                {
                    var item = new ListViewItem(entry);
                    // Warnings are shown in orange, Error and Exception in red, and Trace in the
                    // default colour.
                    if (entry[1] == "Warning")
                    {
                        item.ForeColor = Color.DarkOrange;
                    }
                    else if (entry[1] != "Trace")
                    {
                        item.ForeColor = Color.Red;
                    }
                    listView1.Items.Add(item);

                    // A logging failure is ignored so that entries still reach the list; if
                    // opening the file failed, log stays null and the next entry tries again.
                    try
                    {
                        // The file is opened on the first entry and kept open for the rest of the
                        // batch, so a successful Flush opens it only once.
                        if (log == null)
                        {
                            log = File.AppendText(_logFile);
                        }
                        log.WriteLine(string.Join("\t", entry));
                    }
                    catch { }
                }

                // Trimming after the adds keeps at most MaxEntries rows; 1990 rows plus 15 new
                // ones removes the 5 oldest.
                while (listView1.Items.Count > MaxEntries)
                {
                    listView1.Items.RemoveAt(0);
                }

                if (listView1.Items.Count > 0)
                {
                    // Scrolls to the newest entry, which is always the last row.
                    listView1.EnsureVisible(listView1.Items.Count - 1);
                }
            }
            finally
            {
                // Being in finally, EndUpdate always matches BeginUpdate even if adding throws,
                // and disposing the writer flushes and closes the file for this batch.
                listView1.EndUpdate();
                if (log != null)
                {
                    log.Dispose();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Clears the static reference only if it still points here, so disposing an older
            // instance does not unregister a newer one.
            if (_control == this)
            {
                _control = null;
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.listView1 = new System.Windows.Forms.ListView();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.Columns.Add("Time", 90);
            this.listView1.Columns.Add("Type", 70);
            this.listView1.Columns.Add("Source", 140);
            this.listView1.Columns.Add("Message", 600);
            this.listView1.ContextMenu = this.contextMenu1;
            this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView1.FullRowSelect = true;
            this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView1.Location = new System.Drawing.Point(0, 0);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(400, 150);
            this.listView1.TabIndex = 0;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // DebugControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listView1);
            this.Name = "DebugControl";
            this.Size = new System.Drawing.Size(400, 150);
            this.ResumeLayout(false);
        }
    }
}
