namespace PelmeDor.Synchronisation
{
    public enum SyncDirection
    {
        Upload,
        Download,
        BiDirectional
    }
}
