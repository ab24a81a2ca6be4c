/*
 * Tests for the database layer: the remote-server list, radio memories with their settings table,
 * and the Engine beneath them. Each test gets a fresh temporary folder, created in the constructor
 * and removed in Dispose, so fixed file names such as Remotes.db never carry state between tests.
 * Most tests reopen a new instance on the same folder to check that changes reached the file and
 * were not only held in memory. Feed and Radio build the XML feed that Remotes syncs from.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using RalsaRex.DB;
using Xunit;

namespace RalsaRex.Tests
{
    public class DbTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each Fact, so the Guid gives every test its own
        /// folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "rcforb-db-" + Guid.NewGuid().ToString("N"));

        public DbTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // Forcing a collection and running pending finalizers lets undisposed objects, such as
            // connections opened by the classes under test, release the database files before the
            // folder is deleted. A failed delete is swallowed so cleanup never fails a test.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            try { Directory.Delete(dir, true); } catch { }
        }

        private static DataTable Feed(params string[] radios)
        {
            var ds = new DataSet();
            // ReadXml infers one table from the repeated Radio elements, with one column per child
            // element. Tables[0] is that table, renamed to the name the sync code is given.
            ds.ReadXml(new StringReader("<RalsaRexList>" + string.Concat(radios) + "</RalsaRexList>"));
            var dt = ds.Tables[0];
            dt.TableName = "remotes";
            return dt;
        }

        private static string Radio(int id, string name, string message)
        {
            // The name and message go in without escaping, so test values must not contain XML
            // special characters. The id also ends the Domain, so each radio has its own host.
            return "<Radio><Online>true</Online><OrbId>" + id + "</OrbId><Version>0.7</Version><ServerName>" + name + "</ServerName>"
                + "<RadioName>K3</RadioName><City>Town</City><Country>Land</Country><Grid>FN00</Grid><Message>" + message + "</Message>"
                + "<Security>public</Security><CanListen>public</CanListen><CanTransmit>1</CanTransmit><ClubMode>0</ClubMode>"
                + "<Domain>203.0.113." + id + "</Domain><Port>4525</Port><VoipPort>4524</VoipPort></Radio>";
        }

        [Fact]
        public void Remotes_CreatedAndSyncedFromFeed_KeepsFavourites()
        {
            var db = new Remotes(dir);
            Assert.True(File.Exists(Path.Combine(dir, "Remotes.db")));
            Assert.Empty(db.GetRemotes().Rows);

            Exception ex;
            // The first feed holds 11 and 12 and the second holds 12 and 13. Radio 11 is expected
            // to survive its absence from the second feed, 12 to take the new message while
            // keeping its favourite flag, and 13 to be added.
            Assert.True(db.SyncFromXmlDataTable(Feed(Radio(11, "Alpha", "hello"), Radio(12, "Bravo", "hi")), out ex), ex?.ToString());
            db.SetFavorite(12, true);
            Assert.True(db.SyncFromXmlDataTable(Feed(Radio(12, "Bravo", "moved"), Radio(13, "Charlie", "new")), out ex), ex?.ToString());

            // A new instance reads the file back, proving the syncs were saved.
            var rows = new Remotes(dir).GetRemotes().Rows.Cast<DataRow>().ToList();
            Assert.Equal(new[] { 12, 11, 13 }.OrderBy(i => i), rows.Select(r => Convert.ToInt32(r["OrbId"])).OrderBy(i => i));
            var bravo = rows.Single(r => Convert.ToInt32(r["OrbId"]) == 12);
            Assert.Equal("moved", bravo["Message"]);
            Assert.Equal(1, Convert.ToInt32(bravo["Favorite"]));
            // The favourited row is expected first, ahead of 11, which has the lower id.
            Assert.Equal(12, Convert.ToInt32(rows[0]["OrbId"]));
            Assert.True(Convert.ToDouble(bravo["LastOnline"]) > 0);
        }

        [Fact]
        public void Remotes_HandAdded_GetNegativeIdsAndToggleAndRemove()
        {
            var db = new Remotes(dir);
            db.GetRemotes();
            db.AddRemote("Home", "192.0.2.1", 4525, 4524, "JO00");
            db.AddRemote("Club", "club.example", 4600, 0, "JO01");
            // The host is expected to match regardless of case, but the port must match exactly.
            Assert.True(db.RemoteExists("CLUB.example", 4600));
            Assert.False(db.RemoteExists("club.example", 4601));

            var again = new Remotes(dir);
            var rows = again.GetRemotes().Rows.Cast<DataRow>().ToList();
            // Hand-added remotes get negative ids in the order they are added (-1, then -2), are
            // marked favourite, and carry a message built as "Name (host:port,voipport)".
            Assert.Equal(new[] { -2, -1 }, rows.Select(r => Convert.ToInt32(r["OrbId"])).OrderBy(i => i));
            Assert.All(rows, r => Assert.Equal(1, Convert.ToInt32(r["Favorite"])));
            Assert.Equal("Home (192.0.2.1:4525,4524)", rows.Single(r => Convert.ToInt32(r["OrbId"]) == -1)["Message"]);

            again.ToggleFavorite(-1);
            Assert.True(again.RemoveRemote(-2));
            rows = new Remotes(dir).GetRemotes().Rows.Cast<DataRow>().ToList();
            Assert.Single(rows);
            Assert.Equal(0, Convert.ToInt32(rows[0]["Favorite"]));
        }

        [Fact]
        public void Memories_AddUpdateDelete_Persist()
        {
            var mem = new RadioMemories(dir);
            mem.GetMemories();
            mem.AddMemory("Calling", 14074000, "USB");
            // The first memory is added without saveDataTable, yet it is expected after reopening
            // once this second add has saved.
            mem.AddMemory("Remote", 7030000, "CW", orbid: 42, saveDataTable: true);
            // The lookup returns the Id of the matching memory, 2 here, and -1 when no memory
            // matches that frequency and orbid.
            Assert.Equal(2, mem.FrequencyExistsForOrbId(7030000, 42));
            Assert.Equal(-1, mem.FrequencyExistsForOrbId(7030000, 0));

            var again = new RadioMemories(dir);
            var rows = again.GetMemories().Rows.Cast<DataRow>().ToList();
            // Rows come back ordered by frequency and read as numbers. The memory added without an
            // orbid is marked Local 1, while the one for orbid 42 is marked 0.
            Assert.Equal(new[] { 7030000.0, 14074000.0 }, rows.Select(r => Convert.ToDouble(r["Frequency"])));
            Assert.Equal(1, Convert.ToInt32(rows[1]["Local"]));
            Assert.Equal(0, Convert.ToInt32(rows[0]["Local"]));

            again.UpdateMemory(1, "FT8", 14074000, "DATA", saveDataTable: true);
            Assert.True(again.RemoveMemory(2));
            Assert.False(again.RemoveMemory(99));

            rows = new RadioMemories(dir).GetMemories().Rows.Cast<DataRow>().ToList();
            Assert.Single(rows);
            Assert.Equal("FT8", rows[0]["Name"]);
            Assert.Equal("DATA", rows[0]["Mode"]);
        }

        [Fact]
        public void Memories_SettingsTable_InsertsThenUpdates()
        {
            var mem = new RadioMemories(dir);
            // A missing setting returns the supplied default. The two saves exercise the insert
            // path and then the update path.
            Assert.Equal("all", mem.GetSetting("typeSelected", "all"));
            Assert.True(mem.SaveSetting("typeSelected", "local"));
            Assert.True(mem.SaveSetting("typeSelected", "remote"));
            Assert.Equal("remote", new RadioMemories(dir).GetSetting("typeSelected"));
        }

        [Fact]
        public void Memories_OldTable_IsUpgraded()
        {
            // The old schema stores Frequency as text and has no OrbId column. After upgrade, the
            // frequency reads back as a double and OrbId defaults to 0.
            using (var c = new SQLiteConnection("Data Source=" + Path.Combine(dir, "Memories.db")))
            {
                c.Open();
                using (var cmd = new SQLiteCommand("CREATE TABLE memories (Id INT PRIMARY KEY, Name TEXT, Frequency TEXT, Mode TEXT, Filter TEXT, Shift TEXT, Offset TEXT, TEN TEXT, TSQL TEXT, DEN TEXT, DCS TEXT);"
                    + "INSERT INTO memories VALUES (1, 'Old', '3573000', 'USB', '', '', '', '', '', '', '');", c))
                {
                    cmd.ExecuteNonQuery();
                }
            }

            var rows = new RadioMemories(dir).GetMemories().Rows.Cast<DataRow>().ToList();
            Assert.Single(rows);
            Assert.Equal(3573000.0, rows[0]["Frequency"]);
            Assert.Equal(0, Convert.ToInt32(rows[0]["OrbId"]));

            // An older table without the DCS column cannot be copied; its memories stay.
            var older = Path.Combine(dir, "older");
            Directory.CreateDirectory(older);
            using (var c = new SQLiteConnection("Data Source=" + Path.Combine(older, "Memories.db")))
            {
                c.Open();
                using (var cmd = new SQLiteCommand("CREATE TABLE memories (Id INT PRIMARY KEY, Name TEXT, Frequency TEXT, Mode TEXT, Filter TEXT, Shift TEXT, Offset TEXT, TEN TEXT, TSQL TEXT, DEN TEXT);"
                    + "INSERT INTO memories VALUES (1, 'Old', '3573000', 'USB', '', '', '', '', '', '');", c))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            new RadioMemories(older);
            using (var c = new SQLiteConnection("Data Source=" + Path.Combine(older, "Memories.db")))
            {
                c.Open();
                // SQLite returns integer results as Int64, hence 1L.
                Assert.Equal(1L, new SQLiteCommand("SELECT COUNT(*) FROM memories", c).ExecuteScalar());
            }
        }

        [Fact]
        public void Engine_LoadsRowsOnce_KeepsAFailedRowForTheNextSave_StopsOnAFailedCount()
        {
            var db = new Engine();
            Exception e;
            Assert.True(db.Open(Path.Combine(dir, "Engine.db"), out e));
            db.ExecuteNonQuery(db.NewCommand("CREATE TABLE log (line TEXT); INSERT INTO log VALUES ('a'); CREATE TABLE settings (name TEXT PRIMARY KEY, value TEXT);"), out e);
            Assert.Single(db.GetDataTable(db.NewCommand("SELECT * FROM log"), out e).Rows);

            // The row added in memory conflicts with the row inserted directly on the primary key,
            // so the first save is expected to fail. The test expects the unsaved row to be kept,
            // so the save after the DELETE writes it and "20m" is read back.
            var t = db.GetDataTable(db.NewCommand("SELECT * FROM settings"), out e);
            t.Rows.Add("band", "20m");
            db.ExecuteNonQuery(db.NewCommand("INSERT INTO settings VALUES ('band', '40m')"), out e);
            db.SaveDataTable(t, out e);
            db.ExecuteNonQuery(db.NewCommand("DELETE FROM settings"), out e);
            db.SaveDataTable(t, out e);
            Assert.Equal("20m", db.ExecuteScalar(db.NewCommand("SELECT value FROM settings WHERE name = 'band'"), out e));

            var data = new System.Collections.Generic.Dictionary<string, string> { { "name", "mode" }, { "value", "CW" } };
            // The trailing AND leaves the WHERE clause invalid. The call is expected to return
            // false and set the exception without inserting anything, so the count stays at 1.
            Assert.False(db.UpdateOrInsert("settings", data, "name = @NAME AND", out e));
            Assert.NotNull(e);
            Assert.Equal(1L, db.ExecuteScalar(db.NewCommand("SELECT COUNT(*) FROM settings"), out e));
        }
    }
}
