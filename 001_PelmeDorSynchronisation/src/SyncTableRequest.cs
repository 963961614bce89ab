/*
 * Describes a request for one table's sync data: entity and columns, an optional last-modified
 * time, a last id and filter parameters, held as plain settable values.
 */
using System;
using System.Collections.Generic;

namespace PelmeDor.Synchronisation
{
    public class SyncTableRequest
    {
        private string _entityName;
        private string[] _columnNames;
        /// <summary>
        /// Null until set, which leaves the time unspecified, while the last id defaults to zero.
        /// </summary>
        private DateTime? _lastModified;
        private long _lastId;
        /// <summary>
        /// Starts empty, so filters can be added without creating a list first.
        /// </summary>
        public List<FilterParameter> FilterParameters = new List<FilterParameter>();

        #region Construction

        public SyncTableRequest()
        {
        }

        #endregion

        #region Properties

        public string EntityName { get => this._entityName; set => this._entityName = value; }

        public string[] ColumnNames { get => this._columnNames; set => this._columnNames = value; }

        public DateTime? LastModified
        {
            get => this._lastModified;
            set => this._lastModified = value;
        }

        public long LastId { get => this._lastId; set => this._lastId = value; }

        #endregion
    }
}
