using System.Collections.Generic;

namespace PelmeDor.Synchronisation
{
    /// <summary>
    /// Encapsulates a response to a upload changes request.
    /// </summary>
    public class SyncUploadResponse
    {
        /// <summary>
        /// Contains information about the result of each attempted change.
        /// </summary>
        public List<SyncTableChangeResult> TableChangeResults = new List<SyncTableChangeResult>();
    }
}
