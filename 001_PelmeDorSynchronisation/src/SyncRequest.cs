namespace PelmeDor.Synchronisation
{
    /// <summary>
    /// Encapsulates a request for synchronisation.
    /// </summary>
    public class SyncRequest
    {
        /// <summary>
        /// Identifies the device making the request.
        /// </summary>
        public string DeviceIdentifier;

        /// <summary>
        /// An upload request.
        /// </summary>
        public SyncUploadRequest UploadRequest;

        /// <summary>
        /// A download request.
        /// </summary>
        public SyncDownloadRequest DownloadRequest;
    }
}
