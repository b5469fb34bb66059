/*
 * Buffers data logger entries per named logger and writes them to a database from one dedicated
 * thread, moving rows to local files when writing keeps failing or the buffer grows too large.
 * Entries arrive in three ways: directly through AddDataLoggerEntry, after a hysteresis delay
 * driven by one-shot timers through UpdateDataLoggerEntry, or from periodic timers aligned to each
 * logger's recording interval. Each path appends to the ManagedDataLogger and queues it in a
 * pending list. A shared lock object guards the dictionaries, the pending list and the timers.
 * UpdatePoolManagerThreadEvent wakes the pool manager thread, which checks the database, applies
 * reset or age cleanup, inserts rows and, past the error or cache limits, exports rows to a file
 * and registers a restore point. Init must register a logger by name before entries for it arrive,
 * Start arms periodic timers for loggers that already have a latest entry, and Dispose runs
 * pending hysteresis actions before stopping the thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Threading;
using log4net;
using DataWriter;
using DataReader.SchemaInfo;
using Amib.Threading;
using DataLoggerModel;
using Utilities;
using RestoreDataManager;
using Utilities.DirectorySizeHelper;
using DataLoggerModel.Helpers;
using DataReader.Helpers;
using XpoHelpers;
using DataLoggerManager.Properties;
using DataLoggerManager.Encryption;

namespace DataLoggerManager
{
    /// <summary>
    /// Init, Start, EnableDataLoggerRecording, AddDataLoggerEntry, ResetDataLoggerEntries and
    /// UpdateDataLoggerEntry all take _lockerObj. Monitor locks are re-entrant, which lets timer
    /// callbacks that already hold the lock call AddDataLoggerEntry, which takes it again.
    /// </summary>
    public class DataLogger : IDisposable
    {
        /// <summary>
        /// Object used as lock
        /// </summary>
        private readonly Object _lockerObj = new Object();

        /// <summary>
        /// Dictionary with all managed dataloggers
        /// </summary>
        private readonly Dictionary<String, ManagedDataLogger> _dataLoggersInfo = new Dictionary<String, ManagedDataLogger>();

        /// <summary>
        /// Timer that keep track of the hysteresis time interval
        /// when recording data on data change.
        /// </summary>
        private readonly Dictionary<String, Timer> _timersToRecordOnDataChange = new Dictionary<string, Timer>();

        /// <summary>
        /// Dictionary of timers that keep track of the
        /// recording time interval.
        /// </summary>
        private readonly Dictionary<String, Timer> _timersToFlushOnRTI = new Dictionary<String, Timer>();

        /// <summary>
        /// Dictionary with the last datalogger entry received by each datalogger
        /// </summary>
        private readonly Dictionary<String, DataLoggerEntity> _instantlyDataLoggerEntities = new Dictionary<String, DataLoggerEntity>();

        /// <summary>
        /// Dictionary that keeps tracks of the last data logger flush.
        /// </summary>
        private readonly Dictionary<String, DateTime> _lastDataLoggerFlush = new Dictionary<string, DateTime>();

        /// <summary>
        /// List that keeps track of the inserted columns of a data set
        /// to compare with new added rows.
        /// </summary>
        private readonly Dictionary<String, List<String>> _dicColumnNamesChanged = new Dictionary<string, List<String>>();

        /// <summary>
        /// Dictionary that keeps the modified entries waiting for
        /// the HysteresisTimeInterval.
        /// </summary>
        private readonly Dictionary<String, DataLoggerEntity> _dicModifiedDataLoggerEntities = new Dictionary<string, DataLoggerEntity>();

        /// <summary>
        /// Dictionary that groups all actions to be executed that belongs to a data logger entrie.
        /// </summary>
        private readonly Dictionary<String, System.Action> _dicActionsToPerform = new Dictionary<string, System.Action>();

        /// <summary>
        /// List with DataLogger that needs to be dispatched by the pool manager thread.
        /// </summary>
        private readonly List<ManagedDataLogger> _pendingCheckDataLogger = new List<ManagedDataLogger>();
        
        /// <summary>
        /// List with the connection keys that are being checked.
        /// </summary>
        private readonly List<String> _pendingDataLoggerNamesToBeChecked = new List<string>();

        /// <summary>
        /// List with the connections that already have the data protection requirements applied
        /// </summary>
        private readonly List<String> _uniqueConnections = new List<string>();

        /// <summary>
        /// Datalogger configuration
        /// </summary>
        private readonly DataLoggerConfiguration _dlConfig;
        
        /// <summary>
        /// Xpo data source provider
        /// </summary>
        private readonly String _dataProvider;

        /// <summary>
        /// Xpo connection string, wihtout the provider.
        /// </summary>        
        private readonly String _connection;

        /// <summary>
        /// Folder path of the safely written data files
        /// </summary>
        private readonly String _flushSafelyFilePath;

        /// <summary>
        /// If dataloggers has been disposed.
        /// </summary>
        private Boolean _bHasBeenDisposed;
        
        /// <summary>
        /// Logger for log4net
        /// </summary>
        private static readonly ILog xlogger;
        
        /// <summary>
        /// Thread pool manager
        /// </summary>
        private readonly SmartThreadPool _stpManager;
        
        /// <summary>
        /// Thread used to ensure datalogger entries are managed by ensuring one thread
        /// pool worker.
        /// </summary>
        private Thread _thPoolManagerThread;

        /// <summary>
        /// Event used by the pool manager thread to startup pending work.
        /// </summary>
        private AutoResetEvent _arePoolManagerWaitEvent;

        /// <summary>
        /// Work item group for datalogger workers
        /// </summary>
        private IWorkItemsGroup _iwiGroup;

        /// <summary>
        /// Restore datalogger manager class.
        /// </summary>
        private readonly RestoreDataHelper _restoreDataHelper;

        /// <summary>
        /// If the current user is the cfr21 operative user.
        /// </summary>
        private Boolean _bisCFR21User;

        /// <summary>
        /// If pool manager thread requested to stop
        /// </summary>
        private bool _bPoolManagerThreadStopRequested;

        /// <summary>
        ///  If datalogger manager is running instances.
        /// </summary>
        private bool _bDataLoggerManagerRunning;

        /// <summary>
        /// Database schema information
        /// </summary>
        private DbSchemaInfo _schemaInfo;

        /// <summary>
        /// Event to notify that all data logger entries has been writted safety.
        /// </summary>
        private EventHandler<FlushedDataSafelyEventArgs> _flushedDataSafelyEvent;
        public event EventHandler<FlushedDataSafelyEventArgs> FlushedDataSafely
        {
            add
            {
                // Lock-free subscription: read the current delegate, build the combined list, and
                // publish it only if the field still holds what was read. If another thread
                // subscribed or unsubscribed in between, CompareExchange returns the newer value
                // and the loop retries with it.
                var eventObj = this._flushedDataSafelyEvent;
                EventHandler<FlushedDataSafelyEventArgs> eventObj2;
                do
                {
                    eventObj2 = eventObj;
                    var newEventObj = (EventHandler<FlushedDataSafelyEventArgs>)Delegate.Combine(eventObj2, value);
                    eventObj = Interlocked.CompareExchange(ref this._flushedDataSafelyEvent, newEventObj, eventObj2);
                } while (eventObj != eventObj2);
            }
            remove
            {
                var eventObj = this._flushedDataSafelyEvent;
                EventHandler<FlushedDataSafelyEventArgs> eventObj2;
                do
                {
                    eventObj2 = eventObj;
                    // Same compare-and-swap loop as the add accessor. Delegate.Remove returns null
                    // once the last handler is gone, which leaves the field null, so
                    // OnFlushedDataSafely then invokes nothing.
                    var newEventObj = (EventHandler<FlushedDataSafelyEventArgs>)Delegate.Remove(eventObj2, value);
                    eventObj = Interlocked.CompareExchange(ref this._flushedDataSafelyEvent, newEventObj, eventObj2);
                } while (eventObj != eventObj2);
            }
        }

        /// <summary>
        /// Fires event that notify of a safely flush of all data logger entries.
        /// </summary>
        /// <param name="e">Event arguments</param>
        private void OnFlushedDataSafely(FlushedDataSafelyEventArgs e)
        {
            // Once Dispose or ClosePoolManager has begun, notifications stop. Safely files written
            // while the pool manager drains at shutdown are therefore still written, but they are
            // not announced.
            if (_bHasBeenDisposed || _bPoolManagerThreadStopRequested)
                return;
            // Copying the field to a local means the null check and the invocation see the same
            // delegate list, even if another thread unsubscribes in between.
            var handler = this._flushedDataSafelyEvent;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Event to notify that there are an error writing the data loggers entries.
        /// </summary>
        private EventHandler<ErrorStateChangedEventArgs> _errorStateChanged;
        public event EventHandler<ErrorStateChangedEventArgs> ErrorStateChanged
        {
            add
            {
                var eventObj = this._errorStateChanged;
                EventHandler<ErrorStateChangedEventArgs> eventObj2;
                do
                {
                    eventObj2 = eventObj;
                    EventHandler<ErrorStateChangedEventArgs> error = (EventHandler<ErrorStateChangedEventArgs>)Delegate.Combine(eventObj2, value);
                    // Same retry loop as the FlushedDataSafely accessors, applied to the
                    // error-state handler list.
                    eventObj = Interlocked.CompareExchange(ref this._errorStateChanged, error, eventObj2);
                } while (eventObj != eventObj2);
            }
            remove
            {
                var eventObj = this._errorStateChanged;
                EventHandler<ErrorStateChangedEventArgs> eventObj2;
                do
                {
                    eventObj2 = eventObj;
                    var error = (EventHandler<ErrorStateChangedEventArgs>)Delegate.Remove(eventObj2, value);
                    eventObj = Interlocked.CompareExchange(ref this._errorStateChanged, error, eventObj2);
                } while (eventObj != eventObj2);
            }
        }

        /// <summary>
        /// Fire errors states change event.
        /// </summary>
        /// <param name="e">Event arguments</param>
        private void OnErrorStateChanged(ErrorStateChangedEventArgs e)
        {
            // Suppressed after disposal or a stop request, so error-state changes raised during
            // the final drain in the pool manager thread reach no subscriber.
            if (_bHasBeenDisposed || _bPoolManagerThreadStopRequested)
            {
                return;
            }
            EventHandler<ErrorStateChangedEventArgs> handler = _errorStateChanged;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Initializes the dictionary with the last data logger settings.
        /// </summary>
        /// <param name="settings">Data logger settings.</param>
        /// <returns>If the data logger is valid</returns>
        public Boolean Init(DataLoggerSettings settings)
        {
            ManagedDataLogger dataLoggerInfo;
            // The whole registration runs under the shared lock, so a concurrent
            // AddDataLoggerEntry never sees a half-built dictionary entry.
            lock (_lockerObj)
            {
                // IsRunningInstance and any missing connection fields are written into the
                // caller's own settings object.
                settings.IsRunningInstance = true;
                fillMissedDbConnectionInfo(settings);
                // A second Init with the same name keeps the existing ManagedDataLogger and its
                // buffered rows. The new settings object is modified but not stored.
                if (!_dataLoggersInfo.ContainsKey(settings.Name))
                {
                    _dataLoggersInfo[settings.Name] = new ManagedDataLogger(settings, _dlConfig.redundancyServerId);
                }
                dataLoggerInfo = _dataLoggersInfo[settings.Name];

                if (null != dataLoggerInfo && dataLoggerInfo.ValidFlag)
                {
                    // The work items group is created lazily on the first valid logger and then
                    // reused. Its concurrency equals the logical processor count, so with 8
                    // processors up to 8 initial checks run at once, at below normal priority.
                    if (null == _iwiGroup)
                    {
                        var startInfo = new WIGStartInfo() { WorkItemPriority = WorkItemPriority.BelowNormal };
                        _iwiGroup = _stpManager.CreateWorkItemsGroup(SysInfo.GetNumberOfLogicalProcessors(), startInfo);
                    }
                    // The database check and the restore point check run on a pool worker, so Init
                    // returns without waiting for the database. checkDataLogger skips the work
                    // when another check already holds the same connection key.
                    _iwiGroup.QueueWorkItem(() =>
                    {
                        checkDataLogger(dataLoggerInfo);
                        checkRestorePoint(dataLoggerInfo);
                    });
                }
            }
            // Read outside the lock. The result reflects the logger's validity, not whether the
            // queued database check has succeeded.
            return dataLoggerInfo.ValidFlag;
        }
        
        /// <summary>
        /// Start datalogger instances to record data.
        /// 
        /// Should be call after changing datalogger settings.
        /// </summary>
        public void Start()
        {
            lock (_lockerObj)
            {
                // Only the first call arms the periodic timers; later calls return at once.
                if (_bDataLoggerManagerRunning)
                {
                    return;
                }
                _bDataLoggerManagerRunning = true;
                // Periodic timers are armed only for loggers whose latest entry is already in
                // _instantlyDataLoggerEntities at this moment. Each such call also stamps the
                // logger's last flush time with the current time.
                foreach (var e in _instantlyDataLoggerEntities.Values)
                {
                    addSocietyToInstantlyDataLoggerEntry(e);
                }
            }
        }

        /// <summary>
        /// Enable data logger flag
        /// </summary>
        /// <param name="dataLoggerName"></param>
        /// <param name="enable"></param>
        public void EnableDataLoggerRecording(String dataLoggerName, Boolean enable)
        {
            if (_bHasBeenDisposed || _bPoolManagerThreadStopRequested)
            {
                return;
            }

            lock (_lockerObj)
            {
                // When disabling, the pending data change is recorded now.
                if (!enable && _timersToRecordOnDataChange.ContainsKey(dataLoggerName) &&
                    _dicActionsToPerform.ContainsKey(dataLoggerName))
                {
                    // The pending hysteresis action runs at once, while recording is still
                    // enabled, so the pending change is recorded before recording stops.
                    _dicActionsToPerform[dataLoggerName]();
                }
                // The name must already be registered by Init; otherwise the dictionary indexer
                // throws KeyNotFoundException. The flag is set after the pending action above
                // because that action's AddDataLoggerEntry call drops the entry when EnableFlag is
                // false.
                _dataLoggersInfo[dataLoggerName].EnableFlag = enable;
            }
        }

        /// <summary>
        /// Add Data Logger Entry to be flushed
        /// </summary>
        public void AddDataLoggerEntry(DataLoggerEntity entity)
        {
            Boolean bDispatch = false;
            // Once stopping has begun, new entries are dropped silently, so nothing new joins the
            // queue the pool manager is draining.
            if (_bHasBeenDisposed || _bPoolManagerThreadStopRequested)
            {
                return;
            }

            lock (_lockerObj)
            {
                // Throws for a name never passed to Init. Entries for disabled or invalid loggers
                // are ignored without any log.
                var dataLoggerInfo = _dataLoggersInfo[entity.dataLoggerName];
                if (dataLoggerInfo.EnableFlag && dataLoggerInfo.ValidFlag)
                {
                    try
                    {
                        dataLoggerInfo.AddDataLoggerEntry(entity);
                        // The pending list holds each logger at most once, so many entries
                        // arriving before the thread wakes cost only one queue slot and one
                        // dispatch.
                        if (!_pendingCheckDataLogger.Contains(dataLoggerInfo))
                        {
                            _pendingCheckDataLogger.Add(dataLoggerInfo);
                        }
                        // An accepted entry ends the current hysteresis window. The changed-column
                        // list, the waiting modified entry and the pending timeout action are
                        // dropped, so a later column change starts a fresh comparison. The data
                        // change timer itself is left running.
                        if (_dicColumnNamesChanged.ContainsKey(entity.dataLoggerName))
                        {
                            _dicColumnNamesChanged.Remove(entity.dataLoggerName);
                        }
                        if (_dicModifiedDataLoggerEntities.ContainsKey(entity.dataLoggerName))
                        {
                            _dicModifiedDataLoggerEntities.Remove(entity.dataLoggerName);
                        }
                        if (_dicActionsToPerform.ContainsKey(entity.dataLoggerName))
                        {
                            _dicActionsToPerform.Remove(entity.dataLoggerName);
                        }
                        // This will dispatch a pool worker to the datalogger entries pool manager thread.
                        bDispatch = true;
                    }
                    catch (Exception ex)
                    {
                        // A failure to buffer the entry is only logged. bDispatch stays false, so
                        // the thread is not woken for it.
                        logError(Resources.FailedToAddDataLoggerEntry, entity, ex.Message);
                    }
                }
            }
            
            // The thread is woken after the lock is released; UpdatePoolManagerThreadEvent takes
            // the same lock itself.
            if (bDispatch)
            {
                UpdatePoolManagerThreadEvent();
            }
        }

        /// <summary>
        /// Reset data logger entries that belong to data logger name.
        /// </summary>
        /// <param name="dataLoggerName">Datalogger name</param>
        public void ResetDataLoggerEntries(String dataLoggerName)
        {
            Boolean bDispatch = false;
            if (_bHasBeenDisposed || _bPoolManagerThreadStopRequested)
            {
                return;
            }

            lock (_lockerObj)
            {
                // Unlike AddDataLoggerEntry, this checks only ValidFlag, so a reset is queued even
                // while recording is disabled. The table cleanup itself happens later in
                // resetDataLoggerFlag on the pool manager thread.
                var dataLoggerInfo = _dataLoggersInfo[dataLoggerName];
                if (dataLoggerInfo.ValidFlag)
                {
                    dataLoggerInfo.SetResetFlag(true);
                    if (!_pendingCheckDataLogger.Contains(dataLoggerInfo))
                    {
                        _pendingCheckDataLogger.Add(dataLoggerInfo);
                    }
                    // This will dispatch a pool worker to the datalogger entries pool manager thread.
                    bDispatch = true;
                }
            }

            if (bDispatch)
            {
                UpdatePoolManagerThreadEvent();
            }
        }
                  
        /// <summary>
        /// Add modified Data Logger
        /// </summary>
        public void UpdateDataLoggerEntry(DataLoggerEntity entity, params String[] columnNamesChanged)
        {
            if (_bHasBeenDisposed || _bPoolManagerThreadStopRequested)
            {
                return;
            }

            lock (_lockerObj)
            {
                // The latest entity is stored even when no column changed, so both the hysteresis
                // timeout and the periodic timer record the most recent values.
                _instantlyDataLoggerEntities[entity.dataLoggerName] = entity;
                // An explicit null array counts as a change and goes through hysteresis handling.
                // A call with no column names only refreshes the stored entity. For example,
                // UpdateDataLoggerEntry(e) records nothing new, while UpdateDataLoggerEntry(e,
                // "Temp") may start or restart the hysteresis timer.
                if (null == columnNamesChanged || columnNamesChanged.Length != 0)
                {
                    UpdateInstantlyDataLoggerEntry(entity, columnNamesChanged);
                }
            }            
        }

        /// <summary>
        /// Fill miss database connection information before validating conenction
        /// and trying to create database and schema is datalogger does not exists.
        /// </summary>
        /// <param name="e">settings to be completed</param>
        private void fillMissedDbConnectionInfo(DataLoggerSettings  e)
        {
            // A blank provider or connection falls back to the values parsed from the configured
            // Xpo connection string in the constructor. A blank data source name becomes the
            // logger's own name, so each such logger gets a data source of its own.
            if (string.IsNullOrEmpty(e.ConnectionSettings.DataProvider))
                e.ConnectionSettings.DataProvider = _dataProvider;
            if (string.IsNullOrEmpty(e.ConnectionSettings.Connection))
                e.ConnectionSettings.Connection = _connection;
            if (string.IsNullOrEmpty(e.ConnectionSettings.DataSourceName))
                e.ConnectionSettings.DataSourceName = e.Name;
        }

        /// <summary>
        /// Record the Data Logger Entry on data change, using the hysteresis time interval.
        /// </summary>
        /// <param name="e">Datalogger Entity</param>
        private void UpdateInstantlyDataLoggerEntry(DataLoggerEntity e, params String[] columnNamesChanged)
        {          
            bool bEntryFlushed = false;

            lock (_lockerObj)
            {
                // The lookup comes before the running check, so an unknown name throws even before
                // Start.
                var settings = _dataLoggersInfo[e.dataLoggerName];
                // Before Start no data change is recorded. The entity stored by
                // UpdateDataLoggerEntry is kept, and Start later uses it to arm the periodic
                // timers.
                if (!_bDataLoggerManagerRunning)
                {
                    return;
                }
                if (!settings.EnableFlag || !settings.DataLoggerSettings.RecordOnDataChange)
                {
                    return;
                }

                // lastTime is captured when the change is seen. The entry recorded at timeout is
                // therefore stamped with this moment plus the hysteresis, not with the time the
                // timer callback actually ran.
                DateTime lastTime = DateTime.UtcNow;
                TimeSpan hysteresisInterval = settings.DataLoggerSettings.HysteresisTimeInterval;
                // The timeout action disposes and removes the data change timer, then records the
                // newest stored entity rather than e. It runs from the timer, from
                // EnableDataLoggerRecording when disabling, and from waitForAllTimers at Dispose.
                // The lock it takes is re-entrant, so calling it while already holding _lockerObj
                // is allowed.
                System.Action onTimeout = () =>
                {
                    lock (_lockerObj)
                    {
                        if (_timersToRecordOnDataChange.ContainsKey(e.dataLoggerName))
                        {
                            _timersToRecordOnDataChange[e.dataLoggerName].Dispose();
                            _timersToRecordOnDataChange.Remove(e.dataLoggerName);
                        }
                        if (_instantlyDataLoggerEntities.ContainsKey(e.dataLoggerName))
                        {
                            DataLoggerEntity entityToBeAdded = _instantlyDataLoggerEntities[e.dataLoggerName];
                            entityToBeAdded.recordingTime = lastTime + hysteresisInterval;
                            entityToBeAdded.recordingType = DataLoggerRecordingType.Instantly;
                            AddDataLoggerEntry(entityToBeAdded);
                        }
                    }
                };

                // A zero hysteresis records immediately, with recordingTime equal to now, without
                // any timer or changed-column tracking.
                if (settings.DataLoggerSettings.HysteresisTimeInterval == TimeSpan.Zero)
                {
                    onTimeout();
                    return;
                }

                // Worked example with a 5 s hysteresis. Column A changes at t=0, so A is
                // remembered with this entity and a 5 s timer starts. B changes at t=2: nothing
                // repeats, B is appended and the running timer is left alone. A changes again at
                // t=3: the entity saved at t=2 is recorded now, AddDataLoggerEntry clears the
                // lists, A is remembered anew with the t=3 entity, and a fresh timer replaces the
                // old one.
                if (null != columnNamesChanged && columnNamesChanged.Length != 0)
                {
                    // A column that changes again flushes the pending modified entry.
                    if (_dicColumnNamesChanged.ContainsKey(e.dataLoggerName) &&
                        _dicModifiedDataLoggerEntities.ContainsKey(e.dataLoggerName))
                    {
                        // Only the first repeated column matters. The loop stops after one flush,
                        // so the same entity is not added twice.
                        foreach (var columnName in columnNamesChanged)
                        {
                            if (_dicColumnNamesChanged[e.dataLoggerName].Contains(columnName))
                            {
                                var modifiedEntity = _dicModifiedDataLoggerEntities[e.dataLoggerName];
                                modifiedEntity.recordingTime = DateTime.UtcNow;
                                modifiedEntity.recordingType = DataLoggerRecordingType.Instantly;
                                AddDataLoggerEntry(modifiedEntity);
                                bEntryFlushed = true;
                                break;
                            }
                        }
                    }
                    // When the flush above was accepted, AddDataLoggerEntry removed the list, so
                    // it is re-created holding only this call's columns.
                    if (!_dicColumnNamesChanged.ContainsKey(e.dataLoggerName))
                    {
                        _dicColumnNamesChanged.Add(e.dataLoggerName, new List<String>());
                    }
                    _dicColumnNamesChanged[e.dataLoggerName].AddRange(columnNamesChanged);
                    // The modified entry is replaced on every call. A later flush on a repeated
                    // column therefore records the entity from the call just before the repeat.
                    _dicModifiedDataLoggerEntities[e.dataLoggerName] = e;
                }

                // A running timer keeps waiting for the hysteresis time interval.
                if (!bEntryFlushed && _timersToRecordOnDataChange.ContainsKey(e.dataLoggerName))
                {
                    // Returning keeps the original deadline: changes inside the window do not
                    // extend it, and the timeout records whichever entity is newest by then.
                    return;
                }

                // A period of -1 ms is Timeout.Infinite, so the timer fires once after the
                // hysteresis interval. Any older timer is disposed before the new one is added,
                // which keeps exactly one data change timer per logger.
                var aTimer = new Timer(state => onTimeout(), e, hysteresisInterval, TimeSpan.FromMilliseconds(-1));
                if (_timersToRecordOnDataChange.ContainsKey(e.dataLoggerName))
                {
                    _timersToRecordOnDataChange[e.dataLoggerName].Dispose();
                    _timersToRecordOnDataChange.Remove(e.dataLoggerName);
                }
                _timersToRecordOnDataChange.Add(e.dataLoggerName, aTimer);
                // The action is stored so EnableDataLoggerRecording and waitForAllTimers can run
                // the pending record early.
                _dicActionsToPerform[e.dataLoggerName] = onTimeout;
            }
        }

        /// <summary>
        /// Add Data Logger Entry to be flushed on the next period using thread timer.
        /// </summary>
        /// <param name="e">Datalogger Entity</param>
        private void addSocietyToInstantlyDataLoggerEntry(DataLoggerEntity e)
        {
            lock (_lockerObj)
            {
                // Any previous periodic timer is replaced by one aligned to the next interval
                // boundary.
                AddTimerByDataLoggerUsingRecordingInterval(e);
                // The last flush time is stamped only when a timer was actually created; with a
                // zero recording interval there is neither timer nor stamp. The stamp exists
                // before the first tick because the timer callback must wait for _lockerObj, which
                // is held here until the stamp is written.
                if (_timersToFlushOnRTI.ContainsKey(e.dataLoggerName))
                {
                    _lastDataLoggerFlush[e.dataLoggerName] = DateTime.UtcNow;
                }
            }
        }

        /// <summary>
        /// Add timer for Datalogger that uses recording time interval instead of time as
        /// period interval
        /// </summary>
        /// <param name="e">Dl entity</param>
        private void AddTimerByDataLoggerUsingRecordingInterval(DataLoggerEntity e)
        {
            lock (_lockerObj)
            {
                var userDl = _dataLoggersInfo[e.dataLoggerName];
                // Any existing periodic timer is disposed first, including when this runs from
                // inside that timer's own callback through recordOnRecordingInterval.
                if (_timersToFlushOnRTI.ContainsKey(e.dataLoggerName))
                {
                    _timersToFlushOnRTI[e.dataLoggerName].Dispose();
                    _timersToFlushOnRTI.Remove(e.dataLoggerName);
                }
                // A zero interval turns off periodic recording for the logger.
                if (userDl.DataLoggerSettings.RecordingTimeInterval == TimeSpan.Zero)
                {
                    return;
                }
                DateTime utcTime = DateTime.UtcNow;
                // The delay lands on the next multiple of the interval counted in DateTime ticks,
                // which matches wall-clock boundaries for intervals that divide a day. With a 10
                // minute interval at 12:07:30 UTC, the offset is 7:30, the delay is 2:30, and the
                // tick fires for 12:10:00.
                var intervalOffset = new TimeSpan(utcTime.Ticks % userDl.DataLoggerSettings.RecordingTimeInterval.Ticks);
                TimeSpan nextDelay = userDl.DataLoggerSettings.RecordingTimeInterval - intervalOffset;
                var aTimer = new Timer(state =>
                {
                    lock (_lockerObj)
                    {
                        if (_instantlyDataLoggerEntities.ContainsKey(e.dataLoggerName))
                        {
                            DataLoggerEntity entity = _instantlyDataLoggerEntities[e.dataLoggerName];
                            // recordingTime is the computed boundary, not the moment the callback
                            // runs, so a late callback still stamps its row on the grid. Periodic
                            // rows carry an empty user name.
                            entity.recordingTime = utcTime + nextDelay;
                            entity.recordingType = DataLoggerRecordingType.Periodic;
                            entity.userName = string.Empty;
                            // recordOnRecordingInterval re-arms the next timer before deciding
                            // whether to record, so the chain continues even when this tick is
                            // skipped.
                            recordOnRecordingInterval(entity);
                        }
                    }
                }, e, nextDelay, TimeSpan.FromMilliseconds(-1));
                _timersToFlushOnRTI[e.dataLoggerName] = aTimer;
            }
        }

        /// <summary>
        /// A recording time interval timer is expiring. Schedules the next period
        /// and adds the entry to be flushed.
        /// </summary>
        /// <param name="e">Instantly dl entity </param>
        private void recordOnRecordingInterval(DataLoggerEntity e)
        {
            // After a stop request the chain of periodic timers ends here, because returning
            // before AddTimerByDataLoggerUsingRecordingInterval arms no new timer.
            if (_bHasBeenDisposed || _bPoolManagerThreadStopRequested)
                return;

            AddTimerByDataLoggerUsingRecordingInterval(e);

            bool bDispatch = false;
            lock (_lockerObj)
            {
                var dataLoggerInfo = _dataLoggersInfo[e.dataLoggerName];
                // A tick records only when a full interval has passed since the last recorded one.
                // With a 10 minute interval and a last flush at 12:00, the 12:10 tick passes
                // (12:10 <= 12:10). Because Start stamps the current time, a start at 12:07:30
                // makes the 12:10 tick fail (12:17:30 > 12:10), and recording begins at 12:20.
                // Disabled loggers are skipped but stay re-armed.
                if (dataLoggerInfo.EnableFlag && dataLoggerInfo.ValidFlag &&
                    _lastDataLoggerFlush[e.dataLoggerName] + dataLoggerInfo.DataLoggerSettings.RecordingTimeInterval <= e.recordingTime)
                {
                    try
                    {
                        dataLoggerInfo.AddDataLoggerEntry(e);
                        if (!_pendingCheckDataLogger.Contains(dataLoggerInfo))
                        {
                            _pendingCheckDataLogger.Add(dataLoggerInfo);
                        }
                        // As in AddDataLoggerEntry, a recorded periodic entry also closes any open
                        // hysteresis window.
                        if (_dicColumnNamesChanged.ContainsKey(e.dataLoggerName))
                        {
                            _dicColumnNamesChanged.Remove(e.dataLoggerName);
                        }
                        if (_dicModifiedDataLoggerEntities.ContainsKey(e.dataLoggerName))
                        {
                            _dicModifiedDataLoggerEntities.Remove(e.dataLoggerName);
                        }
                        if (_dicActionsToPerform.ContainsKey(e.dataLoggerName))
                        {
                            _dicActionsToPerform.Remove(e.dataLoggerName);
                        }
                        // The boundary time, not the current time, becomes the reference for the
                        // next tick's check.
                        _lastDataLoggerFlush[e.dataLoggerName] = e.recordingTime;
                        // This will dispatch a pool worker to the datalogger entries pool manager thread.
                        bDispatch = true;
                    }
                    catch (Exception ex)
                    {
                        logError(Resources.FailedToAddDataLoggerEntry, e, ex.Message);
                    }
                }
            }
            if (bDispatch)
            {
                UpdatePoolManagerThreadEvent();
            }
        }

        /// <summary>
        /// Use event to avoid critical section issues with
        /// _thPoolManagerThread instance. Event are thread safety
        /// </summary>
        private void UpdatePoolManagerThreadEvent()
        {
            lock (_lockerObj)
            {
                // The thread and its event are created on the first dispatch and not recreated
                // afterwards. The thread is a foreground thread, which is why ClosePoolManager
                // joins it. The event is set under the same lock that guarded the pending list
                // change made just before this call.
                if (null == _thPoolManagerThread)
                {
                    _arePoolManagerWaitEvent = new AutoResetEvent(false);
                    _thPoolManagerThread = new Thread(dataLoggerEntriesPoolManagerThread);
                    _thPoolManagerThread.Start();
                }
                _arePoolManagerWaitEvent.Set();
            }
        }

        /// <summary>
        /// Close pool manager
        /// </summary>
        private void ClosePoolManager()
        {
            // The flag is set before the event is signalled, so the woken thread sees the stop
            // request, stops waiting on the event and drains the pending list.
            _bPoolManagerThreadStopRequested = true;
            IWorkItemsGroup workItemsGroup = null;
            lock (_lockerObj)
            {
                if (null != _arePoolManagerWaitEvent)
                {
                    _arePoolManagerWaitEvent.Set();
                }
                if (null != _iwiGroup)
                {
                    workItemsGroup = _iwiGroup;
                }
            }
            if (null != workItemsGroup)
            {
                // Queued initial checks that have not run yet are cancelled, and passing true also
                // asks running work items to abort.
                workItemsGroup.Cancel(true);
            }
            if (null != _thPoolManagerThread)
            {
                // Joining waits until the thread has emptied the pending list, including writing
                // safely files for loggers that can no longer reach the database.
                _thPoolManagerThread.Join();
            }
            // WaitForIdle then waits for any remaining pool work items to finish.
            _stpManager.WaitForIdle();
        }

        /// <summary>
        /// Dispose all datalogger.
        /// </summary>
        public void Dispose()
        {
            // Guards against a second call. The flag is set only after the data change timers have
            // drained.
            if (_bHasBeenDisposed)
                return;

            // Pending hysteresis records run first, while _bHasBeenDisposed is still false,
            // because AddDataLoggerEntry drops entries once it is true. The pool manager then
            // writes them during ClosePoolManager.
            waitForAllTimers();
            _bHasBeenDisposed = true;
            ClosePoolManager();

            // Resources are released only after the pool manager thread has been joined, so that
            // thread no longer runs when the event and the loggers are disposed.
            lock (_lockerObj)
            {
                if (null != _arePoolManagerWaitEvent)
                {
                    _arePoolManagerWaitEvent.Dispose();
                }
                _arePoolManagerWaitEvent = null;
                _stpManager.Dispose();
                foreach (var dataLoggerName in _dataLoggersInfo.Keys)
                {
                    _dataLoggersInfo[dataLoggerName].Dispose();
                }
                _dataLoggersInfo.Clear();
                // Periodic timers are disposed here; data change timers were already disposed in
                // waitForAllTimers.
                foreach (var timer in _timersToFlushOnRTI.Values)
                {
                    timer.Dispose();
                }
                _timersToFlushOnRTI.Clear();
                _instantlyDataLoggerEntities.Clear();
                if (null != _restoreDataHelper)
                {
                    _restoreDataHelper.Dispose();
                }
            }
        }

        /// <summary>
        /// Initialize private static variables.
        /// </summary>
        static DataLogger()
        {
            // The logger is fetched once for all instances, using the entry assembly's repository
            // and a name taken from the resources.
            xlogger = log4net.LogManager.GetLogger(Assembly.GetEntryAssembly(), Resources.DataLoggerLogName);
        }
            

        /// <summary>
        /// Creates the datalogger manager with the given configuration.
        /// </summary>
        /// <param name="configuration"></param>
        public DataLogger( DataLoggerConfiguration configuration )
        {
            _dlConfig = configuration;

            // Extract provider and connection string from the xpo connection string.
            _dataProvider = XpoConversionHelper.GetDataProviderFromXpoConnection(_dlConfig.xpoDataConnectionString);
            _connection = XpoConversionHelper.GetConnectionStringFromXpoConnection(_dlConfig.xpoDataConnectionString);
            // The safely files folder is derived from the directory of the safe data connection's
            // file, with the flush folder name appended. A connection with no file path leaves it
            // empty, which later turns off safely files and restore point checks.
            _flushSafelyFilePath = XpoHelper.GetDataSourceFilePath(_dlConfig.xpoSafeDataConnectionString);
            if(!(String.IsNullOrEmpty(_flushSafelyFilePath)))
            {
                _flushSafelyFilePath = string.Format(
                    SettingsNameConstants.PATH_FORMAT, Path.GetDirectoryName(_flushSafelyFilePath),
                    Settings.Default.DataLoggerFlushFolderName, Path.DirectorySeparatorChar);
            }
            // A negative MaxRestoreProcess means one restore process per logical processor, so -1
            // on an 8 processor machine becomes 8. Zero keeps restoring off, because the helper
            // below is created only for positive values. The value is written back into the
            // configuration object.
            if (_dlConfig.MaxRestoreProcess >= 0 != true)
                _dlConfig.MaxRestoreProcess = SysInfo.GetNumberOfLogicalProcessors();
            // Workers are foreground threads at below normal priority, capped at the logical
            // processor count. ClosePoolManager waits for them to go idle before Dispose disposes
            // the pool.
            var STPStartInfo = new STPStartInfo()
            {
                ThreadPoolName = SettingsNameConstants.THREAD_POOL_NAME,
                ThreadPriority = ThreadPriority.BelowNormal,
                MaxWorkerThreads = SysInfo.GetNumberOfLogicalProcessors(),
                AreThreadsBackground = false
            };
            _stpManager = new SmartThreadPool(STPStartInfo);

            // Is this instance running as the cfr21 operative user?
            try
            {
                // Any failure to identify the user is swallowed and leaves the flag false, so
                // safely files are then written as plain XML.
                _bisCFR21User = CurrentUser.IsEqualTo(UFUAServerInfo.UFUAServerInfo.GetCFR21UserName(),
                    UFUAServerInfo.UFUAServerInfo.GetCFR21DomainName());
            }
            catch { };
            if (_dlConfig.MaxRestoreProcess > 0)
            {
                _restoreDataHelper = new RestoreDataHelper(DBSchemaType.DataLogger, xlogger);
                _restoreDataHelper.MaxRestoreProcess = _dlConfig.MaxRestoreProcess;
                // A redundancy server id of zero or more marks this instance as a redundancy
                // server for the restore helper.
                _restoreDataHelper.IsRedundancyServer = _dlConfig.redundancyServerId >= 0;
            }
        }

        /// <summary>
        /// Data sets only support multithreaded read operations,
        /// therefore the datalogger entries are written by a single thread.
        /// </summary>
        /// <param name="o"></param>
        private void dataLoggerEntriesPoolManagerThread(object o)
        {            
            // This loop is the only place where queued rows are inserted and safely files are
            // written, because DataSet objects support concurrent reads but not concurrent writes.
            var dataLoggersTodDispatch = new List<ManagedDataLogger>();

            while (true)
            {
                // Waint to be waked up.
                if (!_bPoolManagerThreadStopRequested)
                {
                    // After a stop request the wait is skipped, so the loop keeps draining without
                    // blocking.
                    _arePoolManagerWaitEvent.WaitOne();
                }
                dataLoggersTodDispatch.Clear();

                lock (_lockerObj)
                {
                    // The thread exits only when a stop has been requested and the pending list is
                    // empty.
                    if (_bPoolManagerThreadStopRequested && _pendingCheckDataLogger.Count == 0)
                    {
                        return;
                    }
                    // The pending list is taken out under the lock, so producers can keep queueing
                    // while this pass works without the lock. Resetting the auto-reset event
                    // discards wakeups that arrived for the work taken here.
                    dataLoggersTodDispatch.AddRange(_pendingCheckDataLogger);
                    _pendingCheckDataLogger.Clear();
                    _arePoolManagerWaitEvent.Reset();
                }

                var dataLoggersWithPendingData = new List<ManagedDataLogger>();
                while (dataLoggersTodDispatch.Count > 0)
                {
                    ManagedDataLogger dataLoggerInfo = dataLoggersTodDispatch[0];
                    dataLoggersTodDispatch.RemoveAt(0);

                    // At shutdown, a logger in error or never checked is not retried; any buffered
                    // rows go straight to a safely file.
                    if (_bPoolManagerThreadStopRequested &&
                        (dataLoggerInfo.ErrorFlag || !dataLoggerInfo.CheckedFlag))
                    {
                        // Stopping: data that can not be written is stored safely.
                        if (dataLoggerInfo.DataSetSize > 0)
                        {
                            writeDLEntriesSafelyFile(dataLoggerInfo);
                        }
                    }
                    else if (_bPoolManagerThreadStopRequested || dataLoggerInfo.RetryTimeElapsed)
                    {
                        // When stopping, every other logger gets one last write attempt even if
                        // its retry time has not elapsed. Otherwise work runs only once
                        // RetryTimeElapsed is set, and the flag is cleared before trying. The
                        // order matters: the check creates the database and tables, the reset or
                        // age cleanup runs next, and only then are rows inserted.
                        dataLoggerInfo.RetryTimeElapsed = false;
                        checkDataLogger(dataLoggerInfo);
                        resetDataLoggerFlag(dataLoggerInfo);
                        flushData(dataLoggerInfo);
                    }

                    // Rows move from memory to a safely file once write errors reach
                    // MaxErrorBeforeFlush or the buffer reaches MaxCacheSize. With
                    // MaxErrorBeforeFlush set to 3, the third failed check or write resets the
                    // counter and exports the rows; the event then reports the current ErrorFlag
                    // and message.
                    if (dataLoggerInfo.WriteErrorCounter >=
                            dataLoggerInfo.DataLoggerSettings.MaxErrorBeforeFlush ||
                        dataLoggerInfo.DataSetSize >=
                            dataLoggerInfo.DataLoggerSettings.MaxCacheSize)
                    {
                        dataLoggerInfo.WriteErrorCounter = 0;
                        writeDLEntriesSafelyFile(dataLoggerInfo);
                        OnErrorStateChanged(new ErrorStateChangedEventArgs()
                            {
                                DataLoggerName = dataLoggerInfo.DataLoggerSettings.Name,
                                bErrorState = dataLoggerInfo.ErrorFlag,
                                ErrorMessage = dataLoggerInfo.LastErrorMessage
                            });
                    }
                    else if (dataLoggerInfo.DataSetSize > 0)
                    {
                        // Loggers still holding rows, for example while they wait for their retry
                        // time, are collected for another pass.
                        dataLoggersWithPendingData.Add(dataLoggerInfo);
                    }
                }

                // Dataloggers that still have data are dispatched again.
                if (dataLoggersWithPendingData.Count > 0)
                {
                    lock (_lockerObj)
                    {
                        // Loggers already re-queued by producers in the meantime are not added
                        // twice. Setting the event makes the next WaitOne return at once, so these
                        // loggers are revisited without a new entry arriving.
                        dataLoggersWithPendingData.RemoveAll(dl => _pendingCheckDataLogger.Contains(dl));
                        _pendingCheckDataLogger.AddRange(dataLoggersWithPendingData);
                        _arePoolManagerWaitEvent.Set();
                    }
                }
            }
        }

        /// <summary>
        /// Check the vality of the data logger and creates the database and tables when needed.
        /// </summary>
        /// <param name="dataLoggerInfo">datalogger object</param>
        private void checkDataLogger(ManagedDataLogger dataLoggerInfo)
        {
            // Called both from an Init work item and from the pool manager thread. A logger that
            // is already checked, or is being checked, is skipped.
            if (_bPoolManagerThreadStopRequested)
                return;
            if (dataLoggerInfo.CheckedFlag || dataLoggerInfo.CheckingFlag)
                return;
            // The key is the provider and connection in lower case, so loggers on the same
            // database share one check at a time even when the letter case differs. A logger that
            // finds the key taken returns with CheckedFlag still false and is checked again on a
            // later pass.
            String connectionKey = getConnectionKey(dataLoggerInfo);
            lock (_pendingDataLoggerNamesToBeChecked)
            {
                // Only one check at the same time for the same connection.
                if (_pendingDataLoggerNamesToBeChecked.Contains(connectionKey))
                {
                    return;
                }
                _pendingDataLoggerNamesToBeChecked.Add(connectionKey);
            }

            try
            {
                using (DataSetWriter dsw = new DataSetWriter(dataLoggerInfo.DataProvider, dataLoggerInfo.Connection))
                {
                    dataLoggerInfo.CheckingFlag = true;
                    // If the connection cannot be opened, the database is created and then opened.
                    // A stop request seen here skips creation, and the finally block still
                    // releases the key.
                    if (!dsw.TryOpenConnection())
                    {
                        if (_bPoolManagerThreadStopRequested)
                        {
                            return;
                        }
                        dsw.CreateDataBase();
                        dsw.OpenConnection();
                    }
                    try
                    {
                        // The tables are compared with the logger's schema and index columns.
                        // Column type checks can be skipped through SkipCheckColumnsType.
                        dsw.CheckTables(dataLoggerInfo.DataLoggerDataSetSchema, dataLoggerInfo.IndexColumns, 
                            dataLoggerInfo.DataLoggerSettings.SkipCheckColumnsType);
                    }
                    catch (InvalidSchemaTableException ex)
                    {
                        // Only the RemoveConstraints and RenameTable cases are handled here. Every
                        // other case propagates to the outer catch and puts the logger in error.
                        if (ex.FaultOperation != FaultOperation.RemoveConstraints &&
                            ex.FaultOperation != FaultOperation.RenameTable)
                        {
                            throw;
                        }
                        dsw.TryDropConstraints(dataLoggerInfo.TableName);
                        // A new Guid makes the archived table name unique, so a repeated schema
                        // change does not collide with an earlier renamed table.
                        String oldTableName = String.Format(SettingsNameConstants.OLD_SCHEMA_INVALID_FORMAT,
                            dataLoggerInfo.TableName, Guid.NewGuid());
                        dsw.RenameTable(dataLoggerInfo.TableName, oldTableName);
                        // Reported with bErrorState false, because the logger keeps working. The
                        // message names the table that now holds the old rows.
                        OnErrorStateChanged(new ErrorStateChangedEventArgs()
                            {
                                DataLoggerName = dataLoggerInfo.DataLoggerSettings.Name,
                                bErrorState = false,
                                ErrorMessage = String.Format(
                                    Resources.FailedToChangeDataLoggerSchema.Replace("\n", Environment.NewLine), 
                                    ex.Message, dataLoggerInfo.TableName, oldTableName)
                            });
                        // CheckTables runs a second time now that the old table name is free. A
                        // failure here goes to the outer catch.
                        dsw.CheckTables(dataLoggerInfo.DataLoggerDataSetSchema, 
                            dataLoggerInfo.IndexColumns,
                            dataLoggerInfo.DataLoggerSettings.SkipCheckColumnsType);
                    }
                }
                // Data protection requirements are applied once per exact connection string for
                // this instance. The list compares connection strings case sensitively, unlike the
                // lower-cased connection key.
                if (dataLoggerInfo.DataLoggerSettings.EnableDataProtection &&
                    !_uniqueConnections.Contains(dataLoggerInfo.Connection))
                {
                    // avoid to call this function more than once with the same connections.
                    DataReader.SchemaInfo.DbSchemaInfoFactory.ApplyCFR21Requirements(
                        dataLoggerInfo.DataProvider, dataLoggerInfo.Connection);
                    _uniqueConnections.Add(dataLoggerInfo.Connection);
                }
                dataLoggerInfo.CheckedFlag = true;
            }
            catch (Exception ex)
            {
                // A failed check counts as a write error, so repeated failures reach
                // MaxErrorBeforeFlush and push the rows to a safely file.
                dataLoggerInfo.WriteErrorCounter++;
                dataLoggerInfo.SetErrorState(true, String.Format(
                    Resources.FailedToVerifyDataLogger, ex.Message));
            }
            finally
            {
                // Runs on every exit path, including the early return before database creation, so
                // the connection key is always released.
                dataLoggerInfo.CheckingFlag = false;
                lock (_pendingDataLoggerNamesToBeChecked)
                {
                    _pendingDataLoggerNamesToBeChecked.Remove(connectionKey);
                }
            }
        }

        /// <summary>
        /// Clear the datalogger entries when reset is requested, or the old entries.
        /// </summary>
        /// <param name="dataLoggerInfo">Datalogger entriy</param>
        private void resetDataLoggerFlag(ManagedDataLogger dataLoggerInfo)
        {
            // Cleanup needs a verified logger with no error state. Otherwise the reset request or
            // the old-data flag simply stays set for a later pass.
            if (_bPoolManagerThreadStopRequested)
                return;
            if (!dataLoggerInfo.CheckedFlag)
                return;
            if (dataLoggerInfo.ErrorFlag)
                return;

            if (dataLoggerInfo.ResetFlag)
            {
                using (var dsw = new DataSetWriter(dataLoggerInfo.DataProvider, dataLoggerInfo.Connection))
                {
                    try
                    {
                        // The schema info is created from the first logger that needs it. It is
                        // then shared by every logger of this instance, here, in the age cleanup
                        // and in flushData.
                        if (null == _schemaInfo)
                        {
                            _schemaInfo = DataReader.SchemaInfo.DbSchemaInfoFactory.CreateSchemaInfo(
                                dataLoggerInfo.DataProvider, dataLoggerInfo.Connection);
                        }
                        dsw.ApplyDbSchemaInfo(_schemaInfo);
                        DataTable dt = dataLoggerInfo.DataLoggerDataSetSchema.Tables[0];
                        // A reset cleans the table using LastTimeReset as the bound on the UTC
                        // time column, then clears both the reset request and any pending age
                        // cleanup.
                        DateTime minTime = dataLoggerInfo.LastTimeReset;
                        dsw.CleanTable(dt, dt.Columns[dataLoggerInfo.UtcTimeColumnName], minTime);
                        dataLoggerInfo.SetResetFlag(false);
                        dataLoggerInfo.NeedToDeleteOldData = false;
                    }
                    catch (Exception ex)
                    {
                        // The error-state event is raised only when SetErrorState returns true.
                        // The exception message travels only in the event; SetErrorState receives
                        // null.
                        if (dataLoggerInfo.SetErrorState(true, null))
                        {
                            OnErrorStateChanged(new ErrorStateChangedEventArgs()
                                {
                                    DataLoggerName = dataLoggerInfo.DataLoggerSettings.Name,
                                    bErrorState = true,
                                    ErrorMessage = String.Format(
                                        Resources.FailedToResetDataLogger, ex.Message)
                                });
                        }
                    }
                }
            }
            else if (dataLoggerInfo.NeedToDeleteOldData)
            {
                using (var dsw = new DataSetWriter(dataLoggerInfo.DataProvider, dataLoggerInfo.Connection))
                {
                    try
                    {
                        if (null == _schemaInfo)
                        {
                            _schemaInfo = DataReader.SchemaInfo.DbSchemaInfoFactory.CreateSchemaInfo(
                                dataLoggerInfo.DataProvider, dataLoggerInfo.Connection);
                        }
                        dsw.ApplyDbSchemaInfo(_schemaInfo);
                        DataTable dt = dataLoggerInfo.DataLoggerDataSetSchema.Tables[0];
                        // The age bound is now minus MaxAge; for example, with a MaxAge of 30 days
                        // the bound is now minus 30 days.
                        DateTime minTime = DateTime.UtcNow - dataLoggerInfo.DataLoggerSettings.MaxAge.Value;
                        dsw.CleanTable(dt, dt.Columns[dataLoggerInfo.UtcTimeColumnName], minTime);
                        dataLoggerInfo.NeedToDeleteOldData = false;
                    }
                    catch (Exception ex)
                    {
                        if (dataLoggerInfo.SetErrorState(true, null))
                        {
                            OnErrorStateChanged(new ErrorStateChangedEventArgs()
                                {
                                    DataLoggerName = dataLoggerInfo.DataLoggerSettings.Name,
                                    bErrorState = true,
                                    ErrorMessage = String.Format(
                                        Resources.FailedToCleanDataLogger, ex.Message)
                                });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Write the added rows into the database.
        /// </summary>
        /// <param name="dataLoggerInfo">datalogger object</param>
        private void flushData(ManagedDataLogger dataLoggerInfo)
        {         
            // Rows stay buffered until the logger has passed checkDataLogger.
            if (!dataLoggerInfo.CheckedFlag)
            {
                return;
            }

            DataView dvNewData = null;
            bool bWriteFailed = false;
            String fillMessage = null;
            // MaxTransactionsBeforeCommit is passed to the writer along with the connection, and
            // the explicit Commit below ends the insert.
            DataSetWriter diw = new DataSetWriter(dataLoggerInfo.DataProvider,
                dataLoggerInfo.Connection, dataLoggerInfo.DataLoggerSettings.MaxTransactionsBeforeCommit.Value);
            try
            { 
                if (null == _schemaInfo)
                {
                    _schemaInfo = DataReader.SchemaInfo.DbSchemaInfoFactory.CreateSchemaInfo(
                        dataLoggerInfo.DataProvider, dataLoggerInfo.Connection);
                }
                diw.ApplyDbSchemaInfo(_schemaInfo);
                // AddedRows is read inside the try so that, on failure, exactly the rows taken
                // here are handed back through RestoreAddedRows.
                dvNewData = dataLoggerInfo.AddedRows;
                diw.InsertRows(dvNewData);
                diw.Commit();
            }
            catch(Exception ex)
            {
                bWriteFailed = true;
                fillMessage = ex.Message;
                // Anything inserted but not yet committed is rolled back, so the database stays
                // consistent with the rows being returned to the buffer.
                diw.TryRollback();
            }
            finally
            {
                diw.Dispose();
            }

            if (bWriteFailed)
            {
                if (null != dvNewData)
                {
                    // The restored rows go back into the buffer for the next attempt. The counter
                    // increase drives the MaxErrorBeforeFlush check in the pool manager loop.
                    dataLoggerInfo.RestoreAddedRows(dvNewData, false);
                }
                dataLoggerInfo.WriteErrorCounter++;
                dataLoggerInfo.SetErrorState(true, String.Format(
                    Resources.FailedToWriteDataLoggerEntries, fillMessage ?? string.Empty));
                return;
            }

            // A successful write clears the error state. When SetErrorState returns true, the
            // recovery is announced and the logger's restore points are checked.
            if (dataLoggerInfo.SetErrorState(false, null))
            {
                OnErrorStateChanged(new ErrorStateChangedEventArgs()
                {
                    DataLoggerName = dataLoggerInfo.DataLoggerSettings.Name,
                    bErrorState = false,
                    ErrorMessage = Resources.ResumeFromErrorState
                });
                checkRestorePoint(dataLoggerInfo);
            }

            // When restore points are waiting, restoring is started for this logger's connection
            // after each successful write.
            if (null != _restoreDataHelper && !_restoreDataHelper.IsEmpty)
            {
                _restoreDataHelper.StartRestoring(dataLoggerInfo.Connection);
            }
        }
        
        /// <summary>
        /// Check the restore points of the datalogger connection.
        /// </summary>
        /// <param name="dataLoggerInfo"></param>
        private void checkRestorePoint(ManagedDataLogger dataLoggerInfo)
        {
            // Restore checks need both the helper, which exists only for a positive
            // MaxRestoreProcess, and a safely files folder.
            if (null == _restoreDataHelper)
                return;
            if (String.IsNullOrEmpty(_flushSafelyFilePath))
            {
                return;
            }
            _restoreDataHelper.CheckConnectionPoint(dataLoggerInfo.DataLoggerSettings.ConnectionSettings.Connection,
                _flushSafelyFilePath, dataLoggerInfo.DataLoggerSettings.Name,
                Settings.Default.DataLoggerFlushFileExt, new DataLoggerInfo(dataLoggerInfo.DataLoggerSettings));
        }
        
        /// <summary>
        /// Write entries safely into a file.
        /// </summary>
        /// <param name="dlInfo"></param>
        private void writeDLEntriesSafelyFile(ManagedDataLogger dlInfo)
        {
            int fileCounter = 0;
            String fillMessage = null;
            String filePath = string.Empty;
            DataView dvFullNewData = null;

            DataSetWriter dsw = new DataSetWriter(dlInfo.DataProvider, dlInfo.Connection);
            try
            {
                // FullAddedRows is exported, not AddedRows. Its count is reported in the event
                // even if the export fails afterwards.
                dvFullNewData = dlInfo.FullAddedRows;
                if (String.IsNullOrEmpty(_flushSafelyFilePath))
                {
                    fillMessage = Resources.UriFlushDataSafelyIsEmpty;
                }
                else
                {
                    // The first candidate has no counter suffix. While a file exists, _1, _2 and
                    // so on are tried, so a second export for the same logger in the same minute
                    // gets _1 before the extension.
                    filePath = getSafelyFilePath(dlInfo, -1);
                    while (File.Exists(filePath))
                    {
                        filePath = getSafelyFilePath(dlInfo, ++fileCounter);
                    }
                    // For the operative CFR21 user the XML is encrypted and written as text; other
                    // users get the XML file directly from the writer.
                    if (_bisCFR21User)
                    {
                        File.WriteAllText(filePath, XmlEncryption.Encrypt(dsw.ExportDataToXmlString(dvFullNewData), null));
                    }
                    else
                    {
                        dsw.ExportDataToXmlFile(dvFullNewData, filePath);
                    }
                }
            }
            catch (Exception ex)
            {
                fillMessage = ex.Message;
            }
            finally
            {
                dsw.Dispose();
            }

            // The event is raised for failures too, carrying the error message and an empty path
            // when no file was chosen. OnFlushedDataSafely suppresses it once stopping has begun.
            OnFlushedDataSafely(new FlushedDataSafelyEventArgs()
            {
                DataLoggerName = dlInfo.DataLoggerSettings.Name,
                RecordsCounter = dvFullNewData?.Count ?? 0,
                FilePath = filePath,
                ErrorMessage = fillMessage
            });

            // A failed export neither trims the folder nor adds a restore point.
            if (null != fillMessage)
            {
                return;
            }

            if (!String.IsNullOrEmpty(_flushSafelyFilePath))
            {
                // Keep the safely files folder under the configured size.
                var directorySize = new DirectorySize(_flushSafelyFilePath,
                    String.Format(SettingsNameConstants.SAFELY_FILES_SEARCH_PATTERN_FORMAT, Settings.Default.DataLoggerFlushFileExt));
                // The oldest safely files are removed to bring the folder back under
                // MaxTotalSafelyFilesSize. With a limit of 100 MB and 130 MB on disk, 30 MB worth
                // of the oldest matching files are discharged.
                if (directorySize.LastBytesSize > _dlConfig.MaxTotalSafelyFilesSize)
                {
                    long bytesToRemove = directorySize.LastBytesSize - _dlConfig.MaxTotalSafelyFilesSize;
                    if (directorySize.DischargeOldestFiles(bytesToRemove) > 0L)
                    {
                        logInfo(Resources.SafelyFilesRemoved, _flushSafelyFilePath);
                    }
                }
            }

            // At shutdown the file is kept, but no restore point is registered with the helper.
            if (_bPoolManagerThreadStopRequested)
            {
                return;
            }
            if (null != _restoreDataHelper)
            {
                // The new file is registered with the restore helper for this logger's connection,
                // so restoring can later pick it up.
                _restoreDataHelper.AddRestorePoint(filePath, dlInfo.Connection, new DataLoggerInfo(dlInfo.DataLoggerSettings));
            }
        }

        /// <summary>
        /// Format file path
        /// </summary>
        /// <param name="dlInfo"></param>
        /// <returns></returns>
        private string getSafelyFilePath(ManagedDataLogger dlInfo, int fileCounter = -1)
        {
            // The name is built from the folder, the logger name, an underscore, the UTC year,
            // month, day, hour and minute as yyyyMMddHHmm, then _counter when the counter is not
            // -1, then the flush extension.
            return string.Format("{0}{1}_{2}{3}{4}{5}{6}{7}{8}", _flushSafelyFilePath, dlInfo.DataLoggerSettings.Name, DateTime.UtcNow.Year.ToString("d4"),
                                DateTime.UtcNow.Month.ToString("d2"), DateTime.UtcNow.Day.ToString("d2"), DateTime.UtcNow.Hour.ToString("d2"), DateTime.UtcNow.Minute.ToString("d2"),
                                     fileCounter != -1 ? String.Format("_{0}", fileCounter) : string.Empty, Settings.Default.DataLoggerFlushFileExt);
        }

        /// <summary>
        /// Get datalogger unique key.
        /// </summary>
        /// <param name="dlInfo"></param>
        /// <returns></returns>
        private static String getConnectionKey(ManagedDataLogger dlInfo)
        {
            // Lower-casing both parts makes the key ignore letter case in the provider and the
            // connection.
            return String.Format(SettingsNameConstants.DLC_WRITING_FORMAT, dlInfo.DataProvider.ToLower(), dlInfo.Connection.ToLower());
        }

        /// <summary>
        /// Log out error
        /// </summary>
        /// <param name="text"></param>
        private static string logError(String text, params object[] args)
        {
            // The console line is prefixed with the local time through LOG_MSG_FORMAT, while
            // log4net receives the raw text and arguments and formats them with its own layout.
            String fullText = String.Format(DataLoggerSettings.LOG_MSG_FORMAT, DateTime.Now, String.Format(text, args));
            Console.WriteLine(fullText);
            xlogger.ErrorFormat(text, args);
            return fullText;
        }

        /// <summary>
        /// Log out information
        /// </summary>
        /// <param name="text"></param>
        private static string logInfo(String text, params object[] args)
        {
            // Same as logError, at info level.
            String fullText = String.Format(DataLoggerSettings.LOG_MSG_FORMAT, DateTime.Now, String.Format(text, args));
            Console.WriteLine(fullText);
            xlogger.InfoFormat(text, args);
            return fullText;
        }
    
        /// <summary>
        /// Waint for all data change timers and execute the pending actions.
        /// </summary>
        private void waitForAllTimers()
        {
            // Each data change timer is disposed with a wait handle that is signalled once the
            // timer is gone and any callback in progress has finished, so no timeout action
            // overlaps the draining below.
            var oTimerTriggeredHandles = new List<WaitHandle>();
            lock (_lockerObj)
            {
                foreach (var timer in _timersToRecordOnDataChange.Values)
                {
                    var e = new ManualResetEvent(false);
                    timer.Dispose(e);
                    oTimerTriggeredHandles.Add(e);
                }
            }
            // The waits happen outside the lock, because a running timeout callback needs
            // _lockerObj to finish.
            if (oTimerTriggeredHandles.Count > 0)
            {
                oTimerTriggeredHandles.ForEach(handle => handle.WaitOne());
                oTimerTriggeredHandles.ForEach(notify =>
                {
                    notify.Dispose();
                });
            }

            var threadEvents = new List<System.Action>();
            lock (_lockerObj)
            {
                // Timeout actions still pending are taken, and the hysteresis lists are cleared
                // under the lock. The actions then run outside it, each taking the lock itself,
                // and record each logger's newest stored entity before shutdown.
                threadEvents.AddRange(_dicActionsToPerform.Values);
                _dicActionsToPerform.Clear();
                _dicColumnNamesChanged.Clear();
                _dicModifiedDataLoggerEntities.Clear();
            }
            foreach (System.Action nextEvent in threadEvents)
            {
                nextEvent();
            }
        }
    }
}
