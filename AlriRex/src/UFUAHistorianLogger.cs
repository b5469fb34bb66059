/*
 * Buffers historian log entries per node and fans out logger events to subscribers. Each event is
 * stored in a private delegate field that is updated with a compare-and-swap loop, so it needs no
 * lock, and raising any event does nothing once the logger is closing or stopped. The constructor
 * sizes the access semaphore, the worker pool and the optional restore helper from the
 * configuration. Init registers a node in entitiesByNodeId under lockObject and queues its
 * persistence on a shared work group. Suspend and Resume flip the node's Enabled flag, and on a
 * standalone server they also stop or restart its timers.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Security.Principal;

using UFUAServerInfo;
using UFUAHistorianModel;
using Utilities;
using Utilities.Logger;

using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Data.Filtering;
using RestoreDataManager;

using Amib.Threading;

namespace AlriRex
{
    public partial class UFUAHistorianLogger : IDisposable
    {
        #region Events

        /// <summary>
        /// Lock-free subscribe: read the field, build the combined delegate, then publish it only
        /// if the field still holds what was read. If another thread swapped the field in between,
        /// CompareExchange returns that newer value and the loop retries with it, so neither
        /// subscription is lost.
        /// </summary>
        private static void AddHandler<TArgs>(ref EventHandler<TArgs> field, EventHandler<TArgs> value)
        {
            EventHandler<TArgs> current = field;
            EventHandler<TArgs> previous;
            do
            {
                previous = current;
                // Delegate.Combine with a null previous yields just value, which covers the first
                // subscriber.
                var combined = (EventHandler<TArgs>)Delegate.Combine(previous, value);
                // CompareExchange returns the value found in the field; equality with previous
                // means our write took effect.
                current = Interlocked.CompareExchange(ref field, combined, previous);
            } while (current != previous);
        }

        /// <summary>
        /// Same retry loop as AddHandler; Delegate.Remove returns null when the last handler goes,
        /// leaving the event empty.
        /// </summary>
        private static void RemoveHandler<TArgs>(ref EventHandler<TArgs> field, EventHandler<TArgs> value)
        {
            EventHandler<TArgs> current = field;
            EventHandler<TArgs> previous;
            do
            {
                previous = current;
                var reduced = (EventHandler<TArgs>)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref field, reduced, previous);
            } while (current != previous);
        }

        public event EventHandler<RecyclingDataArgs> RecyclingData
        {
            add { AddHandler(ref recyclingDataHandler, value); }
            remove { RemoveHandler(ref recyclingDataHandler, value); }
        }
        private void OnRecyclingData(RecyclingDataArgs e)
        {
            // Events are muted during shutdown or after a stop, so subscribers never see callbacks
            // from a logger being torn down.
            if (isClosing || isStopped) return;

            // Copying to a local means a concurrent unsubscribe that sets the field to null cannot
            // cause a null call between the check and the invoke.
            var handler = recyclingDataHandler;
            if (handler == null) return;

            handler(this, e);
        }

        public event EventHandler<FlushedDataArgs> FlushedData
        {
            add { AddHandler(ref flushedDataHandler, value); }
            remove { RemoveHandler(ref flushedDataHandler, value); }
        }
        private void OnFlushedData(FlushedDataArgs e)
        {
            if (isClosing || isStopped) return;

            var handler = flushedDataHandler;
            if (handler == null) return;

            handler(this, e);
        }

        public event EventHandler<FlushedDataSafelyArgs> FlushedDataSafely
        {
            add { AddHandler(ref flushedDataSafelyHandler, value); }
            remove { RemoveHandler(ref flushedDataSafelyHandler, value); }
        }
        private void OnFlushedDataSafely(FlushedDataSafelyArgs e)
        {
            if (isClosing || isStopped) return;

            var handler = flushedDataSafelyHandler;
            if (handler == null) return;

            handler(this, e);
        }

        public event EventHandler<ErrorFlushingDataArgs> ErrorFlushingData
        {
            add { AddHandler(ref errorFlushingDataHandler, value); }
            remove { RemoveHandler(ref errorFlushingDataHandler, value); }
        }
        private void OnErrorFlushingData(ErrorFlushingDataArgs e)
        {
            if (isClosing || isStopped) return;

            var handler = errorFlushingDataHandler;
            if (handler == null) return;

            handler(this, e);
        }

        public event EventHandler<StatisticDataArgs> StatisticDataChanged
        {
            add { AddHandler(ref statisticDataChangedHandler, value); }
            remove { RemoveHandler(ref statisticDataChangedHandler, value); }
        }
        /// <summary>
        /// Unlike the other raisers, this one builds the argument object itself from the before and
        /// after statistics.
        /// </summary>
        private void OnStatisticDataChanged(LoggerDataInfo oldInfo, LoggerDataInfo newInfo)
        {
            if (isClosing || isStopped) return;

            var handler = statisticDataChangedHandler;
            if (handler == null) return;

            handler(this, new StatisticDataArgs() { oldData = oldInfo, newData = newInfo });
        }
        #endregion

        #region Object variable
        /// <summary>
        /// Guards the entity map, the timer maps and the lazy creation of entryWorkGroup; Init,
        /// Suspend and Resume take it.
        /// </summary>
        private readonly object lockObject = new object();

        private readonly List<UFUAHistorianLogEntity> pendingEntries = new List<UFUAHistorianLogEntity>();
        private readonly List<UFUAHistorianLogEntity> deferredEntities = new List<UFUAHistorianLogEntity>();
        private readonly Dictionary<string, IDataLayer> dataLayers = new Dictionary<string, IDataLayer>();
        private readonly Dictionary<IDataLayer, UnitOfWork> unitsOfWork = new Dictionary<IDataLayer, UnitOfWork>();
        private readonly Dictionary<string, double> lastLoggedValues = new Dictionary<string, double>();
        private readonly Dictionary<string, DateTime> lastFlushTimes = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, Timer> intervalTimers = new Dictionary<string, Timer>();
        private readonly Dictionary<string, Timer> delayedSaveTimers = new Dictionary<string, Timer>();
        private readonly Dictionary<string, UFUAHistorianLogEntity> entitiesByNodeId = new Dictionary<string, UFUAHistorianLogEntity>();

        private readonly List<UFUAHistorianLogEntity> failedEntries = new List<UFUAHistorianLogEntity>();

        /// <summary>
        /// The three error maps are keyed by the same string, one retry timer, count and message
        /// per key; a byte count holds 0 to 255.
        /// </summary>
        private readonly Dictionary<string, System.Threading.Timer> errorRetryTimers = new Dictionary<string, System.Threading.Timer>();
        private readonly Dictionary<string, byte> errorCounts = new Dictionary<string, byte>();
        private readonly Dictionary<string, string> errorMessages = new Dictionary<string, string>();

        private readonly List<UFUAHistorianLogEntity> pendingDeletes = new List<UFUAHistorianLogEntity>();
        private readonly List<string> deleteNodeIds = new List<string>();
        private readonly List<string> runningDeleteNodeIds = new List<string>();
        private readonly Dictionary<string, DateTime> nextDeletionTimes = new Dictionary<string, DateTime>();
        private readonly RestoreDataHelper restoreHelper;

        #endregion

        /// <summary>
        /// Holds historical names already queued for resume, so a restore point is requested at
        /// most once per name.
        /// </summary>
        private readonly List<string> pendingResumeNames = new List<string>();
        private readonly List<string> preparedConnections = new List<string>();
        private readonly List<string> preparingConnections = new List<string>();

        private Thread workerThread = null;
        private System.Threading.AutoResetEvent wakeSignal;
        private bool isStopped = false;
        /// <summary>
        /// Volatile so a change made on one thread is read at once on another without taking
        /// lockObject.
        /// </summary>
        private volatile bool cacheExceeded = false;
        private volatile bool flushPending = false;
        private readonly Semaphore accessSemaphore;
        private readonly UFUAHistorianConfiguration configuration;
        private readonly SmartThreadPool threadPool;

        private bool isStandaloneServer = false;
        private bool debugDumpEnabled = false;
        private bool isClosing = false;

        private LoggerDataInfo currentStatistics;
        private LoggerDataInfo dataInfo;

        private IWorkItemsGroup entryWorkGroup = null;

        private EventHandler<RecyclingDataArgs> recyclingDataHandler;
        private EventHandler<FlushedDataArgs> flushedDataHandler;
        private EventHandler<FlushedDataSafelyArgs> flushedDataSafelyHandler;
        private EventHandler<ErrorFlushingDataArgs> errorFlushingDataHandler;
        private EventHandler<StatisticDataArgs> statisticDataChangedHandler;

        private bool enabledFlag = false;
        public bool Enabled
        {
            get { return enabledFlag; }
            set { if (enabledFlag != value) enabledFlag = value; }
        }

        private IWorkItemsGroup deleteWorkGroup = null;
        private IWorkItemsGroup restoreWorkGroup = null;

        /// <summary>
        /// Order matters: MaxDeleteProcess and MaxRestoreProcess are normalised before the restore
        /// helper reads them, and the server role is derived last from RedundancyServerId.
        /// </summary>
        public UFUAHistorianLogger(UFUAHistorianConfiguration config)
        {
            configuration = config;

            //control max connection from outside and inside
            accessSemaphore = new Semaphore(configuration.MaxConcurrentAccess, configuration.MaxConcurrentAccess);

            // Example: with 8 logical processors the pool allows up to 32 worker threads; they are
            // foreground threads, so they can keep the process alive until the pool shuts down.
            STPStartInfo init = new STPStartInfo
            {
                ThreadPoolName = "EnqueueIgnoringPool",
                ThreadPriority = ThreadPriority.BelowNormal,
                MaxWorkerThreads = SysInfo.GetNumberOfLogicalProcessors() * 4,
                AreThreadsBackground = false
            };

            threadPool = new SmartThreadPool(init);
            // A negative limit means one per logical processor; zero is kept as is.
            if (config.MaxDeleteProcess < 0)
                config.MaxDeleteProcess = SysInfo.GetNumberOfLogicalProcessors();

            if (config.MaxRestoreProcess < 0)
                config.MaxRestoreProcess = SysInfo.GetNumberOfLogicalProcessors();

            // With MaxRestoreProcess at zero no helper is created and restoreHelper stays null.
            if (config.MaxRestoreProcess > 0)
            {
                restoreHelper = new RestoreDataHelper(DBSchemaType.Redundancy, Logger.GetDestinationLog(LoggerDestination.LogServer));
                restoreHelper.MaxRestoreProcess = config.MaxRestoreProcess;
                // Id -1 means standalone, 0 or more means redundancy; an id below -1 sets neither
                // flag.
                restoreHelper.IsRedundancyServer = config.RedundancyServerId >= 0;
            }

            isStandaloneServer = config.RedundancyServerId == -1;

            // Any exception from the user comparison is swallowed, leaving debugDumpEnabled false.
            try
            {
                this.debugDumpEnabled = CurrentUser.IsEqualTo(UFUAServerInfo.UFUAServerInfo.GetCFR21UserName(), UFUAServerInfo.UFUAServerInfo.GetCFR21DomainName());
            }
            catch
            { }
        }

        /// <summary>
        /// Initialize the UFUAHistorian log entity
        /// </summary>
        public void Init(UFUAHistorianLogEntity entity)
        {
            var persister = new EntryPersister();
            persister.logger = this;
            persister.entry = entity;

            lock (lockObject)
            {
                // The map holds a new entity built from the caller's one, and a repeated NodeId
                // replaces the earlier entry.
                entitiesByNodeId[persister.entry.NodeId] = new UFUAHistorianLogEntity(persister.entry);
            }

            // These two calls run outside lockObject, between the map update and the queueing
            // below.
            MarkNodeRecorded(persister.entry.NodeId);

            StartNodeTimer(persister.entry.NodeId);

            lock (lockObject)
            {
                // The work group is created once, on the first Init, and is shared by every later
                // entry.
                if (entryWorkGroup == null)
                {
                    var wigStartInfo = new WIGStartInfo()
                    {
                        WorkItemPriority = WorkItemPriority.BelowNormal,
                    };

                    // At most one work item per logical processor runs at a time, each at
                    // BelowNormal priority.
                    entryWorkGroup = threadPool.CreateWorkItemsGroup(SysInfo.GetNumberOfLogicalProcessors(), wigStartInfo);
                }

                // Persistence runs later on a pool thread, so Init returns without waiting for it.
                entryWorkGroup.QueueWorkItem(new Amib.Threading.Action(persister.Persist));
            }
        }

        /// <summary>
        /// Suspend the tag from loggging 
        /// </summary>
        public void Suspend(string nodeId)
        {
            // Unknown nodes and nodes already disabled are ignored, so repeated calls are
            // harmless.
            if (isClosing || isStopped) return;

            lock (lockObject)
            {
                if (!entitiesByNodeId.ContainsKey(nodeId)) return;

                if (!entitiesByNodeId[nodeId].Enabled) return;

                var temp = entitiesByNodeId[nodeId];

                // The flag is cleared on every server role; only a standalone server goes on to
                // drop timers.
                temp.Enabled = false;

                if (!isStandaloneServer) return;

                // Each timer is disposed before its key is removed, so no entry is left pointing
                // at a live timer.
                if (intervalTimers.ContainsKey(temp.NodeId))
                {
                    intervalTimers[temp.NodeId].Dispose();

                    intervalTimers.Remove(temp.NodeId);
                }

                if (delayedSaveTimers.ContainsKey(temp.NodeId))
                {
                    delayedSaveTimers[temp.NodeId].Dispose();

                    delayedSaveTimers.Remove(temp.NodeId);
                }
            }
        }

        /// <summary>
        /// resume the tag for logging
        /// </summary>
        public void Resume(string nodeId)
        {
            // Mirrors Suspend: unknown nodes and nodes already enabled return without change.
            if (isClosing || isStopped) return;

            lock (lockObject)
            {
                if (!entitiesByNodeId.ContainsKey(nodeId)) return;

                if (entitiesByNodeId[nodeId].Enabled) return;

                var temp = entitiesByNodeId[nodeId];

                temp.Enabled = true;

                // On a non-standalone server only the flag changes; no restore point or timer is
                // set up here.
                if (!isStandaloneServer) return;

                // Checks by historical name rather than node id, so nodes sharing a name trigger
                // AddRestorePointIfNeeded once.
                if (pendingResumeNames.Contains(temp.HistoricalName) == false)
                {
                    pendingResumeNames.Add(temp.HistoricalName);

                    AddRestorePointIfNeeded(temp);
                }

                // Runs on each standalone resume, even when the name was already pending, and
                // still under lockObject.
                StartNodeTimer(temp.NodeId);
            }
        }
    }
}
