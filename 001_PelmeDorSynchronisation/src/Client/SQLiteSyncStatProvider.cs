using System;
using System.Data.SQLite;
using System.IO;

namespace PelmeDor.Synchronisation.Client
{
    /// <summary>
    /// Keeps SyncStat rows in the device's own SQLite database, in the table that SyncStat.sql
    /// (shipped in this assembly) creates when it is missing.
    /// </summary>
    public class SQLiteSyncStatProvider : ISyncStatProvider
    {
        private readonly SQLiteConnection connection;

        public SQLiteSyncStatProvider(SQLiteConnection connection)
        {
            this.connection = connection;

            string schema;
            using (Stream stream = typeof(SQLiteSyncStatProvider).Assembly.GetManifestResourceStream("PelmeDor.Synchronisation.Client.SyncStat.sql"))
            using (StreamReader reader = new StreamReader(stream))
            {
                schema = reader.ReadToEnd();
            }
            using (SQLiteCommand cmd = new SQLiteCommand(schema, connection))
            {
                cmd.ExecuteNonQuery();
            }
        }

        public SyncStat GetSyncStat(string tableName)
        {
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT TableName, ServerLastModified, ServerLastId, UploadTotal, DownloadTotal, SyncStatLastModified FROM SyncStat WHERE TableName = @TableName", connection))
            {
                cmd.Parameters.AddWithValue("@TableName", tableName);
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                        return null;

                    SyncStat syncStat = new SyncStat(reader.GetString(0), ReadDate(reader, 1), reader.GetInt64(2), reader.GetInt64(3), reader.GetInt64(4));
                    syncStat.SyncStatLastModified = ReadDate(reader, 5);
                    return syncStat;
                }
            }
        }

        public void UpdateSyncStat(SyncStat syncStat)
        {
            syncStat.SyncStatLastModified = DateTime.UtcNow;
            using (SQLiteCommand cmd = new SQLiteCommand("INSERT OR REPLACE INTO SyncStat (TableName, ServerLastModified, ServerLastId, UploadTotal, DownloadTotal, SyncStatLastModified) VALUES (@TableName, @ServerLastModified, @ServerLastId, @UploadTotal, @DownloadTotal, @SyncStatLastModified)", connection))
            {
                cmd.Parameters.AddWithValue("@TableName", syncStat.TableName);
                cmd.Parameters.AddWithValue("@ServerLastModified", (object)syncStat.ServerLastModified ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@ServerLastId", syncStat.ServerLastId);
                cmd.Parameters.AddWithValue("@UploadTotal", syncStat.UploadTotal);
                cmd.Parameters.AddWithValue("@DownloadTotal", syncStat.DownloadTotal);
                cmd.Parameters.AddWithValue("@SyncStatLastModified", syncStat.SyncStatLastModified);
                cmd.ExecuteNonQuery();
            }
        }

        private static DateTime? ReadDate(SQLiteDataReader reader, int ordinal)
        {
            return reader.IsDBNull(ordinal) ? (DateTime?)null : DateTime.SpecifyKind(reader.GetDateTime(ordinal), DateTimeKind.Utc);
        }
    }
}
