using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using PelmeDor.Synchronisation.Common;

namespace PelmeDor.Synchronisation.Client
{
    /// <summary>
    /// A base class used to synchronise a specific table on the mobile device.
    /// </summary>
    public class GenericSQLiteClientTableSynchroniser : IClientTableSynchroniser
    {
        #region Members

        /// <summary>
        /// The name of this entity in the device's database.
        /// </summary>
        protected string entityName;

        /// <summary>
        /// The name of the table in the device's database.
        /// </summary>
        protected string tableName;

        /// <summary>
        /// The name of the unique identity column in the device's database.
        /// </summary>
        protected string idColumnName;

        /// <summary>
        /// The name of the dirty flag column in the device's database.
        /// </summary>
        protected string dirtyColumnName;

        /// <summary>
        /// The columns that are synchronised.
        /// </summary>
        protected List<SyncColumnInfo> columns = new List<SyncColumnInfo>();

        /// <summary>
        /// An array of the names of the columns that should be uploaded.
        /// </summary>
        protected string[] columnsForUpload = new string[0];

        /// <summary>
        /// An array of the names of the columns that should be downloaded.
        /// </summary>
        protected string[] columnsForDownload = new string[0];

        /// <summary>
        /// The fields which refer to this table's identity column.
        /// </summary>
        protected List<FieldInfo> foreignKeys = new List<FieldInfo>();

        /// <summary>
        /// An open connection to the device's SQLite database.
        /// </summary>
        protected SQLiteConnection connection = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new <see cref="GenericSQLiteClientTableSynchroniser"/> instance.
        /// </summary>
        /// <param name="entityName">The name of this entity in the device's database.</param>
        /// <param name="tableName">The name of the table in the device's database.</param>
        /// <param name="idColumnName">The name of the unique identity column in the device's database.</param>
        /// <param name="dirtyColumnName">The name of the dirty flag column in the device's database.</param>
        /// <param name="columns">The columns to upload/download.</param>
        /// <param name="foreignKeys">The fields which refer to this table's identity column.</param>
        /// <param name="connection">An open connection to the device's SQLite database.</param>
        public GenericSQLiteClientTableSynchroniser(string entityName, string tableName, string idColumnName, string dirtyColumnName, List<SyncColumnInfo> columns, List<FieldInfo> foreignKeys, SQLiteConnection connection)
        {
            this.entityName = entityName;
            this.tableName = tableName;
            this.idColumnName = idColumnName;
            this.dirtyColumnName = dirtyColumnName;
            this.connection = connection;

            if (columns != null)
            {
                this.columns = columns;
                // With no columns given, both name arrays stay empty, so this table is never
                // uploaded and is dropped from download requests.
                this.columnsForUpload = SyncColumnInfo.GetColumnNamesForUpload(columns.ToArray());
                this.columnsForDownload = SyncColumnInfo.GetColumnNamesForDownload(columns.ToArray());
            }

            if (foreignKeys != null)
                this.foreignKeys = foreignKeys;
        }

        #endregion


      
        public string[] ColumnsToDownload
        { 
            get 
            { 
                return this.columnsForDownload; 
            } 
        }

        #region Properties


        /// <summary>
        /// Gets the entity name.
        /// </summary>
        public string EntityName
        {
            get { return this.entityName; }
        }

        public string SyncStatName
        {
            get { return this.entityName; }
        }

        private List<FilterParameter> _FilterParameters;

        public List<FilterParameter> FilterParameters
        {
            private get { return _FilterParameters; }
            set { _FilterParameters = value; }
        }

        #endregion

