/*
 * Static entry point that wires a SyncManager to the device's SQLite database and drives it both
 * on demand and from a Windows Forms timer. Callers set Connection, SyncServiceUrl,
 * DeviceIdentifier and fill Synchronisers first, then call Initialise; every other method
 * dereferences SyncManager and throws if Initialise has not run. Timer ticks and manual calls both
 * go through SyncManager.Synchronise, which starts its background thread only when no run is busy,
 * so an overlapping request is dropped rather than queued.
 */
using System;
using System.Collections.Generic;
using PelmeDor.Synchronisation;
using System.Data.SQLite;
using PelmeDor.Synchronisation.Client;
using System.Threading;
using System.Windows.Forms;
using PelmeDor.Mobile.Common;
using Oxbow.Tools;

namespace PelmeDor.Mobile.Common
{
    /// <summary>
    /// Simplifies the use of the synchronisation features on the mobile device.
    /// </summary>
    public class SyncHelper
    {
        #region Members

        /// <summary>
        /// Indicates whether manual synchronisation (e.g. clicking button (if configured correctly)) is allowed.
        /// </summary>
        public static bool EnableManualSynchronisation = true;

        /// <summary>
        /// Indicates whether automatic synchronisation (i.e. interval timer) is allowed.
        /// </summary>
        public static bool EnableTimedSynchronisation = true;

        #endregion

        #region Properties
        
        /// <summary>
        /// Connection to the mobile device's SQLite datastore.
        /// </summary>
        public static SQLiteConnection Connection { get; set; }

        /// <summary>
        /// URL to the mobile synchronisation service.
        /// </summary>
        public static string SyncServiceUrl { get; set; }

        public static ISyncStatProvider SyncStatProvider = null;

        public static SyncManager SyncManager = null;

        /// <summary>
        /// Interval (in seconds) between synchronisation attempts.
        /// </summary>
        public static int SyncIntervalSeconds
        {
            get
            {
                // Integer division truncates, so an interval of 1500 ms reads back as 1 second.
                return syncTimer.Interval / 1000;
            }

            set
            {
                // Converts to milliseconds, e.g. 30 seconds becomes 30000; the timer rejects an
                // interval below 1, so 0 or negative seconds throw.
                syncTimer.Interval = value * 1000;
            }
        }

        public static string DeviceIdentifier { get; set; }

        #endregion

        private static System.Windows.Forms.Timer syncTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Collection of <see cref="IClientTableSynchroniser"/> objects.
        /// </summary>
        public static List<IClientTableSynchroniser> Synchronisers = new List<IClientTableSynchroniser>();

        #region Initialise functions

        public static void Initialise()
        {
            TextLogger.Log("SyncHelper.Initialise() called.");
            SyncStatProvider = new SQLiteSyncStatProvider(Connection);

            SyncManager = new SyncManager(SyncStatProvider, SyncServiceUrl, DeviceIdentifier);
            SyncManager.SyncUpdate += new SyncManager.SyncUpdateEventHandler(SyncManager_SyncUpdate);
            SyncManager.BeforeSynchronisation += new BeforeSynchronisationEventHandler(SyncManager_BeforeSynchronisation);
            SyncManager.AfterSynchronisation += new EventHandler(SyncManager_AfterSynchronisation);

            foreach(IClientTableSynchroniser synchroniser in Synchronisers)
            {
                // Keyed by EntityName, which SyncManager uses to route server results back to the
                // right synchroniser; two synchronisers with the same entity name make Add throw.
                SyncManager.Synchronisers.Add(synchroniser.EntityName, synchroniser);            
            }

            syncTimer.Tick += new EventHandler(syncTimer_Tick);
            // The timer starts only if timed synchronisation is allowed at this point; the flag is
            // checked again on every tick.
            syncTimer.Enabled = EnableTimedSynchronisation;
        }

        #endregion

        #region Synchronise methods

        public static void Synchronise()
        {
            // Manual requests are ignored while EnableManualSynchronisation is false;
            // ForceSynchronise skips that check.
            if (EnableManualSynchronisation)
            {
               SyncManager.Synchronise();
            }
        }

        public static void ForceSynchronise()
        {
            SyncManager.Synchronise();
        }

        public static void Cancel()
        {
            // Cancel only sets a flag that the running synchronisation checks between steps, so a
            // batch already sent still completes.
            SyncManager.Cancel();
        }

        #endregion

        #region SyncManager event handlers

        private static void syncTimer_Tick(object sender, EventArgs e)
        {
            // Clearing EnableTimedSynchronisation after Initialise leaves the timer running but
            // makes each tick do nothing.
            if (EnableTimedSynchronisation)
            {
                SyncManager.Synchronise();
            }
        }

        private static void SyncManager_SyncUpdate(object sender, SyncUpdateEventArgs e)
        {
            // Progress updates carry no exception and are ignored here; only failures are logged.
            if (e.Exception != null)
            {
                TextLogger.Log(e.Exception, "Synchronisation failed");
            }
        }

        /// <summary>
        /// Does nothing, so no synchronisation is cancelled at this point.
        /// </summary>
        private static void SyncManager_BeforeSynchronisation(object sender, EventArgs e)
        {
            
        }

        private static void SyncManager_AfterSynchronisation(object sender, EventArgs e)
        {
            
        }

        #endregion

    }
}
