using System.Collections.Generic;

namespace PelmeDor.Synchronisation
{
    /// <summary>
    /// Encapsulates a request to download changes from the synchronisation service.
    /// </summary>
    public class SyncDownloadRequest
    {
        /// <summary>
        /// The most records the service returns for the whole request.
        /// </summary>
        public int BatchSize;

        public List<SyncTableRequest> SyncTableRequests = new List<SyncTableRequest>();
    }
}
