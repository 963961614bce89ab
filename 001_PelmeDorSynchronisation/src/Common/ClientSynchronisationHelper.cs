using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace PelmeDor.Synchronisation.Common
{
    public static class ClientSynchronisationHelper
    {
        /// <summary>
        /// Turns selected device rows into records: a negative id is a temporary client id, any
        /// other the server's id. Values follow columnNames; DBNull becomes null.
        /// </summary>
        public static List<SyncRecord> CreateSyncRecordsFromDataTable(DataTable dataTable, string idColumnName, string[] columnNames)
        {
            List<SyncRecord> records = new List<SyncRecord>();
            foreach (DataRow row in dataTable.Rows)
            {
                long id = Convert.ToInt64(row[idColumnName]);
                SyncRecord record = new SyncRecord();
                if (id < 0)
                    record.ClientId = id;
                else
                    record.ServerId = id;
                record.Values = columnNames.Select(c => row[c] == DBNull.Value ? null : row[c]).ToArray();
                records.Add(record);
            }
            return records;
        }

        public static void RemoveDirtyFlag(string tableName, string idColumnName, string dirtyColumnName, long id, SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(connection))
            {
                cmd.CommandText = string.Format("UPDATE [{0}] SET [{1}] = 0 WHERE [{2}] = @Id", tableName, dirtyColumnName, idColumnName);
                cmd.Parameters.AddWithValue("@Id", id);
                cmd.ExecuteNonQuery();
            }
        }

        public static bool RecordExists(string tableName, string idColumnName, long id, SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(connection))
            {
                cmd.CommandText = string.Format("SELECT COUNT(*) FROM [{0}] WHERE [{1}] = @Id", tableName, idColumnName);
                cmd.Parameters.AddWithValue("@Id", id);
                return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
            }
        }
    }
}
