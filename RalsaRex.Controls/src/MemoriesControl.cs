/*
 * Shows saved radio memories in a read-only grid with a toolbar, stores them through the
 * RadioMemories database, and sends a chosen row to the connected radio. InitControl attaches a
 * radio and server client and subscribes to the client's ServerMem event; DisableControl undoes
 * this. The four radio-style toolbar items pick a grid filter on the OrbId column, and that choice
 * is saved as a setting and restored at startup. A remote sync request queues incoming memory
 * strings under a lock, and a one-shot timer merges the whole batch into the database on the UI
 * thread once arrivals stop.
 */
using System;
using System.Windows.Forms;
using RalsaRex.DB;
using System.Data;
using System.Linq;
using RalsaRex.RCF;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraEditors;
using RalsaRex.SCF;
using System.Threading;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using System.Collections.Generic;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.Data.Filtering;
using DevExpress.Data;
using Timer = System.Threading.Timer;

namespace RalsaRex.Controls {
	public partial class MemoriesControl : XtraUserControl {
		/// <summary>
		/// Most recently constructed instance, set in the constructor; the static Init and Disable
		/// forward to it and do nothing until one exists.
		/// </summary>
		private static MemoriesControl _control;

		public static void Init(IRadio radio, ServerInfoClient client, string orbid) {
			if (_control != null)
				_control.InitControl(radio, client, orbid);
		}
		public static void Disable() {
			if (_control != null)
				_control.DisableControl();
		}

		RadioMemories rmDB;

		ServerInfoClient _client;
		IRadio _radio;

		FrequencyColumnFormatter _freqFormatter;

		/// <summary>
		/// Id of the remote server's memories. It is 0 until InitControl runs, and 0 is also the
		/// OrbId that marks local rows, which is why the Local and Both filters compare against 0.
		/// </summary>
		int _orbid = 0;

		/// <summary>
		/// One-shot timer, created disarmed; the sync button arms it for 10 s and each received
		/// memory rearms it for 1 s, so the batch is processed only after input goes quiet.
		/// </summary>
		Timer memsInTimer;
		/// <summary>
		/// Guards _memsIn, which client events fill and the timer callback drains.
		/// </summary>
		object memsInLock = new object();
		List<string[]> _memsIn = new List<string[]>();

		public MemoriesControl(string userDataPath) {
			InitializeComponent();

			barManager1.AllowCustomization = false;
			barManager1.AllowQuickCustomization = false;

			// Both due time and period are Infinite, so the callback never fires until Change is
			// called.
			memsInTimer = new Timer(memsFromRemoteDoFillOnTimeout, null, Timeout.Infinite, Timeout.Infinite);

			_control = this;

			rmDB = new RadioMemories(userDataPath);

			gridView1.OptionsView.ShowGroupPanel = false;
			gridView1.OptionsFind.AllowFindPanel = false;
			gridView1.RowClick += GridView1_RowClick;
			gridView1.KeyDown += GridView1_KeyDown;
			gridView1.PopupMenuShowing += GridView1_PopupMenuShowing;

			// Grid columns are generated from this table, so InitColumns and the sort and filter
			// code, which look columns up by name, depend on this data source being set first.
			DataTable memories = rmDB.GetMemories();
			if (memories != null) {
				gridControl1.DataSource = memories;
			}
			// Lets the toolbar search box filter this grid's rows.
			repositoryItemSearchControl1.Client = gridControl1;
			LoadSettings();
			InitColumns();
		}

		/// <summary>
		/// Restores the type filter saved by SaveCurrentTypeSelection. With no saved value no item
		/// is checked; "all" and any unknown text fall to the default case and check All.
		/// </summary>
		private void LoadSettings() {
			string type = rmDB.GetSetting("typeSelected", null);
			if (type != null) {
				switch (type) {
					case "both":
						barCheckItem2.SetChecked(true, barCheckItem2_CheckedChanged);
						break;
					case "local":
						barCheckItem3.SetChecked(true, barCheckItem3_CheckedChanged);
						break;
					case "remote":
						barCheckItem4.SetChecked(true, barCheckItem4_CheckedChanged);
						break;
					default:
						barCheckItem1.SetChecked(true, barCheckItem1_CheckedChanged);
						break;
				}
			}
		}

