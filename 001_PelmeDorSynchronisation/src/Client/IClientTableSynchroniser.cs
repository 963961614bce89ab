using System.Collections.Generic;

namespace PelmeDor.Synchronisation.Client
{
    /// <summary>
    /// What SyncManager calls on each table synchroniser.
    /// </summary>
    public interface IClientTableSynchroniser
    {
        string EntityName { get; }

        string SyncStatName { get; }

        string[] ColumnsToDownload { get; }

        /// <summary>
        /// The filters sent with this table's latest download request.
        /// </summary>
        List<FilterParameter> FilterParameters { set; }

        SyncTable GetChanges(int maxResults);

        void ChangeSent(SyncRecordChangeResult recordChangeResult);

        SyncTableChangeResult ApplyChanges(SyncTable changesTable);
    }

    public delegate void BeforeSynchronisationEventHandler(object sender, BeforeSynchronisationEventArgs e);
}
