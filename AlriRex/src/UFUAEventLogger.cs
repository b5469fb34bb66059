/*
 * Buffers audit event entities in memory and writes them to their databases through XPO units of
 * work on a dedicated writer thread, grouping each batch by connection string. A batch that fails
 * goes to an error list, which a one-shot timer later moves back to the main queue. When the main
 * queue is full, or failures keep happening, entities take a flush path instead: they are written
 * to timestamped local XML files, and restore points are registered so RestoreDataHelper can
 * replay them. Entities with a MaxAge also start an external delete tool per source node, limited
 * by MaxDeleteProcess. The queues, node lists, schema lists and statistics share cacheQueueLock,
 * and Dispose stops the writers before it releases the cached data layers.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Amib.Threading;
using Opc.Ua;
using RestoreDataManager;
using Utilities;
using Utilities.DirectorySizeHelper;
using Utilities.Logger;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using UFUAHistorianModel;
using UFUAHistorianModel.Helpers;
using AlriRex.Properties;
using System.Xml;
using Encryption;
using XpoHelpers;
using UFUAServerInfo;

namespace AlriRex
{
    /// <summary>
    /// The writer thread and the pool threads are foreground threads, so the host process keeps
    /// running until Dispose stops them.
    /// </summary>
    public class UFUAEventLogger : IDisposable
    {
        /// <summary>
        /// Guards the entity lists, the delete and schema lists, the lazy creation of the writer
        /// thread and its event, the retry timer and the statistics snapshot. Monitor locks are
        /// reentrant, so the signal helpers can be called while it is already held.
        /// </summary>
        private readonly object cacheQueueLock = new object();
        /// <summary>
        /// Main queue, drained in full by the writer thread on each wake. It is capped at
        /// MaxPendingEntities, or at MinPendingEntities while flushOnSafePending is set.
        /// </summary>
        private readonly List<UFUAEventLogEntity> listOfEntityLogs = new List<UFUAEventLogEntity>();
        /// <summary>
        /// Entities waiting for FlushPendingEntityLogs. That method moves them back to the main
        /// queue after a successful write, or writes them to local files after a failed one.
        /// </summary>
        private readonly List<UFUAEventLogEntity> listOfPendingWriteEntityLogs = new List<UFUAEventLogEntity>();
        /// <summary>
        /// One data layer per connection string, created on first use. Access is serialized by
        /// locking the dictionary itself rather than cacheQueueLock.
        /// </summary>
        private readonly Dictionary<string, IDataLayer> mapOfDataLayers = new Dictionary<string, IDataLayer>();
        /// <summary>
        /// One shared UnitOfWork per data layer, reused for every batch the writer thread sends to
        /// that connection.
        /// </summary>
        private readonly Dictionary<IDataLayer, UnitOfWork> mapOfUnitOfWorks = new Dictionary<IDataLayer, UnitOfWork>();

        /// <summary>
        /// Failed batches waiting for the retry timer or for WriteAllErrorEntityToDb.
        /// </summary>
        private readonly List<UFUAEventLogEntity> listOfErrorEntityLogs = new List<UFUAEventLogEntity>();
        /// <summary>
        /// The one-shot retry timer; null means no retry is armed, so the next failure may arm one.
        /// </summary>
        private Timer retryTimer;
        /// <summary>
        /// Consecutive failed database writes, reset to zero after a successful write or a flush to
        /// file, and compared with MaxErrorBeforeFlush.
        /// </summary>
        private long timesInErrorCounter;
        /// <summary>
        /// Tells FlushPendingEntityLogs whether to try the database again or to write local files.
        /// </summary>
        private bool lastWriteFailed;
        /// <summary>
        /// Message of the last write exception, reported once through ErrorFlushingData and then
        /// cleared.
        /// </summary>
        private string errorMessage;

        /// <summary>
        /// Entities whose source node waits for a delete tool run. There is at most one entry per
        /// node, because pendingDeleteNodes is checked first.
        /// </summary>
        private readonly List<UFUAEventLogEntity> deletingPendingEntityLogs = new List<UFUAEventLogEntity>();
        private readonly List<string> pendingDeleteNodes = new List<string>();
        /// <summary>
        /// Source nodes with a delete tool process running; their count is capped by
        /// MaxDeleteProcess.
        /// </summary>
        private readonly List<string> runningDeleteNodes = new List<string>();
        /// <summary>
        /// UTC time before which RecyclingRequired answers false. It is shared by all nodes, so it
        /// throttles delete starts across the whole logger.
        /// </summary>
        private DateTime nextPossibleDelOpStart = DateTime.MinValue;

        /// <summary>
        /// Connections whose schema update has succeeded; only these may be queried or recycled.
        /// </summary>
        private readonly List<string> schemaUpdatedConnections = new List<string>();
        /// <summary>
        /// Connections whose schema update is queued or running, so a second request does not queue
        /// it again.
        /// </summary>
        private readonly List<string> schemaUpdatingConnections = new List<string>();

        private Thread entityWriterThread;
        private AutoResetEvent entityWriterEvent;
        /// <summary>
        /// Set first during shutdown. It stops new entities, retries and deletes, and makes the
        /// writer drain its queue instead of waiting.
        /// </summary>
        private bool closeInvoked;
        /// <summary>
        /// Set while the main queue is in overflow. It lowers the main queue's acceptance limit to
        /// MinPendingEntities until the queue drains below it.
        /// </summary>
        private volatile bool flushOnSafePending;
        /// <summary>
        /// True while both the main queue and the flush list are full and incoming entities are
        /// being dropped. It also keeps the drop message to one log entry until an entity is
        /// accepted again.
        /// </summary>
        private volatile bool writeToSafelyMode;
        /// <summary>
        /// Counts the GetEvents calls that may run at once; it starts full at MaxConcurrentAccess.
        /// </summary>
        private readonly Semaphore safelyLock;

        private readonly UFUAHistorianConfiguration _config;
        private readonly SmartThreadPool _flushOpThreadPool;
        private readonly RestoreDataHelper _restoreDataHelper;

        private bool _isRunningOnCFR21Account;
        private bool _isDisposed;
        /// <summary>
        /// Snapshots of the queue sizes, passed as the old and new values to StatisticDataChanged.
        /// </summary>
        private LoggerDataInfo _oldLoggerData;
        private LoggerDataInfo _newLoggerData;

        /// <summary>
        /// Work item groups created on the first signal, each with a concurrency of one, so flushes
        /// and error passes each run one at a time.
        /// </summary>
        private IWorkItemsGroup flushWorkItemsGroup;
        private IWorkItemsGroup errorWorkItemsGroup;

        #region eventHandlers

        public event EventHandler<RecyclingDataArgs> RecyclingEvent;

        /// <summary>
        /// Every Raise helper stays silent after Dispose or shutdown has begun. Each copies the
        /// delegate to a local first, so an unsubscribe between the null check and the call cannot
        /// cause a null invocation. Handlers run on the raising thread.
        /// </summary>
        private void RaiseRecyclingEvent(RecyclingDataArgs e)
        {
            if (_isDisposed || closeInvoked) return;

            var handler = RecyclingEvent;
            if (handler == null) return;
            handler(this, e);
        }

        public event EventHandler<FlushedDataArgs> FlushedEvent;

        private void RaiseFlushedEvent(FlushedDataArgs e)
        {
            if (_isDisposed || closeInvoked) return;

            var handler = FlushedEvent;
            if (handler == null) return;
            handler(this, e);
        }

        /// <summary>
        /// Raised once per file flush attempt; Result tells whether the file was written.
        /// </summary>
        public event EventHandler<FlushedDataSafelyArgs> FlushedDataSafely;

        private void RaiseFlushedSafelyEvent(FlushedDataSafelyArgs e)
        {
            if (_isDisposed || closeInvoked) return;

            var handler = FlushedDataSafely;
            if (handler == null) return;
            handler(this, e);
        }

        public event EventHandler<ErrorFlushingDataArgs> ErrorFlushingData;

        private void RaiseErrorFlushingEvent(ErrorFlushingDataArgs e)
        {
            if (_isDisposed || closeInvoked) return;

            var handler = ErrorFlushingData;
            if (handler == null) return;
            handler(this, e);
        }

        /// <summary>
        /// Raised from UpdateStatisticData, which callers invoke while holding cacheQueueLock, so
        /// handlers run under that lock and must not block on this logger.
        /// </summary>
        public event EventHandler<StatisticDataArgs> StatisticDataChanged;

        private void RaiseStatisticDataEvent(LoggerDataInfo oldData, LoggerDataInfo newData)
        {
            if (_isDisposed || closeInvoked) return;

            var handler = StatisticDataChanged;
            if (handler == null) return;
            handler(this, new StatisticDataArgs { oldData = oldData, newData = newData });
        }

        #endregion eventHandlers

        /// <summary>
        /// The constructor does its restore-point scan synchronously and leaves the schema update
        /// and restore to the pool.
        /// </summary>
        public UFUAEventLogger(UFUAHistorianConfiguration config)
        {
            _config = config;

            // Initial count equals the maximum, so up to MaxConcurrentAccess readers can enter at
            // once.
            safelyLock = new Semaphore(_config.MaxConcurrentAccess, _config.MaxConcurrentAccess);

            // The pool may grow to four workers per logical processor, at below-normal priority;
            // StopWriters shuts it down.
            var startInfo = new STPStartInfo
            {
                ThreadPoolName = nameof(UFUAEventLogger),
                ThreadPriority = ThreadPriority.BelowNormal,
                MaxWorkerThreads = SysInfo.GetNumberOfLogicalProcessors() * 4,
                AreThreadsBackground = false
            };

            _flushOpThreadPool = new SmartThreadPool(startInfo);

            // A negative MaxDeleteProcess means one delete per logical processor; zero turns
            // recycling off, because RecyclingRequired returns false.
            if (config.MaxDeleteProcess < 0)
            {
                config.MaxDeleteProcess = SysInfo.GetNumberOfLogicalProcessors();
            }

            if (config.MaxRestoreProcess < 0)
            {
                config.MaxRestoreProcess = SysInfo.GetNumberOfLogicalProcessors();
            }

            // With MaxRestoreProcess at zero no restore helper exists, so restore points and
            // restoring are skipped.
            if (config.MaxRestoreProcess > 0)
            {
                _restoreDataHelper =
                    new RestoreDataHelper(DBSchemaType.UFUAHistorianData, Logger.GetDestinationLog(LoggerDestination.EventLog));

                _restoreDataHelper.MaxRestoreProcess = config.MaxRestoreProcess;
                // A RedundancyServerId of zero or more marks a redundant server; FillAuditLogItem
                // uses the same test.
                _restoreDataHelper.IsRedundancyServer = config.RedundancyServerId >= 0;

                CheckRestorePoints();
            }

            // Any failure while comparing the current user counts as not the CFR21 account, so
            // safe files are then written as plain XML.
            try
            {
                _isRunningOnCFR21Account = CurrentUser.IsEqualTo(UFUAServerInfo.UFUAServerInfo.GetCFR21UserName(),
                                                                 UFUAServerInfo.UFUAServerInfo.GetCFR21DomainName());
            }
            catch
            {
                _isRunningOnCFR21Account = false;
            }

            // The schema update and restore run on the pool, so the constructor does not wait on
            // the database.
            _flushOpThreadPool.QueueWorkItem(RestoreIfNecessary);
        }

        public void AddLogEntity(UFUAEventLogEntity entity)
        {
            // After Dispose or shutdown has begun, the entity is dropped silently.
            if (_isDisposed || closeInvoked) return;

            bool signalRecordWriter = false, signalFlushWriter = false, startDeleting = false;
            lock (cacheQueueLock)
            {
                // Hysteresis between the limits. For example, with MaxPendingEntities 1000 and
                // MinPendingEntities 500, the entity after 1000 queued ones goes to the flush
                // list, and the main queue accepts again only once the writer has drained it below
                // 500.
                if (flushOnSafePending
                        ? listOfEntityLogs.Count < _config.MinPendingEntities
                        : listOfEntityLogs.Count < _config.MaxPendingEntities)
                {
                    // Logs the end of overflow once, on the first entity accepted after it.
                    if (flushOnSafePending)
                    {
                        Logger.WriteToEventLog(Resources.LoggerSource,
                                               Resources.MaxPendingEntitiesStopped,
                                               EventLogEntryType.Error,
                                               LoggerDestination.EventLog,
                                               _config.MinPendingEntities);
                    }

                    flushOnSafePending = false;
                    listOfEntityLogs.Add(entity);
                    signalRecordWriter = true;
                    writeToSafelyMode = false;

                    // Only entities accepted into the main queue can start recycling.
                    // RecyclingRequired runs before the running-node check and moves the shared
                    // throttle time forward even when this node's tool is already running.
                    if (!closeInvoked && RecyclingRequired(entity) &&
                        !runningDeleteNodes.Contains(entity.SourceNode))
                    {
                        // A node already waiting keeps its first entity. startDeleting is still
                        // set so a free delete slot gets used.
                        if (!pendingDeleteNodes.Contains(entity.SourceNode))
                        {
                            deletingPendingEntityLogs.Add(entity);
                            pendingDeleteNodes.Add(entity.SourceNode);
                        }
                        startDeleting = true;
                    }
                }
                else if (listOfPendingWriteEntityLogs.Count < _config.MaxPendingEntities)
                {
                    if (!flushOnSafePending)
                    {
                        Logger.WriteToEventLog(Resources.LoggerSource,
                                               Resources.MaxPendingEntitiesEntered,
                                               EventLogEntryType.Error,
                                               LoggerDestination.EventLog,
                                               _config.MaxPendingEntities);
                    }

                    flushOnSafePending = true;
                    listOfPendingWriteEntityLogs.Add(entity);
                    signalFlushWriter = true;
                    writeToSafelyMode = false;
                }
                else if (!writeToSafelyMode)
                {
                    writeToSafelyMode = true;
                    Logger.WriteToEventLog(Resources.LoggerSource,
                                           Resources.FlushDataSafelyCacheExceeded,
                                           EventLogEntryType.Error,
                                           LoggerDestination.EventLog,
                                           _config.MaxPendingEntities);
                }

                UpdateStatisticData();
            }

            // The signals are sent after the lock block; each helper takes the lock again for its
            // own work.
            if (signalRecordWriter)
                SignalAllEntitiesWriter();

            if (signalFlushWriter)
                SignalFlushWriter();

            if (startDeleting)
                StartPendingDeletes();
        }

        /// <summary>
        /// Failed batches are parked on the error list, or sent to the flush path while that list
        /// is at MaxPendingEntities. With forceSafely set (the timer callback), or with no
        /// ErrorTimeInterval, the whole error list goes back to the main queue for another
        /// database attempt. Otherwise a one-shot timer is armed to do that after
        /// ErrorTimeInterval. The return value is true when a retry was scheduled or queued by this
        /// call.
        /// </summary>
        private bool AddToMonitoredQueueList(List<UFUAEventLogEntity> entityList, bool forceSafely = false, bool fromErrorWriter = false)
        {
            // dbWasUpdated, flushPending and placedOnError record which signals to send after the
            // lock is released.
            bool returnVal = false;
            bool dbWasUpdated = false, flushPending = false, placedOnError = false;
            lock (cacheQueueLock)
            {
                // During shutdown, retries are skipped and the batch goes straight to the flush
                // path, so it can still reach a local file. The retry timer's batch (forceSafely)
                // is not added again: it went to the error list, which the writer's last pass
                // moves there, or straight to the flush path.
                if (closeInvoked)
                {
                    if (!forceSafely)
                        listOfPendingWriteEntityLogs.AddRange(entityList);
                    flushPending = true;
                }
                else
                {
                    // If the error list is already at MaxPendingEntities, this batch is not added
                    // to it: it goes to the flush path instead, so it can still reach a local file.
                    if (!forceSafely &&
                        listOfErrorEntityLogs.Count < _config.MaxPendingEntities)
                    {
                        listOfErrorEntityLogs.AddRange(entityList);
                        placedOnError = true;
                    }
                    else if (!forceSafely)
                    {
                        listOfPendingWriteEntityLogs.AddRange(entityList);
                        flushPending = true;
                    }

                    // With forceSafely set, as in the timer callback, or with ErrorTimeInterval
                    // zero, the entire error list is moved, not just this batch. With a zero
                    // interval a failed batch goes straight back to the writer with no delay.
                    if (forceSafely || _config.ErrorTimeInterval == TimeSpan.Zero)
                    {
                        if (retryTimer != null)
                        {
                            retryTimer.Dispose();
                            retryTimer = null;
                        }

                        listOfEntityLogs.AddRange(listOfErrorEntityLogs);
                        dbWasUpdated = true;

                        listOfErrorEntityLogs.Clear();
                        // The timer callback gets false; a direct call gets true.
                        returnVal = !forceSafely;
                    }
                    else if (retryTimer == null)
                    {
                        // A period of -1 ms makes the timer fire once. The callback passes
                        // forceSafely, so entityList is not added again; only the error list
                        // moves.
                        retryTimer = new Timer(state => AddToMonitoredQueueList(entityList, true), entityList[0],
                                            _config.ErrorTimeInterval, TimeSpan.FromMilliseconds(-1));
                        returnVal = true;
                    }
                }
                UpdateStatisticData();
            }

            if (dbWasUpdated)
                SignalAllEntitiesWriter();

            if (flushPending)
                SignalFlushWriter();

            // A call made from WriteAllErrorEntityToDb does not signal that writer again, which
            // avoids re-queuing itself.
            if (!fromErrorWriter & placedOnError)
                SignalBadEntitiesWriter();

            return returnVal;
        }

        /// <summary>
        /// When the safe settings name a file data source, the folder is checked for earlier flush
        /// files. Otherwise the safe store is a database, and a restore point is added only when it
        /// already holds at least one audit item.
        /// </summary>
        private void CheckRestorePoints()
        {
            if (_restoreDataHelper == null)
                return;

            var safelyConnString = XpoHelper.GetConnectionString(
                _config.SafelySettings,
                Settings.Default.EventFlushFolderName,
                Settings.Default.EventFlushBaseName,
                Settings.Default.EventFlushFileExt);

            var safelyFilePath = XpoHelper.GetDataSourceFilePath(safelyConnString);
            if (safelyFilePath != null)
            {
                var safelyPath = Path.GetDirectoryName(safelyFilePath);

                _restoreDataHelper.CheckConnectionPoint(_config.DefaultSettings, safelyPath,
                                                        Settings.Default.EventFlushBaseName,
                                                        Settings.Default.EventFlushFileExt);
                return;
            }

            // DatabaseAndSchema creates the safe database and its tables if they are missing.
            using (var dataLayer = XpoDefault.GetDataLayer(safelyConnString, AutoCreateOption.DatabaseAndSchema))
            {
                using (var unitOfWork = new UnitOfWork(dataLayer))
                {
                    if (new XPQuery<UFUAAuditLogItem>(unitOfWork).Select(p => p).Take(1).ToList().Count > 0)
                    {
                        _restoreDataHelper.AddRestorePoint(safelyConnString, _config.DefaultSettings);
                    }
                }
            }
        }

        /// <summary>
        /// Shutdown order: setting closeInvoked first makes the writer drain instead of wait.
        /// Waking it, firing the retry timer and then joining the thread lets its last pass move
        /// everything to the flush path. The pool then stays up until those flushes finish.
        /// </summary>
        private void StopWriters()
        {
            closeInvoked = true;

            var writerThread = entityWriterThread;

            lock (cacheQueueLock)
            {
                // Under the lock so the event cannot be created by SignalAllEntitiesWriter between
                // the null check and Set.
                if (entityWriterEvent != null)
                    entityWriterEvent.Set();
            }

            FlushErrorTimer();

            if (writerThread != null)
                writerThread.Join();

            // WaitForIdle lets the flush and error work items queued by the writer's last pass
            // write their files before Shutdown.
            _flushOpThreadPool.WaitForIdle();
            _flushOpThreadPool.Shutdown();
        }

        /// <summary>
        /// Fires a pending retry at once and waits until its callback has finished.
        /// </summary>
        private void FlushErrorTimer()
        {
            WaitHandle timerDisposed = null;

            lock (cacheQueueLock)
            {
                if (retryTimer != null)
                {
                    timerDisposed = new AutoResetEvent(false);
                    // A due time of 0 runs the callback now instead of after ErrorTimeInterval.
                    retryTimer.Change(0, Timeout.Infinite);
                    retryTimer.Dispose(timerDisposed);
                }
            }

            // The wait happens outside the lock, because the callback takes cacheQueueLock and
            // waiting inside would deadlock.
            if (timerDisposed != null)
                timerDisposed.WaitOne();
        }

        /// <summary>
        /// Copies one entity into an audit row. EventDateTime is stored as UTC, with a local-time
        /// copy next to it.
        /// </summary>
        private void FillAuditLogItem(UFUAAuditLogItem auditLog, UFUAEventLogEntity entity)
        {
            auditLog.EventId = entity.EventId;
            auditLog.EventType = entity.EventType.ToString();
            auditLog.SourceNode = entity.SourceNode;
            auditLog.SourceName = entity.SourceName;
            // ToLocalTime treats an Unspecified kind as UTC.
            auditLog.EventDateTime = entity.EventDateTime.ToLocalTime();
            auditLog.EventDateTimeUtc = entity.EventDateTime;
            auditLog.EventMessage = entity.EventMessage;
            auditLog.EventDetails = entity.EventDetails;
            auditLog.EventComment = entity.EventComment;
            auditLog.EventState = entity.EventState;
            auditLog.EventDuration = entity.DurationTime;
            auditLog.EventOccurence = entity.EventOccurence;
            auditLog.EventSequence = entity.EventSequence;
            auditLog.Severity = entity.Severity;
            auditLog.UserName = entity.UserName;
            if (_config.RedundancyServerId >= 0)
                auditLog.RedundancySyncTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Callers must hold cacheQueueLock. The running counters (RecordEntriesRunning,
        /// FlushEntriesRunning, FailsEntriesRunning) are set by the writers themselves, not here.
        /// </summary>
        private void UpdateStatisticData()
        {
            _newLoggerData.RecordEntriesPending = listOfEntityLogs.Count;
            _newLoggerData.FailsEntriesPending = listOfErrorEntityLogs.Count;
            _newLoggerData.DeleteEntriesPending = pendingDeleteNodes.Count;
            _newLoggerData.DeleteEntriesRunning = runningDeleteNodes.Count;
            _newLoggerData.FlushEntriesPending = listOfPendingWriteEntityLogs.Count;
            _newLoggerData.DischargingEntriesMode = writeToSafelyMode;

            RaiseStatisticDataEvent(_oldLoggerData, _newLoggerData);

            _oldLoggerData = _newLoggerData;
        }

        /// <summary>
        /// The writer thread is created on the first signal. AutoResetEvent merges several signals
        /// into one wake, and no entity is missed because each wake drains the whole queue.
        /// </summary>
        private void SignalAllEntitiesWriter()
        {
            lock (cacheQueueLock)
            {
                if (entityWriterThread == null)
                {
                    entityWriterEvent = new AutoResetEvent(false);
                    entityWriterThread = new Thread(WriteAllEntityLogsToDb);
                    entityWriterThread.Start();
                }

                entityWriterEvent.Set();
            }
        }

        /// <summary>
        /// Starts at most one delete per call. ReleaseDeleteProcess calls this again when a tool
        /// exits, which walks the rest of the pending queue.
        /// </summary>
        private void StartPendingDeletes()
        {
            lock (cacheQueueLock)
            {
                if (closeInvoked)
                    return;

                if (deletingPendingEntityLogs.Count == 0)
                    return;

                // Once MaxDeleteProcess tools are running, the entity stays queued until one of
                // them exits.
                if (runningDeleteNodes.Count >= _config.MaxDeleteProcess)
                    return;

                var entity = deletingPendingEntityLogs[0];
                deletingPendingEntityLogs.RemoveAt(0);

                if (!runningDeleteNodes.Contains(entity.SourceNode))
                    runningDeleteNodes.Add(entity.SourceNode);

                pendingDeleteNodes.Remove(entity.SourceNode);
                UpdateStatisticData();

                // StartDeleteTool returns false while the schema is not yet confirmed. The entity
                // has already been removed from both pending lists, so the node waits for a later
                // recycling trigger.
                if (!StartDeleteTool(entity))
                    runningDeleteNodes.Remove(entity.SourceNode);
            }
        }

        /// <summary>
        /// With concurrency 1, WaitingCallbacks at or above Concurrency means one flush is already
        /// queued, and it will take the new items too. The priority is fixed when the group is
        /// first created.
        /// </summary>
        private void SignalFlushWriter()
        {
            lock (cacheQueueLock)
            {
                if (listOfPendingWriteEntityLogs.Count == 0)
                    return;

                if (flushWorkItemsGroup != null &&
                    flushWorkItemsGroup.WaitingCallbacks >= flushWorkItemsGroup.Concurrency)
                    return;

                if (flushWorkItemsGroup == null)
                {
                    var startInfo = new WIGStartInfo
                    {
                        WorkItemPriority = closeInvoked ? WorkItemPriority.AboveNormal : WorkItemPriority.Normal
                    };
                    flushWorkItemsGroup = _flushOpThreadPool.CreateWorkItemsGroup(1, startInfo);
                    flushWorkItemsGroup.OnIdle += OnFlushGroupIdle;
                }

                flushWorkItemsGroup.QueueWorkItem(FlushPendingEntityLogs);
            }
        }

        /// <summary>
        /// Runs when the flush group goes idle and re-queues a flush if entities arrived during the
        /// last one.
        /// </summary>
        private void OnFlushGroupIdle(IWorkItemsGroup workItemsGroup)
        {
            lock (cacheQueueLock)
            {
                if (listOfPendingWriteEntityLogs.Count > 0)
                    SignalFlushWriter();
            }
        }

        private void SignalBadEntitiesWriter()
        {
            lock (cacheQueueLock)
            {
                if (listOfErrorEntityLogs.Count == 0)
                    return;

                if (errorWorkItemsGroup != null &&
                    errorWorkItemsGroup.WaitingCallbacks >= errorWorkItemsGroup.Concurrency)
                    return;

                if (errorWorkItemsGroup == null)
                {
                    var startInfo = new WIGStartInfo
                    {
                        WorkItemPriority = closeInvoked ? WorkItemPriority.AboveNormal : WorkItemPriority.Normal
                    };
                    errorWorkItemsGroup = _flushOpThreadPool.CreateWorkItemsGroup(1, startInfo);
                    errorWorkItemsGroup.OnIdle += OnErrorGroupIdle;
                }

                errorWorkItemsGroup.QueueWorkItem(WriteAllErrorEntityToDb);
            }
        }

        /// <summary>
        /// Runs when the error group goes idle, but re-queues only when the error list exceeds
        /// MaxErrorCacheSize. Smaller lists wait for the retry timer or the next failure.
        /// </summary>
        private void OnErrorGroupIdle(IWorkItemsGroup workItemsGroup)
        {
            lock (cacheQueueLock)
            {
                if (listOfErrorEntityLogs.Count > _config.MaxErrorCacheSize)
                    SignalBadEntitiesWriter();
            }
        }

        /// <summary>
        /// Returns false when MaxAge is zero or recycling is off. Otherwise it allows at most one
        /// start per window, shared by all nodes.
        /// </summary>
        private bool RecyclingRequired(UFUAEventLogEntity entity)
        {
            if (entity.MaxAge == TimeSpan.Zero || _config.MaxDeleteProcess == 0)
            {
                return false;
            }

            var returnValue = nextPossibleDelOpStart < DateTime.UtcNow;
            if (returnValue)
            {
                TimeSpan sleepTime;
                // Each Next upper bound is exclusive. For example, a MaxAge of two days gives one
                // hour plus 0 to 29 minutes, three hours gives one minute plus 0 to 29 seconds,
                // and 45 seconds gives 45 seconds plus 0 to 499 milliseconds.
                var rand = new Random();
                if (entity.MaxAge.Days > 0)
                    sleepTime = TimeSpan.FromHours(1) + TimeSpan.FromMinutes(rand.Next(0, 30));
                else if (entity.MaxAge.Hours > 0)
                    sleepTime = TimeSpan.FromMinutes(1) + TimeSpan.FromSeconds(rand.Next(0, 30));
                else if (entity.MaxAge.Minutes > 0)
                    sleepTime = TimeSpan.FromMinutes(1) + TimeSpan.FromSeconds(rand.Next(0, 30));
                else
                    sleepTime = entity.MaxAge + TimeSpan.FromMilliseconds(rand.Next(0, 500));
                nextPossibleDelOpStart = DateTime.UtcNow + sleepTime;
            }

            return returnValue;
        }

        /// <summary>
        /// The first call for a connection only queues its schema update and returns false; a later
        /// call can start the tool. The tool runs as a child process with redirected output and
        /// reports back through the output handlers.
        /// </summary>
        private bool StartDeleteTool(UFUAEventLogEntity entity)
        {
            Process process = null;

            if (!IsSchemaUpdated(entity))
                return false;

            try
            {
                // The argument string carries the connection, the MaxAge, the MaxDeletingEntities
                // batch size and this process's id.
                var toolArguments = string.Format(StringTable.RuntimeBootstrap.MEeIWi8MHc(60),
                                                  entity.EventConnection.Replace(StringTable.RuntimeBootstrap.MEeIWi8MHc(126), ""),
                                                  entity.MaxAge,
                                                  _config.MaxDeletingEntities,
                                                  Process.GetCurrentProcess().Id);

                if (_config.EnableEventDataProtection)
                    toolArguments = string.Format(StringTable.RuntimeBootstrap.MEeIWi8MHc(132), toolArguments);

                var toolPath = Settings.Default.DeleteHistoryDataToolName.Replace(
                    StringTable.RuntimeBootstrap.MEeIWi8MHc(148), StringTable.RuntimeBootstrap.MEeIWi8MHc(160));

                // When there is no entry assembly, the tool path stays relative to the working
                // directory.
                var entryAssembly = Assembly.GetEntryAssembly();
                if (entryAssembly != null)
                    toolPath = Path.Combine(Path.GetDirectoryName(entryAssembly.Location), toolPath);

                process = new Process();
                process.ErrorDataReceived += (sender, args) => OnDeleteToolErrorData(entity, args.Data);
                process.OutputDataReceived += (sender, args) => OnDeleteToolOutputData(entity, args.Data);
                // This handler disposes the process and frees the source node's delete slot, then
                // starts the next queued delete, so every started tool must reach it exactly once.
                // Exited can come before the last output line is handled: WaitForExit lets the
                // handlers finish before ReleaseDeleteProcess disposes the process.
                process.Exited += (sender, args) => { process.WaitForExit(); ReleaseDeleteProcess(process, entity.SourceNode); };

                process.StartInfo.FileName = StringTable.RuntimeBootstrap.MEeIWi8MHc(172);
                process.StartInfo.Arguments = string.Format(StringTable.RuntimeBootstrap.MEeIWi8MHc(188), toolPath, toolArguments);
                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(toolPath);
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;

                process.Start();
                process.EnableRaisingEvents = true;
                // Asynchronous line reading is what makes OutputDataReceived and ErrorDataReceived
                // fire.
                process.BeginErrorReadLine();
                process.BeginOutputReadLine();

                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteToEventLog(Resources.LoggerSource,
                                       Resources.ErrorStartingDeleteTool,
                                       EventLogEntryType.Error,
                                       LoggerDestination.EventLog,
                                       Settings.Default.DeleteHistoryDataToolName.Replace(
                                           StringTable.RuntimeBootstrap.MEeIWi8MHc(148),
                                           StringTable.RuntimeBootstrap.MEeIWi8MHc(160)),
                                       entity.SourceNode,
                                       ex.Message);

                // A non-null process here means the failure came after it was built. Releasing it
                // frees the node's slot and starts the next queued delete.
                if (process != null)
                    ReleaseDeleteProcess(process, entity.SourceNode);

                return false;
            }
        }

        /// <summary>
        /// Each stderr line from the tool is logged with the password removed from the connection;
        /// output after shutdown has begun is ignored.
        /// </summary>
        private void OnDeleteToolErrorData(UFUAEventLogEntity entity, string data)
        {
            if (closeInvoked || string.IsNullOrEmpty(data))
                return;

            Logger.WriteToEventLog(Resources.LoggerSource,
                                   Resources.FailedDeleteEntities,
                                   EventLogEntryType.Error,
                                   LoggerDestination.EventLog,
                                   XpoHelper.GetConnectionStringWithoutPassword(entity.EventConnection),
                                   entity.SourceName,
                                   data);
        }

        /// <summary>
        /// A stdout line that parses as an integer is reported as the number of recycled rows;
        /// other lines are ignored.
        /// </summary>
        private void OnDeleteToolOutputData(UFUAEventLogEntity entity, string data)
        {
            if (string.IsNullOrEmpty(data))
                return;

            int count;
            if (int.TryParse(data, out count))
            {
                RaiseRecyclingEvent(new RecyclingDataArgs
                {
                    nodeId = entity.SourceNode,
                    name = entity.SourceName,
                    count = count
                });
            }
        }

        /// <summary>
        /// Disposes the finished tool, frees its node and starts the next queued delete.
        /// </summary>
        private void ReleaseDeleteProcess(Process process, string sourceNode)
        {
            lock (cacheQueueLock)
            {
                process.Dispose();
                runningDeleteNodes.Remove(sourceNode);
                UpdateStatisticData();

                if (pendingDeleteNodes.Count > 0)
                    StartPendingDeletes();
            }
        }

        /// <summary>
        /// Writes one batch to a new local XML file: entities go into an in-memory XPO store, which
        /// is serialized to the file, optionally encrypted. A restore point then pairs the file
        /// with the batch's database.
        /// </summary>
        private void SafelyFlushEntityLogs(List<UFUAEventLogEntity> entityList)
        {
            // The name is the base name plus the UTC year, month, day, hour and minute, as
            // base-YYYY-MM-DD-HH-mm. The loop appends _0, _1 and so on until the file does not
            // exist.
            var timeStampConnectionString = string.Format(
                    Settings.Default.EventFlushBaseName + "-{0:0000}" + "-{1:00}" +
                    "-{2:00}" + "-{3:00}" + "-{4:00}",
                    DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day,
                    DateTime.UtcNow.Hour, DateTime.UtcNow.Minute);

            int connectionStringCount = 0;
            string connectionString = null;
            string dataSource = null;

            do
            {
                connectionString = XpoHelper.GetConnectionString(_config.SafelySettings,
                    Settings.Default.EventFlushFolderName,
                    string.Format("{0}_{1}", timeStampConnectionString, connectionStringCount++),
                    Settings.Default.EventFlushFileExt);

                dataSource = XpoHelper.GetDataSourceFilePath(connectionString);
            } while (dataSource != null &&
                     File.Exists(dataSource));

            try
            {
                // The safe-file folder is made on the first flush.
                Directory.CreateDirectory(Path.GetDirectoryName(dataSource));
                // The in-memory store creates its schema on demand.
                var inMemoryDataStore = new InMemoryDataStore(AutoCreateOption.DatabaseAndSchema, true);

                using (var simple = new SimpleDataLayer(inMemoryDataStore))
                {
                    using (var uow = new UnitOfWork(simple))
                    {
                        entityList.ForEach(
                            entity =>
                            {
                                // FlushDataSleepTime slows the flush per entity, except during
                                // shutdown.
                                var sleepTime = Settings.Default.FlushDataSleepTime;
                                if (sleepTime > 0 && !closeInvoked && entityList.Count > 0)
                                    Thread.Sleep(sleepTime);

                                var auditLog = new UFUAAuditLogItem(uow);
                                FillAuditLogItem(auditLog, entity);
                            });
                        uow.CommitChanges();

                        // On the CFR21 account the XML is base64-encoded and passed through
                        // DataProtector.dCjnedEXBV before it is written.
                        if (_isRunningOnCFR21Account)
                        {
                            using (var stream = new MemoryStream())
                            {
                                using (var xw = XmlWriter.Create(stream))
                                {
                                    inMemoryDataStore.WriteXml(xw);
                                    xw.Flush();
                                    xw.Close();

                                    var base64 = Convert.ToBase64String(stream.ToArray());
                                    var encrypted = DataProtector.dCjnedEXBV(base64, null);
                                    File.WriteAllText(dataSource, encrypted);
                                }
                            }
                        }
                        else
                        {
                            inMemoryDataStore.WriteXml(dataSource);
                        }

                        RaiseFlushedSafelyEvent(new FlushedDataSafelyArgs
                        {
                            Name = entityList[0].SourceName,
                            Count = entityList.Count,
                            Connection = connectionString,
                            Result = true
                        });
                    }
                }

                // The restore target is the first entity's EventConnection; no restore point is
                // added during shutdown.
                if (!closeInvoked && _restoreDataHelper != null)
                {
                    _restoreDataHelper.AddRestorePoint(connectionString, entityList[0].EventConnection);
                }
            }
            catch (Exception)
            {
                RaiseFlushedSafelyEvent(new FlushedDataSafelyArgs
                {
                    Name = entityList[0].SourceName,
                    Count = entityList.Count,
                    Connection = connectionString,
                    Result = false
                });
            }

            // Logged after both success and failure.
            Logger.WriteToEventLog(Resources.LoggerSource,
                                   Resources.FlushDataSafely,
                                   EventLogEntryType.Information,
                                   LoggerDestination.EventLog,
                                   XpoHelper.GetConnectionStringWithoutPassword(connectionString),
                                   entityList.Count);
        }

        /// <summary>
        /// Builds the audit-item data layer through HistorianHelper.
        /// </summary>
        private static IDataLayer CreateDataLayer(string connectionString)
        {
            return HistorianHelper.CreateDataLayer<UFUAAuditLogItem>(connectionString, 0);
        }

        /// <summary>
        /// During shutdown no new layer is created, so only a cached layer or null is returned. The
        /// writer passes throwOnError false and treats null as a failed batch; GetEvents passes
        /// true.
        /// </summary>
        private IDataLayer GetIDataLayer(UFUAEventLogEntity entity, bool throwOnError = false)
        {
            lock (mapOfDataLayers)
            {
                try
                {
                    if (!closeInvoked && !mapOfDataLayers.ContainsKey(entity.EventConnection))
                        mapOfDataLayers[entity.EventConnection] = CreateDataLayer(entity.EventConnection);

                    if (mapOfDataLayers.ContainsKey(entity.EventConnection))
                        return mapOfDataLayers[entity.EventConnection];
                }
                catch (Exception ex)
                {
                    // The trace text uses the inner exception's message when there is one.
                    var message = string.Format(StringTable.RuntimeBootstrap.MEeIWi8MHc(286),
                                                DateTime.Now,
                                                string.Format(Resources.FailedCreateDataLayer,
                                                              XpoHelper.GetConnectionStringWithoutPassword(entity.EventConnection),
                                                              ex.InnerException != null ? ex.InnerException.Message : ex.Message));
                    Utils.Trace(Utils.TraceMasks.Error, message);

                    if (throwOnError)
                        throw;
                }

                return null;
            }
        }

        /// <summary>
        /// Returns null for a null layer, which the writer counts as a failure. The writer thread
        /// is the only caller of this method.
        /// </summary>
        private UnitOfWork GetUnitOfWork(IDataLayer dataLayer)
        {
            if (dataLayer == null)
                return null;

            lock (mapOfUnitOfWorks)
            {
                if (!mapOfUnitOfWorks.ContainsKey(dataLayer))
                {
                    // LockingOption.None turns off XPO's optimistic locking checks for these
                    // inserts.
                    mapOfUnitOfWorks[dataLayer] = new UnitOfWork(dataLayer) { LockingOption = LockingOption.None };
                }

                return mapOfUnitOfWorks[dataLayer];
            }
        }

        /// <summary>
        /// Returns true only after a successful update. The first request queues TryUpdateSchema on
        /// the pool and returns false, and requests during the update also get false. A failed
        /// update clears both lists, so the next call tries again.
        /// </summary>
        private bool IsSchemaUpdated(UFUAEventLogEntity entity)
        {
            lock (cacheQueueLock)
            {
                if (schemaUpdatedConnections.Contains(entity.EventConnection))
                {
                    return true;
                }

                if (schemaUpdatingConnections.Contains(entity.EventConnection))
                {
                    return false;
                }

                schemaUpdatingConnections.Add(entity.EventConnection);

                _flushOpThreadPool.QueueWorkItem(
                    () =>
                    {
                        var updated = HistorianHelper.TryUpdateSchema<UFUAAuditLogItem>(entity.EventConnection);

                        lock (cacheQueueLock)
                        {
                            schemaUpdatedConnections.Remove(entity.EventConnection);
                            schemaUpdatingConnections.Remove(entity.EventConnection);

                            if (updated)
                                schemaUpdatedConnections.Add(entity.EventConnection);
                        }
                    });

                return false;
            }
        }

        /// <summary>
        /// A timeout returns false silently; other failures are written to the event log and the
        /// trace.
        /// </summary>
        private bool UpdateSchema(string connectionString)
        {
            try
            {
                HistorianHelper.UpdateSchema<UFUAAuditLogItem>(connectionString);
                return true;
            }
            catch (Exception ex)
            {
                if (ex is UpdateSchemaTimeoutException)
                    return false;

                var message = string.Format(Resources.FailedUpdateDatabase,
                                            XpoHelper.GetConnectionStringWithoutPassword(connectionString),
                                            ex.InnerException != null ? ex.InnerException.Message : ex.Message);

                Logger.WriteToEventLog(Resources.LoggerSource, message, EventLogEntryType.Error, LoggerDestination.EventLog);
                Utils.Trace(Utils.TraceMasks.Error,
                            string.Format(StringTable.RuntimeBootstrap.MEeIWi8MHc(286), DateTime.Now, message));
                return false;
            }
        }

        /// <summary>
        /// _isDisposed is set before StopWriters, so no events are raised during shutdown. The
        /// writers stop before the data layers and units of work they use are disposed.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            _isDisposed = true;

            StopWriters();

            lock (cacheQueueLock)
            {
                if (entityWriterEvent != null)
                    entityWriterEvent.Dispose();

                if (flushWorkItemsGroup != null)
                {
                    flushWorkItemsGroup.OnIdle -= OnFlushGroupIdle;
                }
                if (errorWorkItemsGroup != null)
                {
                    errorWorkItemsGroup.OnIdle -= OnErrorGroupIdle;
                }

                // The pool was already shut down in StopWriters; this releases its resources.
                _flushOpThreadPool.Dispose();

                foreach (var unitOfWork in mapOfUnitOfWorks.Values)
                    unitOfWork.Dispose();
                mapOfUnitOfWorks.Clear();

                foreach (var dataLayer in mapOfDataLayers.Values)
                    dataLayer.Dispose();
                mapOfDataLayers.Clear();

                if (_restoreDataHelper != null)
                    _restoreDataHelper.Dispose();
            }
        }

        /// <summary>
        /// Results are concatenated in list order, and each part is time-ordered on its own.
        /// maxValues applies per entity, so three entities with maxValues 10 can return up to 30
        /// items.
        /// </summary>
        public IList<UFUAAuditLogItem> GetEvents(List<UFUAEventLogEntity> uFUAEventLogEntityList, DateTime start, DateTime end, int maxValues = 0)
        {
            var histories = new List<UFUAAuditLogItem>();
            uFUAEventLogEntityList.ForEach(uFUAEventLogEntity => histories.AddRange(GetEvents(uFUAEventLogEntity, start, end, maxValues)));
            return histories;
        }

        /// <summary>
        /// Returns the audit items for the entity's source node between start and end, by UTC time.
        /// </summary>
        public IList<UFUAAuditLogItem> GetEvents(UFUAEventLogEntity uFUAEventLogEntity, DateTime start, DateTime end,
                                                   int maxValues = 0)
        {
            // Throws BadOutOfService before taking the semaphore while the connection's schema
            // update is pending or has failed.
            if (!IsSchemaUpdated(uFUAEventLogEntity))
                throw new ServiceResultException(StatusCodes.BadOutOfService);

            // Blocks while MaxConcurrentAccess queries are already running.
            safelyLock.WaitOne();
            try
            {
                // The cached data layer stays open: it remains in mapOfDataLayers for later
                // callers and is disposed with the logger.
                var dataLayer = GetIDataLayer(uFUAEventLogEntity, true);
                {
                    using (var uow = new UnitOfWork(dataLayer))
                    {
                        // DateTime.MinValue means no bound. Any other value is clamped into the
                        // SqlDateTime range so the database accepts it.
                        if (start != DateTime.MinValue)
                        {
                            if (start < SqlDateTime.MinValue.Value)
                            {
                                start = SqlDateTime.MinValue.Value;
                            }
                            else if (start > SqlDateTime.MaxValue.Value)
                            {
                                start = SqlDateTime.MaxValue.Value;
                            }
                        }

                        if (end != DateTime.MinValue)
                        {
                            if (end < SqlDateTime.MinValue.Value)
                            {
                                end = SqlDateTime.MinValue.Value;
                            }
                            else if (end > SqlDateTime.MaxValue.Value)
                            {
                                end = SqlDateTime.MaxValue.Value;
                            }
                        }

                        // A maxValues of zero or less means no limit; otherwise Take after OrderBy
                        // keeps the earliest matches.
                        if (maxValues > 0)
                        {
                            return new XPQuery<UFUAAuditLogItem>(uow)
                                   .Where(
                                       p =>
                                       p.SourceNode == uFUAEventLogEntity.SourceNode &&
                                       (start == DateTime.MinValue || p.EventDateTimeUtc >= start) &&
                                       (end == DateTime.MinValue || p.EventDateTimeUtc <= end))
                                   .OrderBy(p => p.EventDateTimeUtc)
                                   .Take(maxValues)
                                   .ToList();
                        }

                        return new XPQuery<UFUAAuditLogItem>(uow)
                               .Where(
                                   p =>
                                   p.SourceNode == uFUAEventLogEntity.SourceNode &&
                                   (start == DateTime.MinValue || p.EventDateTimeUtc >= start) &&
                                   (end == DateTime.MinValue || p.EventDateTimeUtc <= end))
                               .OrderBy(p => p.EventDateTimeUtc)
                               .ToList();
                    }
                }
            }
            finally
            {
                safelyLock.Release();
            }
        }

        /// <summary>
        /// Restoring starts only after the default database's schema update succeeds. Otherwise it
        /// waits for the writer's first successful write to a connection.
        /// </summary>
        private void RestoreIfNecessary()
        {
            if (!UpdateSchema(_config.DefaultSettings))
                return;

            if (_restoreDataHelper != null && !_restoreDataHelper.IsEmpty)
            {
                _restoreDataHelper.StartRestoring();
            }
        }

        /// <summary>
        /// Writer thread loop: it waits for a signal, takes the whole main queue and writes it one
        /// connection at a time, each in its own transaction. During shutdown it keeps looping
        /// without waiting until the queue is empty.
        /// </summary>
        private void WriteAllEntityLogsToDb(object state)
        {
            var entityList = new List<UFUAEventLogEntity>();
            var protectedConnections = new List<string>();

            while (true)
            {
                if (!closeInvoked)
                    entityWriterEvent.WaitOne();

                entityList.Clear();

                lock (cacheQueueLock)
                {
                    // During shutdown the error list goes to the flush path so it can still reach
                    // a local file.
                    if (closeInvoked)
                    {
                        listOfPendingWriteEntityLogs.AddRange(listOfErrorEntityLogs);
                        listOfErrorEntityLogs.Clear();
                        SignalFlushWriter();

                        if (listOfEntityLogs.Count == 0)
                            return;
                    }

                    // Taking a snapshot and releasing the lock keeps AddLogEntity from blocking
                    // during database I/O.
                    entityList.AddRange(listOfEntityLogs);
                    listOfEntityLogs.Clear();
                    _newLoggerData.RecordEntriesRunning = entityList.Count;
                    UpdateStatisticData();
                }

                // For example, a queue of A1, B1, A2, C1 writes A1 and A2 in one transaction, then
                // B1, then C1.
                while (entityList.Count > 0)
                {
                    var connection = entityList[0].EventConnection;
                    var connectionEntities = entityList.Where(
                        entity => entity.EventConnection == connection)
                        .ToList();

                    var failed = false;
                    var unitOfWork = GetUnitOfWork(GetIDataLayer(connectionEntities[0], false));

                    if (unitOfWork == null)
                    {
                        failed = true;
                    }
                    else
                    {
                        unitOfWork.BeginTransaction();
                        try
                        {
                            // The CFR21 requirements are applied once per connection for this
                            // thread's lifetime, inside that connection's first transaction.
                            if (_config.EnableEventDataProtection && !protectedConnections.Contains(connection))
                            {
                                HistorianHelper.ApplyCFR21Requirements(connection, unitOfWork);
                                protectedConnections.Add(connection);
                            }

                            connectionEntities.ForEach(
                                entity =>
                                {
                                    var auditLog = new UFUAAuditLogItem(unitOfWork);
                                    FillAuditLogItem(auditLog, entity);
                                });

                            unitOfWork.CommitTransaction();

                            RaiseFlushedEvent(new FlushedDataArgs
                            {
                                connection = connection,
                                count = connectionEntities.Count
                            });
                        }
                        catch (Exception x)
                        {
                            failed = true;
                            errorMessage = x.Message;
                            unitOfWork.RollbackTransaction();
                        }

                        // Runs after both commit and rollback, so the shared unit of work does not
                        // keep every written object.
                        unitOfWork.DropIdentityMap();
                    }

                    // A failure parks only this connection's entities; the other connections in
                    // the snapshot are still written.
                    if (failed)
                    {
                        lastWriteFailed = true;
                        Interlocked.Increment(ref timesInErrorCounter);
                        AddToMonitoredQueueList(connectionEntities, false, false);
                        entityList.RemoveAll(entity => entity.EventConnection == connection);
                    }
                    else
                    {
                        // A working connection means flushed files for it can now be restored.
                        if (_restoreDataHelper != null && !_restoreDataHelper.IsEmpty)
                        {
                            _restoreDataHelper.StartRestoring(connection);
                        }

                        Interlocked.Exchange(ref timesInErrorCounter, 0);
                        lastWriteFailed = false;

                        entityList.RemoveAll(entity => entity.EventConnection == connection);
                        _newLoggerData.RecordEntriesRunning = entityList.Count;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the flush list back to the main queue if the last write succeeded. Otherwise it
        /// writes it to files, one file per source node, and then trims the safe-file folder to
        /// MaxTotalSafelyFilesSize.
        /// </summary>
        private void FlushPendingEntityLogs()
        {
            var entityList = new List<UFUAEventLogEntity>();

            lock (cacheQueueLock)
            {
                if (!lastWriteFailed)
                {
                    listOfEntityLogs.AddRange(listOfPendingWriteEntityLogs);
                    listOfPendingWriteEntityLogs.Clear();
                    SignalAllEntitiesWriter();
                    UpdateStatisticData();
                    return;
                }

                entityList.AddRange(listOfPendingWriteEntityLogs);
                listOfPendingWriteEntityLogs.Clear();
                _newLoggerData.FlushEntriesRunning += entityList.Count;
                UpdateStatisticData();
            }

            // For example, entities from nodes N1, N2, N1 give one file with two N1 entities and
            // one file with the N2 entity.
            while (entityList.Count > 0)
            {
                var sourceNode = entityList[0].SourceNode;
                var nodeEntityList = entityList.Where(entity => entity.SourceNode == sourceNode).ToList();

                if (nodeEntityList.Count > 0)
                    SafelyFlushEntityLogs(nodeEntityList);

                var removedCount = entityList.RemoveAll(entity => entity.SourceNode == sourceNode);

                lock (cacheQueueLock)
                {
                    _newLoggerData.FlushEntriesRunning -= removedCount;
                    UpdateStatisticData();
                }
            }

            // Without a directory in SafelySettings, the size trim is skipped.
            var path = Path.GetDirectoryName(XpoHelper.GetDataSourceFilePath(_config.SafelySettings));
            if (path == null)
                return;

            path = Path.Combine(path, Settings.Default.EventFlushFolderName);

            string searchFileName = string.Format("*{0}", Settings.Default.EventFlushFileExt);
            var folderSizeOverall = new DirectorySize(path, searchFileName);
            if (folderSizeOverall.LastBytesSize > _config.MaxTotalSafelyFilesSize)
            {
                // For example, 120 MB of flush files with a 100 MB limit asks DirectorySize to
                // discharge the oldest files for 20 MB.
                long bytesToRemove = folderSizeOverall.LastBytesSize - _config.MaxTotalSafelyFilesSize;
                var removedBytes = folderSizeOverall.DischargeOldestFiles(bytesToRemove);
                if (removedBytes > 0)
                {
                    Logger.WriteToEventLog(Resources.LoggerSource,
                                           Resources.SafelyFilesRemoved,
                                           EventLogEntryType.Information,
                                           LoggerDestination.EventLog,
                                           XpoHelper.GetConnectionStringWithoutPassword(path));
                }
            }
        }

        /// <summary>
        /// Retry or flush pass over the error list, one connection at a time.
        /// </summary>
        private void WriteAllErrorEntityToDb()
        {
            var entityList = new List<UFUAEventLogEntity>();

            lock (cacheQueueLock)
            {
                entityList.AddRange(listOfErrorEntityLogs);
                listOfErrorEntityLogs.Clear();
                _newLoggerData.FailsEntriesRunning += entityList.Count;
                UpdateStatisticData();
            }

            while (entityList.Count > 0)
            {
                var connection = entityList[0].EventConnection;
                var localErrorEntityList = entityList.Where(
                    entity => entity.EventConnection == connection).ToList();

                if (localErrorEntityList.Count > 0)
                {
                    // The batch goes back to the error list while not shutting down, while it is
                    // at most MaxErrorCacheSize and while the consecutive failures are below
                    // MaxErrorBeforeFlush. With MaxErrorBeforeFlush 3, the batch after the third
                    // straight failed write goes to files instead.
                    if (!closeInvoked &&
                        localErrorEntityList.Count <= _config.MaxErrorCacheSize &&
                        Interlocked.Read(ref timesInErrorCounter) < _config.MaxErrorBeforeFlush)
                    {
                        AddToMonitoredQueueList(localErrorEntityList, false, true);
                    }
                    else
                    {
                        lock (cacheQueueLock)
                        {
                            listOfPendingWriteEntityLogs.AddRange(localErrorEntityList);
                            UpdateStatisticData();
                        }

                        SignalFlushWriter();

                        RaiseErrorFlushingEvent(new ErrorFlushingDataArgs
                        {
                            connection = localErrorEntityList[0].EventConnection,
                            exception = errorMessage ?? string.Empty
                        });

                        errorMessage = null;
                        // Resetting the counter gives later batches the full number of retries
                        // again.
                        Interlocked.Exchange(ref timesInErrorCounter, 0);
                    }
                }

                var removedCount = entityList.RemoveAll(entity => entity.EventConnection == connection);

                lock (cacheQueueLock)
                {
                    _newLoggerData.FailsEntriesRunning -= removedCount;
                    UpdateStatisticData();
                }
            }
        }
    }
}
