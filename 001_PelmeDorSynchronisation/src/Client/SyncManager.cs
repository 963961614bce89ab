using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.Threading;
using PelmeDor.Synchronisation;
using System.Data;
using Oxbow.Tools;

namespace PelmeDor.Synchronisation.Client
{
    /// <summary>
    /// Manages the synchronisation process of data from a mobile device to an external data service.
    /// </summary>
    public class SyncManager
    {
        #region Constructors

        /// <summary>
        /// Constructs a new <see cref="SyncManager"/> instance.
        /// </summary>
        /// <param name="syncStatProvider">Provides the synchronisation statistics stored on the target device.</param>
        /// <param name="syncServiceUrl">The URL of the external synchronisation service.</param>
        /// <param name="deviceIdentifier">Identifies the device to the synchronisation service.</param>
        public SyncManager(ISyncStatProvider syncStatProvider, string syncServiceUrl, string deviceIdentifier)
        {
            // Starts cleared so callers can test it before any sync has run; it is set again only
            // when a download applies at least one record.
            this.DataDownloaded = false;
            
            this.syncStatProvider = syncStatProvider;
            // The proxy field is created by its initializer before this body runs, so its URL and
            // device identifier can be set here.
            this.SyncServiceProxy.ServiceUrl = syncServiceUrl;
            this.SyncServiceProxy.DeviceIdentifier = deviceIdentifier;
        }

        #endregion

        #region Event delegates

        public delegate void SyncUpdateEventHandler(object sender, SyncUpdateEventArgs e);

        #endregion

        #region Events

        /// <summary>
        /// Raised when some progress has been recorded by the synchronisation engine.
        /// </summary>
        public event SyncUpdateEventHandler SyncUpdate;

        /// <summary>
        /// Raised before synchronisation begins, giving the opportunity to cancel.
        /// </summary>
        public event BeforeSynchronisationEventHandler BeforeSynchronisation;

        /// <summary>
        /// Raised immediately after synchronisation completes.
        /// </summary>
        public event EventHandler AfterSynchronisation;

        #endregion

        #region Members

        public SyncServiceProxy SyncServiceProxy = new SyncServiceProxy();

        private ISyncStatProvider syncStatProvider = null;

        public Dictionary<string, IClientTableSynchroniser> Synchronisers = new Dictionary<string, IClientTableSynchroniser>();

        private Dictionary<string, SyncProgress> syncProgressDictionary = new Dictionary<string, SyncProgress>();

        public int UploadBatchSize = 100;

        public int DownloadBatchSize = 100;

        /// <summary>
        /// The lock is taken on an interned string literal, so any other code that locks on the
        /// same literal text shares this lock.
        /// </summary>
        private const string ISBUSY_LOCK = "LOCK";

        private volatile bool isBusy = false;

        /// <summary>
        /// Gets or sets a value indicating whether synchronisation is currently running.
        /// </summary>
        public bool IsBusy
        {
            get { return this.isBusy; }

            set
            {
                // Synchronise holds the same lock over its check and the set in
                // CreateASynchroniseThread, so two callers cannot both see the flag as false.
                lock (ISBUSY_LOCK)
                {
                    this.isBusy = value;
                }
            }
        }

        private const int SYNC_TIMEOUT_SECONDS = 180;

        /// <summary>
        /// Cancel sets this and the sync thread reads it only between steps, so an upload or
        /// download call already in progress still runs to the end.
        /// </summary>
        public bool cancellationPending = false;

        List<FilterParameter> FilterParameters = new List<FilterParameter>();

        private bool dataDownloaded = false;
        public bool DataDownloaded
        {
            get { return this.dataDownloaded; }
            private set { this.dataDownloaded = value; }
        }

        #endregion

        /// <summary>
        /// Adds a filter parameter for a particular entity.
        /// </summary>
        /// <param name="entityName">Name of the entity on client.</param>
        /// <param name="key">Key of the parameter.</param>
        /// <param name="value">Value of the parameter.</param>
        public void SetFilterParameter(string entityName, string key, string value)
        {
            // Lookup is by entity name plus key, so setting the same pair again replaces the value
            // instead of adding a duplicate.
            FilterParameter fp = FilterParameters.FirstOrDefault(f => f.EntityName == entityName && f.Key == key);

            if (fp == null)
            {
                fp = new FilterParameter();
                fp.EntityName = entityName;
                fp.Key = key;
                fp.Value = value;

                FilterParameters.Add(fp);
            }

            fp.Value = value;
        }

