using System.Collections.Generic;

namespace PelmeDor.Synchronisation
{
    /// <summary>
    /// Encapsulates a response to a download changes request.
    /// </summary>
    public class SyncDownloadResponse
    {
        public List<SyncTable> ServerChanges = new List<SyncTable>();
    }
}