        /// <summary>
        /// Gets a <see cref="SyncTable"/> containing recently modified records from the device.
        /// </summary>
        /// <param name="maxResults">The maximum results to return in this changeset.</param>
        /// <returns>A changes table.</returns>
        public virtual SyncTable GetChanges(int maxResults)
        {
            SyncTable changesTable = new SyncTable();
            changesTable.EntityName = this.EntityName;
            changesTable.ColumnNames = this.columnsForUpload;
            changesTable.Records = new List<SyncRecord>();

            // A table with no upload columns still returns an empty record list, not null, so
            // SyncManager drops it because it returns fewer records than requested.
            if(columnsForUpload.Length > 0)
            {
                // Build the select statement
                SQLiteCommand cmd = new SQLiteCommand(this.connection);
                cmd.CommandText = SQLiteCommandHelper.GetSelectStatement(this.tableName, this.idColumnName, this.dirtyColumnName, this.columnsForUpload, maxResults);

                // Use it to fill a DataTable
                DataTable dt = new DataTable();
                using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                {
                    da.Fill(dt);
                }

                // Build a SyncTable from it
                changesTable.Records = ClientSynchronisationHelper.CreateSyncRecordsFromDataTable(dt, this.idColumnName, this.columnsForUpload);

                // DirtiedAgain is cleared after the select, so a local edit made after this point
                // sets it again and ChangeSent can then tell that the record changed after upload.
                if (DirtiedAgainUpdateNeeded == true)
                {
                    this.UnsetDirtiedAgainBeforeUpload(changesTable);
                }
            }

            // Return changesTable to the caller
            return changesTable;
        }

        private bool _DirtiedAgainUpdateNeeded = false;

        public bool DirtiedAgainUpdateNeeded
        {
            get { return _DirtiedAgainUpdateNeeded; }
            set { _DirtiedAgainUpdateNeeded = value; }
        }

        /// <summary>
        /// Pass the SyncTable
        /// Set DirtiedAgain to 0 based on the ID that's in the SyncTable
        /// </summary>
        /// <param name="ChangesTable"></param>
        private void UnsetDirtiedAgainBeforeUpload(SyncTable ChangesTable)
        {
            UnsetDirtiedAgainBeforeUpload(ChangesTable, this.idColumnName, this.tableName, this.connection);
        }