        /// <summary>
        /// Returns straight away: the work runs on a background thread, and a call made while a
        /// sync is running is only logged and dropped.
        /// </summary>
        public void Synchronise()
        {
            try
            {
                lock (ISBUSY_LOCK)
                {
                    if (!this.IsBusy)
                    {
                        TextLogger.LogIfDebugging("Synchronise Is Not Busy");
                        CreateASynchroniseThread();
                    }
                    else
                    {
                        TextLogger.LogIfDebugging("Synchronise Is Busy");
                    }
                }
            }
            catch (Exception ex)
            {
                // Clears the busy flag when starting the thread fails, so later calls are not
                // blocked for good.
                this.IsBusy = false;
                ReportException(ex);
            }
        }

        private Thread syncThread = null;

        public void CreateASynchroniseThread()
        {
            // The busy flag is set here, on the caller's thread, before the worker starts, so a
            // second call that arrives before the thread runs sees the flag and is refused.
            this.cancellationPending = false;
            this.IsBusy = true;

            syncThread = new Thread(new ThreadStart(PerformSynchronisation));
            // As a background thread it does not keep the process alive; a sync still running at
            // exit is cut off.
            syncThread.IsBackground = true;
            syncThread.Priority = ThreadPriority.BelowNormal;
            syncThread.Start();
        }

        public void Cancel()
        {
            this.cancellationPending = true;
        }

        /// <summary>
        /// Runs on the sync thread, so every event raised from here, including SyncUpdate, reaches
        /// handlers on this thread and not on the UI thread.
        /// </summary>
        private void PerformSynchronisation()
        {
            this.IsBusy = true;

            try
            {
                // Give the application the opportunity to prevent synchronisation from
                // running in its current context (i.e. because the synchroniser is already running,
                // or because it's recording something sensitive).
                BeforeSynchronisationEventArgs eventArgs = new BeforeSynchronisationEventArgs();
                
                // The handler runs synchronously; setting Cancel skips both the upload and the
                // download, but AfterSynchronisation is still raised.
                if (BeforeSynchronisation != null)
                    BeforeSynchronisation(this, eventArgs);

                // Continue with synchronisation if not cancelled
                if (!eventArgs.Cancel)
                {
                    // Perform upload (from mobile device to sync service)
                    Upload();

                    // Perform download (from sync service to mobile device)
                    Download();

                    // Tell the calling application that we're done
                    ReportProgress("", 0, 0, true);
                }

                // Raise AfterSynchronisation event
                if (AfterSynchronisation != null)
                    AfterSynchronisation(this, new EventArgs());
            }
            catch (Exception ex)
            {
                // The same resets also run after the catch block, so the flags are cleared on both
                // the success and the failure path.
                this.IsBusy = false;
                this.cancellationPending = false;
                ReportException(ex);
            }
            
            this.IsBusy = false;
            this.cancellationPending = false;
        }

        #region Upload

        /// <summary>
        /// Each synchroniser is drained in turn. One batch is sent for each non-empty result, so a
        /// request carries changes from only one table.
        /// </summary>
        private void Upload()
        {
            if (cancellationPending) return;

            // The slot count is reset to the full batch size after every send, so each GetChanges
            // call may return up to UploadBatchSize records.
            int remainingUploadSlots = this.UploadBatchSize;

            List<SyncTable> clientChanges = new List<SyncTable>();

            List<IClientTableSynchroniser> activeSynchronisers = new List<IClientTableSynchroniser>(this.Synchronisers.Values);

            while(activeSynchronisers.Count > 0)
            {
                // Use the first synchroniser in the collection
                IClientTableSynchroniser synchroniser = activeSynchronisers[0];

                if (cancellationPending) return;

                SyncTable changesTable = synchroniser.GetChanges(remainingUploadSlots);

                // A null table or null record list means this synchroniser has nothing to
                // give, so it is dropped from the loop.
                if (changesTable == null || changesTable.Records == null)
                {
                    activeSynchronisers.Remove(synchroniser);
                }
                else
                {
                    if (changesTable.Records.Count > 0)
                    {
                        clientChanges.Add(changesTable);
                        remainingUploadSlots -= changesTable.Records.Count;

                        UploadChangesBatch(clientChanges);

                        clientChanges = new List<SyncTable>();

                        remainingUploadSlots = this.UploadBatchSize;
                    }

                    // This check runs after the slot count is reset. With a batch size of
                    // 100, a table returning exactly 100 records stays active and is asked
                    // again; a table returning 40 is dropped.
                    if (changesTable.Records.Count < remainingUploadSlots)
                    {
                        // This synchroniser doesn't have any more changes to upload
                        activeSynchronisers.Remove(synchroniser);
                    }
                }
            }

            // Every non-empty result is sent straight away, so this final send finds nothing left
            // to send.
            if (clientChanges.Count > 0)
            {
                UploadChangesBatch(clientChanges);
                clientChanges = null;
            }
        }

