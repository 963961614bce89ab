using System.Collections.Generic;
using System.Linq;

namespace PelmeDor.Synchronisation
{
    /// <summary>
    /// Encapsulates a request to upload some changes (i.e. from a mobile device) to the synchronisation service.
    /// </summary>
    public class SyncUploadRequest
    {
        /// <summary>
        /// Contains changes that were made on the mobile device.
        /// </summary>
        public List<SyncTable> ClientChanges = new List<SyncTable>();
    }
}
