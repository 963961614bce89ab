/*
 * Tests the sync client end to end against the running service, with a private in-memory SQLite
 * database acting as the device. Each test gets two device tables with GUID-suffixed names, a
 * parent and a child that points to it through ParentId, so its rows never meet other tests' rows
 * in the shared server database. The helpers create matching server tables, build a synchroniser
 * per table and run a SyncManager. They collect every SyncUpdate event and poll IsBusy until the
 * background run ends. Local rows inserted with negative ids and Dirty = 1 are expected to come
 * back with server ids and cleared flags.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Threading;
using System.Windows.Forms;
using PelmeDor.Mobile.Common;
using PelmeDor.Synchronisation;
using PelmeDor.Synchronisation.Client;
using Xunit;

namespace Tests
{
    [Collection("server")]
    public class SyncTests : IDisposable
    {
        private readonly StubServer server;
        /// <summary>
        /// An in-memory database lasts only while this connection is open. xUnit builds a new class
        /// instance per test, so every test starts with empty tables.
        /// </summary>
        private readonly SQLiteConnection device = new SQLiteConnection("Data Source=:memory:");
        /// <summary>
        /// The "N" format drops the hyphens, leaving only letters and digits in the table name.
        /// </summary>
        private readonly string parent = "Parent" + Guid.NewGuid().ToString("N");
        private readonly string child = "Child" + Guid.NewGuid().ToString("N");

        public SyncTests(StubServer server)
        {
            this.server = server;
            device.Open();
            foreach (string table in new[] { parent, child })
                Device("CREATE TABLE [" + table + "] (Id INTEGER PRIMARY KEY, Name TEXT, ParentId INTEGER, Dirty INTEGER NOT NULL DEFAULT 0, DirtiedAgain INTEGER NOT NULL DEFAULT 0)");
        }

        public void Dispose()
        {
            device.Dispose();
        }

        /// <summary>
        /// Serves both statements and queries: ExecuteScalar returns the first column of the first
        /// row, or null when there is none.
        /// </summary>
        private object Device(string sql)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(sql, device)) return cmd.ExecuteScalar();
        }

        private void ServerRows(string table, params string[] rows)
        {
            // IF NOT EXISTS lets several calls add rows to one table. Each row string is a raw SQL
            // value list in the order Id, LastModified, Name, ParentId.
            server.Execute("CREATE TABLE IF NOT EXISTS [" + table + "] (Id INTEGER PRIMARY KEY AUTOINCREMENT, LastModified TEXT NOT NULL, Name, ParentId)");
            foreach (string row in rows) server.Execute("INSERT INTO [" + table + "] (Id, LastModified, Name, ParentId) VALUES (" + row + ")");
        }

        private GenericSQLiteClientTableSynchroniser Synchroniser(string table, SyncDirection direction = SyncDirection.BiDirectional)
        {
            // The same name is used for the local and the server table, with Id as key and Dirty
            // as change flag. Name and ParentId both sync in the given direction. Only the parent
            // gets a FieldInfo naming the child's ParentId, which the upload test relies on to see
            // new parent ids written into child rows.
            return new GenericSQLiteClientTableSynchroniser(table, table, "Id", "Dirty",
                new List<SyncColumnInfo> { new SyncColumnInfo("Name", direction), new SyncColumnInfo("ParentId", direction) },
                table == parent ? new List<FieldInfo> { new FieldInfo(child, "ParentId") } : null, device);
        }

        private SyncManager Manager(string url = null)
        {
            // The sync stat provider uses the same device connection, so resume points are stored
            // beside the test rows and can be read back by the tests.
            SyncManager manager = new SyncManager(new SQLiteSyncStatProvider(device), url ?? server.SyncUrl, "TEST-DEVICE");
            manager.Synchronisers.Add(parent, Synchroniser(parent));
            manager.Synchronisers.Add(child, Synchroniser(child));
            return manager;
        }

        private static void WaitUntilIdle(SyncManager manager)
        {
            // Polls for up to 600 × 50 ms, that is 30 seconds, then fails the test if a run is
            // still going.
            for (int i = 0; i < 600 && manager.IsBusy; i++) Thread.Sleep(50);
            Assert.False(manager.IsBusy, "sync did not finish");
        }

        private static List<SyncUpdateEventArgs> Run(SyncManager manager)
        {
            List<SyncUpdateEventArgs> updates = new List<SyncUpdateEventArgs>();
            // Subscribing before Synchronise means events from the very start of the run are
            // captured.
            manager.SyncUpdate += (s, e) => updates.Add(e);
            manager.Synchronise();
            WaitUntilIdle(manager);
            return updates;
        }

        [Fact]
        public void UploadReplacesClientIdsEverywhereAndClearsDirtyFlags()
        {
            Device("INSERT INTO [" + parent + "] (Id, Name, Dirty) VALUES (-1, 'new parent', 1)");
            // The child refers to the new parent by its local id -1, which must be rewritten once
            // the server assigns the real id.
            Device("INSERT INTO [" + child + "] (Id, Name, ParentId, Dirty) VALUES (-1, 'new child', -1, 1)");

            List<SyncUpdateEventArgs> updates = Run(Manager());

            Assert.DoesNotContain(updates, u => u.Exception != null);
            long parentId = (long)Device("SELECT Id FROM [" + parent + "] WHERE Name = 'new parent'");
            Assert.True(parentId > 0);
            Assert.Equal(parentId, (long)Device("SELECT ParentId FROM [" + child + "]"));
            // Adds the sums of both tables; each table holds one row here, so SUM returns an
            // integer rather than NULL.
            Assert.Equal(0L, (long)Device("SELECT SUM(Dirty) FROM [" + parent + "]") + (long)Device("SELECT SUM(Dirty) FROM [" + child + "]"));
            Assert.Equal("new parent", server.Scalar("SELECT Name FROM [" + parent + "] WHERE Id = " + parentId));
            Assert.Equal(parentId, server.Scalar("SELECT ParentId FROM [" + child + "]"));
        }

        [Fact]
        public void DownloadInsertsUpdatesAndStoresResumePoint()
        {
            ServerRows(parent, "5, '2026-03-01 10:00:00.0000000', 'five', NULL", "6, '2026-03-02 10:00:00.0000000', 'six', 5");
            // A clean local row with the same id as server row 5, so the download must overwrite
            // its name.
            Device("INSERT INTO [" + parent + "] (Id, Name) VALUES (5, 'old five')");
            SyncManager manager = Manager();

            Run(manager);

            Assert.True(manager.DataDownloaded);
            Assert.Equal("five", Device("SELECT Name FROM [" + parent + "] WHERE Id = 5"));
            Assert.Equal(5L, (long)Device("SELECT ParentId FROM [" + parent + "] WHERE Id = 6"));
            Assert.Equal(DBNull.Value, Device("SELECT ParentId FROM [" + parent + "] WHERE Id = 5"));
            SyncStat stat = new SQLiteSyncStatProvider(device).GetSyncStat(parent);
            // The resume point is the last downloaded row: id 6 together with its LastModified
            // value.
            Assert.Equal(6, stat.ServerLastId);
            Assert.Equal(new DateTime(2026, 3, 2, 10, 0, 0), stat.ServerLastModified);
        }

        [Fact]
        public void StoredSyncStatResumesDownload()
        {
            ServerRows(parent, "1, '2026-03-01 10:00:00.0000000', 'one', NULL", "2, '2026-03-01 10:00:00.0000000', 'two', NULL",
                "3, '2026-03-02 10:00:00.0000000', 'three', NULL");
            // The stored point is row 1's timestamp with id 1. Row 2 has the same timestamp but a
            // larger id and row 3 is later, so only rows 2 and 3 are fetched, giving "2,3".
            new SQLiteSyncStatProvider(device).UpdateSyncStat(new SyncStat(parent, new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc), 1));

            Run(Manager());

            Assert.Equal("2,3", Device("SELECT group_concat(Id) FROM (SELECT Id FROM [" + parent + "] ORDER BY Id)"));
        }

        [Fact]
        public void FullBatchesRepeatUntilAllIsSent()
        {
            ServerRows(parent, "1, '2026-03-01 10:00:00.0000000', 'one', NULL", "2, '2026-03-01 11:00:00.0000000', 'two', NULL",
                "3, '2026-03-01 12:00:00.0000000', 'three', NULL");
            // Three dirty child rows with an upload batch size of 2 need two uploads, of 2 rows
            // and then 1.
            Device("INSERT INTO [" + child + "] (Id, Name, Dirty) VALUES (-1, 'a', 1), (-2, 'b', 1), (-3, 'c', 1)");
            SyncManager manager = Manager();
            manager.DownloadBatchSize = 2;
            manager.UploadBatchSize = 2;

            List<SyncUpdateEventArgs> updates = Run(manager);

            Assert.Equal(3L, (long)Device("SELECT COUNT(*) FROM [" + parent + "]"));
            Assert.Equal(0L, (long)Device("SELECT COUNT(*) FROM [" + child + "] WHERE Dirty <> 0 OR Id < 0"));
            Assert.Equal(3L, (long)server.Scalar("SELECT COUNT(*) FROM [" + child + "]"));
            // Three parent rows with a download batch size of 2 arrive as batches of 2 and 1, so
            // exactly two parent progress events report downloaded rows.
            Assert.Equal(2, updates.FindAll(u => u.SyncProgress != null && u.SyncProgress.TableName == parent && u.SyncProgress.DownloadedInBatch > 0).Count);
        }

        [Fact]
        public void UploadOfServerRowUpdatesIt()
        {
            ServerRows(parent, "7, '2026-03-01 10:00:00.0000000', 'seven', NULL");
            // The stored point already covers row 7, so the download does not fetch it again over
            // the local edit.
            new SQLiteSyncStatProvider(device).UpdateSyncStat(new SyncStat(parent, new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc), 7));
            // A positive id with Dirty = 1 names an existing server row. The upload updates it,
            // and the server row count stays at 1.
            Device("INSERT INTO [" + parent + "] (Id, Name, Dirty) VALUES (7, 'seven edited', 1)");
            // A clean child row whose ParentId 0 matches no parent; the test expects that value to
            // stay unchanged.
            Device("INSERT INTO [" + child + "] (Id, Name, ParentId) VALUES (3, 'no parent', 0)");

            Run(Manager());

            Assert.Equal("seven edited", server.Scalar("SELECT Name FROM [" + parent + "] WHERE Id = 7"));
            Assert.Equal(1L, (long)server.Scalar("SELECT COUNT(*) FROM [" + parent + "]"));
            Assert.Equal(0L, (long)Device("SELECT Dirty FROM [" + parent + "] WHERE Id = 7"));
            Assert.Equal(0L, (long)Device("SELECT ParentId FROM [" + child + "] WHERE Id = 3"));
        }

        [Fact]
        public void RowDirtiedAgainDuringUploadStaysDirty()
        {
            Device("INSERT INTO [" + parent + "] (Id, Name, Dirty, DirtiedAgain) VALUES (-4, 'edited twice', 1, 1)");
            GenericSQLiteClientTableSynchroniser synchroniser = Synchroniser(parent);
            // With DirtiedAgainUpdateNeeded set, GetChanges resets DirtiedAgain to 0 on the rows
            // it returns. An edit made after that sets the flag again, and ChangeSent then keeps
            // the row dirty under its new id so the later edit is still sent.
            synchroniser.DirtiedAgainUpdateNeeded = true;

            SyncTable changes = synchroniser.GetChanges(10);
            Assert.Equal(-4, changes.Records[0].ClientId);
            // Values follow the column list order, Name then ParentId; the NULL ParentId is read
            // back as null.
            Assert.Equal(new object[] { "edited twice", null }, changes.Records[0].Values);
            Assert.Equal(0L, (long)Device("SELECT DirtiedAgain FROM [" + parent + "]"));

            Device("UPDATE [" + parent + "] SET Name = 'edited three times', DirtiedAgain = 1");
            synchroniser.ChangeSent(new SyncRecordChangeResult { ClientId = -4, ServerId = 40, Success = true });

            Assert.Equal(1L, (long)Device("SELECT Dirty FROM [" + parent + "] WHERE Id = 40"));
        }

        [Fact]
        public void BeforeSynchronisationCanCancel()
        {
            Device("INSERT INTO [" + parent + "] (Id, Name, Dirty) VALUES (-1, 'kept local', 1)");
            SyncManager manager = Manager();
            bool after = false;
            // Setting Cancel skips the run, yet AfterSynchronisation is still raised and the dirty
            // local row keeps its id -1.
            manager.BeforeSynchronisation += (s, e) => e.Cancel = true;
            manager.AfterSynchronisation += (s, e) => after = true;

            Run(manager);

            Assert.True(after);
            Assert.Equal(-1L, (long)Device("SELECT Id FROM [" + parent + "]"));
        }

        [Fact]
        public void SecondSynchroniseWhileBusyIsRefused()
        {
            SyncManager manager = Manager();
            ManualResetEvent release = new ManualResetEvent(false);
            int started = 0;
            // The handler holds the first run for up to 10 seconds, so the manager is still busy
            // when the second Synchronise call arrives. The count is changed with Interlocked
            // because the handler may run on another thread.
            manager.BeforeSynchronisation += (s, e) => { Interlocked.Increment(ref started); release.WaitOne(10000); };

            manager.Synchronise();
            manager.Synchronise();
            release.Set();
            WaitUntilIdle(manager);

            Assert.Equal(1, started);
        }

        [Fact]
        public void ServiceFailureReachesSyncUpdate()
        {
            Device("INSERT INTO [" + parent + "] (Id, Name, Dirty) VALUES (-1, 'unsent', 1)");

            // Points at a missing path under /files so the request fails. The test expects a
            // WebException in SyncUpdate and the row still dirty.
            List<SyncUpdateEventArgs> updates = Run(Manager("http://127.0.0.1:" + server.Port + "/files/missing"));

            Assert.Contains(updates, u => u.Exception is System.Net.WebException);
            Assert.Equal(1L, (long)Device("SELECT Dirty FROM [" + parent + "]"));
        }

        [Fact]
        public void FilterParameterIsReplacedAndApplied()
        {
            ServerRows(parent, "1, '2026-03-01 10:00:00.0000000', 'Leeds', NULL", "2, '2026-03-01 11:00:00.0000000', 'York', NULL");
            SyncManager manager = Manager();
            manager.SetFilterParameter(parent, "Name", "Leeds");
            // Setting the same key a second time replaces the first value, so only York is
            // downloaded.
            manager.SetFilterParameter(parent, "Name", "York");

            Run(manager);

            Assert.Equal("York", Device("SELECT group_concat(Name) FROM [" + parent + "]"));
        }

        [Fact]
        public void FilterParameterHelperFormatsAndLooksUp()
        {
            List<FilterParameter> filters = new List<FilterParameter>
            {
                new FilterParameter { Key = "a", Value = "1" },
                new FilterParameter { Key = "b", Value = "" },
                new FilterParameter { Key = "a", Value = "3" },
            };

            // Pairs are joined as key=value with ';' in list order, keeping duplicate keys and
            // empty values; an empty list gives "". GetValue returns the first match ("1", not
            // "3"), "" for an empty value and null for a missing key.
            Assert.Equal("a=1;b=;a=3", FilterParameterHelper.GetFilterParametersAsString(filters));
            Assert.Equal("", FilterParameterHelper.GetFilterParametersAsString(new List<FilterParameter>()));
            Assert.Equal("1", FilterParameterHelper.GetValue(filters, "a"));
            Assert.Equal("", FilterParameterHelper.GetValue(filters, "b"));
            Assert.Null(FilterParameterHelper.GetValue(filters, "c"));
        }

        [Fact]
        public void ColumnsSplitByDirection()
        {
            SyncColumnInfo[] columns = { new SyncColumnInfo("up", SyncDirection.Upload), new SyncColumnInfo("both", SyncDirection.BiDirectional), new SyncColumnInfo("down", SyncDirection.Download) };

            // Upload names come from Upload and BiDirectional columns, download names from
            // BiDirectional and Download, each in their original order.
            Assert.Equal(new[] { "up", "both" }, SyncColumnInfo.GetColumnNamesForUpload(columns));
            Assert.Equal(new[] { "both", "down" }, SyncColumnInfo.GetColumnNamesForDownload(columns));
            Assert.Empty(Synchroniser(parent, SyncDirection.Download).GetChanges(10).Records);
        }

        [Fact]
        public void SyncHelperRunsTimedManualAndCancelledSyncs()
        {
            Device("INSERT INTO [" + parent + "] (Id, Name, Dirty) VALUES (-1, 'timed', 1)");
            // SyncHelper is static and keeps its settings between tests, so every setting it needs
            // is assigned here before Initialise.
            SyncHelper.Connection = device;
            SyncHelper.SyncServiceUrl = server.SyncUrl;
            SyncHelper.DeviceIdentifier = "TEST-DEVICE";
            SyncHelper.Synchronisers.Clear();
            SyncHelper.Synchronisers.Add(Synchroniser(parent));
            SyncHelper.EnableTimedSynchronisation = true;
            SyncHelper.SyncIntervalSeconds = 1;
            SyncHelper.Initialise();
            try
            {
                // Checks for up to 200 × 50 ms, about 10 seconds, until no negative id is left.
                // DoEvents lets pending window messages run between the checks.
                for (int i = 0; i < 200 && (long)Device("SELECT MIN(Id) FROM [" + parent + "]") < 0; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
                WaitUntilIdle(SyncHelper.SyncManager);
                Assert.Equal(0L, (long)Device("SELECT COUNT(*) FROM [" + parent + "] WHERE Id < 0 OR Dirty <> 0"));
            }
            finally
            {
                // Timed sync is switched off in finally so the static helper does not go on
                // syncing after this test.
                SyncHelper.EnableTimedSynchronisation = false;
            }

            Device("INSERT INTO [" + parent + "] (Id, Name, Dirty) VALUES (-2, 'manual', 1)");
            SyncHelper.EnableManualSynchronisation = false;
            // With manual sync disabled this call starts nothing; the row with id -2 is still
            // unsent after the next step.
            SyncHelper.Synchronise();
            Assert.False(SyncHelper.SyncManager.IsBusy);
            SyncHelper.EnableManualSynchronisation = true;

            // Calling Cancel from BeforeSynchronisation stops this run, so the row with id -2
            // keeps its negative id.
            BeforeSynchronisationEventHandler cancel = (s, e) => SyncHelper.Cancel();
            SyncHelper.SyncManager.BeforeSynchronisation += cancel;
            SyncHelper.Synchronise();
            WaitUntilIdle(SyncHelper.SyncManager);
            Assert.Equal(1L, (long)Device("SELECT COUNT(*) FROM [" + parent + "] WHERE Id < 0"));

            // The cancelling handler is removed first, or it would also stop the forced run.
            SyncHelper.SyncManager.BeforeSynchronisation -= cancel;
            SyncHelper.EnableManualSynchronisation = false;
            // ForceSynchronise runs even though manual sync is disabled, and it uploads the row
            // with id -2.
            SyncHelper.ForceSynchronise();
            WaitUntilIdle(SyncHelper.SyncManager);
            SyncHelper.EnableManualSynchronisation = true;
            Assert.Equal(0L, (long)Device("SELECT COUNT(*) FROM [" + parent + "] WHERE Id < 0"));
        }
    }
}