		/// <summary>
		/// Return applies the focused row to the radio and suppresses the key; Delete goes through
		/// the same confirmation path as the context menu's Remove.
		/// </summary>
		private void GridView1_KeyDown(object sender, KeyEventArgs e) {
			if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Return) {
				if (gridView1.FocusedRowHandle != GridControl.InvalidRowHandle) {
					applyMemoryFromRowHandle(gridView1.FocusedRowHandle);
				}
				e.SuppressKeyPress = true;
				e.Handled = true;
			} else if (e.KeyCode == Keys.Delete) {
				removeSelectedRow(sender, e);
			}
		}
		private void GridView1_RowClick(object sender, RowClickEventArgs e) {
			// Only a left-button click with more than one click, such as a double click, applies
			// the row.
			if (e.Clicks > 1 && e.Button == MouseButtons.Left) {
				if (gridView1.GetRow(e.RowHandle) is DataRowView row) {
					applyMemoryFromRowHandle(e.RowHandle);
				}
				e.Handled = true;
			}
		}
		/// <summary>
		/// Does nothing until InitControl has supplied both a radio and a client, and after
		/// DisableControl clears the client.
		/// </summary>
		private void applyMemoryFromRowHandle(int row) {
			if (_radio == null || _client == null) {
				return;
			}
			// Newer servers receive the whole row as one RadioState.Memory in a single SetMemory
			// call; cells that are empty leave the matching field unset.
			if (_client.IsNewServer()) {
				var mem = new RadioState.Memory();
				object value = gridView1.GetRowCellValue(row, "Frequency");
				if (!value.IsEmpty()) {
					mem.freq = value.ToString();
				}
				value = gridView1.GetRowCellValue(row, "Mode");
				if (!value.IsEmpty()) {
					mem.mode = value.ToString();
				}
				value = gridView1.GetRowCellValue(row, "Filter");
				if (!value.IsEmpty()) {
					mem.filter = value.ToString();
				}
				value = gridView1.GetRowCellValue(row, "TEN");
				if (!value.IsEmpty()) {
					mem.ten = value.ToString();
				}
				value = gridView1.GetRowCellValue(row, "TSQL");
				if (!value.IsEmpty()) {
					mem.tsql = value.ToString();
				}
				value = gridView1.GetRowCellValue(row, "DEN");
				if (!value.IsEmpty()) {
					mem.den = value.ToString();
				}
				value = gridView1.GetRowCellValue(row, "DCS");
				if (!value.IsEmpty()) {
					mem.dcs = value.ToString();
				}
				value = gridView1.GetRowCellValue(row, "Shift");
				if (!value.IsEmpty()) {
					mem.shift = value.ToString();
				}
				value = gridView1.GetRowCellValue(row, "Offset");
				if (!value.IsEmpty()) {
					mem.offset = value.ToString();
				}
				_radio.SetMemory(mem);
			} else {
				// Older servers get one call per value with a 100 ms Thread.Sleep after each,
				// blocking the calling thread. A row with all eight applied values waits about 800
				// ms. Frequency is sent both before and after Mode.
				object freq = gridView1.GetRowCellValue(row, "Frequency");
				if (!freq.IsEmpty()) {
					_radio.SetFrequencyA(freq.ToString());
					Thread.Sleep(100);
				}
				object value = gridView1.GetRowCellValue(row, "Mode");
				// A dropdown is set only when the radio state reports a non-empty value for that
				// dropdown name. Grid columns map to radio names here: TEN to CTCSS, DEN to DCS,
				// Shift and Offset to the Repeater entries.
				if (!value.IsEmpty() && !_radio.RadioState().GetDropdown("Mode").IsEmpty()) {
					_radio.SetDropdown("Mode", value.ToString());
					Thread.Sleep(100);
				}
				value = gridView1.GetRowCellValue(row, "Frequency");
				if (!value.IsEmpty()) {
					_radio.SetFrequencyA(value.ToString());
					Thread.Sleep(100);
				}
				value = gridView1.GetRowCellValue(row, "Filter");
				if (!value.IsEmpty() && !_radio.RadioState().GetDropdown("Filter").IsEmpty()) {
					_radio.SetDropdown("Filter", value.ToString());
					Thread.Sleep(100);
				}
				value = gridView1.GetRowCellValue(row, "TEN");
				if (!value.IsEmpty() && !_radio.RadioState().GetDropdown("CTCSS").IsEmpty()) {
					_radio.SetDropdown("CTCSS", value.ToString());
					Thread.Sleep(100);
				}
				value = gridView1.GetRowCellValue(row, "DEN");
				if (!value.IsEmpty() && !_radio.RadioState().GetDropdown("DCS").IsEmpty()) {
					_radio.SetDropdown("DCS", value.ToString());
					Thread.Sleep(100);
				}
				value = gridView1.GetRowCellValue(row, "Shift");
				if (!value.IsEmpty() && !_radio.RadioState().GetDropdown("Repeater Shift").IsEmpty()) {
					_radio.SetDropdown("Repeater Shift", value.ToString());
					Thread.Sleep(100);
				}
				value = gridView1.GetRowCellValue(row, "Offset");
				if (!value.IsEmpty() && !_radio.RadioState().GetDropdown("Repeater Offset").IsEmpty()) {
					_radio.SetDropdown("Repeater Offset", value.ToString());
					Thread.Sleep(100);
				}
			}
		}


