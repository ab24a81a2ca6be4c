/*
 * Lists remote stations in a DevExpress grid, backed by a local database of remotes and refreshed
 * from an XML list downloaded in the background. The constructor opens the database, binds the
 * grid to its stored table, sets the default sort and column layout, and starts a polling timer.
 * Load then applies the default filter and starts the first download. BeginGetOnlineList downloads
 * on a pool thread, then returns to the UI thread through Invoke to sync the database, recount the
 * status bar and raise RemoteListUpdated. Status-bar items switch the grid filter and bold their
 * own count. A left double-click or Enter on a station row builds a RemoteConnection and raises
 * RemoteClicked with it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using RalsaRex.RCF;
using DevExpress.Utils.Menu;
using DevExpress.XtraBars;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.Data.Filtering;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using RalsaRex.API;

namespace RCForbClient
{
    /// <summary>
    /// Only two members are touched off the UI thread: the busy flag and the timer. Every grid, bar
    /// and database call made from the download worker goes through Invoke, so it runs on the UI
    /// thread.
    /// </summary>
    public class LobbyUserControl : UserControl
    {
        /// <summary>
        /// Created only at run time, so it is null in the designer. Every method that reads it
        /// assumes the run-time instance from the constructor.
        /// </summary>
        public RalsaRex.DB.Remotes rDB;
        /// <summary>
        /// Raised on the UI thread after every download that produced a table, whether the database
        /// sync succeeded or failed; a failed download does not raise it.
        /// </summary>
        public event EventHandler RemoteListUpdated;
        /// <summary>
        /// Handlers must cast sender to RemoteConnection to get the chosen station; the EventArgs
        /// carry nothing.
        /// </summary>
        public event EventHandler RemoteClicked;
        /// <summary>
        /// Used three ways: as the first due time, as the repeat period, and when the timer is
        /// re-armed after each download. Ten minutes matches the ten-minute staleness window used
        /// for row colors and status counts.
        /// </summary>
        private TimeSpan timerPollOnlineListPeriod = TimeSpan.FromMinutes(10);
        /// <summary>
        /// Its callback runs on a thread-pool thread. BeginGetOnlineList takes an optional object
        /// parameter so it can serve directly as that callback.
        /// </summary>
        private System.Threading.Timer timerPollOnlineList;
        /// <summary>
        /// Volatile so that the flag written at the end of a pool-thread download is seen by the
        /// next timer tick or Sync click on another thread.
        /// </summary>
        private volatile bool _busyGetOnlineList;
        /// <summary>
        /// One instance is shared by the LastOnline column's display format and by the RowStyle
        /// handler, which reads its LastSync. It stays null until HideColumns finds that column.
        /// </summary>
        private LastOnlineColumnFormatter _onlineFormatter;
        /// <summary>
        /// Holds one of "Online", "Clubs", "Non-Clubs", "RX" or "TX". These are the keys the
        /// status-item handlers pass and refreshStats compares against, so all three places must
        /// use the same spelling.
        /// </summary>
        private string _lastSelectedFilter = "Online";

        public LobbyUserControl()
        {
            // Must run first, because every line below uses controls it creates.
            InitializeComponent();
            // Pointing the toolbar search box at the grid makes typed text filter the grid rows.
            // That is why the grid's own find panel is switched off on the next line.
            repositoryItemSearchControl1.Client = this.gridControl1;
            gridView1.OptionsFind.AllowFindPanel = false;
            gridView1.OptionsView.EnableAppearanceOddRow = true;
            gridView1.OptionsView.RowAutoHeight = true;
            // The grid handlers are attached here in code rather than in InitializeComponent, so
            // they are absent in the designer.
            gridView1.PopupMenuShowing += new PopupMenuShowingEventHandler(gridView1_PopupMenuShowing);
            gridView1.RowClick += new RowClickEventHandler(gridView1_RowClick);
            gridView1.KeyDown += new KeyEventHandler(GridView1_KeyDown);
            gridView1.RowStyle += new RowStyleEventHandler(gridView1_RowStyle);
            // Adds four pixels of padding on each side of every cell, on top of the auto row
            // height.
            gridView1.UserCellPadding = new System.Windows.Forms.Padding(4);
            gridView1.OptionsView.ShowGroupPanel = false;
            barManager1.AllowCustomization = false;
            barManager1.AllowQuickCustomization = false;
            barManager1.AllowShowToolbarsPopup = false;
            barManager1.StatusBar.Visible = true;
            // The status message is blanked and hidden until a download starts and shows it.
            barStaticItem1.Caption = "";
            barStaticItem1.Visibility = BarItemVisibility.Never;
            // Database access and the polling timer are skipped in the designer, where they cannot
            // run.
            if (LicenseManager.UsageMode != LicenseUsageMode.Designtime)
            {
                // The database is opened in the user data folder, the same folder
                // DownloadOnlineXml saves the feed into.
                rDB = new RalsaRex.DB.Remotes(Utils.GetUserDataPath());
                // Use Offline Data
                DataTable dt = rDB.GetRemotes();

                // A null table leaves the grid unbound; the online sync can fill it in later.
                if (dt != null)
                    gridControl1.DataSource = dt;

                // Both calls look up grid columns by field name, so they run after the table has
                // been bound, against the columns made from its fields.
                SetDefaultSorting();
                HideColumns();

                // Hooking Load here, rather than running the filter and download now, delays them
                // until the control is actually shown.
                Load += LobbyUserControl_Load;
                // The first tick comes one full period later; Load starts the first download right
                // away.
                timerPollOnlineList = new System.Threading.Timer(BeginGetOnlineList, null, timerPollOnlineListPeriod, timerPollOnlineListPeriod);
            }
        }

        private void LobbyUserControl_Load(object sender, EventArgs e)
        {
            // Unsubscribing makes the default filter and first download run only once, even if
            // Load fires again.
            Load -= LobbyUserControl_Load;
            if (LicenseManager.UsageMode != LicenseUsageMode.Designtime)
            {
                // The filter is applied before the download starts, so the stored rows already
                // appear filtered while the network fetch is running.
                DefaultFilter();
                BeginGetOnlineList();
            }
        }

        /// <summary>
        /// Also run when the Online status item is clicked. ShowClubs and ShowTX build the same two
        /// terms and add a third.
        /// </summary>
        private void DefaultFilter()
        {
            // The cutoff is 86,400 seconds, one day, before now, in the same seconds unit as the
            // LastOnline column. Favorites are OR-ed in, so they are listed whatever their age.
            long lastOnlineCutOff = Convert.ToInt64(DateTime.Now.TotalSeconds(0) - 86400);
            // The comparison is strict, so a row whose LastOnline equals the cutoff exactly is
            // hidden.
            CriteriaOperator c1 = new BinaryOperator("LastOnline", lastOnlineCutOff, BinaryOperatorType.Greater);
            CriteriaOperator c2 = new BinaryOperator("Favorite", 1, BinaryOperatorType.Equal);
            gridView1.ActiveFilterCriteria = CriteriaOperator.Or(c1, c2);
        }

        /// <summary>
        /// With show true the club test is ClubMode = 1, otherwise ClubMode = 0. For example, a
        /// non-favorite club station seen two hours ago is listed under Clubs, but the same station
        /// seen two days ago disappears from both the Clubs and Non-Clubs views.
        /// </summary>
        private void ShowClubs(bool show)
        {
            // The cutoff is recomputed on every click, so the one-day window moves with the clock
            // rather than staying at load time.
            long lastOnlineCutOff = Convert.ToInt64(DateTime.Now.TotalSeconds(0) - 86400);
            CriteriaOperator c1 = new BinaryOperator("LastOnline", lastOnlineCutOff, BinaryOperatorType.Greater);
            CriteriaOperator c2 = new BinaryOperator("Favorite", 1, BinaryOperatorType.Equal);
            CriteriaOperator c3 = new BinaryOperator("ClubMode", show ? 1 : 0, BinaryOperatorType.Equal);
            // Favorites stay visible even when they do not match the club filter, because the club
            // test is only AND-ed with the online test.
            gridView1.ActiveFilterCriteria = CriteriaOperator.Or(CriteriaOperator.And(c1, c3), c2);
        }

        /// <summary>
        /// With show true the filter keeps CanTransmit = 1, the TX view; with false it keeps
        /// CanTransmit = 0, the RX view. These are the same values refreshStats counts under TX and
        /// RX.
        /// </summary>
        private void ShowTX(bool show)
        {
            long lastOnlineCutOff = Convert.ToInt64(DateTime.Now.TotalSeconds(0) - 86400);
            CriteriaOperator c1 = new BinaryOperator("LastOnline", lastOnlineCutOff, BinaryOperatorType.Greater);
            CriteriaOperator c2 = new BinaryOperator("Favorite", 1, BinaryOperatorType.Equal);
            CriteriaOperator c3 = new BinaryOperator("CanTransmit", show ? 1 : 0, BinaryOperatorType.Equal);
            // As with clubs, the TX/RX test applies only to non-favorites; favorites always pass.
            gridView1.ActiveFilterCriteria = CriteriaOperator.Or(CriteriaOperator.And(c1, c3), c2);
        }

        /// <summary>
        /// Only right-clicks on a data or group row get a menu. Clicks on headers or empty space
        /// fall through to the grid's default menus unchanged.
        /// </summary>
        private void gridView1_PopupMenuShowing(object sender, PopupMenuShowingEventArgs e)
        {
            if (e.HitInfo.InRow)
            {
                GridView view = sender as GridView;
                // Focusing and selecting the clicked row first lets the menu handlers, which read
                // the first selected row, act on the row that was right-clicked.
                view.FocusedRowHandle = e.HitInfo.RowHandle;
                view.SelectRow(e.HitInfo.RowHandle);
                // The grid's built-in items are cleared, so the menu holds only the items built
                // below, in the order they are added.
                e.Menu.Items.Clear();

                List<DXMenuItem> list = new List<DXMenuItem>();
                DXMenuItem item;

                // When the cell has no OrbId value, no Remove or favorite item is offered, and
                // only the font and Export items appear.
                object oRowId = view.GetRowCellValue(e.HitInfo.RowHandle, view.Columns["OrbId"]);

                if (oRowId != null)
                {
                    // Negative OrbIds mark entries added by hand, which can only be removed.
                    // Positive ids come from the online list and can only be favourited, never
                    // removed.
                    int rowId = (oRowId.ToString()).ToInt();
                    if (rowId < 0)
                    {
                        list.Add(new DXMenuItem("Remove", removeSelectedRow));
                    }
                    else
                    {
                        // The favorite item's caption follows the row's current Favorite value.
                        // Both captions call the same toggleFavorite handler.
                        object oFav = view.GetRowCellValue(e.HitInfo.RowHandle, view.Columns["Favorite"]);
                        if (oFav != null)
                        {

                            if (oFav.ToString().ToBool())
                            {
                                list.Add(new DXMenuItem("Remove Favorite", toggleFavorite));
                            }
                            else
                            {
                                list.Add(new DXMenuItem("Add To Favorite", toggleFavorite));
                            }
                        }
                    }
                }

                // Increase font
                if (gridView1.Appearance.Row.FontSizeDelta < 15)
                {
                    // Font steps stay within a row delta of 0 to 15, and each step adds 3.
                    // Starting from 0 the row delta goes 0, 3, 6, 9, 12, 15; at 15 Increase is no
                    // longer offered and only Decrease remains.
                    item = new DXMenuItem("Increase Fonts", increaseFonts);
                    item.BeginGroup = true;
                    list.Add(item);
                }

                // Decrease font
                if (gridView1.Appearance.Row.FontSizeDelta > 0)
                {
                    item = new DXMenuItem("Decrease Fonts", decreaseFonts);
                    // When the Increase item is hidden, Decrease becomes the first font item and
                    // so starts the group separator itself.
                    if (gridView1.Appearance.Row.FontSizeDelta >= 15)
                        item.BeginGroup = true;
                    list.Add(item);
                }

                // Export is always offered and always starts a new group, so it is separated from
                // the font items.
                item = new DXMenuItem("Export", exportOnlineList);
                item.BeginGroup = true;
                list.Add(item);

                foreach (DXMenuItem i in list)
                {
                    e.Menu.Items.Add(i);
                }
            }
        }

        /// <summary>
        /// The using block disposes the dialog once the export finishes or is cancelled.
        /// </summary>
        private void exportOnlineList(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                // The dialog opens in the user's documents folder.
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                // Two filter entries; the file name the user confirms, not the filter index,
                // decides the export format below.
                dialog.Filter = "CSV (*.csv)|*.csv|HTML (*.html)|*.html";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The extension check is case-sensitive, so anything not ending in lowercase
                    // ".csv" is written as HTML.
                    if (dialog.FileName.EndsWith(".csv"))
                    {
                        gridControl1.ExportToCsv(dialog.FileName);
                    }
                    else
                        gridControl1.ExportToHtml(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// The database holds no undo, so this handler asks for confirmation and shows the station
        /// name in the question before deleting.
        /// </summary>
        private void removeSelectedRow(object sender, EventArgs e)
        {
            if (gridView1.SelectedRowsCount > 0)
            {
                // Only the first selected row is acted on.
                int i = gridView1.GetSelectedRows()[0];
                // Group rows have negative handles and are skipped, so only a data row can be
                // removed.
                if (i >= 0)
                {
                    int rowId = (gridView1.GetRowCellValue(i, gridView1.Columns["OrbId"]).ToString()).ToInt();
                    // The id is checked again here even though the menu offers Remove only for
                    // negative ids, so calling this handler directly cannot delete an online
                    // entry.
                    if (rowId < 0)
                    {
                        string name = (gridView1.GetRowCellValue(i, gridView1.Columns["ServerName"]).ToString());
                        if (XtraMessageBox.Show(this, "Are you sure you want to remove " + name + " from the remote list?", "Confirm Removal", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            // Removal happens in the local database only; the grid shows the
                            // change only once its data source is reloaded.
                            rDB.RemoveRemote(rowId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the first selected row is used, the same one the context menu focused and selected
        /// before showing.
        /// </summary>
        private void toggleFavorite(object sender, EventArgs e)
        {
            if (gridView1.SelectedRowsCount > 0)
            {
                int i = gridView1.GetSelectedRows()[0];
                if (i >= 0)
                {
                    int rowId = (gridView1.GetRowCellValue(i, gridView1.Columns["OrbId"]).ToString()).ToInt();
                    // Zero and negative ids are ignored, so hand-added entries can never be
                    // favourited.
                    if (rowId > 0)
                        rDB.ToggleFavorite(rowId);
                }
            }
        }

        private void increaseFonts(object sender, EventArgs e)
        {
            // Batches the appearance changes so the grid repaints once instead of after each
            // increment.
            gridView1.BeginUpdate();
            // Example of one step from the layout HideColumns sets up: the row delta goes from 0
            // to 3, ordinary cells go from 1 to 3, and ServerName cells go from 2 to 4.
            if (gridView1.Appearance.Row.FontSizeDelta < 15)
            {
                // Rows grow by 3 and each column's cells by 2 per step; Decrease undoes exactly
                // the same amounts, so the two must stay matched or repeated clicks drift.
                gridView1.Appearance.Row.FontSizeDelta += 1;
                gridView1.Appearance.Row.FontSizeDelta += 1;
                gridView1.Appearance.Row.FontSizeDelta += 1;

                // Iterates over a snapshot of the column collection.
                foreach (var v in gridView1.Columns.ToArray())
                {
                    v.AppearanceCell.FontSizeDelta += 1;
                    v.AppearanceCell.FontSizeDelta += 1;
                }
            }
            // LayoutChanged after EndUpdate makes row heights recalculate, which matters because
            // RowAutoHeight is on.
            gridView1.EndUpdate();
            gridView1.LayoutChanged();
        }

        /// <summary>
        /// The guard on the row delta stops the menu from taking it below 0. Column deltas move by
        /// 2 only when the row delta moves, so they return to their HideColumns values after a
        /// matched number of steps.
        /// </summary>
        private void decreaseFonts(object sender, EventArgs e)
        {
            gridView1.BeginUpdate();
            if (gridView1.Appearance.Row.FontSizeDelta > 0)
            {
                gridView1.Appearance.Row.FontSizeDelta -= 1;
                gridView1.Appearance.Row.FontSizeDelta -= 1;
                gridView1.Appearance.Row.FontSizeDelta -= 1;

                foreach (var v in gridView1.Columns.ToArray())
                {
                    v.AppearanceCell.FontSizeDelta -= 1;
                    v.AppearanceCell.FontSizeDelta -= 1;
                }
            }
            gridView1.EndUpdate();
            gridView1.LayoutChanged();
        }

        /// <summary>
        /// Counts come from a freshly read database table through DataTable.Compute, not from the
        /// grid rows. They therefore ignore the active grid filter and the search text.
        /// </summary>
        private void refreshStats(string selected = null)
        {
            // Calling without an argument, as the sync does, keeps the bold highlight on the last
            // chosen filter.
            if (selected != null)
                _lastSelectedFilter = selected;

            // If the database returns no table, all five captions keep their previous text.
            DataTable dt = rDB.GetRemotes();
            if (dt != null)
            {
                object o;
                string str_stat;
                // The counts use a 600-second, 10-minute window, not the one-day window of the
                // grid filter, so a count can be smaller than the number of rows shown. The
                // seconds value is turned into text for the expression, so its format must stay
                // parsable by DataTable.Compute.
                o = dt.Compute("Count(LastOnline)", "LastOnline > " + (DateTime.Now.TotalSeconds(0) - 600.0).ToString(System.Globalization.CultureInfo.InvariantCulture));
                str_stat = "Online: " + o.ToString();
                // The caption of the active filter is bolded; this relies on AllowHtmlText being
                // enabled on each status item.
                if (_lastSelectedFilter == "Online")
                    str_stat = "<b>" + str_stat + "</b>";
                barStaticItemOnline.Caption = str_stat;

                // A club station counts here only if it is also within the ten-minute window;
                // Clubs and Non-Clubs together add up to the Online count only when no ClubMode
                // values are empty.
                o = dt.Compute("Count(ClubMode)", "ClubMode = 1 AND LastOnline > " + (DateTime.Now.TotalSeconds(0) - 600.0).ToString(System.Globalization.CultureInfo.InvariantCulture));
                str_stat = "Clubs: " + o.ToString();
                if (_lastSelectedFilter == "Clubs")
                    str_stat = "<b>" + str_stat + "</b>";
                barStaticItemClubs.Caption = str_stat;

                o = dt.Compute("Count(ClubMode)", "ClubMode = 0 AND LastOnline > " + (DateTime.Now.TotalSeconds(0) - 600.0).ToString(System.Globalization.CultureInfo.InvariantCulture));
                str_stat = "Non-Clubs: " + o.ToString();
                if (_lastSelectedFilter == "Non-Clubs")
                    str_stat = "<b>" + str_stat + "</b>";
                barStaticItemNonClubs.Caption = str_stat;

                // RX means CanTransmit = 0, the same value ShowTX(false) filters on.
                o = dt.Compute("Count(CanTransmit)", "CanTransmit = 0 AND LastOnline > " + (DateTime.Now.TotalSeconds(0) - 600.0).ToString(System.Globalization.CultureInfo.InvariantCulture));
                str_stat = "RX: " + o.ToString();
                if (_lastSelectedFilter == "RX")
                    str_stat = "<b>" + str_stat + "</b>";
                barStaticItemRX.Caption = str_stat;

                o = dt.Compute("Count(CanTransmit)", "CanTransmit = 1 AND LastOnline > " + (DateTime.Now.TotalSeconds(0) - 600.0).ToString(System.Globalization.CultureInfo.InvariantCulture));
                str_stat = "TX: " + o.ToString();
                if (_lastSelectedFilter == "TX")
                    str_stat = "<b>" + str_stat + "</b>";
                barStaticItemTX.Caption = str_stat;

                // AcceptChanges only touches this freshly fetched table, not the grid's data
                // source.
                dt.AcceptChanges();
            }
        }

        
        /// <summary>
        /// Public so callers outside this control can force a sync. The object parameter exists
        /// only to fit the timer callback, and callers on the UI thread pass nothing.
        /// </summary>
        public void BeginGetOnlineList(object p = null)
        {
            // A call made while a download is already running returns at once and gives the user
            // no message.
            if (!_busyGetOnlineList)
            {
                _busyGetOnlineList = true;
                // The busy flag is set before queuing, so a timer tick or Sync click that arrives
                // while a download is running is dropped rather than queued behind it.
                ThreadPool.QueueUserWorkItem((oo) =>
                {
                    // The worker runs on a pool thread; Invoke on a disposed control or one
                    // without a handle would throw, so each Invoke is preceded by this check and
                    // the work is abandoned instead.
                    if (IsDisposed || Disposing || !IsHandleCreated)
                        return;

                    // Invoke blocks the worker until the UI is updated, so the Sync button is
                    // already disabled before the network fetch begins.
                    Invoke(new Action(() => 
                    {
                        barButtonItemSync.Enabled = false;
                        barStaticItem1.Visibility = BarItemVisibility.Always;
                        barStaticItem1.Caption = "<b>Downloading...</b>"; 
                    }));

                    // The download and XML parse run here on the pool thread, so a slow server
                    // does not freeze the UI.
                    var dt = DownloadOnlineXml();
                    if(dt != null)
                    {
                        dt.TableName = "remotes";
                        // Update
                        if (IsDisposed || Disposing || !IsHandleCreated)
                            return;

                        // All grid and database updates run on the UI thread inside one
                        // BeginUpdate/EndUpdate pair, so the grid repaints once after the sync
                        // instead of per changed row.
                        Invoke(new Action(() =>
                        {
                            gridControl1.BeginUpdate();

                            // LastSync is the reference time for the grey "stale" row style; it is
                            // set before the sync so rows are judged against this download's time.
                            if (_onlineFormatter != null)
                                _onlineFormatter.LastSync = DateTime.Now;

                            Exception ex;
                            // On failure the caption reports the error. A message box is shown
                            // only when an exception was handed back, because the out value can be
                            // null.
                            if (!rDB.SyncFromXmlDataTable(dt, out ex))
                            {
                                barStaticItem1.Caption = "<b>Error in SyncFromXmlDataTable</b>";
                                if(ex != null)
                                    XtraMessageBox.Show(this, ex.Message, "SyncFromXmlDataTable Error");
                            }
                            else
                            {
                                // Shows the local time of the successful sync in short time
                                // format.
                                barStaticItem1.Caption = "<b>Synchronized @ " + DateTime.Now.ToShortTimeString() + "</b>";

                                // Refresh statistics
                                refreshStats();
                            }

                            // EndUpdate is reached on both the success and failure branches, so it
                            // always pairs with the BeginUpdate above.
                            gridControl1.EndUpdate();
                            // The button is re-enabled whatever the sync result, so the user can
                            // retry.
                            barButtonItemSync.Enabled = true;
                            RemoteListUpdated?.Invoke(this, EventArgs.Empty);
                        }));
                    }
                    // Failed to download
                    else
                    {
                        if (IsDisposed || Disposing || !IsHandleCreated)
                            return;

                        Invoke(new Action(() =>
                        {
                            // The message is made visible here as well, in case the Downloading
                            // caption was never shown.
                            barStaticItem1.Visibility = BarItemVisibility.Always;
                            barStaticItem1.Caption = "<b>Error downloading list from RalsaRex.com</b>";
                            barButtonItemSync.Enabled = true;
                        }));
                    }

                    // Restarting the timer here measures the next poll from the end of this
                    // download, so a manual sync pushes the next automatic one a full period away.
                    // An early return above skips this line and also leaves the busy flag set, so
                    // no later call starts a download.
                    timerPollOnlineList.Change(timerPollOnlineListPeriod, timerPollOnlineListPeriod);
                    // Cleared only after the timer is re-armed, so a tick cannot start a second
                    // download between those two steps.
                    _busyGetOnlineList = false;
                });
            }
        }

        /// <summary>
        /// Also run by the Default Sorting button. ClearAndAddRange replaces any sort the user
        /// picked by clicking headers.
        /// </summary>
        private void SetDefaultSorting()
        {
            // Favorites come first, then the most recently seen; OrbId is the last key so the
            // order is stable between refreshes.
            gridView1.SortInfo.ClearAndAddRange(new GridColumnSortInfo[] { 
                new GridColumnSortInfo(gridView1.Columns["Favorite"], DevExpress.Data.ColumnSortOrder.Descending),
                new GridColumnSortInfo(gridView1.Columns["LastOnline"], DevExpress.Data.ColumnSortOrder.Descending),
                new GridColumnSortInfo(gridView1.Columns["Country"], DevExpress.Data.ColumnSortOrder.Descending),
                new GridColumnSortInfo(gridView1.Columns["State"], DevExpress.Data.ColumnSortOrder.Ascending),
                new GridColumnSortInfo(gridView1.Columns["City"], DevExpress.Data.ColumnSortOrder.Ascending),
                new GridColumnSortInfo(gridView1.Columns["OrbId"], DevExpress.Data.ColumnSortOrder.Ascending)
            });
        }

        /// <summary>
        /// Called for every painted row, so it does only cheap cell reads and comparisons.
        /// </summary>
        private void gridView1_RowStyle(object sender, RowStyleEventArgs e)
        {
            GridView view = sender as GridView;
            // Negative handles are group rows; they keep the grid's own style.
            if (e.RowHandle >= 0)
            {
                // Online color
                long lastOnline = Convert.ToInt64(view.GetRowCellValue(e.RowHandle, view.Columns["LastOnline"]));
                // A zero LastOnline means the station was never seen, so it keeps the normal
                // style; rows also stay unstyled until HideColumns has created the formatter.
                if (lastOnline > 0 && _onlineFormatter != null)
                {
                    // LastOnline is treated as whole seconds counted from DateTime's zero point,
                    // so multiplying by ticks per second rebuilds the DateTime. For example
                    // 63,800,000,000 seconds becomes 638,000,000,000,000,000 ticks.
                    DateTime lastOnlineTime = new DateTime(lastOnline * TimeSpan.TicksPerSecond);
                    // A row is greyed when the station was last seen more than 10 minutes before
                    // the last sync, the same 600-second window used by the status bar counts.
                    if ((_onlineFormatter.LastSync - lastOnlineTime).TotalMinutes > 10)
                    {
                        // HighPriority makes these colors win over the odd-row appearance enabled
                        // in the constructor.
                        e.HighPriority = true;
                        e.Appearance.BorderColor = System.Drawing.Color.DarkGray;
                        e.Appearance.ForeColor = System.Drawing.Color.Black;
                        e.Appearance.BackColor = System.Drawing.Color.Gainsboro;
                        e.Appearance.BackColor2 = System.Drawing.Color.Gainsboro;
                    }
                }

                // Focus styling comes after the stale styling so it overrides it; with the grid's
                // own focused-row appearance turned off, this is the only focus highlight.
                if (e.RowHandle == gridView1.FocusedRowHandle)
                {
                    e.HighPriority = true;
                    e.Appearance.ForeColor = System.Drawing.Color.Black;
                    e.Appearance.BackColor = System.Drawing.Color.PaleGoldenrod;
                    e.Appearance.BackColor2 = System.Drawing.Color.PaleGoldenrod;

                }
            }
        }

        /// <summary>
        /// Public and safe to call again, but each call resets every column's font deltas to the
        /// base values. Any Increase Fonts steps already applied to the cells are lost.
        /// </summary>
        public void HideColumns()
        {
            // Every column starts hidden and small; only the columns named below are shown again.
            // Matching uses EndsWith on the column name, so any column whose name ends in one of
            // these words is affected too.
            foreach (var v in gridView1.Columns.ToArray())
            {
                v.Visible = false;
                // The header font is one step smaller and the cells one step larger; the
                // ServerName cells are raised to 2 below.
                v.AppearanceHeader.FontSizeDelta = -1;
                v.AppearanceCell.FontSizeDelta = 1;

                // LastOnline stays hidden, but it still gets the formatter, which the RowStyle
                // handler depends on.
                if (v.Name.EndsWith("LastOnline"))
                {
                    v.Caption = "Online";
                    // One formatter is shared, and the RowStyle handler reads its LastSync, so it
                    // must be created before the first sync.
                    if (_onlineFormatter == null)
                        _onlineFormatter = new LastOnlineColumnFormatter();
                    v.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Custom;
                    v.DisplayFormat.Format = _onlineFormatter;
                }

                // OrbId is shown so users can tell hand-added entries, which have negative ids,
                // from listed ones.
                if (v.Name.EndsWith("OrbId"))
                {
                    v.Visible = true;
                    v.MinWidth = 50;
                }

                if (v.Name.EndsWith("ServerName"))
                {
                    v.Visible = true;
                    v.MinWidth = 120;
                    v.Caption = "Remote Station";
                    // ServerName cells start at delta 2 instead of 1. BestFit then sizes the
                    // column to that larger text, with 120 as the floor.
                    v.AppearanceCell.FontSizeDelta = 2;
                    v.BestFit();
                }

                if (v.Name.EndsWith("RadioName"))
                {
                    v.Visible = true;
                    v.MinWidth = 76;
                    v.Caption = "Radio";
                }

                // Message is captioned but left hidden.
                if (v.Name.EndsWith("Message"))
                {
                    v.Caption = "Info";
                }

                if (v.Name.EndsWith("Country"))
                {
                    v.Visible = true;
                    v.MinWidth = 80;
                }

                if (v.Name.EndsWith("State"))
                {
                    v.Visible = true;
                    v.MinWidth = 60;
                }

                if (v.Name.EndsWith("City"))
                {
                    v.Visible = true;
                    v.MinWidth = 60;
                }
            }
        }

        /// <summary>
        /// In WinForms, Keys.Enter and Keys.Return have the same value, so either test matches the
        /// same key.
        /// </summary>
        private void GridView1_KeyDown(object sender, KeyEventArgs e)
        {
            // The keypress is swallowed even when no row is focused, so Enter never reaches the
            // grid's default handling.
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
            {            
                int rowHandle = gridView1.FocusedRowHandle;
                // InvalidRowHandle means no row is focused, and then nothing opens.
                if (rowHandle != GridControl.InvalidRowHandle)
                {
                    // A null Version marks a row that is not a station, such as a group or filter
                    // row, so nothing opens.
                    var value = gridView1.GetRowCellValue(rowHandle, "Version");
                    if (value != null)
                    {
                        // GetSelectedRemote reads the same cells again and builds the connection
                        // from the grid row, not from the database.
                        RemoteConnection connection = GetSelectedRemote(rowHandle);
                        // The connection object is passed as the event sender, not this control.
                        if (connection != null)
                            RemoteClicked?.Invoke(connection, EventArgs.Empty);
                    }
                }
                e.SuppressKeyPress = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Clicks above 1 marks a double-click. Any left double-click is consumed, even on a group
        /// row.
        /// </summary>
        private void gridView1_RowClick(object sender, RowClickEventArgs e)
        {
            if (e.Clicks > 1 && e.Button == MouseButtons.Left)
            {
                // Only a left double-click opens a station; the DataRowView test skips group rows.
                if (gridView1.GetRow(e.RowHandle) is DataRowView && gridView1.GetRowCellValue(e.RowHandle, "Version") != null)
                {
                    RemoteConnection conn = GetSelectedRemote(e.RowHandle);
                    if (conn != null)
                        RemoteClicked?.Invoke(conn, EventArgs.Empty);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Searches the database table, not the grid, so rows hidden by the active filter can still
        /// be found. A numeric input matches OrbId exactly; any other text matches within
        /// ServerName, so "flex" finds "Testing Flex-5000". Returns null when nothing matches.
        /// </summary>
        public RemoteConnection FindRemote(string orbId_or_Name)
        {
            DataTable dt = rDB.GetRemotes();
            if (orbId_or_Name.IsNumeric())
            {
                // The numeric input is re-formatted through ToInt, so values like "007" match
                // OrbId 7. Only the first match is returned.
                foreach (DataRow dr in dt.Select("OrbId = '" + orbId_or_Name.ToInt().ToString() + "'"))
                {
                    RemoteConnection rc = new RemoteConnection();
                    rc.OrbId = dr["OrbId"].ToString();
                    rc.Type = ConnectionManager.ServerType.V10_Opus;
                    rc.Domain = dr["Domain"].ToString();
                    rc.Port = dr["Port"].ToString().ToInt();
                    rc.RemoteName = dr["ServerName"].ToString();
                    rc.VoipPort = dr["VoipPort"].ToString().ToInt();
                    rc.Type = ConnectionManager.ServerType.V10_Opus;
                    // Any VoipPort above zero switches the type to V7_Speex; otherwise V10_Opus is
                    // kept. The same rule appears in GetSelectedRemote and FindRemote and must
                    // stay the same in both.
                    if (rc.VoipPort > 0)
                        rc.Type = ConnectionManager.ServerType.V7_Speex;
                    return rc;
                }
            }
            else
            {
                // CaseSensitive is set on this freshly fetched table only, so it affects this LIKE
                // search and nothing else.
                dt.CaseSensitive = false;
                // Single quotes are stripped so the name cannot break the filter expression; the
                // match is a case-insensitive substring, and the first hit wins.
                foreach (DataRow dr in dt.Select("ServerName LIKE '%" + orbId_or_Name.Replace("'", "") + "%'"))
                {
                    RemoteConnection rc = new RemoteConnection();
                    rc.OrbId = dr["OrbId"].ToString();
                    rc.Type = ConnectionManager.ServerType.V10_Opus;
                    rc.Domain = dr["Domain"].ToString();
                    rc.Port = dr["Port"].ToString().ToInt();
                    rc.RemoteName = dr["ServerName"].ToString();
                    rc.VoipPort = dr["VoipPort"].ToString().ToInt();
                    rc.Type = ConnectionManager.ServerType.V10_Opus;
                    if (rc.VoipPort > 0)
                        rc.Type = ConnectionManager.ServerType.V7_Speex;
                    return rc;
                }
            }
            // The trace records the input exactly as given, before any reformatting or quote
            // stripping.
            RalsaRex.Controls.DebugControl.Trace("RemoteNotFound", orbId_or_Name);
            return null;
        }

        /// <summary>
        /// Builds the connection from grid cells of the given handle, using the same field mapping
        /// and the same VoipPort-based type choice as FindRemote.
        /// </summary>
        private RemoteConnection GetSelectedRemote(int rowHandle)
        {
            // A null Version means the row is not a station, so null is returned.
            if(gridView1.GetRowCellValue(rowHandle, "Version") != null)
            {
                RemoteConnection conn = new RemoteConnection();
                conn.OrbId = gridView1.GetRowCellValue(rowHandle, "OrbId").ToString();
                conn.Type = ConnectionManager.ServerType.V10_Opus;
                conn.Domain = gridView1.GetRowCellValue(rowHandle, "Domain").ToString();
                conn.Port = gridView1.GetRowCellValue(rowHandle, "Port").ToString().ToInt();
                conn.RemoteName = gridView1.GetRowCellValue(rowHandle, "ServerName").ToString();
                conn.VoipPort = gridView1.GetRowCellValue(rowHandle, "VoipPort").ToString().ToInt();
                conn.Type = ConnectionManager.ServerType.V10_Opus;
                if (conn.VoipPort > 0)
                    conn.Type = ConnectionManager.ServerType.V7_Speex;
                return conn;
            }

            return null;
        }

        /// <summary>
        /// Uses the first selected row. Returns null when nothing is selected or when that row has
        /// no Version.
        /// </summary>
        public RemoteConnection SelectedRemote
        {
            get
            {
                int[] rowHandles = gridView1.GetSelectedRows();
                if (rowHandles.Length > 0)
                    return GetSelectedRemote(rowHandles[0]);
                return null;
            }
        }

        /// <summary>
        /// Reads "online.xml" from the working directory. Only the first table of the parsed data
        /// set is returned.
        /// </summary>
        private DataTable GetDataFromXML()
        {
            DataSet ds = new DataSet();

            // A missing file skips straight to the fallback; a parse error is swallowed by the
            // catch and also reaches the fallback.
            if (System.IO.File.Exists("online.xml"))
            {
                try
                {
                    ds.ReadXml("online.xml");
                    return ds.Tables[0];
                }
                catch (Exception)
                {
                    // Fall back to the default list
                }
            }
            // When no local file exists, or it fails to parse, the embedded one-station list is
            // used, so this method always returns a table.
            System.IO.StringReader sr = new System.IO.StringReader(defaultList);
            // The embedded list is parsed from memory through a StringReader, so no file is
            // needed.
            ds.ReadXml(sr);
            return ds.Tables[0];
        }

        /// <summary>
        /// Saves the feed to the user data folder and parses it back. Returns null when the
        /// download fails, when the file cannot be read, or when the parse yields no tables.
        /// </summary>
        private DataTable DownloadOnlineXml()
        {
            // The download target is inside the user data folder, while GetDataFromXML reads
            // "online.xml" relative to the working directory.
            string path = Utils.GetUserDataPath() + System.IO.Path.DirectorySeparatorChar + "online.xml";

            // Full Xml
            if (Tools.DownloadUrl("https://online.ralsarex.com/xmlfeed.php", path, 20000))
            {
                // A new DataSet is used for each download, so no rows from an earlier sync are
                // carried over.
                DataSet ds = new DataSet();
                try
                {
                    ds.ReadXml(path);
                }
                catch
                {
                    // File in use issue?
                    return null;
                }

                if (ds.Tables.Count > 0)
                    return ds.Tables[0];
            }
            return null;
        }

        /// <summary>
        /// Sync button handler. It goes through the same busy guard as the timer, so clicking
        /// during a download does nothing.
        /// </summary>
        private void barButtonItem1_ItemClick(object sender, ItemClickEventArgs e)
        {
            BeginGetOnlineList();
        }

        private void barButtonItem3_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The popup control is disposed when this handler returns, including when a Retry has
            // been scheduled.
            using (RCForbClient.AddRemotePopupControl ctl = new AddRemotePopupControl())
            {
                // Cancel closes the dialog without any checks. After OK, the name is checked
                // first, then the domain, then whether the station is a duplicate.
                if (XtraDialog.Show(ctl, "Add Remote", MessageBoxButtons.OKCancel) == DialogResult.OK)
                {
                    if (ctl.RemoteName.IsEmpty(false))
                    {
                        if (XtraMessageBox.Show(this, "The remote name can not be empty.", "Missing Data", MessageBoxButtons.RetryCancel) == DialogResult.Retry)
                        {
                            // Retry reopens the dialog later through BeginInvoke, after this one
                            // has been disposed, and the entered values are not kept.
                            BeginInvoke(new Action(() => barButtonItem3_ItemClick(sender, e)));
                        }
                    }
                    else if (ctl.DomainOrIP.IsEmpty(false))
                    {
                        if (XtraMessageBox.Show(this, "The remote domain/ip can not be empty.", "Missing Data", MessageBoxButtons.RetryCancel) == DialogResult.Retry)
                        {
                            BeginInvoke(new Action(() => barButtonItem3_ItemClick(sender, e)));
                        }
                    }
                    else if (!rDB.RemoteExists(ctl.DomainOrIP, ctl.RadioPort, ctl.VoipPort))
                    {
                        // New hand-added entries are stored with a fixed version string; a
                        // non-null Version is what lets rows open a connection.
                        rDB.AddRemote(ctl.RemoteName, ctl.DomainOrIP, ctl.RadioPort, ctl.VoipPort, ctl.Grid,"0.7.0000");
                    }
                    else
                    {
                        // Duplicates are judged by domain, radio port and voip port together, not
                        // by name.
                        if (XtraMessageBox.Show(this, "A remote with details " + ctl.DomainOrIP + ":" + ctl.RadioPort.ToString() + (ctl.VoipPort > 0 ? ctl.VoipPort.ToString() : "") + " already exists.", "Remote Exists", MessageBoxButtons.RetryCancel) == DialogResult.Retry)
                        {
                            BeginInvoke(new Action(() => barButtonItem3_ItemClick(sender, e)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores the default sort order; the active filter is left unchanged.
        /// </summary>
        private void barButtonItem4_ItemClick(object sender, ItemClickEventArgs e)
        {
            SetDefaultSorting();
        }

        /// <summary>
        /// Every status item follows the same pattern: set the grid filter, then pass refreshStats
        /// the key for its own caption so that caption is bolded.
        /// </summary>
        private void barStaticItemNonClubs_ItemClick(object sender, ItemClickEventArgs e)
        {
            ShowClubs(false);
            refreshStats("Non-Clubs");
        }

        /// <summary>
        /// Clubs view: shows club stations seen within a day, plus all favorites.
        /// </summary>
        private void barStaticItemClubs_ItemClick(object sender, ItemClickEventArgs e)
        {
            ShowClubs(true);
            refreshStats("Clubs");
        }

        /// <summary>
        /// TX view: shows stations with CanTransmit = 1.
        /// </summary>
        private void barStaticItemTX_ItemClick(object sender, ItemClickEventArgs e)
        {
            ShowTX(true);
            refreshStats("TX");
        }

        /// <summary>
        /// RX view: shows stations with CanTransmit = 0.
        /// </summary>
        private void barStaticItemRX_ItemClick(object sender, ItemClickEventArgs e)
        {
            ShowTX(false);
            refreshStats("RX");
        }

        /// <summary>
        /// Online view: returns to the load-time filter, which has no club or TX test.
        /// </summary>
        private void barStaticItemOnline_ItemClick(object sender, ItemClickEventArgs e)
        {
            DefaultFilter();
            refreshStats("Online");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
                // The timer is disposed only when components exist, and its callback may still be
                // running on a pool thread; the disposed checks in BeginGetOnlineList cover that
                // case.
                this.timerPollOnlineList?.Dispose();
            }
            // The base class is disposed on every path, including when components is null.
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.barManager1 = new DevExpress.XtraBars.BarManager(this.components);
            this.bar1 = new DevExpress.XtraBars.Bar();
            this.barEditItem1 = new DevExpress.XtraBars.BarEditItem();
            this.repositoryItemSearchControl1 = new DevExpress.XtraEditors.Repository.RepositoryItemSearchControl();
            this.barButtonItemAdd = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItemSync = new DevExpress.XtraBars.BarButtonItem();
            this.bar3 = new DevExpress.XtraBars.Bar();
            this.barStaticItemOnline = new DevExpress.XtraBars.BarStaticItem();
            this.barStaticItemRX = new DevExpress.XtraBars.BarStaticItem();
            this.barStaticItemTX = new DevExpress.XtraBars.BarStaticItem();
            this.barStaticItemClubs = new DevExpress.XtraBars.BarStaticItem();
            this.barStaticItemNonClubs = new DevExpress.XtraBars.BarStaticItem();
            this.barButtonItemDefaultSorting = new DevExpress.XtraBars.BarButtonItem();
            this.barStaticItem1 = new DevExpress.XtraBars.BarStaticItem();
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.barEditItem2 = new DevExpress.XtraBars.BarEditItem();
            this.repositoryItemSearchLookUpEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemSearchLookUpEdit();
            this.repositoryItemSearchLookUpEdit1View = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.barStaticItem3 = new DevExpress.XtraBars.BarStaticItem();
            this.barStaticItemRecords = new DevExpress.XtraBars.BarStaticItem();
            this.repositoryItemRadioGroup1 = new DevExpress.XtraEditors.Repository.RepositoryItemRadioGroup();
            this.repositoryItemPopupContainerEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit();
            this.repositoryItemPopupContainerEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit();
            this.repositoryItemHyperLinkEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemHyperLinkEdit();
            this.barButtonItem2 = new DevExpress.XtraBars.BarButtonItem();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemSearchControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemSearchLookUpEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemSearchLookUpEdit1View)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemRadioGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemPopupContainerEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemPopupContainerEdit2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemHyperLinkEdit1)).BeginInit();
            this.SuspendLayout();
            // 
            // gridControl1
            // 
            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.Location = new System.Drawing.Point(0, 31);
            this.gridControl1.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(638, 227);
            this.gridControl1.TabIndex = 0;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsBehavior.Editable = false;
            this.gridView1.OptionsBehavior.ReadOnly = true;
            this.gridView1.OptionsFind.AllowFindPanel = false;
            this.gridView1.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridView1.OptionsSelection.EnableAppearanceFocusedRow = false;
            this.gridView1.OptionsView.RowAutoHeight = true;
            this.gridView1.OptionsView.ShowGroupPanel = false;
            // 
            // barManager1
            // 
            this.barManager1.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.bar1,
            this.bar3});
            this.barManager1.DockControls.Add(this.barDockControlTop);
            this.barManager1.DockControls.Add(this.barDockControlBottom);
            this.barManager1.DockControls.Add(this.barDockControlLeft);
            this.barManager1.DockControls.Add(this.barDockControlRight);
            this.barManager1.Form = this;
            this.barManager1.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.barEditItem1,
            this.barButtonItemSync,
            this.barEditItem2,
            this.barStaticItem1,
            this.barButtonItemAdd,
            this.barButtonItemDefaultSorting,
            this.barStaticItemOnline,
            this.barStaticItem3,
            this.barStaticItemClubs,
            this.barStaticItemNonClubs,
            this.barStaticItemTX,
            this.barStaticItemRecords,
            this.barStaticItemRX});
            this.barManager1.MaxItemId = 26;
            this.barManager1.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemSearchControl1,
            this.repositoryItemSearchLookUpEdit1,
            this.repositoryItemRadioGroup1,
            this.repositoryItemPopupContainerEdit1,
            this.repositoryItemPopupContainerEdit2,
            this.repositoryItemHyperLinkEdit1});
            this.barManager1.StatusBar = this.bar3;
            // 
            // bar1
            // 
            this.bar1.BarName = "Tools";
            this.bar1.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Top;
            this.bar1.DockCol = 0;
            this.bar1.DockRow = 0;
            this.bar1.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.bar1.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.barEditItem1),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemAdd),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemSync)});
            this.bar1.OptionsBar.DisableClose = true;
            this.bar1.OptionsBar.DrawBorder = false;
            this.bar1.OptionsBar.MultiLine = true;
            this.bar1.OptionsBar.UseWholeRow = true;
            this.bar1.Text = "Lobby Toolbar";
            // 
            // barEditItem1
            // 
            this.barEditItem1.Caption = "Search Remotes";
            this.barEditItem1.Edit = this.repositoryItemSearchControl1;
            this.barEditItem1.EditWidth = 150;
            this.barEditItem1.Id = 0;
            this.barEditItem1.Name = "barEditItem1";
            // 
            // repositoryItemSearchControl1
            // 
            this.repositoryItemSearchControl1.AutoHeight = false;
            this.repositoryItemSearchControl1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Repository.ClearButton(),
            new DevExpress.XtraEditors.Repository.SearchButton()});
            this.repositoryItemSearchControl1.Name = "repositoryItemSearchControl1";
            // 
            // barButtonItemAdd
            // 
            this.barButtonItemAdd.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Right;
            this.barButtonItemAdd.Caption = "Add Remote";
            this.barButtonItemAdd.Id = 14;
            this.barButtonItemAdd.ImageUri.Uri = "Add";
            this.barButtonItemAdd.Name = "barButtonItemAdd";
            this.barButtonItemAdd.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.barButtonItemAdd.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem3_ItemClick);
            // 
            // barButtonItemSync
            // 
            this.barButtonItemSync.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Right;
            this.barButtonItemSync.Caption = "Synchronize";
            this.barButtonItemSync.Id = 1;
            this.barButtonItemSync.ImageUri.Uri = "Refresh";
            this.barButtonItemSync.Name = "barButtonItemSync";
            this.barButtonItemSync.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.barButtonItemSync.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem1_ItemClick);
            // 
            // bar3
            // 
            this.bar3.BarName = "Status bar";
            this.bar3.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Bottom;
            this.bar3.DockCol = 0;
            this.bar3.DockRow = 0;
            this.bar3.DockStyle = DevExpress.XtraBars.BarDockStyle.Bottom;
            this.bar3.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.barStaticItemOnline),
            new DevExpress.XtraBars.LinkPersistInfo(this.barStaticItemRX),
            new DevExpress.XtraBars.LinkPersistInfo(this.barStaticItemTX),
            new DevExpress.XtraBars.LinkPersistInfo(this.barStaticItemClubs),
            new DevExpress.XtraBars.LinkPersistInfo(this.barStaticItemNonClubs),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemDefaultSorting),
            new DevExpress.XtraBars.LinkPersistInfo(this.barStaticItem1)});
            this.bar3.OptionsBar.AllowQuickCustomization = false;
            this.bar3.OptionsBar.DrawBorder = false;
            this.bar3.OptionsBar.DrawDragBorder = false;
            this.bar3.OptionsBar.Hidden = true;
            this.bar3.OptionsBar.UseWholeRow = true;
            this.bar3.Text = "Status bar";
            // 
            // barStaticItemOnline
            // 
            this.barStaticItemOnline.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Left;
            this.barStaticItemOnline.AllowHtmlText = DevExpress.Utils.DefaultBoolean.True;
            this.barStaticItemOnline.Caption = "Online";
            this.barStaticItemOnline.Id = 19;
            this.barStaticItemOnline.Name = "barStaticItemOnline";
            this.barStaticItemOnline.TextAlignment = System.Drawing.StringAlignment.Near;
            this.barStaticItemOnline.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barStaticItemOnline_ItemClick);
            // 
            // barStaticItemRX
            // 
            this.barStaticItemRX.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Left;
            this.barStaticItemRX.AllowHtmlText = DevExpress.Utils.DefaultBoolean.True;
            this.barStaticItemRX.Caption = "RX";
            this.barStaticItemRX.Id = 25;
            this.barStaticItemRX.Name = "barStaticItemRX";
            this.barStaticItemRX.TextAlignment = System.Drawing.StringAlignment.Near;
            this.barStaticItemRX.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barStaticItemRX_ItemClick);
            // 
            // barStaticItemTX
            // 
            this.barStaticItemTX.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Left;
            this.barStaticItemTX.AllowHtmlText = DevExpress.Utils.DefaultBoolean.True;
            this.barStaticItemTX.Caption = "TX";
            this.barStaticItemTX.Id = 23;
            this.barStaticItemTX.Name = "barStaticItemTX";
            this.barStaticItemTX.TextAlignment = System.Drawing.StringAlignment.Near;
            this.barStaticItemTX.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barStaticItemTX_ItemClick);
            // 
            // barStaticItemClubs
            // 
            this.barStaticItemClubs.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Left;
            this.barStaticItemClubs.AllowHtmlText = DevExpress.Utils.DefaultBoolean.True;
            this.barStaticItemClubs.Caption = "Clubs";
            this.barStaticItemClubs.Id = 21;
            this.barStaticItemClubs.Name = "barStaticItemClubs";
            this.barStaticItemClubs.TextAlignment = System.Drawing.StringAlignment.Near;
            this.barStaticItemClubs.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barStaticItemClubs_ItemClick);
            // 
            // barStaticItemNonClubs
            // 
            this.barStaticItemNonClubs.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Left;
            this.barStaticItemNonClubs.AllowHtmlText = DevExpress.Utils.DefaultBoolean.True;
            this.barStaticItemNonClubs.Caption = "Non-Clubs";
            this.barStaticItemNonClubs.Id = 22;
            this.barStaticItemNonClubs.Name = "barStaticItemNonClubs";
            this.barStaticItemNonClubs.TextAlignment = System.Drawing.StringAlignment.Near;
            this.barStaticItemNonClubs.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barStaticItemNonClubs_ItemClick);
            // 
            // barButtonItemDefaultSorting
            // 
            this.barButtonItemDefaultSorting.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Right;
            this.barButtonItemDefaultSorting.Caption = "Default Sorting";
            this.barButtonItemDefaultSorting.Id = 16;
            this.barButtonItemDefaultSorting.ImageUri.Uri = "ListNumbers";
            this.barButtonItemDefaultSorting.Name = "barButtonItemDefaultSorting";
            this.barButtonItemDefaultSorting.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.barButtonItemDefaultSorting.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem4_ItemClick);
            // 
            // barStaticItem1
            // 
            this.barStaticItem1.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Left;
            this.barStaticItem1.AllowHtmlText = DevExpress.Utils.DefaultBoolean.True;
            this.barStaticItem1.AutoSize = DevExpress.XtraBars.BarStaticItemSize.Spring;
            this.barStaticItem1.Caption = "Loading...";
            this.barStaticItem1.Id = 9;
            this.barStaticItem1.Name = "barStaticItem1";
            this.barStaticItem1.TextAlignment = System.Drawing.StringAlignment.Near;
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
            this.barDockControlTop.Size = new System.Drawing.Size(638, 31);
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControlBottom.Location = new System.Drawing.Point(0, 258);
            this.barDockControlBottom.Size = new System.Drawing.Size(638, 27);
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControlLeft.Location = new System.Drawing.Point(0, 31);
            this.barDockControlLeft.Size = new System.Drawing.Size(0, 227);
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControlRight.Location = new System.Drawing.Point(638, 31);
            this.barDockControlRight.Size = new System.Drawing.Size(0, 227);
            // 
            // barEditItem2
            // 
            this.barEditItem2.Caption = "barEditItem2";
            this.barEditItem2.Edit = this.repositoryItemSearchLookUpEdit1;
            this.barEditItem2.Id = 5;
            this.barEditItem2.Name = "barEditItem2";
            // 
            // repositoryItemSearchLookUpEdit1
            // 
            this.repositoryItemSearchLookUpEdit1.AutoHeight = false;
            this.repositoryItemSearchLookUpEdit1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryItemSearchLookUpEdit1.Name = "repositoryItemSearchLookUpEdit1";
            this.repositoryItemSearchLookUpEdit1.View = this.repositoryItemSearchLookUpEdit1View;
            // 
            // repositoryItemSearchLookUpEdit1View
            // 
            this.repositoryItemSearchLookUpEdit1View.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.repositoryItemSearchLookUpEdit1View.Name = "repositoryItemSearchLookUpEdit1View";
            this.repositoryItemSearchLookUpEdit1View.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.repositoryItemSearchLookUpEdit1View.OptionsView.ShowGroupPanel = false;
            // 
            // barStaticItem3
            // 
            this.barStaticItem3.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Right;
            this.barStaticItem3.Caption = "Offline";
            this.barStaticItem3.Id = 20;
            this.barStaticItem3.Name = "barStaticItem3";
            this.barStaticItem3.TextAlignment = System.Drawing.StringAlignment.Near;
            // 
            // barStaticItemRecords
            // 
            this.barStaticItemRecords.Caption = "Records";
            this.barStaticItemRecords.Id = 24;
            this.barStaticItemRecords.Name = "barStaticItemRecords";
            this.barStaticItemRecords.TextAlignment = System.Drawing.StringAlignment.Near;
            // 
            // repositoryItemRadioGroup1
            // 
            this.repositoryItemRadioGroup1.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem("Club", ""),
            new DevExpress.XtraEditors.Controls.RadioGroupItem("All", "")});
            this.repositoryItemRadioGroup1.Name = "repositoryItemRadioGroup1";
            // 
            // repositoryItemPopupContainerEdit1
            // 
            this.repositoryItemPopupContainerEdit1.AutoHeight = false;
            this.repositoryItemPopupContainerEdit1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryItemPopupContainerEdit1.Name = "repositoryItemPopupContainerEdit1";
            // 
            // repositoryItemPopupContainerEdit2
            // 
            this.repositoryItemPopupContainerEdit2.AutoHeight = false;
            this.repositoryItemPopupContainerEdit2.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryItemPopupContainerEdit2.Name = "repositoryItemPopupContainerEdit2";
            // 
            // repositoryItemHyperLinkEdit1
            // 
            this.repositoryItemHyperLinkEdit1.AutoHeight = false;
            this.repositoryItemHyperLinkEdit1.Name = "repositoryItemHyperLinkEdit1";
            // 
            // barButtonItem2
            // 
            this.barButtonItem2.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Right;
            this.barButtonItem2.Caption = "Favorites";
            this.barButtonItem2.Id = 6;
            this.barButtonItem2.Name = "barButtonItem2";
            // 
            // LobbyUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gridControl1);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.DoubleBuffered = true;
            this.Name = "LobbyUserControl";
            this.Size = new System.Drawing.Size(638, 285);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemSearchControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemSearchLookUpEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemSearchLookUpEdit1View)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemRadioGroup1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemPopupContainerEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemPopupContainerEdit2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemHyperLinkEdit1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.ComponentModel.IContainer components;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private DevExpress.XtraBars.BarManager barManager1;
        private DevExpress.XtraBars.Bar bar1;
        private DevExpress.XtraBars.Bar bar3;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.XtraBars.BarEditItem barEditItem1;
        private DevExpress.XtraEditors.Repository.RepositoryItemSearchControl repositoryItemSearchControl1;
        /// <summary>
        /// Disabled for the length of each download and re-enabled on both success and failure.
        /// </summary>
        private DevExpress.XtraBars.BarButtonItem barButtonItemSync;
        private DevExpress.XtraBars.BarEditItem barEditItem2;
        private DevExpress.XtraEditors.Repository.RepositoryItemSearchLookUpEdit repositoryItemSearchLookUpEdit1;
        private DevExpress.XtraGrid.Views.Grid.GridView repositoryItemSearchLookUpEdit1View;
        private DevExpress.XtraBars.BarButtonItem barButtonItem2;
        /// <summary>
        /// The general status message. HTML text is enabled so the bold tags in its captions
        /// render, and its Spring size makes it take the remaining width of the status bar.
        /// </summary>
        private DevExpress.XtraBars.BarStaticItem barStaticItem1;
        private DevExpress.XtraEditors.Repository.RepositoryItemRadioGroup repositoryItemRadioGroup1;
        private DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit repositoryItemPopupContainerEdit1;
        private DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit repositoryItemPopupContainerEdit2;
        private DevExpress.XtraBars.BarButtonItem barButtonItemAdd;
        private DevExpress.XtraBars.BarButtonItem barButtonItemDefaultSorting;
        private DevExpress.XtraBars.BarStaticItem barStaticItemStats;
        private DevExpress.XtraEditors.Repository.RepositoryItemHyperLinkEdit repositoryItemHyperLinkEdit1;
        /// <summary>
        /// This and the other count items show the captions refreshStats writes; clicking one
        /// switches the grid filter.
        /// </summary>
        private DevExpress.XtraBars.BarStaticItem barStaticItemOnline;
        private DevExpress.XtraBars.BarStaticItem barStaticItem3;
        private DevExpress.XtraBars.BarStaticItem barStaticItemClubs;
        private DevExpress.XtraBars.BarStaticItem barStaticItemNonClubs;
        private DevExpress.XtraBars.BarStaticItem barStaticItemTX;
        private DevExpress.XtraBars.BarStaticItem barStaticItemRecords;
        private DevExpress.XtraBars.BarStaticItem barStaticItemRX;

        /// <summary>
        /// Embedded fallback list that GetDataFromXML parses when no local file can be read. Each
        /// child element of Radio becomes a column of the resulting table, so the element names
        /// must match the fields the grid and the connection builders read.
        /// </summary>
        private static string defaultList = @"<?xml version=""1.0"" encoding=""UTF-8"" ?><RalsaRexList><Radio> <Random>2001086156</Random>  <Online>true</Online>  <OrbId>6392</OrbId> <Type>ORB</Type> <Version>0.7.5699.19925</Version>"
+ @"  <WebEnabled>http://beta.ralsarex.com/orb.html?id=6392</WebEnabled>  <ServerName>Testing Flex-5000</ServerName> <RadioName>Flex 5000</RadioName>  <City>Pittsburgh</City> <State>PA</State> <Country>United States</Country> <Location>Pittsburgh, PA, United States</Location>"
+ @" <Lon></Lon> <Lat></Lat> <Grid>FN00am</Grid>  <Message>Welcome to my testing setup. RX only for the time being .Frequencies from 1.8 to 30 Mhz.Receiver available to licensed amateur radio operators. "
+ @"To contol the receiver, please upload a copy of your license and ask to be added to the club. If this server is down, it could be for one of two reasons: 1) I am actually operating my radio or 2) I am working on the computer installing software, updates, etc.</Message>"
+ @"  <Security>member</Security> <CanListen>public</CanListen> <CanTransmit>0</CanTransmit> <ClubMode>1</ClubMode> <ReservedSlots>yes</ReservedSlots>  <Unicode>false</Unicode> <Domain>203.0.113.10</Domain> <Port>4525</Port>  <VoipEnabled>True</VoipEnabled>"
+ @" <VoipPort>4524</VoipPort>  <Proxy>0</Proxy> <ProxyHost>ipex.ralsarex.com</ProxyHost> <ProxyPort>4520</ProxyPort>  <AudioType>Disabled</AudioType> <AudioDomain>ypi.ralsarex.com</AudioDomain> <AudioPort>5119</AudioPort> <AudioAlias>ft857</AudioAlias> <AudioUrl></AudioUrl> <AudioMmsUrl></AudioMmsUrl>"
+ " <AudioSkype></AudioSkype> </Radio></RalsaRexList>";
    }
}
