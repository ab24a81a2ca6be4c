// Stand-in for the DevExpress UI suite: grid control and grid view over a DataGridView bound to a DataView
// (columns, sorting, filtering, find text, row style, row click, popup menu, export to CSV/HTML).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    public class GridControl : DataGridView
    {
        public const int InvalidRowHandle = int.MinValue;
        internal DataView View;

        public GridControl()
        {
            ReadOnly = true;
            AllowUserToAddRows = AllowUserToDeleteRows = AllowUserToResizeRows = false;
            RowHeadersVisible = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            BackgroundColor = SystemColors.Window;
            // Alternate rows are always tinted here, whatever OptionsView.EnableAppearanceOddRow
            // says. In DevExpress, odd-row appearance applies only when that option is on.
            AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(245, 245, 250);
        }

        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();
        public List<BaseView> ViewCollection { get; } = new List<BaseView>();
        public BaseView MainView { get; set; }

        // A table (or view of one) is shown through a DataView, which does the sorting and filtering.
        public new object DataSource
        {
            get => View?.Table;
            set
            {
                // Only a DataTable or a DataView is shown; any other source, such as a list,
                // leaves the grid empty, whereas DevExpress binds lists too. A DataView that is
                // set is also given back as its table rather than as the same object.
                var t = value as DataTable ?? (value as DataView)?.Table;
                View = t == null ? null : new DataView(t);
                (MainView as GridView)?.Bind(t);
                base.DataSource = View;
            }
        }

        public void BeginUpdate() => SuspendLayout();
        public void EndUpdate() => ResumeLayout();

        // Enter goes to the view's key handlers instead of moving to the next row.
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData != Keys.Enter || !(MainView is GridView v))
                return base.ProcessDialogKey(keyData);
            v.OnKeyDown(new KeyEventArgs(keyData));
            return true;
        }

        public void ExportToCsv(string file) => File.WriteAllLines(file, Export().Select(r => string.Join(",", r.Select(v => "\"" + v.Replace("\"", "\"\"") + "\""))));

        public void ExportToHtml(string file) => File.WriteAllText(file, "<html><body><table border=\"1\">\n" + string.Concat(Export().Select((r, i) =>
            "<tr>" + string.Concat(r.Select(v => (i == 0 ? "<th>" : "<td>") + WebUtility.HtmlEncode(v) + (i == 0 ? "</th>" : "</td>"))) + "</tr>\n")) + "</table></body></html>\n");

        // Visible columns and rows as shown, header first.
        IEnumerable<string[]> Export()
        {
            var cols = Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).ToArray();
            yield return cols.Select(c => c.HeaderText).ToArray();
            foreach (DataGridViewRow r in Rows)
                yield return cols.Select(c => Convert.ToString(r.Cells[c.Index].FormattedValue)).ToArray();
        }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public class BaseView : Component, ISupportInitialize
    {
        public string Name { get; set; }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class GridColumn
    {
        internal GridView View;
        bool visible = true;
        string caption;
        int width, minWidth;
        internal GridColumn(GridView view, string field) { View = view; FieldName = field; Name = "col" + field; caption = field; }
        public string Name { get; set; }
        internal readonly string FieldName;
        public string Caption { get => caption; set { caption = value; Apply(); } }
        public bool Visible { get => visible; set { visible = value; Apply(); } }
        public int Width { get => width; set { width = value; Apply(); } }
        public int MinWidth { get => minWidth; set { minWidth = value; Apply(); } }
        public AppearanceObject AppearanceCell { get; } = new AppearanceObject();
        public AppearanceObject AppearanceHeader { get; } = new AppearanceObject();
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public void BestFit() { var c = Column; if (c != null) View.GridControl.AutoResizeColumn(c.Index); }

        DataGridViewColumn Column => View.GridControl?.Columns[FieldName];

        internal void Apply()
        {
            var c = Column;
            if (c == null)
                return;
            c.HeaderText = caption;
            c.Visible = visible;
            c.MinimumWidth = Math.Max(2, minWidth);
            c.Width = Math.Max(width > 0 ? width : c.Width, c.MinimumWidth);
            c.DefaultCellStyle.Font = View.FontOf(AppearanceCell.FontSizeDelta);
            c.HeaderCell.Style.Font = View.FontOf(AppearanceHeader.FontSizeDelta - View.Appearance.Row.FontSizeDelta);
        }
    }

    public class GridColumnSortInfo
    {
        internal readonly GridColumn Column;
        internal readonly ColumnSortOrder SortOrder;
        public GridColumnSortInfo(GridColumn column, ColumnSortOrder order) { Column = column; SortOrder = order; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum DrawFocusRectStyle { None, CellFocus, RowFocus }

    public class GridViewAppearances
    {
        public AppearanceObject Row { get; } = new AppearanceObject();
    }

    /// <summary>
    /// Of these option classes only OptionsSelection.EnableAppearanceFocusedRow is read here, so
    /// the other fields change nothing. In DevExpress, by contrast, ShowGroupPanel shows the group
    /// panel and AllowFindPanel enables the find panel.
    /// </summary>
    public class OptionsViewInfo { public bool ShowGroupPanel, EnableAppearanceOddRow, RowAutoHeight; }
    public class OptionsBehaviorInfo { public bool Editable, ReadOnly; public DefaultBoolean AllowAddRows, AllowDeleteRows; }
    public class OptionsSelectionInfo { public bool EnableAppearanceFocusedCell, EnableAppearanceFocusedRow = true; }
    public class OptionsFindInfo { public bool AllowFindPanel; }

    public class GridColumnCollection : List<GridColumn>
    {
        public GridColumn this[string name] => this.FirstOrDefault(c => c.Name == name || c.FieldName == name);
    }

    public class GridColumnSortInfoCollection
    {
        internal GridView View;
        public void ClearAndAddRange(GridColumnSortInfo[] infos)
        {
            View.Sort = string.Join(", ", infos.Where(i => i.Column != null && i.SortOrder != ColumnSortOrder.None)
                .Select(i => "[" + i.Column.FieldName + "]" + (i.SortOrder == ColumnSortOrder.Descending ? " DESC" : " ASC")));
            View.ApplyView();
        }
    }

    public class GridHitInfo
    {
        public bool InRow { get; internal set; }
        public int RowHandle { get; internal set; }
    }

    public class PopupMenuShowingEventArgs : EventArgs
    {
        public GridHitInfo HitInfo { get; internal set; }
        public DXPopupMenu Menu { get; } = new DXPopupMenu();
    }

    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

    public class RowClickEventArgs : DXMouseEventArgs
    {
        public RowClickEventArgs(MouseEventArgs e, int row) : base(e) { RowHandle = row; }
        public int RowHandle { get; }
    }

    public delegate void RowClickEventHandler(object sender, RowClickEventArgs e);

    public class RowStyleEventArgs : EventArgs
    {
        public RowStyleEventArgs(int row) { RowHandle = row; }
        public int RowHandle { get; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public bool HighPriority { get; set; }
    }

    public delegate void RowStyleEventHandler(object sender, RowStyleEventArgs e);

    // Row handles are the grid's row indexes in the shown (sorted, filtered) order.
    public class GridView : BaseView
    {
        GridControl grid;
        CriteriaOperator filter;
        string findText = "";
        internal string Sort = "";
        readonly Dictionary<float, Font> fonts = new Dictionary<float, Font>();

        public GridView() { SortInfo = new GridColumnSortInfoCollection { View = this }; }

        public GridColumnCollection Columns { get; } = new GridColumnCollection();
        public GridColumnSortInfoCollection SortInfo { get; }
        public GridViewAppearances Appearance { get; } = new GridViewAppearances();
        public OptionsViewInfo OptionsView { get; } = new OptionsViewInfo();
        public OptionsBehaviorInfo OptionsBehavior { get; } = new OptionsBehaviorInfo();
        public OptionsSelectionInfo OptionsSelection { get; } = new OptionsSelectionInfo();
        public OptionsFindInfo OptionsFind { get; } = new OptionsFindInfo();
        public DrawFocusRectStyle FocusRectStyle { get; set; }
        public Padding UserCellPadding { get => grid.DefaultCellStyle.Padding; set { grid.DefaultCellStyle.Padding = value; FitRows(); } }

        public event PopupMenuShowingEventHandler PopupMenuShowing;
        public event RowClickEventHandler RowClick;
        public event RowStyleEventHandler RowStyle;
        public event KeyEventHandler KeyDown;

        public GridControl GridControl
        {
            get => grid;
            set
            {
                grid = value;
                grid.DataBindingComplete += (s, e) => LayoutChanged();
                grid.CellFormatting += Grid_CellFormatting;
                grid.CellMouseClick += (s, e) => Clicked(e, 1);
                grid.CellMouseDoubleClick += (s, e) => Clicked(e, 2);
                grid.KeyDown += (s, e) => OnKeyDown(e);
            }
        }

        internal void OnKeyDown(KeyEventArgs e) => KeyDown?.Invoke(this, e);

        internal void Bind(DataTable t)
        {
            Columns.Clear();
            // Columns are rebuilt from the table on every bind, dropping any set up before.
            // DevExpress creates columns automatically only when the collection is empty.
            if (t != null)
                Columns.AddRange(t.Columns.Cast<DataColumn>().Select(c => new GridColumn(this, c.ColumnName)));
            ApplyView();
        }

        internal void ApplyView()
        {
            var v = grid?.View;
            if (v == null)
                return;
            var parts = new List<string>();
            if (filter != null)
                parts.Add(filter.ToString());
            if (findText.Length > 0)
            {
                var like = findText.Replace("'", "''").Replace("[", "[[]").Replace("*", "[*]").Replace("%", "[%]");
                parts.Add("(" + string.Join(" OR ", v.Table.Columns.Cast<DataColumn>().Select(c => "CONVERT([" + c.ColumnName + "], 'System.String') LIKE '%" + like + "%'")) + ")");
            }
            v.RowFilter = string.Join(" AND ", parts);
            v.Sort = Sort;
        }

        internal void SetFindText(string text)
        {
            findText = text ?? "";
            ApplyView();
        }

        public CriteriaOperator ActiveFilterCriteria { get => filter; set { filter = value; ApplyView(); } }

        DataRowView RowView(int row) => row >= 0 && grid != null && row < grid.Rows.Count ? grid.Rows[row].DataBoundItem as DataRowView : null;
        public object GetRow(int row) => RowView(row);
        public object GetRowCellValue(int row, string field) => RowView(row)?[field];
        public object GetRowCellValue(int row, GridColumn column) => column == null ? null : GetRowCellValue(row, column.FieldName);

        public int FocusedRowHandle
        {
            get => grid?.CurrentCell?.RowIndex ?? GridControl.InvalidRowHandle;
            set
            {
                var c = value >= 0 && value < grid.Rows.Count ? grid.Rows[value].Cells.Cast<DataGridViewCell>().FirstOrDefault(x => x.Visible) : null;
                if (c != null)
                    grid.CurrentCell = c;
            }
        }

        public void SelectRow(int row) { if (row >= 0 && row < grid.Rows.Count) grid.Rows[row].Selected = true; }
        public int[] GetSelectedRows() => grid.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index).OrderBy(i => i).ToArray();
        public int SelectedRowsCount => grid.SelectedRows.Count;

        public void BeginUpdate() => grid?.SuspendLayout();
        public void EndUpdate() { grid?.ResumeLayout(); LayoutChanged(); }

        public void LayoutChanged()
        {
            if (grid == null)
                return;
            grid.DefaultCellStyle.Font = FontOf(0);
            foreach (var c in Columns)
                c.Apply();
            FitRows();
            grid.Invalidate();
        }

        // Rows as high as the largest cell font with the cell padding.
        void FitRows()
        {
            int h = grid.Columns.Cast<DataGridViewColumn>().Select(c => (c.DefaultCellStyle.Font ?? grid.DefaultCellStyle.Font ?? grid.Font).Height)
                .DefaultIfEmpty(grid.Font.Height).Max() + grid.DefaultCellStyle.Padding.Vertical + 8;
            grid.RowTemplate.Height = h;
            foreach (DataGridViewRow r in grid.Rows)
                r.Height = h;
        }

        internal Font FontOf(int delta)
        {
            var f = Appearance.Row.GetFont(Control.DefaultFont);
            float size = f.Size + delta;
            if (!fonts.TryGetValue(size, out var font))
                fonts[size] = font = new Font(f.FontFamily, Math.Max(1f, size));
            return font;
        }

        void Grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
                return;
            var col = Columns[grid.Columns[e.ColumnIndex].DataPropertyName];
            if (col != null && col.DisplayFormat.FormatType == FormatType.Custom && col.DisplayFormat.Format != null)
            {
                e.Value = col.DisplayFormat.Apply(e.Value);
                e.FormattingApplied = true;
            }
            // RowStyle is raised here once for every formatted cell rather than once per row, so
            // handlers run several times for each row. HighPriority is never read here, whereas in
            // DevExpress it lets the row style take precedence over the selection colors.
            var a = new RowStyleEventArgs(e.RowIndex);
            RowStyle?.Invoke(this, a);
            if (!a.Appearance.BackColor.IsEmpty)
                e.CellStyle.BackColor = a.Appearance.BackColor;
            if (!a.Appearance.ForeColor.IsEmpty)
                e.CellStyle.ForeColor = a.Appearance.ForeColor;
            if (!OptionsSelection.EnableAppearanceFocusedRow)
            {
                e.CellStyle.SelectionBackColor = e.CellStyle.BackColor.IsEmpty ? grid.DefaultCellStyle.BackColor : e.CellStyle.BackColor;
                e.CellStyle.SelectionForeColor = e.CellStyle.ForeColor.IsEmpty ? grid.DefaultCellStyle.ForeColor : e.CellStyle.ForeColor;
            }
        }

        void Clicked(DataGridViewCellMouseEventArgs e, int clicks)
        {
            if (e.Button == MouseButtons.Right && clicks == 1)
            {
                var a = new PopupMenuShowingEventArgs { HitInfo = new GridHitInfo { InRow = e.RowIndex >= 0, RowHandle = e.RowIndex } };
                PopupMenuShowing?.Invoke(this, a);
                a.Menu.Show(grid, grid.PointToClient(Control.MousePosition));
            }
            if (e.RowIndex >= 0)
                RowClick?.Invoke(this, new RowClickEventArgs(new MouseEventArgs(e.Button, clicks, e.X, e.Y, e.Delta), e.RowIndex));
        }
    }
}