        #endregion

        #region Download
        
        private void Download()
        {
            DataDownloaded = false;

            if (cancellationPending) return;

            bool repeat = true;

            List<IClientTableSynchroniser> activeSynchronisers = new List<IClientTableSynchroniser>(this.Synchronisers.Values); // Create a list of active IClientTableSynchroniser objects (initially all)

            // Each pass asks the service again for every active table. The loop stops when a whole
            // pass brings back fewer records in total than DownloadBatchSize, or when cancellation
            // is requested.
            while (repeat && !cancellationPending)
            {
                // Build a request for some changes
                SyncDownloadRequest request = new SyncDownloadRequest();
                request.BatchSize = this.DownloadBatchSize;

                // Build a list of entity names
                List<SyncTableRequest> syncTableRequests = new List<SyncTableRequest>();
                for (int i = 0; i < activeSynchronisers.Count; )
                {
                    var synchroniser = activeSynchronisers[i];
                    // Tables with no download columns are removed here and never requested.
                    if (synchroniser.ColumnsToDownload.Length > 0)
                    {
                        SyncTableRequest syncTableRequest = new SyncTableRequest();
                        syncTableRequest.EntityName = synchroniser.EntityName;                       
                        syncTableRequest.ColumnNames = synchroniser.ColumnsToDownload;
                        // Only the filter parameters for this entity are sent. The same list is
                        // handed to the synchroniser so it can see which filters were used.
                        syncTableRequest.FilterParameters = this.FilterParameters.Where(f => f.EntityName == synchroniser.EntityName).ToList();
                        synchroniser.FilterParameters = syncTableRequest.FilterParameters;


                        SyncStat syncStat = this.syncStatProvider.GetSyncStat(synchroniser.SyncStatName);

                        // With no stored stat, no LastId or LastModified is set, so the server is
                        // asked for the table from the start.
                        if (syncStat != null)
                        {
                            syncTableRequest.LastId = syncStat.ServerLastId;
                            syncTableRequest.LastModified = syncStat.ServerLastModified;
                        }

                        syncTableRequests.Add(syncTableRequest);
                        i++;
                    }
                    else
                    {
                        activeSynchronisers.RemoveAt(i);
                    }
                    Thread.Sleep(50);
                }
                request.SyncTableRequests = syncTableRequests;

                // Perform the download
                SyncDownloadResponse response = this.SyncServiceProxy.DownloadChanges(request);

                int totalRecordsDownloadedInBatch = 0;

                // Process downloaded data
                foreach (SyncTable syncTable in response.ServerChanges)
                {
                    // The indexer throws KeyNotFoundException if the server returns an entity name
                    // that was never registered, and the whole sync then ends.
                    IClientTableSynchroniser synchroniser = this.Synchronisers[syncTable.EntityName];

                    int recordsDownloadedInBatch = syncTable.Records == null ? 0 : syncTable.Records.Count;

                    if (recordsDownloadedInBatch > 0)
                    {
                        this.DataDownloaded = true;

                        SyncTableChangeResult result = synchroniser.ApplyChanges(syncTable);

                        SyncStat syncStat = this.syncStatProvider.GetSyncStat(synchroniser.SyncStatName);

                        if (syncStat == null)
                        {
                            syncStat = new SyncStat(synchroniser.SyncStatName, null, 0);
                        }

                        // The last record of the batch becomes the new resume point. This holds
                        // only if the server returns records in order of LastModified and
                        // ServerId.
                        SyncRecord lastRecord = syncTable.Records[syncTable.Records.Count - 1];

                        syncStat.ServerLastModified = lastRecord.LastModified;
                        syncStat.ServerLastId = lastRecord.ServerId;

                        this.syncStatProvider.UpdateSyncStat(syncStat);
                    }
                    else
                    {
                        // No more changes of this type left to download (this synchroniser doesn't need to be polled anymore)
                        activeSynchronisers.Remove(synchroniser);
                    }

                    totalRecordsDownloadedInBatch += recordsDownloadedInBatch;
 
                    // Report the number of records downloaded
                    ReportProgress(syncTable.EntityName, 0, recordsDownloadedInBatch, false);
                    Thread.Sleep(50);
                }

                // Do we need to repeat if the total records downloaded in this iteration exceeds the batch size?
                repeat = totalRecordsDownloadedInBatch >= this.DownloadBatchSize;

                // Pause
                Thread.Sleep(50);

            }
        }

