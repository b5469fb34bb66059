/*
 * Part of an OPC UA node manager, built on CustomNodeManager2, that also keeps alarm texts in an
 * XPO database. CreateDataLayer opens that database and retries once after resetting the file's
 * attributes. SaveAlarmSettings replaces every stored AlarmRuntimeSetting row with the entries
 * that CollectAlarmEntries gathers from alarmStatuses. RefreshAlarmStates reads those rows back
 * through LoadAlarmSettings and applies them in two parallel passes. New registers each generated
 * node id in PredefinedNodes under the base Lock, and Dispose releases the server's communication
 * drivers before the base class cleans up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Opc.Ua;
using Opc.Ua.Server;
using DataLoggerModel;
using Utilities.Converters;
using UFUAHistorianModel;
using DorsaNex;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using DriverBaseInterfaces;
using AlriRex;
using Utilities.Logger;
using DrariNex;
using UFUAModel;
using XpoHelpers;
using DataLoggerManager;

namespace JalvoVo
{

    public partial class UANodeManager : CustomNodeManager2
    {
        private readonly List<string> prototypesInBuild;
        private long activeAlarmCount;
        private readonly Dictionary<string, BaseObjectTypeState> objectTypeStates;
        private bool isLoggingEnabled;
        private long lastSaveTicks;
        private long lastAlarmTicks;
        private bool isRunning;
        private Queue<ChangedTagArgs> changedTagQueue;
        private Thread workerThread;
        private ManualResetEvent changesSignal;
        private bool eventsSuspended;
        private DrariNex.DrariNex tagLogger;
        private DataLoggerManager.DataLogger dataLogger;
        internal UFUAHistorianLogger historianLogger;
        protected UFUAEventLogger eventLogger;
        private Queue<EventQueueModels.ChangeRecord> pendingChanges;
        private Thread eventThread;
        private ManualResetEvent pendingChangesSignal;
        /// <summary>
        /// A separate lock object from the base class Lock, which New uses for PredefinedNodes.
        /// </summary>
        private readonly object loggerLock;
        protected BaseObjectState baseFolderTags;
        private BaseObjectState alarmsRootFolder;
        private BaseObjectState driversRootFolder;
        private BaseObjectState diagnosticsRootFolder;
        private AlarmModel.AlarmConditionRoot alarmPanel;
        private List<UFUAEnumString> enumStrings;
        private List<DorsaNexThreshold> alarmThresholds;
        private List<NodeState> nodeStates;
        private List<Guid> pendingGuids;
        private List<string> warnedHistorianNames;
        private List<string> warnedUnitNames;
        private readonly UAServerConfiguration serverConfiguration;
        protected readonly UAServer server;
        protected readonly Dictionary<NodeId, NodeState> mapNodeIdToNodeState;
        protected readonly Dictionary<string, BaseInstanceState> mapNameToNodeState;
        protected readonly Dictionary<NodeState, AccessSettings> mapNodeStateToAccessSettings;
        private readonly Dictionary<NodeId, AlarmStatus> alarmStatusById;
        /// <summary>
        /// Its keys are the node ids CollectAlarmEntries walks in parallel, so every key here can
        /// produce saved alarm entries.
        /// </summary>
        private readonly Dictionary<NodeId, List<AlarmStatus>> alarmStatuses;
        private readonly Dictionary<NodeId, NodeId> sourceNodeByNode;
        private readonly Dictionary<AlarmStatus, SourceState> sourceStateByAlarm;
        private readonly Dictionary<AlarmStatus, ExpressionValueConverter> expressionConverterByAlarm;
        /// <summary>
        /// The alarmsBy dictionaries below each map one NodeId to a list of AlarmStatus, so a
        /// single node can be linked to several alarms.
        /// </summary>
        private readonly Dictionary<NodeId, List<AlarmStatus>> alarmsByEnableTag;
        private readonly Dictionary<NodeId, List<AlarmStatus>> alarmsByActivationTag;
        private readonly Dictionary<NodeId, List<AlarmStatus>> alarmsByHighHighLimitTag;
        private readonly Dictionary<NodeId, List<AlarmStatus>> alarmsByHighLimitTag;
        private readonly Dictionary<NodeId, List<AlarmStatus>> alarmsByLowLimitTag;
        private readonly Dictionary<NodeId, List<AlarmStatus>> alarmsByLowLowLimitTag;
        private readonly Dictionary<AlarmStatus, Dictionary<NodeId, int>> aliasIndexesByAlarm;
        protected readonly Dictionary<NodeId, Argument[]> mapNodeIdToInputArgs;
        protected readonly Dictionary<NodeId, Argument[]> mapNodeIdToOutputArgs;
        private readonly Dictionary<NodeId, UFUAHistorianLogEntity> historianEntities;
        private readonly Dictionary<NodeId, UFUAHistorianLogEntity> auditEntries;
        private readonly Dictionary<NodeId, List<string>> enabledTagNodes;
        private readonly Dictionary<NodeId, List<NodeId>> alarmChildNodes;
        private readonly Dictionary<NodeId, DriverModel.AlarmNodeIds> alarmNodesById;
        private readonly Dictionary<NodeId, UFUATagLogEntity> tagLogEntities;
        private readonly Dictionary<NodeId, List<DataLoggerSettings>> dataLoggerSettingsByNode;
        private readonly Dictionary<string, DataLoggerEntity> loggerEntryByName;
        private readonly Dictionary<string, AggregateConfigurationState> aggregateConfigStates;
        private readonly Dictionary<NodeId, string> dynamicSettingsByNodeId;
        private readonly Dictionary<NodeId, List<NodeId>> componentsByNode;
        private readonly Dictionary<NodeId, SourceState> alarmSources;
        private readonly Dictionary<NodeId, Measurements.Reading> metricsByNode;
        private readonly Dictionary<NodeId, Dictionary<string, int>> memberOrderByType;
        private readonly Dictionary<string, NodeId> nodeIdByName;
        private readonly Dictionary<NodeId, string> nameByNode;
        private readonly Dictionary<NodeState, List<ICommunicationDriver>> driversByNodeState;
        private readonly Dictionary<NodeId, List<NodeId>> parentChildIds;
        private static readonly string ResourceTextOne;
        private static readonly string ResourceTextTwo;
        private static readonly string ResourceTextThree;
        private readonly List<string> activeErrors;
        private readonly List<Action> deferredActions;
        private readonly List<NodeState> pendingNodeStates;
        private readonly List<NodeId> pendingIds;
        private Timer nodeChangeTimer;
        private bool isNodeChangeTimerEnabled;
        private readonly object syncLock;
        private Dictionary<NodeId, ReadWriteTasks.AlarmCounts> pendingAlarmCounts;
        private Dictionary<NodeId, ReadWriteTasks.AlarmCounts> pendingMessageCounts;
        private Timer systemTagTimer;
        private bool hasActiveSampling;
        private bool hasStatisticsTags;
        private bool accessRestricted;
        private bool isShutdownRequested;
        private uint nextSequence;
        private bool isHistorianProtectionWarningLogged;
        private bool isEventProtectionWarningLogged;
        private bool isDataLoggerErrorLogged;

        protected override void Dispose(
            bool disposing)
        {
            // Drivers are released only on an explicit dispose; a finalizer call (disposing false)
            // goes straight to the base class.
            if (disposing)
            {
                foreach (var driverName in server.CommDrivers.Keys)
                {
                    // Drivers that do not implement IDisposable are skipped and simply left in the
                    // dictionary.
                    if (server.CommDrivers[driverName] is IDisposable)
                        ((IDisposable)server.CommDrivers[driverName]).Dispose();
                }
            }

            base.Dispose(disposing);
        }

        public override NodeId New(ISystemContext context, NodeState node)
        {
            // The id is derived from the node within this manager's namespace; a null result means
            // no id could be built and nothing is registered.
            NodeId newId = ModelUtils.ConstructIdForComponent(node, NamespaceIndex);

            if (newId != null)
            {
                lock (Lock)
                {
                    // add to predefined nodes.
                    if (PredefinedNodes != null)
                    {
                        // An existing entry is never overwritten, so when the same id is generated
                        // twice, the first node stays registered.
                        if (!PredefinedNodes.ContainsKey(newId))
                        {
                            PredefinedNodes[newId] = node;
                        }
                    }
                }
            }

            // The id is returned even when it was already present in PredefinedNodes or when
            // PredefinedNodes is null.
            return newId;
        }

        /// <summary>
        /// With check true a failure allows one retry; the retry runs with check false, so the
        /// recursion is at most one level deep.
        /// </summary>
        private IDataLayer CreateDataLayer(out IDisposable[] disposable, bool check = true)
        {
            string connectionString = null;
            string dbfile = null;
            string errmsg = null;

            try
            {

                // The connection string falls back to the configured runtime alarm file name and
                // extension when the active connection string does not supply one.
                connectionString = XpoHelper.GetConnectionString(
                    server.ActiveConnectionString,
                    "",
                    Properties.Settings.Default.RuntimeAlrFileName,
                    Properties.Settings.Default.DefaultFileExtAlr);

                var _reflectionDicitonary = new ReflectionDictionary();
                // The schema is built from the assembly that contains TagPersistence, so
                // AlarmRuntimeSetting must live there for the tables to be created.
                _reflectionDicitonary.GetDataStoreSchema(new Assembly[] { typeof(TagPersistence).Assembly });
                return XpoDefault.GetDataLayer(connectionString, _reflectionDicitonary, AutoCreateOption.DatabaseAndSchema, out disposable);

            }
            catch (Exception ex)
            {
                // The file path is worked out from the connection string; it is null if the
                // failure happened before that string was built.
                dbfile = XpoHelper.GetDataSourceFilePath(connectionString);
                try
                {
                    if (dbfile != null && File.Exists(dbfile))
                    {
                        // Resetting the attributes clears a read-only flag that could have made
                        // opening the file fail; the first failure then retries with the same
                        // settings.
                        File.SetAttributes(dbfile, FileAttributes.Normal);
                        if (check)
                        {
                            // retry
                            return CreateDataLayer(out disposable, false);
                        }
                        // Reached only on the retry's failure: the file is deleted so the next
                        // call can recreate it, and any error while deleting is ignored.
                        File.Delete(dbfile);
                    }
                } catch { }
                errmsg = String.Format(Properties.Resources.ErrorCreatingAlarmRuntimeDataLayer,
                        Properties.Settings.Default.RuntimeAlrFileName,
                        ex.InnerException?.Message ?? ex.Message);
                Console.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss}: {1}", DateTime.Now, errmsg));
                Logger.GetDestinationLog(LoggerDestination.ProgramEvents).Error(errmsg);
                // Callers get an empty array rather than null, so their cleanup loops can run
                // unchanged; a null data layer is the failure signal.
                disposable = new IDisposable[0];
                return null;
            }
        }

        private List<AlarmEntry> CollectAlarmEntries()
        {
            AlarmDispatchContext context = new AlarmDispatchContext();
            context.Owner = this;
            context.Entries = new List<AlarmEntry>();
            // Parallel.ForEach returns only after every node id has been dispatched, so
            // context.Entries is complete when it is returned.
            Parallel.ForEach(alarmStatuses.Keys, nodeId => context.DispatchAlarmsForNode(nodeId));
            return context.Entries;
        }

        bool SaveAlarmSettings()
        {
            IDisposable[] disposables;
            // Returns false at once when the database cannot be opened; in that case the finally
            // block below is not entered.
            IDataLayer dataLayer = CreateDataLayer(out disposables);
            if (dataLayer == null)
                return false;
            try
            {
                using (UnitOfWork uow = new UnitOfWork(dataLayer, new IDisposable[] { }))
                {
                    // Every stored row is loaded and marked for deletion, so the saved set is
                    // replaced rather than merged.
                    List<AlarmRuntimeSetting> rows = new XPQuery<AlarmRuntimeSetting>(uow, true).AsParallel().Select(row => row).ToList();
                    rows.ForEach(row => row.Delete());

                    // One row is written per collected entry; deletions and inserts are committed
                    // together by the single CommitChanges.
                    foreach (var alarm in CollectAlarmEntries())
                    {
                        AlarmRuntimeSetting row = new AlarmRuntimeSetting(uow);
                        row.AlarmStatusNodeId = alarm.NodeId;
                        row.AlarmText = alarm.Text;
                    }
                    uow.CommitChanges();
                }
                // Any exception inside the unit of work skips this return and falls through to
                // return false, once the finally block has disposed the data layer.
                return true;
            }
            catch
            {
                
            }
            finally
            {
                // The data layer and the extra disposables from CreateDataLayer are released
                // whether the save succeeds or not.
                dataLayer.Dispose();
                foreach (IDisposable disposable in disposables)
                    disposable.Dispose();
            }
            return false;
        }

        private List<AlarmEntry> LoadAlarmSettings()
        {
            IDisposable[] disposables;
            IDataLayer dataLayer = CreateDataLayer(out disposables);
            // null means the database could not be opened, while an empty list means it opened but
            // held no rows; RefreshAlarmStates treats both as BadNoData.
            if (dataLayer == null)
                return null;
            List<AlarmEntry> alarms = new List<AlarmEntry>();
            try
            {
                using (UnitOfWork uow = new UnitOfWork(dataLayer, new IDisposable[] { }))
                {
                    // Exceptions from the query are not caught here; they leave the method after
                    // the finally block has disposed the data layer.
                    List<AlarmRuntimeSetting> rows = new XPQuery<AlarmRuntimeSetting>(uow).Select(row => row).ToList();

                    if (rows.Count > 0)
                    {
                        Parallel.ForEach(rows, row => {
                            // List is not thread-safe, so every parallel add is serialized on the
                            // list itself; as a result the order of the returned entries is not
                            // fixed.
                            lock (alarms)
                            {
                                alarms.Add(
                                    new AlarmEntry()
                                    {
                                        NodeId = row.AlarmStatusNodeId,
                                        Text = row.AlarmText
                                    }
                                );
                            }
                        });
                    }

                }
            }
            finally
            {
                dataLayer.Dispose();
                foreach (IDisposable disposable in disposables)
                    disposable.Dispose();
            }
            return alarms;
        }

        /// <summary>
        /// Reapplies the saved alarm texts to the live alarm states. Returns BadNoData when nothing
        /// is saved or the database cannot be read, and Bad when any error was collected for an
        /// entry.
        /// </summary>
        private ServiceResult RefreshAlarmStates()
        {
            // The scope carries shared state for the parallel callbacks below, and Owner links it
            // back to this manager.
            AlarmUpdateScope scope = new AlarmUpdateScope();
            scope.Owner = this;

            List<AlarmEntry> alarms = LoadAlarmSettings();
            if (alarms == null || alarms.Count == 0)
                return new ServiceResult(StatusCodes.BadNoData);

            // Errors and SourcesByState are created only after loading succeeds, because the early
            // return above never needs them.
            scope.Errors = new List<string>();
            scope.SourcesByState = new Dictionary<SourceState, List<AlarmStatus>>();

            // The first pass runs RegisterAlarm for each loaded entry and finishes completely
            // before SourcesByState is checked.
            Parallel.ForEach(alarms, alarm => scope.RegisterAlarm(alarm));

            // The second pass runs once per key in SourcesByState and is skipped when the first
            // pass added no keys.
            if (scope.SourcesByState.Count > 0)
                Parallel.ForEach(scope.SourcesByState.Keys, source => scope.UpdateSourceAlarms(source));

            if (scope.Errors.Count > 0)
            {
                // Every collected error is logged before Bad is returned, so one failing source
                // does not hide the others.
                Parallel.ForEach(scope.Errors, warning => DelegateCache.Instance.LogErrorMessage(warning));
                return new ServiceResult(StatusCodes.Bad);
            }

            return ServiceResult.Good;
        }

        protected NodeId FromGuidToNodeId(Guid from)
        {
            // Builds a Guid-type NodeId in this manager's namespace index; two equal Guids always
            // give equal ids.
            return new NodeId(from, NamespaceIndex);
        }

        private bool IsReservedFolder(NodeState node)
        {
            // Comparison uses ==, so only the four exact root folder objects match. A null node
            // returns true while any of those folder fields is still null.
            return node == baseFolderTags
                || node == alarmsRootFolder
                || node == driversRootFolder
                || node == diagnosticsRootFolder;
        }
    }
}
