namespace PelmeDor.Synchronisation.Client
{
    /// <summary>
    /// Keeps each table's download resume point and totals on the device.
    /// </summary>
    public interface ISyncStatProvider
    {
        /// <summary>
        /// The stored stat for the table, or null when none is stored.
        /// </summary>
        SyncStat GetSyncStat(string tableName);

        void UpdateSyncStat(SyncStat syncStat);
    }
}
