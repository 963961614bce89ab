namespace PelmeDor.Synchronisation
{
    public class SyncRecordChangeResult
    {
        public long ClientId { get; set; }

        public long ServerId { get; set; }

        public bool Success { get; set; }
    }
}
