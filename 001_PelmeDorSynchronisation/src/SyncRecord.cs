using System;

namespace PelmeDor.Synchronisation
{
    /// <summary>
    /// One row in transit. A row created on the device carries its temporary (negative) id as
    /// ClientId; a row known to the server carries the server's (positive) id as ServerId.
    /// </summary>
    public class SyncRecord
    {
        public long ClientId { get; set; }

        public long ServerId { get; set; }

        public DateTime? LastModified { get; set; }

        /// <summary>
        /// The column values in the order of the table's ColumnNames; DBNull travels as null.
        /// </summary>
        public object[] Values { get; set; }
    }
}
