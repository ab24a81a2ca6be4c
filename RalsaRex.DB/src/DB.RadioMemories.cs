/*
 * Stores radio memory channels in a SQLite file named Memories.db under the given data path,
 * together with a name/value settings table. The constructor opens the file and creates or
 * upgrades the tables. GetMemories then loads the memories table once into a cached DataTable,
 * which AddMemory, UpdateMemory and FrequencyExistsForOrbId work on and Save writes back through
 * Engine.SaveDataTable. RemoveMemory instead deletes straight from the database and then drops the
 * cached row. GetMemories must run first, because add and update do nothing while the cache is
 * null and the other methods expect it loaded.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using RalsaRex.DB;
using RalsaRex.RCF;


namespace RalsaRex.DB
{
    public class RadioMemories
    {
        private Engine db;
        private DataTable mems;
        /// <summary>
        /// This order must match colsCreate, because the upgrade copy fills a table built from
        /// colsCreate by position using these names.
        /// </summary>
        private string[] colNames = {
            "Id", "Local", "OrbId", "Name", "Frequency", "Mode",
            "Filter", "Shift", "Offset", "TEN", "TSQL", "DEN", "DCS",
        };
        /// <summary>
        /// Current memories schema, used both to create the table and to rebuild it during an
        /// upgrade. Id is the key that RemoveMemory looks up with Rows.Find.
        /// </summary>
        private string[] colsCreate = {
            "Id INT PRIMARY KEY", "Local INT DEFAULT 0", "OrbId INT DEFAULT 0", "Name TEXT DEFAULT ''", "Frequency REAL DEFAULT 0", "Mode TEXT DEFAULT ''",
            "Filter TEXT DEFAULT ''", "Shift TEXT DEFAULT ''", "Offset TEXT DEFAULT ''", "TEN TEXT DEFAULT ''", "TSQL TEXT DEFAULT ''", "DEN TEXT DEFAULT ''", "DCS TEXT DEFAULT ''",
        };
        
        private string[] settingsColNames = {
            "name","value",
        };
        /// <summary>
        /// name is the primary key, so each setting holds one row and SaveSetting updates that row
        /// in place.
        /// </summary>
        private string[] settingsColsCreate = {
            "name TEXT PRIMARY KEY","value TEXT DEFAULT ''",
        };


        /// <summary>
        /// When the file cannot be opened the tables are left alone and the error is dropped, but
        /// the object is still constructed.
        /// </summary>
        public RadioMemories(string dataPath)
        {
            this.db = new Engine();
            var file = dataPath + Path.DirectorySeparatorChar + "Memories.db";
            Exception e;
            if(this.db.Open(file, out e))
            {
                this.InitIfNeedBe();
            }
        }

        /// <summary>
        /// A newly created memories table already has the current schema, so only an existing one
        /// is upgraded. The settings table is checked on its own whatever happened to memories, and
        /// errors from CREATE TABLE are not passed on.
        /// </summary>
        private void InitIfNeedBe()
        {
            // check for memories table
            if (!this.db.TableExists("memories"))
            {
                Exception e;

                var sql =
                    "CREATE TABLE memories ("
                    + String.Join(", ", this.colsCreate)
                    + ");";
                this.db.ExecuteNonQuery(this.db.NewCommand(sql), out e);
            }
            else
            {
                this.UpgradeIfNeedBe();
            }

            // check for settings table
            if (!this.db.TableExists("settings"))
            {
                Exception e;

                var sql =
                    "CREATE TABLE settings ("
                    + String.Join(", ", this.settingsColsCreate)
                    + ");";
                this.db.ExecuteNonQuery(this.db.NewCommand(sql), out e);
            }
        }

        /// <summary>
        /// Appends missing OrbId and Local columns with default 0. It rebuilds the table when
        /// Frequency's declared type does not map to double, for example INT or TEXT. A null type,
        /// meaning no Frequency column, skips the rebuild.
        /// </summary>
        private void UpgradeIfNeedBe()
        {
            Exception e;
            System.Data.SQLite.SQLiteCommand cmd;

            var cols = db.GetTableColumns("memories");
            // cols is read once before either ALTER. ADD COLUMN puts the new column last, whatever
            // its place in colsCreate.
            if (cols != null && !cols.Contains("OrbId")) {
                cmd = db.NewCommand("ALTER TABLE memories ADD COLUMN OrbId INT DEFAULT 0;");
                db.ExecuteNonQuery(cmd, out e);
            }
            if (cols != null && !cols.Contains("Local")) {
                cmd = db.NewCommand("ALTER TABLE memories ADD COLUMN Local INT DEFAULT 0;");
                db.ExecuteNonQuery(cmd, out e);
            }

            // If FrequencyToDouble
            var type = db.GetColumnType("memories", "Frequency");
            // SQLite cannot change a column's type in place. The table is copied into a new one
            // with the current definition, and the new one is renamed. The SELECT lists the
            // columns by name, so the column order of the old table does not matter. The old table
            // is dropped only after the copy succeeds. The other steps' errors are ignored, so a
            // failure part way can leave the tmp table behind or the memories table missing.
            if(type != null && type != typeof(double)) {
                // create tmp table
                string sql = "CREATE TABLE tmp (" + String.Join(", ", this.colsCreate) + ");";
                // tmp gets the full current schema, so Frequency becomes REAL. This CREATE's
                // result is not checked.
                db.ExecuteNonQuery(db.NewCommand(sql), out e);
                // populate tmp table
                sql = "INSERT INTO tmp SELECT " + String.Join(",", this.colNames) + " FROM memories;";
                // INSERT ... SELECT fills tmp by position, so colNames must follow the column
                // order of colsCreate.
                db.ExecuteNonQuery(db.NewCommand(sql), out e);
                // e holds only the INSERT's outcome, because each call overwrites the out
                // parameter.
                if (e != null) {
                    // keep the old memories table and remove the incomplete copy
                    db.ExecuteNonQuery(db.NewCommand("DROP TABLE tmp;"), out e);
                    return;
                }
                // drop old memories table
                sql = "DROP TABLE memories;";
                db.ExecuteNonQuery(db.NewCommand(sql), out e);
                // rename tmp table to memories
                sql = "ALTER TABLE tmp RENAME TO memories;";
                // After the rename the table has the colsCreate definition, so the next start
                // finds Frequency as REAL and skips the rebuild.
                db.ExecuteNonQuery(db.NewCommand(sql), out e);
            }
        }
        
        // Memories Table

        public DataTable GetMemories()
        {
            // The table is loaded once and reused afterwards. A failed load leaves the field null,
            // so the next call tries again. Rows follow frequency order only as loaded, because
            // AddMemory puts new rows at the front.
            if (this.mems == null)
            {
                Exception e;
                var cmd = this.db.NewCommand("SELECT * FROM memories ORDER BY Frequency ASC, Mode DESC");
                this.mems = this.db.GetDataTable(cmd, out e);
                if (this.mems != null)
                {
                    // These defaults fill the columns of NewRow rows that are left unset, matching
                    // the SQL defaults.
                    this.mems.Columns["Local"].DefaultValue = 0;
                    this.mems.Columns["OrbId"].DefaultValue = 0;
                    this.mems.Columns["Name"].DefaultValue = "";
                    this.mems.Columns["Frequency"].DefaultValue = 0.0;
                    this.mems.Columns["Mode"].DefaultValue = "";
                    this.mems.Columns["Filter"].DefaultValue = "";
                    this.mems.Columns["Shift"].DefaultValue = "";
                    this.mems.Columns["Offset"].DefaultValue = "";
                    this.mems.Columns["TEN"].DefaultValue = "";
                    this.mems.Columns["TSQL"].DefaultValue = "";
                    this.mems.Columns["DEN"].DefaultValue = "";
                    this.mems.Columns["DCS"].DefaultValue = "";
                    // Setting the defaults leaves the loaded rows unchanged, so the first save
                    // does not re-insert rows that already exist.
                    this.mems.AcceptChanges();
                }
            }
            return this.mems;
        }

        /// <summary>
        /// Searches the cached rows, not the database. It builds a filter such as "Frequency =
        /// 145500000 AND OrbId = 0" and returns the first match's Id, or -1 when nothing matches.
        /// </summary>
        public int FrequencyExistsForOrbId(UInt64 frequency, int orbid)
        {
            var rows = this.mems.Select("Frequency = " + frequency.ToString() + " AND OrbId = " + orbid.ToString());
            if (rows == null || rows.Length == 0) {
                return -1;
            }
            return rows[0]["Id"].ToString().ToInt();
        }

        /// <summary>
        /// The new row stays pending as an insert until Save runs, either here when saveDataTable
        /// is true or later. Local is 1 only when orbid is 0.
        /// </summary>
        public void AddMemory(string name, UInt64 frequency, string mode = "", string filter = "", string shift = "", string offset = "",
                              string ten = "", string tsql = "", string den = "", string dcs = "", int orbid = 0, bool saveDataTable = false)
        {
            if (mems != null) {
                var m = this.mems.NewRow();
                if (m != null) {
                    // For example, cached Ids 1, 2 and 4 give 5, and an empty cache gives 1.
                    m["Id"] = this.db.GetNextUniqueId(this.mems, "Id");
                    m["OrbId"] = orbid;
                    m["Local"] = (orbid == 0) ? 1 : 0;
                    m["Name"] = name;
                    m["Frequency"] = frequency;
                    m["Mode"] = mode;
                    m["Filter"] = filter;
                    m["Shift"] = shift;
                    m["Offset"] = offset;
                    m["TEN"] = ten;
                    m["TSQL"] = tsql;
                    m["DEN"] = den;
                    m["DCS"] = dcs;
                    mems.Rows.InsertAt(m, 0);
                    if (saveDataTable) {
                        this.Save();
                    }
                }
            }
        }

        /// <summary>
        /// Changes every field except Id, OrbId and Local on the cached row with this Id. An
        /// unknown Id or an unloaded cache does nothing. The row becomes Modified and is written on
        /// the next Save.
        /// </summary>
        public void UpdateMemory(int id, string name, UInt64 frequency, string mode = "", string filter = "", string shift = "", string offset = "",
                                 string ten = "", string tsql = "", string den = "", string dcs = "", bool saveDataTable = false)
        {
            if (this.mems != null) {
                var rows = this.mems.Select("Id = " + id.ToString());
                if (rows != null && rows.Length > 0) {
                    var row = rows[0];
                    if (row != null) {
                        row["Name"] = name;
                        row["Frequency"] = frequency;
                        row["Mode"] = mode;
                        row["Filter"] = filter;
                        row["Shift"] = shift;
                        row["Offset"] = offset;
                        row["TEN"] = ten;
                        row["TSQL"] = tsql;
                        row["DEN"] = den;
                        row["DCS"] = dcs;
                        if (saveDataTable) {
                            this.Save();
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Deletes in the database first and removes the row from the cache only when the delete
        /// count is positive. Rows.Find needs the cached table's primary key on Id.
        /// </summary>
        public bool RemoveMemory(int id)
        {
            Exception e;
            var row = this.mems.Rows.Find(id);
            if (row != null) {
                System.Data.SQLite.SQLiteParameter[] parms = { new System.Data.SQLite.SQLiteParameter("@ID", id) };
                if (this.db.Delete("memories", "Id = @ID", parms, out e) > 0) {
                    // Delete followed by AcceptChanges removes the row outright rather than
                    // leaving a pending delete, so a later Save sends no second DELETE for it.
                    row.Delete();
                    row.AcceptChanges();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The result and error are discarded, so a failure leaves the changes pending until the
        /// next call.
        /// </summary>
        public void Save()
        {
            Exception e;
            this.db.SaveDataTable(this.mems, out e);
        }

        // Settings

        public string GetSetting(string name, string defaultValue = null)
        {
            // Queries the database on every call. Returns the stored value as text, or
            // defaultValue when the name has no row or the query fails.
            Exception e;
            var cmd = this.db.NewCommand("SELECT * FROM settings WHERE name = @NAME");
            cmd.Parameters.AddWithValue("@NAME", name);
            var dt = db.GetDataTable(cmd, out e);
            if (dt != null && dt.Rows.Count > 0) {
                return dt.Rows[0]["value"].ToString();
            }
            return defaultValue;
        }

        public bool SaveSetting(string name, string value)
        {
            Exception e;
            var data = new System.Collections.Generic.Dictionary<string, string>();
            data.Add("name", name);
            data.Add("value", value);
            if(!this.db.UpdateOrInsert("settings", data, "name = @NAME", out e))
                return false;
            return true;
        }
    }
}
