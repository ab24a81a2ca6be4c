/*
 * Keeps a vertical stack of labelled, fixed-choice drop-downs keyed by setting name. SetDropdowns
 * creates the rows, SetDropdownList fills their choices and SetDropdown shows a value from the
 * remote. Both setters detach the change handler while they write, so only a user's choice raises
 * DropdownChanged. Clear removes every row, so the same names can be added again; any unknown name
 * passed to a setter is ignored.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

namespace RalsaRex.Controls
{
    /// <summary>
    /// One labelled drop-down list per setting name, stacked vertically. A choice made by the user
    /// is reported through DropdownChanged with a {name, value} string array as sender.
    /// </summary>
    public class DropdownsControl : XtraUserControl
    {
        /// <summary>
        /// The only record of which names have rows; its count sets the control's height.
        /// </summary>
        private readonly Dictionary<string, ComboBoxEdit> _dropdowns = new Dictionary<string, ComboBoxEdit>();

        private System.ComponentModel.IContainer components = null;

        public event EventHandler DropdownChanged;

        public DropdownsControl()
        {
            InitializeComponent();
        }

        public void Clear()
        {
            SuspendLayout();
            // Rows are copied out first, since removing from Controls while enumerating it would
            // alter the collection being walked.
            var rows = new List<Control>();
            foreach (Control c in Controls)
                rows.Add(c);
            foreach (var c in rows)
            {
                Controls.Remove(c);
                c.Dispose();
            }
            _dropdowns.Clear();
            Height = 0;
            ResumeLayout();
        }

        /// <summary>
        /// Adds a drop-down for each comma-separated name that has none yet. The choices come
        /// later through SetDropdownList.
        /// </summary>
        public void SetDropdowns(string list)
        {
            if (list == null)
                return;

            SuspendLayout();
            foreach (var name in list.Split(','))
            {
                // Empty names, as in "Mode,,Filter", and names already present are skipped, so
                // overlapping calls add no duplicate rows.
                if (name.Length == 0 || _dropdowns.ContainsKey(name))
                    continue;

                var row = new Panel();
                row.Dock = DockStyle.Top;
                row.Height = 24;

                var label = new LabelControl();
                label.Text = name;
                label.AutoSize = false;
                label.Dock = DockStyle.Left;
                label.Width = 70;

                var combo = new ComboBoxEdit();
                combo.Dock = DockStyle.Fill;
                combo.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
                combo.Tag = name;
                combo.EditValueChanged += Combo_EditValueChanged;

                // The combo is added before the label so the label docks left first, taking 70
                // pixels, and the combo fills what remains.
                row.Controls.Add(combo);
                row.Controls.Add(label);
                Controls.Add(row);
                // Bringing each new row to the front docks it below the earlier rows, so rows
                // appear in list order.
                row.BringToFront();
                _dropdowns[name] = combo;
            }
            // Each row is 24 pixels, so three names give a height of 72.
            Height = _dropdowns.Count * 24;
            ResumeLayout();
        }

        public void SetDropdownList(string name, string list)
        {
            ComboBoxEdit combo;
            if (list == null || !_dropdowns.TryGetValue(name, out combo))
                return;

            // Unhooked so that clearing the items and restoring the old value, such as "USB", are
            // not reported as user changes.
            combo.EditValueChanged -= Combo_EditValueChanged;
            var value = combo.EditValue;
            combo.Properties.Items.Clear();
            combo.Properties.Items.AddRange(list.Split(','));
            combo.EditValue = value;
            combo.EditValueChanged += Combo_EditValueChanged;
        }

        /// <summary>
        /// Shows the remote's value without reporting it back as a user change.
        /// </summary>
        public void SetDropdown(string name, string value)
        {
            ComboBoxEdit combo;
            if (!_dropdowns.TryGetValue(name, out combo))
                return;

            combo.EditValueChanged -= Combo_EditValueChanged;
            combo.EditValue = value;
            combo.EditValueChanged += Combo_EditValueChanged;
        }

        private void Combo_EditValueChanged(object sender, EventArgs e)
        {
            var combo = sender as ComboBoxEdit;
            if (combo != null && combo.EditValue != null)
            {
                // A null value is never reported.
                DropdownChanged?.Invoke(new[] { combo.Tag.ToString(), combo.EditValue.ToString() }, EventArgs.Empty);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DropdownsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.MinimumSize = new System.Drawing.Size(150, 0);
            this.Name = "DropdownsControl";
            this.Size = new System.Drawing.Size(150, 0);
            this.ResumeLayout(false);
        }
    }
}
