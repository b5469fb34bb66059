/*
 * Runs two periodic System.Threading timers, one calling Clear on the storage schedule and one
 * calling ClearCache on the cache schedule, each taking its due time and period from its own
 * settings object. SafeStart creates the timers at most once, however many threads call it, and
 * Dispose stops whichever timers exist. ClearCore runs a clearing delegate with a time-to-live and
 * logs any exception under the container name, so a failed pass neither stops the schedule nor
 * escapes the timer callback. The report, document and exported-document storages, the management
 * service and the operation logger are held for those clearing passes.
 */
using System;
using System.Threading;

using DevExpress.XtraReports.Web.ClientControls;
using DevExpress.XtraReports.Web.WebDocumentViewer;
using DevExpress.XtraReports.Web.WebDocumentViewer.Native.Services;

namespace DevExpress.AspNetCore.Reporting.Native.Services {
    public sealed partial class AspNetCoreThreadingTimerStoragesCleaner : IStoragesCleaner, IDisposable {
        static LoggerService Logger { get { return LoggerService.Instance; } }
        readonly object syncRoot = new object();
        readonly StorageCleanerSettings storageSettings;
        readonly CacheCleanerSettings cacheSettings;
        readonly IReportManagementService reportManagementService;
        readonly IReportStorage reportStorage;
        readonly IDocumentStorage documentStorage;
        readonly IExportedDocumentStorage exportedDocumnetsStorage;
        readonly WebDocumentViewerOperationLogger operationLogger;
        /// <summary>
        /// Set only under syncRoot, after the timers exist.
        /// </summary>
        bool started;
        bool storageTimerStarted;
        bool cacheTimerStarted;
        Timer storageTimer;
        Timer cacheTimer;
        public AspNetCoreThreadingTimerStoragesCleaner(StorageCleanerSettings storageSettings, CacheCleanerSettings cacheSettings, IReportManagementService reportManagementService,
            IDocumentStorage documentStorage, IReportStorage reportStorage,
            IExportedDocumentStorage exportedDocumnetsStorage, WebDocumentViewerOperationLogger operationLogger) {
            this.storageSettings = storageSettings;
            this.cacheSettings = cacheSettings;
            this.reportStorage = reportStorage;
            this.documentStorage = documentStorage;
            this.reportManagementService = reportManagementService;
            this.exportedDocumnetsStorage = exportedDocumnetsStorage;
            this.operationLogger = operationLogger;
        }
        public void SafeStart() {
            // The outer check skips the lock once started; the inner check under the lock makes
            // sure only one racing caller runs StartCore.
            if(!started) {
                lock(syncRoot) {
                    if(!started) {
                        StartCore();
                        started = true;
                    }
                }
            }
        }

        private void StartCore() {
            // Callbacks run on thread-pool threads; if a pass takes longer than the period, the
            // next one can start while it is still running.
            storageTimer = new Timer(_ => Clear(), null, storageSettings.DueTime, storageSettings.Period);
            cacheTimer = new Timer(_ => ClearCache(), null, cacheSettings.DueTime, cacheSettings.Period);
        }

        private void ClearCore(string containerName, Action<TimeSpan> clearMethod, TimeSpan timeToLive) {
            // An unhandled exception in a thread-pool timer callback would end the process, so
            // failures are only logged here.
            try {
                clearMethod(timeToLive);
            }
            catch(Exception ex) {
                Logger.Error(ex, string.Format("Cleaner - Cannot clear the {0} container", containerName));
            }
        }
        public void Dispose() {
            // Null-conditional because SafeStart may never have run; started is not reset, so
            // SafeStart after Dispose does not restart the timers.
            storageTimer?.Dispose();
            cacheTimer?.Dispose();
        }
    }
}