        #endregion

        #region Common methods

        private void UploadChangesBatch(List<SyncTable> clientChanges)
        {
            // Build a request for the service
            SyncUploadRequest request = new SyncUploadRequest();
            request.ClientChanges = clientChanges;

            // Upload change to service
            SyncUploadResponse response = this.SyncServiceProxy.UploadChanges(request);

            // When results are received, tell each client synchroniser no further action is needed...
            foreach (SyncTableChangeResult result in response.TableChangeResults)
            {
                // Only successful results clear the local dirty flag and remap client ids; failed
                // records stay dirty and are picked up by a later upload.
                if (result.RecordChangeResults.Count > 0)
                {
                    IClientTableSynchroniser synchroniser = this.Synchronisers[result.EntityName];

                    foreach (SyncRecordChangeResult recordChange in result.RecordChangeResults)
                    {
                        if (recordChange.Success)
                        {
                            synchroniser.ChangeSent(recordChange);
                        }
                    }
                }

                // Progress is counted from all results, successful or not.
                ReportProgress(result.EntityName, result.RecordChangeResults.Count, 0, false);
                Thread.Sleep(50);
            }
        }



        #endregion

        #region Reporting (to user)

        private void ReportProgress(string tableName, int uploadedInBatch, int downloadedInBatch, bool complete)
        {
            SyncProgress sp = null;

            // Totals build up per table name for the life of this manager. The empty table name
            // holds the final "complete" report.
            bool exists = this.syncProgressDictionary.TryGetValue(tableName, out sp);

            if (!exists) sp = new SyncProgress() { TableName = tableName };

            sp.UploadedInBatch = uploadedInBatch;
            sp.UploadedTotal += sp.UploadedInBatch;

            sp.DownloadedInBatch = downloadedInBatch;
            sp.DownloadedTotal += sp.DownloadedInBatch;

            sp.Complete = complete;

            this.syncProgressDictionary[tableName] = sp;

            if (SyncUpdate != null)
            {
                SyncUpdate(this, new SyncUpdateEventArgs() { SyncProgress = sp });
            }
        }

        private void ReportException(Exception ex)
        {
            try
            {
                // If a handler throws, both exceptions are written to the text log and are not
                // raised again.
                if (SyncUpdate != null)
                {
                    SyncUpdate(this, new SyncUpdateEventArgs() { Exception = ex });
                }
            }
            catch (Exception ex2)
            {
                TextLogger.Log(ex, "ReportException");
                TextLogger.Log(ex2, "ReportException - failed to send");
            }
        }

        #endregion

    }

    #region Event arguments

    public class BeforeSynchronisationEventArgs : EventArgs
    {
        private bool _Cancel = false;

        public bool Cancel
        {
            get { return this._Cancel; }
            set { this._Cancel = value; }
        }

    }

    public class SyncUpdateEventArgs : EventArgs
    {
        public SyncProgress SyncProgress;
        public Exception Exception;
    }

    public class SyncProgress
    {
        public string TableName;
        public int UploadedInBatch;
        public int UploadedTotal;
        public int DownloadedInBatch;
        public int DownloadedTotal;
        public bool Complete;
    }

    #endregion

}
