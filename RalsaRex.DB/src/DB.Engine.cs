/*
 * Wraps one SQLite connection and reports every failure through a return value plus an out
 * Exception instead of throwing. Open must succeed before anything else, because every command
 * comes from NewCommand on the shared connection field. Reads return either string arrays
 * (ExecuteQuery) or a DataTable (GetDataTable). A loaded DataTable is later written back by
 * SaveDataTable, which builds its SQL from the table's name. Insert, Update, UpdateOrInsert, Count
 * and Delete build SQL from a table name and a caller's WHERE fragment, binding values as
 * parameters named '@' plus the upper-cased column.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using RalsaRex.RCF;

namespace RalsaRex.DB
{
    public class Engine
    {
        /// <summary>
        /// Date-only pattern: four-digit year, then two-digit month and day, joined by hyphens. The
        /// hyphens are quoted literals, so the culture's date separator does not change the output.
        /// </summary>
        public static string DateFormat
        {
            get { return "yyyy'-'MM'-'dd"; }
        }
        public static string DateNow
        {
            get { return DateTime.Now.ToString(Engine.DateFormat); }
        }
        /// <summary>
        /// Uses a 12-hour clock (hh) with an AM/PM designator (tt), whose text comes from the
        /// current culture.
        /// </summary>
        public static string TimeFormat
        {
            get { return "hh':'mm':'ss tt"; }
        }
        public static string TimeNow
        {
            get { return DateTime.Now.ToString(Engine.TimeFormat); }
        }
        /// <summary>
        /// Unlike TimeFormat, this uses a 24-hour clock (HH) and appends the local UTC offset
        /// (zzz), for example +02:00.
        /// </summary>
        public static string DateTimeFormat
        {
            get { return "yyyy'-'MM'-'dd HH':'mm':'ss zzz"; }
        }
        public static string DateTimeNow
        {
            get { return DateTime.Now.ToString(Engine.DateTimeFormat); }
        }
        
        /// <summary>
        /// Null until Open creates it and null again after Close.
        /// </summary>
        private SQLiteConnection db;

        /// <summary>
        /// False when no connection was created or it is not in the Open state, for example after
        /// db.Open() failed inside Open.
        /// </summary>
        public bool IsOpen()
        {
            return db != null && db.State == ConnectionState.Open;
        }

        /// <summary>
        /// Construction and opening are tried separately, and either failure comes back in e with
        /// false. A connection whose Open call failed stays in the field, so IsOpen then reports
        /// false.
        /// </summary>
        public bool Open(string file, out Exception e)
        {
            var connstr = String.Format("Data Source={0}", file);
            try {
                this.db = new SQLiteConnection(connstr);
            }
            catch (Exception ex) {
                e = ex;
                return false;
            }
            try {
                this.db.Open();
                e = null;
                return true;
            }
            catch (Exception ex) {
                e = ex;
                return false;
            }
        }

        /// <summary>
        /// Does nothing when no connection exists. After closing, it forces a full collection and
        /// waits for pending finalizers before clearing the field, so objects still tied to the
        /// connection are finalized before Close returns.
        /// </summary>
        public void Close()
        {
            if(this.db != null)
            {
                this.db.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                this.db = null;
            }
        }

        /// <summary>
        /// Needs a prior successful Open. With the field null this call throws instead of reporting
        /// through an out Exception.
        /// </summary>
        public SQLiteTransaction BeginTransaction()
        {
            return this.db.BeginTransaction();
        }

        /// <summary>
        /// Every command is bound to the shared connection. With sql null the text is left for the
        /// caller to set, as Update and Insert do.
        /// </summary>
        public SQLiteCommand NewCommand(string sql = null)
        {
            if (sql != null) {
                return new SQLiteCommand(sql, this.db);
            }
            else {
                return new SQLiteCommand(this.db);
            }
        }

        /// <summary>
        /// Returns one more than the largest key among the rows held in dt, not in the database. An
        /// empty table makes Compute give DBNull, so the result is 1. For example, keys 3, 7 and 5
        /// give MAX 7, so 8.
        /// </summary>
        public int GetNextUniqueId(DataTable dt, string pkcol)
        {
            int id = 1;
            // find max id from dt
            object o = dt.Compute("MAX(" + pkcol + ")", string.Empty);
            if (o != null && o != DBNull.Value)
            {
                id = Convert.ToInt32(o) + 1;
            }
            return id;
        }

        /// <summary>
        /// On any error from the reader this returns null with e set; otherwise it returns the
        /// filled table and e is null.
        /// </summary>
        public DataTable GetDataTable(SQLiteCommand cmd, out Exception e)
        {
            DataTable dt = new DataTable();
            dt.BeginLoadData(); // Turns off notifications, index maintenance, and constraints while loading data
            try {
                // The reader loads the rows unchanged, with the primary key and table name the
                // command's result gives.
                using (SQLiteDataReader sqlr = cmd.ExecuteReader()) {
                    dt.Load(sqlr);
                    sqlr.Close();
                }
            }
            catch(Exception ex) {
                e = ex;
                return null;
            }
            e = null;
            dt.EndLoadData();   // Turns on notifications, index maintenance, and constraints after loading data
            return dt;
        }

        /// <summary>
        /// Writes all pending row changes of the table back to the database table of the same name
        /// in one transaction. Each row the adapter saves is accepted, and a row that fails keeps
        /// its change.
        /// </summary>
        public bool SaveDataTable(DataTable t, out Exception e, bool clearErrors = true)
        {
            // Disposing the transaction without Commit, as happens on the exception path, rolls
            // back the whole save.
            using (SQLiteTransaction tran = this.db.BeginTransaction()) {
                try {
                    // The command builder derives INSERT, UPDATE and DELETE from this SELECT. So
                    // t.TableName must name the database table, and the table needs a primary key
                    // for updates and deletes.
                    var da = new SQLiteDataAdapter(this.NewCommand(String.Format("SELECT * FROM {0}", t.TableName)));
                    // The builder attaches itself to the adapter in its constructor, and that link
                    // supplies da's generated commands.
                    var cb = new SQLiteCommandBuilder(da);
                    // A row whose statement fails gets a RowError and Update moves on to the next
                    // row instead of throwing, so such rows never reach the catch block.
                    da.ContinueUpdateOnError = true;
                    da.Update(t);
                    tran.Commit();
                }
                catch (Exception ex) {
                    e = ex;
                    return false;
                }
            }
            e = null;
            // With clearErrors true the row errors set above are wiped, so a failed row shows no
            // error even though its change is still pending. Pass false to inspect them.
            if (clearErrors) {
                foreach (DataRow dr in t.Rows) {
                    if (dr.HasErrors) {
                        dr.ClearErrors();
                    }
                }
            }
            // The adapter has accepted each row it saved. A row that failed keeps its change and
            // is resent on the next save.
            return true;
        }

        public string GetColumnDefaultValue(string table, string col)
        {
            Exception e;
            var colinfo_sql = "PRAGMA table_info(" + table + ");";
            var rows = this.ExecuteQuery(this.NewCommand(colinfo_sql), out e);
            foreach (var row in rows) {
                if (row[1] == col) {
                    return row[4];
                }
            }
            return null;
        }

        /// <summary>
        /// Maps the declared type text at index 2 by exact, case-sensitive match. INT and INTEGER
        /// give int, REAL and NUMERIC give double, and anything else, such as TEXT or an empty
        /// type, gives string. Null means no column is named col.
        /// </summary>
        public Type GetColumnType(string table, string col)
        {
            Exception e;
            var colinfo_sql = "PRAGMA table_info(" + table + ");";
            var rows = this.ExecuteQuery(this.NewCommand(colinfo_sql), out e);
            foreach (var row in rows) {
                if (row[1] == col) {
                    switch (row[2]) {
                        case "INT":
                        case "INTEGER":
                            return typeof(int);
                        case "REAL":
                        case "NUMERIC":
                            return typeof(double);
                        default:
                            return typeof(String);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the affected-row count the library reports, or -1 with e set on any exception.
        /// The helpers below treat only a negative result as failure.
        /// </summary>
        public int ExecuteNonQuery(SQLiteCommand cmd, out Exception e)
        {
            e = null;
            try {
                return cmd.ExecuteNonQuery();
            }
            catch (Exception ex) {
                e = ex;
                return -1;
            }
        }

        /// <summary>
        /// Each row becomes a string array of FieldCount entries via ToString, so a NULL becomes an
        /// empty string and numbers use the current culture's format. Returns an empty list when
        /// the query yields no rows, and null with e set on failure.
        /// </summary>
        public System.Collections.Generic.List<string[]> ExecuteQuery(SQLiteCommand cmd, out Exception e)
        {
            e = null;
            try {
                var rows = new System.Collections.Generic.List<string[]>();
                using (SQLiteDataReader sqlr = cmd.ExecuteReader()) {
                    int i = 0; 
                    while(sqlr.Read()) {
                        var cols = new string[sqlr.FieldCount];
                        for (int c = 0; c < sqlr.FieldCount; c++) {
                            cols[c] = sqlr.GetValue(c).ToString();
                        }
                        rows.Add(cols);
                        i++;       
                    }
                }
                return rows;
            }
            catch (Exception ex) {
                e = ex;
                return null;
            }
        }

        /// <summary>
        /// Returns the first column of the first row. Null means either an exception (e set) or an
        /// empty result, so callers that need to tell them apart must check e.
        /// </summary>
        public object ExecuteScalar(SQLiteCommand cmd, out Exception e)
        {
            e = null;
            try {
                return cmd.ExecuteScalar();
            }
            catch (Exception ex) {
                e = ex;
                return null;
            }
        }

        private string ColumnNameToParameter(string col)
        {
            return "@" + col.ToUpper();
        }

        /// <summary>
        /// Returns column names in declared order, taken from index 1 of each table_info row, or
        /// null when the query fails. A missing table yields no rows, so it gives an empty array.
        /// </summary>
        public string[] GetTableColumns(string table)
        {
            Exception e;
            var cmd = this.NewCommand("PRAGMA table_info(" + table + ");");
            var rows = this.ExecuteQuery(cmd, out e);
            if (rows != null) {
                var cols = new System.Collections.Generic.List<string>();
                foreach (string[] row in rows) {
                    cols.Add(row[1]);
                }
                return cols.ToArray();
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// Counts sqlite_master entries of type table with exactly this name. A failed query leaves
        /// res null, so the answer is false.
        /// </summary>
        public bool TableExists(string tableName)
        {
            Exception e;
            var cmd = this.NewCommand("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @TABLE");
            cmd.Parameters.AddWithValue("@TABLE", tableName);
            var res = this.ExecuteScalar(cmd, out e);
            if (res != null && res.ToString().ToInt() > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// where is pasted into the SQL as written, and any parameters it names must arrive in
        /// parms; null parms adds none. COUNT(*) always yields a row, so a null result means the
        /// query threw, and this returns -1 with e wrapping the inner error.
        /// </summary>
        public int Count(string tableName, string where, SQLiteParameter[] parms, out Exception e)
        {
            Exception err;
            var cmd = this.NewCommand(String.Format("SELECT COUNT(*) FROM {0} WHERE {1};", tableName, where));
            if (parms != null)
                cmd.Parameters.AddRange(parms);
            var res = ExecuteScalar(cmd, out err);
            if (res == null) {
                e = new Exception("ExecuteNonQuery exception in DB.Engine.Count()", err);
                return -1;
            }
            else {
                e = null;
                return res.ToString().ToInt();
            }
        }

        public bool Update(string tableName, System.Collections.Generic.Dictionary<string, string> data, string where, out Exception e)
        {
            Exception err;
            string cols = "";
            if (data.Count > 0) {
                var cmd = this.NewCommand(null);
                foreach (var item in data) {
                    cols += String.Format(" {0} = @{1},", item.Key, item.Key.ToUpper());
                    cmd.Parameters.AddWithValue(item.Key.ToUpper(), item.Value);
                }
                // Removes the trailing comma left by the loop and the leading space before the
                // first entry.
                cols = cols.TrimEnd(',').TrimStart(' ');
                cmd.CommandText = String.Format("UPDATE {0} SET {1} WHERE {2};", tableName, cols, where);
                // Writes the generated SQL, showing parameter names rather than values, to
                // standard output.
                System.Console.WriteLine(cmd.CommandText);
                if (this.ExecuteNonQuery(cmd, out err) < 0) {
                    e = new Exception("ExceptionInExecuteNonQuery: " + err.Message, err);
                    return false;
                }
                else {
                    e = null;
                    return true;
                }
            }
            else {
                e = new Exception("Dictionary has no items for DB.Engine.Update() call");
                return false;
            }
        }

        public bool Insert(string tableName, System.Collections.Generic.Dictionary<string, string> data, out Exception e)
        {
            Exception err;
            string cols = "";
            string colVals = "";
            e = null;
            
            var cmd = this.NewCommand(null);

            var keys = data.Keys.ToArray();
            System.Collections.Generic.List<SQLiteParameter> parameters = new System.Collections.Generic.List<SQLiteParameter>();
            foreach (var k in keys) {
                cols += String.Format(" {0},", k);
                colVals += String.Format(" {0},", ColumnNameToParameter(k));
                parameters.Add(new SQLiteParameter(ColumnNameToParameter(k), data[k]));
            }
            cols = cols.TrimEnd(',').TrimStart(' ');
            colVals = colVals.TrimEnd(',').TrimStart(' ');
            cmd.CommandText = String.Format("INSERT INTO {0} ({1}) VALUES ({2});",
                                            tableName, cols, colVals);
            cmd.Parameters.AddRange(parameters.ToArray());
            System.Console.WriteLine(cmd.CommandText);

            if (this.ExecuteNonQuery(cmd, out err) < 0) {
                e = new Exception("ExceptionInExecuteNonQuery: " + err.Message, err);
                return false;
            }
            else {
                e = null;
                return true;
            }
        }

        /// <summary>
        /// Binds every dictionary value as a parameter of the COUNT query so where can use them. It
        /// then updates when at least one row matches and inserts otherwise. A failed count returns
        /// false with ex coming from Count.
        /// </summary>
        public bool UpdateOrInsert(string tableName, System.Collections.Generic.Dictionary<string, string> data, string where, out Exception ex)
        {
            var parms = new System.Collections.Generic.List<SQLiteParameter>();
            foreach (var kv in data) {
                parms.Add(new SQLiteParameter(this.ColumnNameToParameter(kv.Key), kv.Value));
            }
            var count = Count(tableName, where, parms.ToArray(), out ex);
            if (count < 0) {
                return false;
            }
            if(count > 0) {
                return Update(tableName, data, where, out ex);
            }
            else {
                return Insert(tableName,data, out ex);
            }
        }

        /// <summary>
        /// Returns the number of rows removed (0 when nothing matched), or -1 with e wrapping the
        /// inner error. RemoveMemory and RemoveRemote treat only a positive count as success.
        /// </summary>
        public int Delete(string tableName, string where, SQLiteParameter[] parms, out Exception e)
        {
            int res = 0;
            Exception err;
            var cmd = this.NewCommand(String.Format("DELETE FROM {0} WHERE {1};", tableName, where));
            if (parms != null)
                cmd.Parameters.AddRange(parms);
            res = this.ExecuteNonQuery(cmd, out err);
            if (res < 0) {
                e = new Exception("ExecuteNonQuery exception in DB.Engine.Delete()", err);
                return -1;
            }
            else {
                e = null;
                return res;
            }
        }
    }
}