		private void GridView1_PopupMenuShowing(object sender, PopupMenuShowingEventArgs e) {
			// Check whether the menu is invoked for a row.
			if (e.HitInfo.InRow) {
				// Obtain a view instance.
				GridView view = sender as GridView;
				// Select a right-clicked row.
				view.FocusedRowHandle = e.HitInfo.RowHandle;
				// Focuses and selects the right-clicked row so editSelectedRow and
				// removeSelectedRow, which read the first selected row, act on it.
				view.SelectRow(e.HitInfo.RowHandle);
				e.Menu.Items.Clear();
				// Add a custom item to the pop-up menu.
				List<DXMenuItem> items = new List<DXMenuItem>();
				items.Add(new DXMenuItem("Add Memory", barButtonItemAddMemory_ItemPress));
				// Add Memory is always offered; Edit and Remove are added only when the row's
				// OrbId cell value isn't null.
				if (view.GetRowCellValue(e.HitInfo.RowHandle, view.Columns["OrbId"]) != null) {
					DXMenuItem edit = new DXMenuItem("Edit", editSelectedRow);
					edit.BeginGroup = true;
					items.Add(edit);
					items.Add(new DXMenuItem("Remove", removeSelectedRow));
				}
				foreach (DXMenuItem item in items) {
					e.Menu.Items.Add(item);
				}
			}
		}
		/// <summary>
		/// Edits the first selected row. Rows whose Id converts to 0 are skipped.
		/// </summary>
		private void editSelectedRow(object sender, EventArgs e) {
			if (gridView1.SelectedRowsCount > 0) {
				var selectedRow = gridView1.GetSelectedRows()[0];
				if (selectedRow >= 0) {
					int memId = gridView1.GetRowCellValue(selectedRow, gridView1.Columns["Id"]).ToString().ToInt();
					if (memId != 0) {
						// Values are passed to the dialog in this order: Name, Frequency, Mode,
						// Filter, Shift, Offset, TEN, TSQL, DEN, DCS.
						List<string> values = new List<string>();
						values.Add(gridView1.GetRowCellValue(selectedRow, gridView1.Columns["Name"]).ToString());
						values.Add(gridView1.GetRowCellValue(selectedRow, gridView1.Columns["Frequency"]).ToString());
						values.Add(gridView1.GetRowCellValue(selectedRow, gridView1.Columns["Mode"]).ToString());
						values.Add(gridView1.GetRowCellValue(selectedRow, gridView1.Columns["Filter"]).ToString());
						values.Add(gridView1.GetRowCellValue(selectedRow, gridView1.Columns["Shift"]).ToString());
						values.Add(gridView1.GetRowCellValue(selectedRow, gridView1.Columns["Offset"]).ToString());
						values.Add(gridView1.GetRowCellValue(selectedRow, gridView1.Columns["TEN"]).ToString());
						values.Add(gridView1.GetRowCellValue(selectedRow, gridView1.Columns["TSQL"]).ToString());
						values.Add(gridView1.GetRowCellValue(selectedRow, gridView1.Columns["DEN"]).ToString());
						values.Add(gridView1.GetRowCellValue(selectedRow, gridView1.Columns["DCS"]).ToString());
						// The using block disposes the dialog content whether OK or Cancel is
						// chosen; only OK writes the edited values back under the same Id.
						using (var ctrl = new AddEditMemoryControl(_radio, values.ToArray(), memId)) {
							if (XtraDialog.Show(ctrl, $"Edit Memory (Id: {memId})", MessageBoxButtons.OKCancel) == DialogResult.OK) {
								rmDB.UpdateMemory(memId, ctrl.MemName, ctrl.MemFrequency.ToUnsignedLong(), ctrl.MemMode, ctrl.MemFilter, ctrl.MemShift, ctrl.MemOffset, ctrl.MemTEN, ctrl.MemTSQL, ctrl.MemDEN, ctrl.MemDCS, true);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Shared by the context menu and the Delete key. It removes the first selected row only
		/// after a Yes confirmation, then saves the database.
		/// </summary>
		private void removeSelectedRow(object sender, EventArgs e) {
			if (gridView1.SelectedRowsCount > 0) {
				var selectedRow = gridView1.GetSelectedRows()[0];
				if (selectedRow >= 0) {
					int memId = gridView1.GetRowCellValue(selectedRow, gridView1.Columns["Id"]).ToString().ToInt();
					if (memId != 0) {
						if (XtraMessageBox.Show(this, $"Are you sure you want to remove memory id {memId}?", "Confirm Removal", MessageBoxButtons.YesNo) == DialogResult.Yes) {
							rmDB.RemoveMemory(memId);
							rmDB.Save();
						}
					}
				}
			}
		}

		/// <summary>
		/// Matches each column by the end of its name, and several checks can hit one column. For
		/// example, a column named OrbId ends with both "OrbId" and "Id", so it is hidden and also
		/// sized to 32. TSQL and DCS get widths but start hidden.
		/// </summary>
		public void InitColumns() {
			foreach (GridColumn gc in gridView1.Columns.ToArray()) {
				if (gc.Name.EndsWith("Local")) {
					gc.Visible = false;
				}
				if (gc.Name.EndsWith("Info")) {
					gc.Visible = false;
				}
				if (gc.Name.EndsWith("OrbId")) {
					gc.Visible = false;
				}
				if (gc.Name.EndsWith("Id")) {
					gc.Width = gc.MinWidth = 32;
				}
				if (gc.Name.EndsWith("Name")) {
					gc.Width = gc.MinWidth = 96;
					gc.AppearanceCell.FontSizeDelta = 1;
				}
				if (gc.Name.EndsWith("Frequency")) {
					gc.Width = gc.MinWidth = 128;
					gc.AppearanceCell.FontSizeDelta = 2;
					// One formatter instance is created lazily and reused for the Frequency
					// column's custom display format.
					if (_freqFormatter == null) {
						_freqFormatter = new FrequencyColumnFormatter();
					}
					gc.DisplayFormat.FormatType = FormatType.Custom;
					gc.DisplayFormat.Format = _freqFormatter;
				}
				if (gc.Name.EndsWith("Mode")) {
					gc.Width = gc.MinWidth = 32;
				}
				if (gc.Name.EndsWith("Filter")) {
					gc.Width = gc.MinWidth = 32;
				}
				if (gc.Name.EndsWith("Shift")) {
					gc.Width = gc.MinWidth = 32;
				}
				if (gc.Name.EndsWith("Offset")) {
					gc.Width = gc.MinWidth = 32;
				}
				if (gc.Name.EndsWith("TEN")) {
					gc.Width = gc.MinWidth = 56;
				}
				if (gc.Name.EndsWith("TSQL")) {
					gc.Width = gc.MinWidth = 56;
					gc.Visible = false;
				}
				if (gc.Name.EndsWith("DEN")) {
					gc.Width = gc.MinWidth = 48;
				}
				if (gc.Name.EndsWith("DCS")) {
					gc.Width = gc.MinWidth = 48;
					gc.Visible = false;
				}
			}
		}

		/// <summary>
		/// Attaches the radio and client and subscribes to remote memory events. The UI work is
		/// marshalled to the control's thread, and the active filter is reapplied because Both and
		/// Remote compare against the new _orbid.
		/// </summary>
		public void InitControl(IRadio radio, ServerInfoClient client, string orbid) {
			_orbid = orbid.ToInt();
			_radio = radio;
			_client = client;
			_client.ServerMem += _client_ServerMem;
			this.InvokeIfRequired(delegate () {
				barButtonItemViewRemoteMemory.Enabled = true;
				if (barCheckItem1.Checked)
					FilterAll();
				if (barCheckItem2.Checked)
					FilterBoth(_orbid.ToString());
				if (barCheckItem3.Checked)
					FilterLocal();
				if (barCheckItem4.Checked)
					FilterRemote(_orbid.ToString());
				RestoreDefaultSorting();
			});
		}
		/// <summary>
		/// Orders local-flagged rows first (Local descending), then by OrbId, Frequency and Mode.
		/// </summary>
		private void RestoreDefaultSorting() {
			gridView1.SortInfo.ClearAndAddRange(new GridColumnSortInfo[] {
				new GridColumnSortInfo(gridView1.Columns["Local"], DevExpress.Data.ColumnSortOrder.Descending),
				new GridColumnSortInfo(gridView1.Columns["OrbId"], DevExpress.Data.ColumnSortOrder.Ascending),
				new GridColumnSortInfo(gridView1.Columns["Frequency"], DevExpress.Data.ColumnSortOrder.Ascending),
				new GridColumnSortInfo(gridView1.Columns["Mode"], DevExpress.Data.ColumnSortOrder.Ascending)
			});
		}
		/// <summary>
		/// Shows only rows from the given server, e.g. orbid "7" gives OrbId = '7'.
		/// </summary>
		private void FilterRemote(string orbid) {
			CriteriaOperator criteria = new BinaryOperator("OrbId", orbid, BinaryOperatorType.Equal);
			gridView1.ActiveFilterCriteria = criteria;
		}
		private void FilterLocal() {
			CriteriaOperator criteria = new BinaryOperator("OrbId", 0, BinaryOperatorType.Equal);
			gridView1.ActiveFilterCriteria = criteria;
		}
		/// <summary>
		/// Shows local rows and rows from the given server: with orbid "7" the filter is OrbId =
		/// '7' Or OrbId = 0.
		/// </summary>
		private void FilterBoth(string orbid) {
			var f1 = new BinaryOperator("OrbId", orbid, BinaryOperatorType.Equal);
			var f2 = new BinaryOperator("OrbId", 0, BinaryOperatorType.Equal);
			gridView1.ActiveFilterCriteria = CriteriaOperator.Or(f1, f2);
		}
		private void FilterAll() {
			gridView1.ActiveFilterCriteria = null;
		}

		/// <summary>
		/// Unsubscribes and clears the client so later row applies return early and sync presses
		/// send no request. The catch still clears the client if unsubscribing throws.
		/// </summary>
		public void DisableControl() {
			try {
				if (_client != null) {
					_client.ServerMem -= _client_ServerMem;
					_client = null;
				}
			} catch (Exception) {
				_client = null;
			}
			this.InvokeIfRequired(delegate () {
				barButtonItemViewRemoteMemory.Enabled = false;
				RestoreDefaultSorting();
			});
		}
		/// <summary>
		/// Runs on a timer thread. It disarms the timer first so it runs once per batch, then does
		/// all grid, database and message work through gridControl1's UI-thread invoke.
		/// </summary>
		private void memsFromRemoteDoFillOnTimeout(object state) {
			memsInTimer.Change(Timeout.Infinite, Timeout.Infinite);
			if (_memsIn.Count > 0) {
				gridControl1.InvokeIfRequired(delegate () {
					int added = 0, updated = 0;
					string messageAdds = "";
					// Each entry is matched by frequency and the current _orbid. A hit updates
					// that Id; otherwise a new row is added with this _orbid. Positions 0, 2, 3,
					// 4, 7, 8, 5 and 6 fill name, frequency, mode, filter, shift, offset, TEN and
					// DEN in the same argument order as the user edit, and TSQL and DCS are blank.
					lock (memsInLock) {
						foreach (var memData in _memsIn) {
							int existing = rmDB.FrequencyExistsForOrbId(memData[2].ToUnsignedLong(), _orbid);
							if (existing > 0) {
								// Batch writes pass false and save once after the loop, while the
								// user add and edit paths pass true and make no Save call here.
								rmDB.UpdateMemory(existing, memData[0], memData[2].ToUnsignedLong(), memData[3], memData[4], memData[7], memData[8], memData[5], "", memData[6], "", false);
								updated++;
							} else {
								rmDB.AddMemory(memData[0], memData[2].ToUnsignedLong(), memData[3], memData[4], memData[7], memData[8], memData[5], "", memData[6], "", _orbid, false);
								added++;
							}
						}
						// Cleared under the lock so events arriving during the merge start a fresh
						// batch.
						_memsIn.Clear();
						rmDB.Save();
					}
					barButtonItemViewRemoteMemory.Enabled = true;
					UseWaitCursor = false;
					Update();
					// For example, 3 new and 2 matched entries give an ADDED: 3 line and an
					// UPDATED: 2 line; if neither count is above zero the message has only its
					// heading.
					if (added > 0) {
						messageAdds += "   ADDED: " + added.ToString() + Environment.NewLine;
					}
					if (updated > 0) {
						messageAdds += "   UPDATED: " + updated.ToString() + Environment.NewLine;
					}
					XtraMessageBox.Show(this, "Completed with the following results:" + Environment.NewLine + Environment.NewLine + messageAdds, "Synchronize Memories");
				});
			} else {
				// Reached when the 10 s fallback set by the sync button expires with nothing
				// queued; it re-enables the button and clears the wait cursor.
				gridControl1.InvokeIfRequired(delegate () {
					barButtonItemViewRemoteMemory.Enabled = true;
					UseWaitCursor = false;
					Update();
					XtraMessageBox.Show(this, "No memories received from remote server.", "Synchronize Memories");
				});
			}
		}
		/// <summary>
		/// Each event's sender text is split on "::" into fields, with NULL or null fields replaced
		/// by empty strings, then queued.
		/// </summary>
		private void _client_ServerMem(object sender, EventArgs e) {
			lock (memsInLock) {
				string[] mem = sender.ToString().Split("::").Replace(new string[] { "NULL", "null" }, "");
				_memsIn.Add(mem);
				// Rearming for 1 s on every arrival delays processing. Entries arriving at 0, 0.4
				// and 0.9 s are processed together at about 1.9 s.
				memsInTimer.Change(1000, Timeout.Infinite);
			}
		}
		private void barButtonItemAddMemory_ItemPress(object sender, EventArgs e) {
			// Id 0 opens the dialog in add mode; the new row is stored with OrbId 0, which marks
			// it as local for the filters.
			using (var ctrl = new AddEditMemoryControl(_radio, null, 0)) {
				if (XtraDialog.Show(ctrl, "Add Memory", MessageBoxButtons.OKCancel) == DialogResult.OK) {
					rmDB.AddMemory(ctrl.MemName, ctrl.MemFrequency.ToUnsignedLong(), ctrl.MemMode, ctrl.MemFilter, ctrl.MemShift, ctrl.MemOffset, ctrl.MemTEN, ctrl.MemTSQL, ctrl.MemDEN, ctrl.MemDCS, 0, true);
				}
			}
		}
		/// <summary>
		/// The button stays disabled with a wait cursor until the timer callback runs. The 10 s arm
		/// covers a server that sends nothing, and the first arrival shortens it to 1 s.
		/// </summary>
		private void barButtonItemViewRemoteMemory_ItemPress(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			UseWaitCursor = true;
			barButtonItemViewRemoteMemory.Enabled = false;
			memsInTimer.Change(10000, Timeout.Infinite);   // timeout before assuming nothing arrives (to make sure buttons are enabled again)
			if (_client != null) {
				_client.RequestMemories();
			}
		}
		/// <summary>
		/// Writes the text that LoadSettings reads back; "all" has no case there and is handled by
		/// its default branch.
		/// </summary>
		private void SaveCurrentTypeSelection() {
			if (barCheckItem1.Checked) {
				rmDB.SaveSetting("typeSelected", "all");
			}
			if (barCheckItem2.Checked) {
				rmDB.SaveSetting("typeSelected", "both");
			}
			if (barCheckItem3.Checked) {
				rmDB.SaveSetting("typeSelected", "local");
			}
			if (barCheckItem4.Checked) {
				rmDB.SaveSetting("typeSelected", "remote");
			}
		}
		/// <summary>
		/// The four handlers act as one radio group. The clicked item is re-checked if the click
		/// cleared it, so one item always stays chosen. The other three are cleared, then the
		/// choice is saved and its filter applied.
		/// </summary>
		private void barCheckItem1_CheckedChanged(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			if (!barCheckItem1.Checked)
				barCheckItem1.SetChecked(true, barCheckItem1_CheckedChanged);
			barCheckItem2.SetChecked(false, barCheckItem2_CheckedChanged);
			barCheckItem3.SetChecked(false, barCheckItem3_CheckedChanged);
			barCheckItem4.SetChecked(false, barCheckItem4_CheckedChanged);
			SaveCurrentTypeSelection();
			FilterAll();
		}

		private void barCheckItem2_CheckedChanged(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			if (!barCheckItem2.Checked)
				barCheckItem2.SetChecked(true, barCheckItem2_CheckedChanged);
			barCheckItem1.SetChecked(false, barCheckItem1_CheckedChanged);
			barCheckItem3.SetChecked(false, barCheckItem3_CheckedChanged);
			barCheckItem4.SetChecked(false, barCheckItem4_CheckedChanged);
			SaveCurrentTypeSelection();
			FilterBoth(_orbid.ToString());
		}
		private void barCheckItem3_CheckedChanged(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			if (!barCheckItem3.Checked)
				barCheckItem3.SetChecked(true, barCheckItem3_CheckedChanged);
			barCheckItem1.SetChecked(false, barCheckItem1_CheckedChanged);
			barCheckItem2.SetChecked(false, barCheckItem2_CheckedChanged);
			barCheckItem4.SetChecked(false, barCheckItem4_CheckedChanged);
			SaveCurrentTypeSelection();
			FilterLocal();
		}

		private void barCheckItem4_CheckedChanged(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			if (!barCheckItem4.Checked)
				barCheckItem4.SetChecked(true, barCheckItem4_CheckedChanged);
			barCheckItem1.SetChecked(false, barCheckItem1_CheckedChanged);
			barCheckItem2.SetChecked(false, barCheckItem2_CheckedChanged);
			barCheckItem3.SetChecked(false, barCheckItem3_CheckedChanged);
			SaveCurrentTypeSelection();
			FilterRemote(_orbid.ToString());
		}
	}
}
