/*
 * Builds a fresh SQLite device database and registers one GenericSQLiteClientTableSynchroniser per
 * table with the static SyncHelper. It then starts a single sync and waits for
 * AfterSynchronisation before printing the tables again. All of SyncHelper's settings and
 * synchronisers are set before Initialise, and the event handlers are attached before Synchronise
 * so that the first progress events are seen.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using PelmeDor.Mobile.Common;
using PelmeDor.Synchronisation;
using PelmeDor.Synchronisation.Client;

// Syncs a device database (a Customer table and a CustomerNote table that refers to it, with one
// new local customer and its note) with the sync service, then prints both tables.
// Usage: SyncExample.exe [service URL] [device database file]
class SyncExample
{
    static void Main(string[] args)
    {
        string url = args.Length > 0 ? args[0] : "http://127.0.0.1:8085/sync";
        string file = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "device.db");
        // File.Delete does not throw when the file is absent, so every run starts from an empty
        // database.
        File.Delete(file);

        SQLiteConnection connection = new SQLiteConnection("Data Source=" + file);
        connection.Open();
        // System.Data.SQLite runs every statement in this one command text. Both rows use Id -1
        // and Dirty = 1, and the note's CustomerId points at customer -1. Dirty is the column
        // named as the fourth synchroniser argument below.
        Run(connection, @"CREATE TABLE Customer (Id INTEGER PRIMARY KEY, Name TEXT, City TEXT, Dirty INTEGER NOT NULL DEFAULT 0, DirtiedAgain INTEGER NOT NULL DEFAULT 0);
            CREATE TABLE CustomerNote (Id INTEGER PRIMARY KEY, CustomerId INTEGER, Note TEXT, Dirty INTEGER NOT NULL DEFAULT 0, DirtiedAgain INTEGER NOT NULL DEFAULT 0);
            INSERT INTO Customer (Id, Name, City, Dirty) VALUES (-1, 'Corner Shop', 'Hull', 1);
            INSERT INTO CustomerNote (Id, CustomerId, Note, Dirty) VALUES (-1, -1, 'New customer, cash only', 1);");
        Print(connection, "Before");

        SyncHelper.Connection = connection;
        SyncHelper.SyncServiceUrl = url;
        SyncHelper.DeviceIdentifier = "EXAMPLE-DEVICE-01";
        // With timed synchronisation off, only the explicit Synchronise call below runs a sync.
        SyncHelper.EnableTimedSynchronisation = false;
        SyncHelper.Synchronisers.Add(new GenericSQLiteClientTableSynchroniser("Customer", "Customer", "Id", "Dirty",
            new List<SyncColumnInfo> { new SyncColumnInfo("Name", SyncDirection.BiDirectional), new SyncColumnInfo("City", SyncDirection.BiDirectional) },
            new List<FieldInfo> { new FieldInfo("CustomerNote", "CustomerId") }, connection));
        SyncHelper.Synchronisers.Add(new GenericSQLiteClientTableSynchroniser("CustomerNote", "CustomerNote", "Id", "Dirty",
            new List<SyncColumnInfo> { new SyncColumnInfo("CustomerId", SyncDirection.BiDirectional), new SyncColumnInfo("Note", SyncDirection.BiDirectional) },
            null, connection));
        SyncHelper.Initialise();

        ManualResetEvent done = new ManualResetEvent(false);
        SyncHelper.SyncManager.SyncUpdate += (s, e) =>
        {
            // A failed sync reports through the same event with Exception set, and SyncProgress is
            // not read in that case.
            if (e.Exception != null)
                Console.WriteLine("Sync error: {0}", e.Exception.Message);
            else
                Console.WriteLine("Progress: table '{0}' uploaded {1}, downloaded {2}{3}", e.SyncProgress.TableName,
                    e.SyncProgress.UploadedInBatch, e.SyncProgress.DownloadedInBatch, e.SyncProgress.Complete ? " - complete" : "");
        };
        // Setting the event here lets the main thread continue as soon as the sync has finished.
        SyncHelper.SyncManager.AfterSynchronisation += (s, e) => done.Set();
        SyncHelper.Synchronise();
        // Waits up to 60 seconds. If the event never fires, or the manager still reports busy, the
        // thread sleeps once more for half a second before printing. For example, an event at 3
        // seconds with IsBusy false prints at once.
        if (!done.WaitOne(TimeSpan.FromSeconds(60)) || SyncHelper.SyncManager.IsBusy)
            Thread.Sleep(500);

        Print(connection, "After");
    }

    static void Run(SQLiteConnection connection, string sql)
    {
        using (SQLiteCommand cmd = new SQLiteCommand(sql, connection)) cmd.ExecuteNonQuery();
    }

    static void Print(SQLiteConnection connection, string title)
    {
        Console.WriteLine("{0}:", title);
        foreach (string table in new[] { "Customer", "CustomerNote" })
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM " + table + " ORDER BY Id", connection))
            using (SQLiteDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    List<string> fields = new List<string>();
                    // Every column is printed, including Dirty and DirtiedAgain, so a change in
                    // the flags shows up between Before and After.
                    for (int i = 0; i < reader.FieldCount; i++) fields.Add(reader.GetName(i) + "=" + reader.GetValue(i));
                    Console.WriteLine("  {0}: {1}", table, string.Join(", ", fields.ToArray()));
                }
    }
}
