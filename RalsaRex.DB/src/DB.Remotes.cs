/*
 * Stores a list of remote servers, keyed by OrbId, in a SQLite file named Remotes.db under the
 * data path. The constructor opens the file and creates the remotes table when it is absent.
 * GetRemotes loads that table once into a cached DataTable that the other methods read and change,
 * so it must be called before them. SyncFromXmlDataTable merges an incoming table into the cache,
 * AddRemote adds a local favorite under a negative OrbId, and the remove and favorite methods edit
 * single rows. Each of them writes the cache back through Engine.SaveDataTable right after a
 * change.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using RalsaRex.DB;
using RalsaRex.RCF;

namespace RalsaRex.DB
{
    public class Remotes
    {
        private Engine db;
        private DataTable rmts;

        public Remotes(string dataPath)
        {
            this.db = new Engine();
            var file = dataPath + Path.DirectorySeparatorChar + "Remotes.db";
            Exception e;
            if (this.db.Open(file, out e)) {
                this.InitIfNeedBe();
            }
        }

        private void InitIfNeedBe()
        {
            // check for remotes table
            if (!this.db.TableExists("remotes")) {
                Exception e;

                // OrbId is the primary key, which Rows.Find and Merge depend on once the table is
                // cached.
                var cols = new[] {
                    "OrbId INT PRIMARY KEY","ServerName TEXT","Version TEXT",
                    "RadioName TEXT DEFAULT 'Unknown'","City TEXT DEFAULT 'Unknown'",
                    "State TEXT DEFAULT 'Unknown'","Country TEXT DEFAULT 'Unknown'",
                    "Grid TEXT","Message TEXT","Security TEXT DEFAULT 'public'",
                    "CanListen TEXT DEFAULT 'public'","CanTransmit INT DEFAULT 0",
                    "ClubMode INT DEFAULT 0", "Domain TEXT",
                    "Port INT DEFAULT 4525", "VoipPort INT DEFAULT 0",
                    "Favorite INT DEFAULT 0", "LastOnline NUMERIC DEFAULT 0",
                };

                var sql =
                    "CREATE TABLE remotes ("
                    + String.Join(", ", cols)
                    + ");";
                this.db.ExecuteNonQuery(this.db.NewCommand(sql), out e);
            }
            else {
                this.UpgradeIfNeedBe();
            }
        }

        private void UpgradeIfNeedBe()
        {
        }

        /// <summary>
        /// data must contain an OrbId column and no LastOnline column: adding a duplicate column
        /// name throws, and that line is outside the try. Returns false with error set when the
        /// merge or the save fails.
        /// </summary>
        public bool SyncFromXmlDataTable(DataTable data, out Exception error)
        {
            // The expression is a constant, so every incoming row gets the same LastOnline value
            // from the TotalSeconds extension. The column is added to the caller's own table.
            data.Columns.Add("LastOnline").Expression = DateTime.Now.TotalSeconds().ToString();

            Exception e;

            // use the orbid as the primary key
            try
            {
                // With OrbId as the key, Merge matches incoming rows to cached rows by OrbId.
                // preserveChanges false lets incoming values replace cached ones, and Ignore drops
                // incoming columns that remotes lacks.
                data.PrimaryKey = new DataColumn[] { data.Columns["OrbId"] };
                this.rmts.Merge(data, false, MissingSchemaAction.Ignore);
            }
            catch (Exception ex)
            {
                error = ex; return false;
            }

            if (this.db.SaveDataTable(this.rmts, out e))
            {
                error = null;
                return true;
            }
            else
            {
                error = e;
                return false;
            }
        }

        /// <summary>
        /// Loads the table once, favorites first and then the most recently online. A failed load
        /// leaves the field null, so the next call retries.
        /// </summary>
        public DataTable GetRemotes()
        {
            if (this.rmts == null)
            {
                Exception e = null;
                var cmd = this.db.NewCommand("SELECT * FROM remotes ORDER BY Favorite DESC, LastOnline DESC, ClubMode ASC, Country ASC, State ASC, City ASC, OrbId ASC;");
                this.rmts = this.db.GetDataTable(cmd, out e);
                if (this.rmts != null)
                {
                    // These column defaults match the SQL defaults. Setting them leaves the loaded
                    // rows unchanged, so the next save does not insert them again.
                    this.rmts.Columns["RadioName"].DefaultValue = "Unknown";
                    this.rmts.Columns["Country"].DefaultValue = "Unknown";
                    this.rmts.Columns["State"].DefaultValue = "Unknown";
                    this.rmts.Columns["City"].DefaultValue = "Unknown";
                    this.rmts.Columns["Security"].DefaultValue = "public";
                    this.rmts.Columns["CanListen"].DefaultValue = "public";
                    this.rmts.Columns["CanTransmit"].DefaultValue = 0;
                    this.rmts.Columns["ClubMode"].DefaultValue = 0;
                    this.rmts.Columns["Port"].DefaultValue = 4525;
                    this.rmts.Columns["VoipPort"].DefaultValue = 0;
                    this.rmts.Columns["Favorite"].DefaultValue = 0;
                    this.rmts.Columns["LastOnline"].DefaultValue = 0;
                    this.rmts.AcceptChanges();
                }
            }
            return this.rmts;
        }

        /// <summary>
        /// Checks the cached rows only. Single quotes in domain are doubled so the value stays one
        /// string literal in the filter, for example a'b becomes 'a''b', and a null domain counts
        /// as empty. VoipPort is compared only when voipport is positive.
        /// </summary>
        public bool RemoteExists(string domain, int port, int voipport = 0)
        {
            DataRow[] dr;
            var safeDomain = (domain ?? "").Replace("'", "''");
            if (voipport > 0) {
                dr = this.rmts.Select("Domain LIKE '" + safeDomain + "' AND Port = " + port.ToString() + " AND VoipPort = " + voipport.ToString());
            }
            else {
                dr = this.rmts.Select("Domain LIKE '" + safeDomain + "' AND Port = " + port.ToString());
            }
            return (dr.Length > 0);
        }

        public void AddRemote(string name, string domain, int port, int voipport, string grid, string version = "0.7.0000")
        {
            if (this.rmts != null) {
                var m = this.rmts.NewRow();
                if (m != null) {
                    // OrbId's are unique and primary key, and are the servers
                    // actual id UNLESS orbid == 0 (localhost), orbid < 0 (my
                    // favorites), or orbid > 0 is already used by another server.
                    // Using the server's true OrbId will result in merging of
                    // the locally defined favorites with that of the public list.
                    // Because the local orbids are unlikely to conflict, we
                    // will store these local orbid's with ids < 0.

                    // find a negative orbid not already used in this table
                    var orbid = -1;
                    // The filter picks the row holding the smallest OrbId. Traced: an empty table
                    // keeps -1, a smallest OrbId of 42 or 0 gives -1, and a smallest OrbId of -3
                    // gives -4.
                    var drr = this.rmts.Select("OrbId = MIN(OrbId)");
                    if (drr != null && drr.Length != 0) {
                        orbid = drr[0]["OrbId"].ToString().ToInt();
                        if (orbid > 0) {
                            orbid = -1;
                        }
                        else {
                            orbid--;
                        }
                    }

                    m["OrbId"] = orbid;
                    m["Version"] = version;
                    m["Favorite"] = "1";
                    m["ServerName"] = name;
                    m["Domain"] = domain;
                    m["Port"] = port;
                    m["VoipPort"] = voipport;
                    m["Grid"] = grid;
                    // The message reads, for example, "Home (host:4525)", or "Home
                    // (host:4525,4530)" when a VoIP port is given.
                    m["Message"] = name + " (" + domain + ":" + port.ToString() + ((voipport > 0) ? "," + voipport.ToString() : "") + ")";
                    this.rmts.Rows.InsertAt(m, 0);
                    Exception e;
                    // Saved at once, and the save's result and error are discarded.
                    this.db.SaveDataTable(this.rmts, out e);
                }
            }
        }

        /// <summary>
        /// Deletes from the database first. Only when a row was deleted does it clear the cached
        /// row and save the rest of the cache, returning that save's result.
        /// </summary>
        public bool RemoveRemote(int orbid)
        {
            Exception e;
            var row = this.rmts.Rows.Find(orbid);
            if (row != null) {
                System.Data.SQLite.SQLiteParameter[] parms = { new System.Data.SQLite.SQLiteParameter("@ORBID", orbid) };
                if (this.db.Delete("remotes", "OrbId = @ORBID", parms, out e) > 0) {
                    // The database row is already gone, so the deleted row is only cleared out of
                    // the cache.
                    row.Delete();
                    row.AcceptChanges();
                    return this.db.SaveDataTable(this.rmts, out e);
                }
            }
            return false;
        }

        /// <summary>
        /// Saves only when the stored flag differs from fav, so setting an unchanged value writes
        /// nothing.
        /// </summary>
        public void SetFavorite(int orbid, bool fav)
        {
            Exception e;
            var row = this.rmts.Rows.Find(orbid);
            if (row != null) {
                if (row["Favorite"].ToString().ToBool() != fav) {
                    row.SetField("Favorite", fav.ToInt());
                    this.db.SaveDataTable(this.rmts, out e);
                }
            }
        }

        /// <summary>
        /// Flips the stored flag and saves every time, even when nothing else changed.
        /// </summary>
        public void ToggleFavorite(int orbid)
        {
            Exception e;
            var row = this.rmts.Rows.Find(orbid);
            if (row != null) {
                var n = (!row["Favorite"].ToString().ToBool()).ToInt();
                row.SetField("Favorite", n.ToString());
                this.db.SaveDataTable(this.rmts, out e);
            }
        }
    }
}
