namespace PelmeDor.Synchronisation
{
    /// <summary>
    /// Encapsulates a response to a synchronisation request.
    /// </summary>
    public class SyncResponse
    {
        /// <summary>
        /// An upload response.
        /// </summary>
        public SyncUploadResponse UploadResponse;

        /// <summary>
        /// A download response.
        /// </summary>
        public SyncDownloadResponse DownloadResponse;
    }
}
