/*
 * Carries a table of sync data, namely an entity name, column names and records, through plain
 * pass-through properties without validation.
 */
using System.Collections.Generic;

namespace PelmeDor.Synchronisation
{
    public class SyncTable
    {
        private string _entityName;
        private string[] _columnNames;
        /// <summary>
        /// Never initialised here, so Records stays null until a caller assigns a list.
        /// </summary>
        private List<SyncRecord> _records;

        #region Properties

        public string EntityName { get => this._entityName; set => this._entityName = value; }

        public string[] ColumnNames { get => this._columnNames; set => this._columnNames = value; }

        public List<SyncRecord> Records { get => this._records; set => this._records = value; }

        #endregion
    }
}