        public static void UnsetDirtiedAgainBeforeUpload(SyncTable ChangesTable, string IdColumnName, string TableName, SQLiteConnection Connection)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(Connection))
            {
                foreach (SyncRecord rec in ChangesTable.Records)
                {
                    //if the ClientId isn't set then it will use the ServerId
                    if (rec.ClientId != 0)
                    {
                        // The id values are numbers written into the SQL text, while the table and
                        // column names come from the synchroniser's own settings.
                        cmd.CommandText = String.Format("UPDATE [{0}] SET DirtiedAgain = 0 WHERE [{1}] = {2}",
                            TableName,
                            IdColumnName,
                            rec.ClientId);
                    }
                    else
                    {
                        cmd.CommandText = String.Format("UPDATE [{0}] SET DirtiedAgain = 0 WHERE [{1}] = {2}",
                            TableName,
                            IdColumnName,
                            rec.ServerId);
                    }

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Find records that needs there foreign keys replacing then mark the record as uploaded / done
        /// Has to do both at the same time so the user doesn't lose and data.
        /// </summary>
        /// <param name="recordChangeResult"></param>
        public virtual void ChangeSent(SyncRecordChangeResult recordChangeResult)
        {
            // A non-zero ClientId marks a record that was created locally, whose temporary id must
            // be replaced with the server's.
            bool isCreate = recordChangeResult.ClientId != 0;

            // Build a list of table/field names for foreign key replacement
            List<FieldInfo> foreignKeyFields = new List<FieldInfo>();
            // The table's own id column is remapped first, then every foreign key field pointing
            // to it, all with the same client-to-server mapping.
            foreignKeyFields.Add(new FieldInfo(this.tableName, this.idColumnName));
            foreignKeyFields.AddRange(this.foreignKeys);

            // Update any foreign keys to refer to the newly created server id
            // Do everything inside of a transaction, so that if any updates fail, then we can revert the whole set of changes
            using (SQLiteTransaction transaction = this.connection.BeginTransaction())
            {
                // An update of an existing record has no client id to replace: remapping 0 would
                // rewrite every id or foreign key that holds 0.
                if (isCreate)
                {
                    foreach (FieldInfo field in foreignKeyFields)
                    {
                        // These commands are not passed the transaction; SQLite runs them on the same
                        // connection inside the open transaction.
                        SQLiteCommand fkCmd = new SQLiteCommand(this.connection);
                        fkCmd.CommandText = string.Format("UPDATE [{0}] SET [{1}] = @ServerId WHERE [{1}] = @ClientId",
                            field.TableName,
                            field.FieldName);
                        fkCmd.Parameters.AddWithValue("@ClientId", recordChangeResult.ClientId);
                        fkCmd.Parameters.AddWithValue("@ServerId", recordChangeResult.ServerId);
                        fkCmd.ExecuteNonQuery();
                        fkCmd.Dispose();
                    }
                }

                #region Clear the dirty flag

                // Only mark the record as sent if DirtiedAgain = 0 (i.e. it hasn't been modified since doing the query for
                // changes

                bool setDirtyFlagIsZero = true;

                if (this.DirtiedAgainUpdateNeeded == true)
                {
                    try
                    {
                        SQLiteCommand cmd = new SQLiteCommand(this.connection);
                        // The row is looked up by ServerId because the id remapping above has
                        // already replaced its client id.
                        cmd.CommandText = string.Format("SELECT DirtiedAgain FROM [{0}] WHERE [{1}] = @ServerId "
                                        , this.tableName
                                        , this.idColumnName);
                        cmd.Parameters.AddWithValue("@ServerId", recordChangeResult.ServerId);



                        object val = cmd.ExecuteScalar();
                        cmd.Dispose();

                        if (val != null && val != DBNull.Value)
                        {
                            long DirtiedAgainValue = Convert.ToInt64(val);

                            if (DirtiedAgainValue == 1)
                            {
                                //Means that the Dirty flag ISN'T reset
                                setDirtyFlagIsZero = false;
                            }
                        }
                    }
                    catch { setDirtyFlagIsZero = false; }
                }

                if (setDirtyFlagIsZero == true)
                {
                    ClientSynchronisationHelper.RemoveDirtyFlag(this.tableName, this.idColumnName, this.dirtyColumnName, recordChangeResult.ServerId, this.connection);
                }
                #endregion
                transaction.Commit();
            }
        }

        /// <summary>
        /// Applies changes in the given <see cref="SyncTable"/> to the device's SQLite database.
        /// </summary>
        /// <param name="changesTable">A changes table.</param>
        /// <returns>A result holding one entry per applied record.</returns>
        public virtual SyncTableChangeResult ApplyChanges(SyncTable changesTable)
        {
            SyncTableChangeResult result = new SyncTableChangeResult();

            // Build a insert statement (in case we need it)
            string insertStatementText = SQLiteCommandHelper.GetInsertStatement(this.tableName, changesTable.ColumnNames, this.idColumnName);

            // Build a update statement (in case we need it)
            string updateStatementText = SQLiteCommandHelper.GetUpdateStatement(this.tableName, changesTable.ColumnNames, this.idColumnName);

            // Do the inserts or updates inside of a transaction for speed
            using (SQLiteTransaction transaction = this.connection.BeginTransaction())
            {
                // Apply the changes to the mobile table schema
                foreach (SyncRecord record in changesTable.Records)
                {
                    // Decide whether to insert/update
                    bool recordExists = record.ServerId > 0 && 
                        ClientSynchronisationHelper.RecordExists(this.tableName, this.idColumnName, record.ServerId, this.connection);

                    // Build the command
                    SQLiteCommand cmd = new SQLiteCommand(connection);
                    cmd.CommandText = (recordExists == true ? updateStatementText : insertStatementText);

                    // Add the ID parameter
                    cmd.Parameters.AddWithValue("@" + this.idColumnName, record.ServerId);

                    // Add the column parameters
                    for (int i = 0; i < changesTable.ColumnNames.Length; i++)
                    {
                        // Values are matched to columns by position, so each record's Values must
                        // follow the order of ColumnNames.
                        cmd.Parameters.AddWithValue("@" + changesTable.ColumnNames[i], record.Values[i]);
                    }

                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    System.Threading.Thread.Sleep(5);

                    // Add the SyncRecord to the result object
                    SyncRecordChangeResult recordResult = new SyncRecordChangeResult();
                    // Every applied record is reported as a success; any failure throws instead,
                    // and the transaction is rolled back on dispose without a commit.
                    recordResult.Success = true;
                    result.RecordChangeResults.Add(recordResult);

                }

                transaction.Commit();
            }

            return result;
        }
    }
}
