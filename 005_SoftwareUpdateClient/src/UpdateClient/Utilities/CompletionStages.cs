namespace UpdateClient.Utilities
{
    /// <summary>
    /// Stages of an update run; each value is the overall progress bar's percentage.
    /// </summary>
    public enum CompletionStages
    {
        Loading = 5,
        Checking = 10,
        NewVersionFound = 20,
        Prepared = 25,
        DownloadStarted = 30,
        DownloadingFtpComplete = 40,
        VersionDownloaded = 50,
        UnzippingUpdateComplete = 60,
        VersionUnzipped = 70,
        RunningInstallerStarted = 80,
        AlmostDone = 85,
        RunningInstallerComplete = 90,
        Cancelled = 95,
        Complete = 100,
    }
}
