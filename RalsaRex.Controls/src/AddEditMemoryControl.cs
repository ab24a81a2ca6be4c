using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using RalsaRex.RCF;

namespace RalsaRex.Controls {
	/// <summary>
	/// The fields of one memory, shown in a dialog to add or edit it. A new memory starts from the
	/// radio's current frequency and settings. Each field offers the radio's list of choices for
	/// the matching dropdown, and any text may be typed.
	/// </summary>
	public class AddEditMemoryControl : XtraUserControl {
		/// <summary>
		/// Field captions in the order of the values array, with the radio dropdown each one
		/// mirrors (null for none).
		/// </summary>
		static readonly string[] Fields = { "Name", "Frequency", "Mode", "Filter", "Shift", "Offset", "TEN", "TSQL", "DEN", "DCS" };
		static readonly string[] Dropdowns = { null, null, "Mode", "Filter", "Repeater Shift", "Repeater Offset", "CTCSS", null, "DCS", null };

		private System.ComponentModel.IContainer components = null;
		private TableLayoutPanel tableLayoutPanel1;
		private ComboBoxEdit[] edits = new ComboBoxEdit[Fields.Length];

		public string MemName { get { return edits[0].Text; } }
		public string MemFrequency { get { return edits[1].Text; } }
		public string MemMode { get { return edits[2].Text; } }
		public string MemFilter { get { return edits[3].Text; } }
		public string MemShift { get { return edits[4].Text; } }
		public string MemOffset { get { return edits[5].Text; } }
		public string MemTEN { get { return edits[6].Text; } }
		public string MemTSQL { get { return edits[7].Text; } }
		public string MemDEN { get { return edits[8].Text; } }
		public string MemDCS { get { return edits[9].Text; } }

		/// <summary>
		/// values holds Name, Frequency (Hz), Mode, Filter, Shift, Offset, TEN, TSQL, DEN and DCS,
		/// or is null for a new memory.
		/// </summary>
		public AddEditMemoryControl(IRadio radio, string[] values, int memId) {
			InitializeComponent();

			for (int i = 0; i < Fields.Length; i++) {
				var label = new LabelControl();
				label.Text = Fields[i];
				label.AutoSize = false;
				label.Dock = DockStyle.Fill;
				tableLayoutPanel1.Controls.Add(label, 0, i);

				edits[i] = new ComboBoxEdit();
				edits[i].Dock = DockStyle.Fill;
				tableLayoutPanel1.Controls.Add(edits[i], 1, i);

				string value = null;
				if (values != null && i < values.Length) {
					value = values[i];
				} else if (radio != null && radio.RadioState() != null) {
					if (i == 1) {
						value = radio.RadioState().GetFrequencyA();
					} else if (Dropdowns[i] != null) {
						value = radio.RadioState().GetDropdown(Dropdowns[i]);
					}
				}
				if (radio != null && radio.RadioState() != null && Dropdowns[i] != null) {
					var list = radio.RadioState().GetList(Dropdowns[i]);
					if (!list.IsEmpty()) {
						edits[i].Properties.Items.AddRange(list.Split(','));
					}
				}
				edits[i].Text = value ?? "";
			}
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 80F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = Fields.Length;
			for (int i = 0; i < Fields.Length; i++) {
				this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 26F));
			}
			this.tableLayoutPanel1.Size = new System.Drawing.Size(300, 264);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// AddEditMemoryControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.MinimumSize = new System.Drawing.Size(300, 264);
			this.Name = "AddEditMemoryControl";
			this.Size = new System.Drawing.Size(300, 264);
			this.ResumeLayout(false);
		}
	}
}
