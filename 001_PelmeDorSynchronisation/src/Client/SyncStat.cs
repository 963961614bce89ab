/*
 * Holds synchronisation figures for one table on the client: the table name, a server modification
 * time and last id, upload and download totals, and a timestamp for the record itself. Each
 * property is a plain get/set over a private field with no checks, so null, negative or zero
 * values are stored as given. The constructors fill different subsets of the fields, and any field
 * they leave out keeps its default value.
 */
using System;

namespace PelmeDor.Synchronisation.Client
{
        public class SyncStat
        {
                private string tableName;
                public string TableName
                {
                        get { return tableName; }
                        set { tableName = value; }
                }

                /// <summary>
                /// Nullable, so a missing time stays distinct from any real one; it is null after
                /// the parameterless constructor unless set later.
                /// </summary>
                private DateTime? serverLastModified;
                public DateTime? ServerLastModified
                {
                        get { return serverLastModified; }
                        set { serverLastModified = value; }
                }

                private long serverLastId;
                public long ServerLastId
                {
                        get { return serverLastId; }
                        set { serverLastId = value; }
                }

                private long uploadTotal;
                public long UploadTotal
                {
                        get { return uploadTotal; }
                        set { uploadTotal = value; }
                }

                private long downloadTotal;
                public long DownloadTotal
                {
                        get { return downloadTotal; }
                        set { downloadTotal = value; }
                }

                /// <summary>
                /// No constructor sets this, so it stays null until assigned through the property.
                /// </summary>
                private DateTime? syncStatLastModified;
                public DateTime? SyncStatLastModified
                {
                        get { return syncStatLastModified; }
                        set { syncStatLastModified = value; }
                }

                /// <summary>
                /// Leaves every field at its default: TableName and both DateTime? values null, and
                /// the three long values 0.
                /// </summary>
                public SyncStat() { }

                /// <summary>
                /// UploadTotal and DownloadTotal stay 0 here.
                /// </summary>
                public SyncStat(string tableName, DateTime? serverLastModified, long serverLastId)
                {
                        TableName = tableName;
                        ServerLastModified = serverLastModified;
                        ServerLastId = serverLastId;
                }

                /// <summary>
                /// Sets every field except SyncStatLastModified, which remains null.
                /// </summary>
                public SyncStat(string tableName, DateTime? serverLastModified, long serverLastId, long uploadTotal, long downloadTotal)
                {
                        TableName = tableName;
                        ServerLastModified = serverLastModified;
                        ServerLastId = serverLastId;
                        UploadTotal = uploadTotal;
                        DownloadTotal = downloadTotal;
                }
        }
}
