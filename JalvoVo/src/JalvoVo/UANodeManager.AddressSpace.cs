/*
 * Builds the OPC UA address space at server start and attaches runtime behaviour to it. Under
 * Lock, it reads areas, views, folders, tags and data logger settings through an XPO UnitOfWork.
 * It creates root folders for alarms, drivers, diagnostics and tags, and registers each root with
 * AddPredefinedNode and mapNodeIdToNodeState. It then attaches data logger trigger handlers, runs
 * queued system events and deferred actions, and arms the node change timer. After that it hooks
 * alarm source tags, clears change masks, starts the data logger and binds dynamic tags to each
 * communication driver. Any exception marks the server Failed, and the finally block empties the
 * build-time caches.
 */
using AlarmModel;
using DataLoggerManager;
using DataLoggerModel.Helpers;
using DataLoggerModel;
using DevExpress.Xpo;
using DriverBaseInterfaces;
using DriverModel;
using LicensingModule;
using Opc.Ua.Server;
using Opc.Ua;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Utilities.Constants;
using UFInterfaces;
using AlriRex;
using Utilities.Converters;
using Utilities.Logger;
using UFUAModel.Helpers;
using UFUAModel;
using UFUAServerInfo;
using DrariNex;
using Beeper;

namespace JalvoVo
{
    public partial class UANodeManager : CustomNodeManager2
    {
        /// <summary>
        /// Creates the NodeId's for the nodes defined in the NodeManager and add them to the dictionary. 
        /// </summary>
        /// <param name="externalReferences"> The dictionary having the references. </param>
        public override void CreateAddressSpace(IDictionary<NodeId, IList<IReference>> externalReferences)
        {
            // Every phase below runs inside one try. An exception at any point goes to the catch,
            // which marks the server Failed, so later phases never run. Driver binding and the
            // ServerStarted message are among the phases skipped.
            try
            {
                // The first and largest phase runs under Lock. It builds every node and fills the
                // shared lookup tables, such as mapNodeIdToNodeState, loggerEntryByName and
                // dataLoggerSettingsByNode, that the later phases and the event handlers read.
                lock (Lock)
                {
                    // nodeStates gathers each node whose change masks are raised during the build.
                    // The UpdatingNodeState phase clears them all in one pass, and the finally
                    // block empties the list.
                    nodeStates = new List<NodeState>();

                    IList<IReference> references = null;
                    // The HasNotifier references from the alarm areas must end up in
                    // externalReferences under the Objects folder. If the server has not supplied
                    // a list for that key yet, one is created and stored in the dictionary, so the
                    // Add calls below are not lost.
                    if (!externalReferences.TryGetValue(Opc.Ua.ObjectIds.ObjectsFolder, out references))
                    {
                        references = externalReferences[Opc.Ua.ObjectIds.ObjectsFolder] = new List<IReference>();
                    }

                    // A single XPO UnitOfWork serves every database query of this locked phase and
                    // is disposed when the phase ends. The dynamic tag phase opens its own
                    // UnitOfWork later.
                    using (UnitOfWork unitOfWork = new UnitOfWork(UFUAServer.DefaultDataLayer))
                    {

                        // Each phase is wrapped in a StopWatcherLogger built with a pair of
                        // resource messages, one for starting and one for finished. The logger is
                        // disposed when its using block ends.
                        using (StopWatcherLogger swLog = new StopWatcherLogger(Properties.Resources.LoggerSource,
                            LoggerDestination.EventLog, Properties.Resources.CreatingAlarms, Properties.Resources.CreatedAlarms))
                        {
                            // Get Alarm Roots
                            List<UFUAArea> listRootAlarmFolders = unitOfWork.Query<UFUAArea>().AsParallel().Where(r => r.Parent == null).ToList();
                            // Create alarm folders
                            if (listRootAlarmFolders.Count > 0)
                            {
                                // The alarm root folder is created only when at least one area has
                                // no Parent. With no root areas, alarmsRootFolder is never created
                                // and no alarm root is registered.
                                string rootAlarmName = UFUAServerInfo.UFUAServerInfo.GetAlarmRootName();
                                // CreateRootFolder is given a fixed Guid from Guids, so the root
                                // keeps the same identity from one start to the next.
                                alarmsRootFolder = CreateRootFolder(rootAlarmName, Guids.RootAlarmsGuid);

                                // This progress throttle recurs in each loop below. A status line
                                // is printed at most once every 2000 ms, and never for the last
                                // item, because of count < totalCount. Example: with 8 root areas
                                // and the timer due at the third area, it prints (3 * 100) / 8 =
                                // 37 percent, using integer division.
                                int count = 0;
                                int totalCount = listRootAlarmFolders.Count;
                                DateTime logWatch = DateTime.UtcNow;
                                DateTime nextWatchLog = logWatch.AddMilliseconds(2000);

                                // Each root area is built together with its sub-areas under the
                                // alarm root. Only areas for which AddAreaNode returns a node
                                // become notifiers of the Objects folder.
                                foreach (UFUAArea rootFolder in listRootAlarmFolders)
                                {
                                    count++;
                                    if (count < totalCount && nextWatchLog <= DateTime.UtcNow)
                                    {
                                        logWatch = DateTime.UtcNow;
                                        nextWatchLog = logWatch.AddMilliseconds(2000);
                                        Console.WriteLine(string.Format(CommConstants.StatusPrint,
                                            DateTime.Now,
                                            Properties.Resources.CreatingAlarms,
                                            (count * 100) / totalCount));
                                    }
                                    // A null result from AddAreaNode skips both the notifier
                                    // registration and the external reference for that area.
                                    BaseObjectState rootAlarmNode = AddAreaNode(rootFolder, alarmsRootFolder.NodeId, alarmsRootFolder);
                                    if (rootAlarmNode != null)
                                    {
                                        AddRootNotifier(rootAlarmNode);

                                        // The reference is forward (isInverse false) from the
                                        // Objects folder to the root area, with type HasNotifier.
                                        // Events raised in the area can then surface through the
                                        // Objects folder.
                                        NodeStateReference reference = new NodeStateReference(Opc.Ua.ReferenceTypes.HasNotifier,
                                        false, rootAlarmNode.NodeId);
                                        references.Add(reference);
                                    }
                                }
                                // Add root to the Server's dictionary of nodes - This is required for the CreateAddressSpace to succeed.
                                AddPredefinedNode(SystemContext, alarmsRootFolder);
                                // Dictionary.Add throws on a key that is already present. Each
                                // root folder is therefore registered once per call, right after
                                // AddPredefinedNode.
                                mapNodeIdToNodeState.Add(alarmsRootFolder.NodeId, alarmsRootFolder);
                            }
                        }

                        using (StopWatcherLogger swLog = new StopWatcherLogger(Properties.Resources.LoggerSource,
                            LoggerDestination.EventLog, Properties.Resources.CreatingDriverMethods, Properties.Resources.CreatedDriverMethods))
                        {
                            // Create custom methods
                            if (server.CommDrivers.Keys.Count > 0)
                            {
                                // The driver root folder and the write and read methods exist only
                                // when at least one enabled communication driver is loaded in
                                // server.CommDrivers.
                                string rootDriverName = UFUAServerInfo.UFUAServerInfo.GetDriverRootName();
                                driversRootFolder = CreateRootFolder(rootDriverName, Guids.RootDriversGuid);

                                int count = 0;
                                int totalCount = server.CommDrivers.Count;
                                DateTime logWatch = DateTime.UtcNow;
                                DateTime nextWatchLog = logWatch.AddMilliseconds(2000);

                                // Each driver key gets its own pair of methods under the same
                                // driversRootFolder. Keys come from a dictionary, so each driver
                                // is visited once.
                                foreach (string driver in server.CommDrivers.Keys)
                                {
                                    count++;
                                    if (count < totalCount && nextWatchLog <= DateTime.UtcNow)
                                    {
                                        logWatch = DateTime.UtcNow;
                                        nextWatchLog = logWatch.AddMilliseconds(2000);
                                        Console.WriteLine(string.Format(CommConstants.StatusPrint,
                                            DateTime.Now,
                                            Properties.Resources.CreatingDriverMethods,
                                            (count * 100) / totalCount));
                                    }

                                    // The write method is created before the read method for each
                                    // driver. Both are parented to driversRootFolder through its
                                    // NodeId and its node object.
                                    CreateWriteValuesMethod(driver, driversRootFolder.NodeId, driversRootFolder);
                                    CreateReadValuesMethod(driver, driversRootFolder.NodeId, driversRootFolder);
                                }
                                // Add root to the Server's dictionary of nodes - This is required for the CreateAddressSpace to succeed.
                                AddPredefinedNode(SystemContext, driversRootFolder);
                                // The drivers root is registered only after all methods are
                                // attached, so the predefined node is added with its full set of
                                // children.
                                mapNodeIdToNodeState.Add(driversRootFolder.NodeId, driversRootFolder);
                            }
                        }


                        using (StopWatcherLogger swLog = new StopWatcherLogger(Properties.Resources.LoggerSource,
                            LoggerDestination.EventLog, Properties.Resources.CreatingDiagnostic, Properties.Resources.CreatedDiagnostic))
                        {
                            // Create Diagnostic nodes
                            if (server.CommDrivers.Keys.Count > 0)
                            {
                                // The diagnostics folder uses a fixed browse name, not a
                                // configurable root name, and is built only when drivers exist.
                                diagnosticsRootFolder = CreateDiagnosticsFolder("Diagnostics", Guids.RootDiagnosticGuid);

                                int count = 0;
                                int totalCount = server.CommDrivers.Count;
                                DateTime logWatch = DateTime.UtcNow;
                                DateTime nextWatchLog = logWatch.AddMilliseconds(2000);


                                // Each enabled driver gets its own diagnostics subtree under
                                // diagnosticsRootFolder.
                                foreach (string driver in server.CommDrivers.Keys)
                                {
                                    count++;
                                    if (count < totalCount && nextWatchLog <= DateTime.UtcNow)
                                    {
                                        logWatch = DateTime.UtcNow;
                                        nextWatchLog = logWatch.AddMilliseconds(2000);
                                        Console.WriteLine(string.Format(CommConstants.StatusPrint,
                                            DateTime.Now,
                                            Properties.Resources.CreatingDiagnostic,
                                            (count * 100) / totalCount));
                                    }
                                    // Each driver's diagnostics nodes are built under the same
                                    // diagnostics root.
                                    BuildDiagnosticsNodes(driver, diagnosticsRootFolder.NodeId, diagnosticsRootFolder);
                                }
                                // Add root to the Server's dictionary of nodes - This is required for the CreateAddressSpace to succeed.
                                AddPredefinedNode(SystemContext, diagnosticsRootFolder);
                                mapNodeIdToNodeState.Add(diagnosticsRootFolder.NodeId, diagnosticsRootFolder);
                            }
                        }

                        // The license result decides whether the data logger phase further down
                        // runs. A missing data logger module only logs a warning; the rest of the
                        // address space is still built.
                        isLoggingEnabled = LicenseView.GetModules(GetModuleIDModuleBuilder.DatalogerModuleName);
                        if (!isLoggingEnabled)
                        {
                            Logger.WriteToEventLog(Properties.Resources.LoggerSource,
                            Properties.Resources.DataloggerLicenseNotFound,
                            EventLogEntryType.Warning,
                            LoggerDestination.ConsoleAndEventLog);

                        }

                        lastSaveTicks = LicenseView.GetModule(GetModuleIDModuleBuilder.UFUADataLoggerManager);
                        // lastAlarmTicks starts at zero at each address space build.
                        lastAlarmTicks = 0L;

                        using (StopWatcherLogger swLog = new StopWatcherLogger(Properties.Resources.LoggerSource,
                            LoggerDestination.EventLog, Properties.Resources.CreatingAddressSpace, Properties.Resources.CreatedAddressSpace))
                        {
                            // enumStrings and alarmThresholds are caches read while tag nodes are
                            // built. They must be loaded before the views and tags below, and the
                            // finally block clears them again.
                            enumStrings = unitOfWork.Query<UFUAEnumString>().AsParallel().Select(r => r).ToList();
                            //
                            // Gets Alarm Threshold
                            //
                            alarmThresholds = unitOfWork.Query<DorsaNexThreshold>().AsParallel().Select(r => r).ToList();
                            //
                            // Views
                            //
                            List<UFUAView> views = unitOfWork.Query<UFUAView>().AsParallel().Select(r => r).ToList();
                            // Views are created before any tag nodes.
                            foreach (UFUAView view in views)
                            {
                                CreateViewNode(view);
                            }
                            //
                            // Tags
                            //
                            List<UFUAFolder> tagRootFolder = unitOfWork.Query<UFUAFolder>().AsParallel().Where(IsFolderOrphaned).ToList();
                            // This check only logs a warning naming AliasRoot when some root
                            // folder lacks a prototype. Such folders are not removed from
                            // tagRootFolder.
                            if (unitOfWork.Query<UFUAFolder>().AsParallel().Where(IsRootFolderWithoutPrototype).ToList().Count > 0)
                            {
                                Logger.WriteToEventLog(Properties.Resources.LoggerSource,
                                    string.Format(Properties.Resources.InvalidRootFolderName, AliasRoot),
                                    EventLogEntryType.Warning);
                            }
                            // Root tags are tags with neither a ReferenceParent nor a Parent. They
                            // hang directly under the tag root folder.
                            List<UFUATag> rootListTags = unitOfWork.Query<UFUATag>().AsParallel().Where(r => r.ReferenceParent == null && r.Parent == null).ToList();
                            // The tag root is created when there are loose root tags, root
                            // folders, or both. When both lists are empty, baseFolderTags stays
                            // unset, and neither the write audit method nor the reset statistics
                            // method is added.
                            if (tagRootFolder.Count > 0 || rootListTags.Count > 0)
                            {
                                baseFolderTags = CreateRootFolder(UFUAServerInfo.UFUAServerInfo.GetTagRootName(), Guids.RootTagsGuid);
                                int count = 0;
                                // One counter covers both loops, so the progress percentage spans
                                // tags and folders together. Example: with 3 root tags and 7
                                // folders, finishing the second folder gives count 5 and 50
                                // percent.
                                int totalCount = tagRootFolder.Count + rootListTags.Count;
                                DateTime logWatch = DateTime.UtcNow;
                                DateTime nextWatchLog = logWatch.AddMilliseconds(2000);

                                // Root tags are built first and then the folders, each recursively
                                // under baseFolderTags.
                                foreach (UFUATag rootTag in rootListTags)
                                {
                                    count++;
                                    if (count < totalCount && nextWatchLog <= DateTime.UtcNow)
                                    {
                                        logWatch = DateTime.UtcNow;
                                        nextWatchLog = logWatch.AddMilliseconds(2000);
                                        Console.WriteLine(string.Format(CommConstants.StatusPrint,
                                            DateTime.Now,
                                            Properties.Resources.CreatingAddressSpace,
                                            (count * 100) / totalCount));
                                    }
                                    BuildTagNode(rootTag, baseFolderTags.NodeId, baseFolderTags);
                                }

                                // The shared count continues from the tag loop, so the folder
                                // progress picks up where the tag progress stopped.
                                foreach (UFUAFolder folder in tagRootFolder)
                                {
                                    count++;
                                    if (count < totalCount && nextWatchLog <= DateTime.UtcNow)
                                    {
                                        logWatch = DateTime.UtcNow;
                                        nextWatchLog = logWatch.AddMilliseconds(2000);
                                        Console.WriteLine(string.Format(CommConstants.StatusPrint,
                                            DateTime.Now,
                                            Properties.Resources.CreatingAddressSpace,
                                            (count * 100) / totalCount));
                                    }
                                    CreateFolder(folder, baseFolderTags.NodeId, baseFolderTags);
                                }
                                // The write audit method and the reset statistics method are added
                                // only inside this tag branch. They also depend on
                                // IsAccessRestricted and HasStatisticsTags.
                                if (IsAccessRestricted())
                                {
                                    CreateWriteAuditMethod();
                                }
                                // The reset statistics method is added only when some tag has
                                // statistics enabled.
                                if (HasStatisticsTags())
                                {
                                    AddResetStatisticsMethod();
                                }
                                // Add root to the Server's dictionary of nodes - This is required for the CreateAddressSpace to succeed.
                                AddPredefinedNode(SystemContext, baseFolderTags);
                                // The tag root is registered last in this phase, after every child
                                // folder, tag and method has been attached.
                                mapNodeIdToNodeState.Add(baseFolderTags.NodeId, baseFolderTags);
                            }
                        }

                        // Data logger setup runs only when the license check above found the data
                        // logger module.
                        if (isLoggingEnabled)
                        {
                            using (StopWatcherLogger swLog = new StopWatcherLogger(Properties.Resources.LoggerSource,
                                LoggerDestination.EventLog, Properties.Resources.InitializingDataLoggers, Properties.Resources.InitializedDataLoggers))
                            {
                                // Only loggers with a LoggingInterval above zero are considered. A
                                // logger with a zero interval is skipped whatever its
                                // RecordingType.
                                List<DataLoggerSettings> enableDataLoggerList = unitOfWork.Query<DataLoggerSettings>().AsParallel().Where(
                                    r => r.LoggingInterval > TimeSpan.Zero).ToList();
                                // The enabled loggers are split into two sets. Example: loggers A
                                // (OnChange, 1 s) and B (periodic, 10 s) put A in
                                // onChangeDataLoggerList and B in dataLoggerList. A is wired later
                                // through UpdateDataLoggerTriggerColumns; B goes through the full
                                // set-up below.
                                List<DataLoggerSettings> onChangeDataLoggerList = enableDataLoggerList.Where(r => r.RecordingType == RecordingType.OnChange).ToList();
                                List<DataLoggerSettings> dataLoggerList = enableDataLoggerList.AsParallel().Where(
                                    r => !onChangeDataLoggerList.Contains(r)).ToList();
                                if (dataLoggerList.Count > 0)
                                {
                                    // A periodic logger with an interval under 5 seconds counts as
                                    // fast rate. Example: a 2 s logger makes this true, while
                                    // loggers at 5 s or more leave it false. The flag is passed to
                                    // InitDataLogger.
                                    bool isDataLoggerFastRateDefined = dataLoggerList.AsParallel().Where(l => l.LoggingInterval < new TimeSpan(0, 0, 5)).ToList().Count > 0;
                                    InitDataLogger(isDataLoggerFastRateDefined);
                                    // dataLogger is checked after InitDataLogger. When it is still
                                    // null, no periodic logger gets entries or trigger handlers.
                                    if (dataLogger != null)
                                    {
                                        // These four lists are shared across all periodic loggers.
                                        // They make sure each trigger node gets each kind of
                                        // StateChanged handler once. Example: a tag used as the
                                        // RecordingTag of two loggers gets one handler, while
                                        // dataLoggerSettingsByNode lists both loggers for that
                                        // node.
                                        List<NodeId> triggerNodeIdEnableRecordingList = new List<NodeId>();
                                        List<NodeId> triggerNodeIdRecordingList = new List<NodeId>();
                                        List<NodeId> triggerNodeIdResettingList = new List<NodeId>();
                                        List<NodeId> triggerNodeIdDataLoggerColumn = new List<NodeId>();

                                        int count = 0;
                                        int totalCount = dataLoggerList.Count;
                                        DateTime logWatch = DateTime.UtcNow;
                                        DateTime nextWatchLog = logWatch.AddMilliseconds(2000);

                                        foreach (DataLoggerSettings uaDataLogger in dataLoggerList)
                                        {
                                            count++;
                                            if (count < totalCount && nextWatchLog <= DateTime.UtcNow)
                                            {
                                                logWatch = DateTime.UtcNow;
                                                nextWatchLog = logWatch.AddMilliseconds(2000);
                                                Console.WriteLine(string.Format(CommConstants.StatusPrint,
                                                    DateTime.Now,
                                                    Properties.Resources.InitializingDataLoggers,
                                                    (count * 100) / totalCount));
                                            }
                                            // Only columns that pass IsColumnNodeRegistered take
                                            // part. A logger whose columns all fail this filter is
                                            // skipped entirely, with no entry and no error
                                            // message.
                                            List<DataLoggerColumn> dataLoggerColumnList = uaDataLogger.Columns.AsParallel().Where(IsColumnNodeRegistered).ToList();
                                            if (dataLoggerColumnList.Count > 0)
                                            {
                                                // This map keeps the first column Name seen for each
                                                // column tag Guid. Only its keys are read later, to
                                                // pick the tags to load.
                                                Dictionary<Guid, string> tagsNamesUsedAsColumn = new Dictionary<Guid, string>();
                                                //
                                                // Set column name
                                                //
                                                List<string> existingColumnName = new List<string>();
                                                // Names are checked in list order. The first column
                                                // with a given Name keeps it, and later columns with
                                                // the same Name are renamed.
                                                foreach (DataLoggerColumn dataLoggerColumn in dataLoggerColumnList)
                                                {
                                                    if (!tagsNamesUsedAsColumn.ContainsKey(dataLoggerColumn.ColumnTag.Guid))
                                                    {
                                                        tagsNamesUsedAsColumn.Add(dataLoggerColumn.ColumnTag.Guid, dataLoggerColumn.Name);
                                                    }
                                                    // The duplicate test also checks names produced by
                                                    // earlier renames, because those are added to
                                                    // existingColumnName too.
                                                    if (existingColumnName.Contains(dataLoggerColumn.Name))
                                                    {
                                                        string columnName = dataLoggerColumn.Name;
                                                        // The prefix stacks until no column Name or name already used matches.
                                                        // Example: a second "Temp" becomes "COPY_OF_Temp",
                                                        // or "COPY_OF_COPY_OF_Temp" if that is already
                                                        // taken. Only ColumnName changes; Name keeps its
                                                        // original value.
                                                        while (true)
                                                        {
                                                            // The prefix stacks until no column Name and no name
                                                            // already used matches. Example: a second "Temp"
                                                            // becomes "COPY_OF_Temp", or "COPY_OF_COPY_OF_Temp"
                                                            // if that one is already taken.
                                                            columnName = string.Format("COPY_OF_{0}", columnName);
                                                            if (dataLoggerColumnList.AsParallel().Where(d => d.Name == columnName).SingleOrDefault() == null && !existingColumnName.Contains(columnName))
                                                            {
                                                                existingColumnName.Add(columnName);
                                                                dataLoggerColumn.ColumnName = columnName;
                                                                break;
                                                            }
                                                        }
                                                        Logger.WriteToEventLog(Properties.Resources.LoggerSource,
                                                            string.Format(Properties.Resources.DuplicatedDataLoggerColumnName,
                                                            dataLoggerColumn.Name, uaDataLogger.Name, columnName),
                                                        EventLogEntryType.Warning);
                                                    }
                                                    // The original Name is recorded even after a rename.
                                                    // A third column named "Temp" is therefore still
                                                    // seen as a duplicate.
                                                    existingColumnName.Add(dataLoggerColumn.Name);
                                                }
                                                // The column tags are loaded in one query and keyed
                                                // by Guid. GroupBy with FirstOrDefault keeps one tag
                                                // per Guid, so ToDictionary cannot hit a duplicate
                                                // key.
                                                Dictionary<Guid, UFUATag> dataTypeVariableTags = unitOfWork.Query<UFUATag>().AsParallel().Where(
                                                    r => tagsNamesUsedAsColumn.Keys.Contains(r.Guid)).GroupBy(
                                                    t => t.Guid, t => t).AsParallel().ToDictionary(
                                                    x => x.Key, x => x.FirstOrDefault());

                                                // ApplyColumnName runs in parallel, once for each
                                                // column, with the tag looked up by its ColumnTag
                                                // Guid. Each call works on a different column
                                                // object.
                                                Parallel.ForEach(dataLoggerColumnList, (dataLoggerColumn) =>
                                                {
                                                    dataLoggerColumn.ApplyColumnName(dataTypeVariableTags[dataLoggerColumn.ColumnTag.Guid]);
                                                });

                                                // A logger whose name is already in
                                                // loggerEntryByName gets a COPY_OF_ prefix, stacked
                                                // until no periodic logger in this batch has that
                                                // name. Example: a second "Line1" becomes
                                                // "COPY_OF_Line1". The entry is then stored under
                                                // the new name at the Add below.
                                                if (loggerEntryByName.ContainsKey(uaDataLogger.Name))
                                                {
                                                    string loggerName = uaDataLogger.Name;
                                                    string name = loggerName;
                                                    while (true)
                                                    {
                                                        name = string.Format("COPY_OF_{0}", name);
                                                        if (dataLoggerList.AsParallel().Where(d => d.Name == name).SingleOrDefault() == null)
                                                        {
                                                            uaDataLogger.Name = name;
                                                            break;
                                                        }
                                                    }
                                                    Logger.WriteToEventLog(Properties.Resources.LoggerSource,
                                                        string.Format(Properties.Resources.DuplicatedDataLoggerName,
                                                        loggerName, name),
                                                    EventLogEntryType.Warning);
                                                }

                                                // An exception from Init is logged and treated like
                                                // a failed init. It then reaches the
                                                // DataLoggerFailedToInitialize error in the else
                                                // branch, and the loop goes on with the next logger.
                                                bool isDataLoggerInitialized = false;
                                                try
                                                {
                                                    isDataLoggerInitialized = dataLogger.Init(uaDataLogger);
                                                }
                                                catch (Exception e)
                                                {
                                                    string message = string.Format(Properties.Resources.DataLoggerErrorOnInitializing, uaDataLogger.Name, e.Message);
                                                    Logger.WriteToEventLog(Properties.Resources.LoggerSource, message, EventLogEntryType.Error);
                                                }
                                                // Only an initialized logger gets an entry, trigger
                                                // handlers and column entities. A failed logger
                                                // leaves no trace in loggerEntryByName or
                                                // dataLoggerSettingsByNode.
                                                if (isDataLoggerInitialized == true)
                                                {
                                                    // recordingTime starts at DateTime.MinValue. The
                                                    // column list is sized to the registered column
                                                    // count; a column skipped below leaves that capacity
                                                    // unused.
                                                    DataLoggerEntity dataLoggerEntity = new DataLoggerEntity()
                                                    {
                                                        dataLoggerName = uaDataLogger.Name,
                                                        recordingTime = DateTime.MinValue,
                                                        listDataColumnEntities = new List<DataColumEntity>(dataLoggerColumnList.Count)
                                                    };

                                                    loggerEntryByName.Add(uaDataLogger.Name, dataLoggerEntity);

                                                    // The enable, recording and resetting tags follow
                                                    // the same pattern. A trigger tag must resolve in
                                                    // mapNodeIdToNodeState and pass
                                                    // IsNumericOrBooleanVariable. Otherwise result stays
                                                    // false and an error naming the logger and the tag
                                                    // is logged, but the logger keeps running without
                                                    // that trigger.
                                                    if (uaDataLogger.EnableRecordingTag != null && !uaDataLogger.EnableRecordingTag.IsEmpty())
                                                    {
                                                        bool result = false;
                                                        // ResolveNodeId turns the stored tag reference into
                                                        // a NodeId in this manager's NamespaceIndex, the
                                                        // same key space that mapNodeIdToNodeState uses.
                                                        if (mapNodeIdToNodeState.ContainsKey(uaDataLogger.EnableRecordingTag.ResolveNodeId(NamespaceIndex)))
                                                        {
                                                            NodeState tagNode = mapNodeIdToNodeState[uaDataLogger.EnableRecordingTag.ResolveNodeId(NamespaceIndex)];
                                                            if (IsNumericOrBooleanVariable(tagNode))
                                                            {
                                                                // A logger with a valid enable tag has recording
                                                                // switched off at start.
                                                                dataLogger.EnableDataLoggerRecording(uaDataLogger.Name, false);

                                                                // The node-to-logger list is created on first use
                                                                // and never holds the same logger twice.
                                                                if (!dataLoggerSettingsByNode.ContainsKey(tagNode.NodeId))
                                                                {
                                                                    dataLoggerSettingsByNode.Add(tagNode.NodeId, new List<DataLoggerSettings>());
                                                                }
                                                                if (!dataLoggerSettingsByNode[tagNode.NodeId].Contains(uaDataLogger))
                                                                {
                                                                    dataLoggerSettingsByNode[tagNode.NodeId].Add(uaDataLogger);
                                                                }

                                                                // The handler is attached and
                                                                // RegisterNodeWithAncestors called only the first
                                                                // time this node serves as an enable tag for any
                                                                // logger. This stops a second logger from doubling
                                                                // the handler.
                                                                if (!triggerNodeIdEnableRecordingList.Contains(tagNode.NodeId))
                                                                {
                                                                    triggerNodeIdEnableRecordingList.Add(tagNode.NodeId);
                                                                    tagNode.StateChanged += OnNodeEnableRecordingChangedDataLogger;
                                                                    RegisterNodeWithAncestors(tagNode);
                                                                }
                                                                // The enable tag node is marked NonValue-changed and
                                                                // queued in nodeStates, so the UpdatingNodeState
                                                                // phase clears its masks.
                                                                tagNode.UpdateChangeMasks(NodeStateChangeMasks.NonValue);
                                                                nodeStates.Add(tagNode);

                                                                result = true;
                                                            }
                                                        }
                                                        if (!result)
                                                        {
                                                            Logger.WriteToEventLog(Properties.Resources.LoggerSource,
                                                                string.Format(Properties.Resources.DataLoggerInvalidEnableRecordingTag,
                                                                uaDataLogger.Name, uaDataLogger.EnableRecordingTag),
                                                            EventLogEntryType.Error);
                                                        }
                                                    }
                                                    // The recording tag is wired like the enable tag.
                                                    // Its handler is OnNodeRecordingChangedDataLogger,
                                                    // and recording is not turned off for it.
                                                    if (uaDataLogger.RecordingTag != null && !uaDataLogger.RecordingTag.IsEmpty())
                                                    {
                                                        bool result = false;
                                                        if (mapNodeIdToNodeState.ContainsKey(uaDataLogger.RecordingTag.ResolveNodeId(NamespaceIndex)))
                                                        {
                                                            NodeState tagNode = mapNodeIdToNodeState[uaDataLogger.RecordingTag.ResolveNodeId(NamespaceIndex)];
                                                            if (IsNumericOrBooleanVariable(tagNode))
                                                            {

                                                                if (!dataLoggerSettingsByNode.ContainsKey(tagNode.NodeId))
                                                                {
                                                                    dataLoggerSettingsByNode.Add(tagNode.NodeId, new List<DataLoggerSettings>());
                                                                }
                                                                if (!dataLoggerSettingsByNode[tagNode.NodeId].Contains(uaDataLogger))
                                                                {
                                                                    dataLoggerSettingsByNode[tagNode.NodeId].Add(uaDataLogger);
                                                                }

                                                                // Deduplication goes through
                                                                // triggerNodeIdRecordingList, a list separate from
                                                                // the enable list. A node used as both an enable tag
                                                                // and a recording tag gets both handlers.
                                                                if (!triggerNodeIdRecordingList.Contains(tagNode.NodeId))
                                                                {
                                                                    triggerNodeIdRecordingList.Add(tagNode.NodeId);
                                                                    tagNode.StateChanged += OnNodeRecordingChangedDataLogger;
                                                                    RegisterNodeWithAncestors(tagNode);
                                                                }
                                                                result = true;
                                                            }
                                                        }
                                                        if (!result)
                                                        {
                                                            Logger.WriteToEventLog(Properties.Resources.LoggerSource,
                                                                string.Format(Properties.Resources.DataLoggerInvalidRecordingTag,
                                                                uaDataLogger.Name, uaDataLogger.RecordingTag),
                                                            EventLogEntryType.Error);
                                                        }
                                                    }
                                                    // The resetting tag follows the same pattern, with
                                                    // OnNodeResettingChangedDataLogger and its own dedup
                                                    // list.
                                                    if (uaDataLogger.ResettingTag != null && !uaDataLogger.ResettingTag.IsEmpty())
                                                    {
                                                        bool result = false;
                                                        if (mapNodeIdToNodeState.ContainsKey(uaDataLogger.ResettingTag.ResolveNodeId(NamespaceIndex)))
                                                        {
                                                            NodeState tagNode = mapNodeIdToNodeState[uaDataLogger.ResettingTag.ResolveNodeId(NamespaceIndex)];
                                                            if (IsNumericOrBooleanVariable(tagNode))
                                                            {

                                                                if (!dataLoggerSettingsByNode.ContainsKey(tagNode.NodeId))
                                                                {
                                                                    dataLoggerSettingsByNode.Add(tagNode.NodeId, new List<DataLoggerSettings>());
                                                                }
                                                                if (!dataLoggerSettingsByNode[tagNode.NodeId].Contains(uaDataLogger))
                                                                {
                                                                    dataLoggerSettingsByNode[tagNode.NodeId].Add(uaDataLogger);
                                                                }

                                                                if (!triggerNodeIdResettingList.Contains(tagNode.NodeId))
                                                                {
                                                                    triggerNodeIdResettingList.Add(tagNode.NodeId);
                                                                    tagNode.StateChanged += OnNodeResettingChangedDataLogger;
                                                                    RegisterNodeWithAncestors(tagNode);
                                                                }
                                                                result = true;
                                                            }
                                                        }
                                                        if (!result)
                                                        {
                                                            Logger.WriteToEventLog(Properties.Resources.LoggerSource,
                                                                string.Format(Properties.Resources.DataLoggerInvalidResettingTag,
                                                                uaDataLogger.Name, uaDataLogger.ResettingTag),
                                                            EventLogEntryType.Error);
                                                        }
                                                    }
                                                    // Each registered column becomes one
                                                    // DataColumEntity. Columns that fail a check below
                                                    // are skipped with continue and get no entity, yet
                                                    // stay in the entity's capacity count.
                                                    foreach (DataLoggerColumn dataLoggerColumn in dataLoggerColumnList)
                                                    {
                                                        // A column with no UFUATagReference is logged with
                                                        // the DataLoggerInvalidColumnTag message and
                                                        // skipped.
                                                        if (dataLoggerColumn.UFUATagReference == null)
                                                        {
                                                            Logger.WriteToEventLog(Properties.Resources.LoggerSource,
                                                            string.Format(Properties.Resources.DataLoggerInvalidColumnTag,
                                                            uaDataLogger.Name,
                                                            dataLoggerColumn.ColumnTag,
                                                            dataLoggerColumn.Name),
                                                            EventLogEntryType.Error);
                                                            continue;
                                                        }
                                                        List<NodeId> columnNodeIdList = new List<NodeId>();
                                                        ExpressionValueConverter expressionValueConverter = null;
                                                        // An object-type column stands for a whole
                                                        // structure. Its node list is built from the tag
                                                        // members of the prototype named by the referenced
                                                        // tag, not from the column tag itself.
                                                        if (DataLoggerSettingsHelper.IsObjectTypeValue(dataLoggerColumn))
                                                        {
                                                            // The prototype is matched by exact name, and the
                                                            // first match wins.
                                                            string prototypeName = dataLoggerColumn.UFUATagReference.PrototypeName;
                                                            UFUATagPrototype tagPrototypes = unitOfWork.Query<UFUATagPrototype>().AsParallel().Where(p =>
                                                            p.Name == prototypeName).FirstOrDefault();

                                                            if (tagPrototypes != null)
                                                            {
                                                                // GetTagMembers(true) gives the members. Each member
                                                                // NodeId is built under the referenced tag's NodeId,
                                                                // and only members present in mapNodeIdToNodeState
                                                                // join the column.
                                                                foreach (UFUATag tagMember in tagPrototypes.GetTagMembers(true))
                                                                {
                                                                    // BuildTagNodeId builds the member NodeId under the
                                                                    // referenced tag's NodeId, with its last argument
                                                                    // false. A member not found in mapNodeIdToNodeState
                                                                    // is logged as an invalid nested column tag, and the
                                                                    // remaining members are still tried.
                                                                    NodeId nodeIdMember = BuildTagNodeId(tagMember, (NodeId)dataLoggerColumn.UFUATagReference.NodeId, false);
                                                                    if (mapNodeIdToNodeState.ContainsKey(nodeIdMember))
                                                                    {
                                                                        NodeState tagNode = mapNodeIdToNodeState[nodeIdMember];
                                                                        if (!dataLoggerSettingsByNode.ContainsKey(tagNode.NodeId))
                                                                        {
                                                                            dataLoggerSettingsByNode.Add(tagNode.NodeId, new List<DataLoggerSettings>());
                                                                        }
                                                                        if (!dataLoggerSettingsByNode[tagNode.NodeId].Contains(uaDataLogger))
                                                                        {
                                                                            dataLoggerSettingsByNode[tagNode.NodeId].Add(uaDataLogger);
                                                                        }
                                                                        if (!triggerNodeIdDataLoggerColumn.Contains(tagNode.NodeId))
                                                                        {
                                                                            triggerNodeIdDataLoggerColumn.Add(tagNode.NodeId);
                                                                            tagNode.StateChanged += OnNodeSateChangedDataLogger;
                                                                            RegisterNodeWithAncestors(tagNode);
                                                                        }
                                                                        tagNode.UpdateChangeMasks(NodeStateChangeMasks.NonValue);
                                                                        nodeStates.Add(tagNode);
                                                                        columnNodeIdList.Add(nodeIdMember);
                                                                    }
                                                                    else
                                                                    {
                                                                        Logger.WriteToEventLog(Properties.Resources.LoggerSource,
                                                                            string.Format(Properties.Resources.DataLoggerInvalidNestedColumnTag,
                                                                            dataLoggerColumn.Name, uaDataLogger.Name, tagMember.Name), EventLogEntryType.Error);
                                                                    }
                                                                }
                                                            }

                                                            // An object-type column is dropped when its
                                                            // prototype is missing or none of its members
                                                            // resolved. Example: a prototype with 4 members of
                                                            // which 3 resolve keeps the column with 3 node ids,
                                                            // while 0 of 4 drops it.
                                                            if (tagPrototypes == null || columnNodeIdList.Count == 0)
                                                            {
                                                                Logger.WriteToEventLog(Properties.Resources.LoggerSource,
                                                                    string.Format(Properties.Resources.DataLoggerInvalidColumnTag,
                                                                    uaDataLogger.Name,
                                                                    dataLoggerColumn.ColumnTag,
                                                                    dataLoggerColumn.Name),
                                                                    EventLogEntryType.Error);
                                                                continue;
                                                            }

                                                        }
                                                        else
                                                        {
                                                            // A non-empty Expression gets its own
                                                            // ExpressionValueConverter, parsed now. On a parse
                                                            // error the converter is disposed, the error is
                                                            // logged against the column, and the column is
                                                            // skipped.
                                                            if (!String.IsNullOrEmpty(dataLoggerColumn.Expression))
                                                            {
                                                                expressionValueConverter = new ExpressionValueConverter();
                                                                expressionValueConverter.Formula = dataLoggerColumn.Expression;
                                                                expressionValueConverter.ParseFormula(expressionValueConverter.Formula);
                                                                string error = expressionValueConverter.GetParserError();
                                                                if (!String.IsNullOrEmpty(error))
                                                                {
                                                                    expressionValueConverter.Dispose();
                                                                    Logger.WriteToEventLog(Properties.Resources.LoggerSource,
                                                                    string.Format(Properties.Resources.DataLoggerColumnExpressionError,
                                                                    error, uaDataLogger.Name, dataLoggerColumn.ColumnName),
                                                                    EventLogEntryType.Error);
                                                                    continue;
                                                                }
                                                            }
                                                            // A scalar column contributes exactly one node id,
                                                            // its ColumnTag resolved in this namespace. The node
                                                            // is read from mapNodeIdToNodeState through the
                                                            // indexer.
                                                            NodeId nodeIdMember = dataLoggerColumn.ColumnTag.ResolveNodeId(NamespaceIndex);
                                                            NodeState tagNode = mapNodeIdToNodeState[nodeIdMember];

                                                            if (!dataLoggerSettingsByNode.ContainsKey(tagNode.NodeId))
                                                            {
                                                                dataLoggerSettingsByNode.Add(tagNode.NodeId, new List<DataLoggerSettings>());
                                                            }
                                                            if (!dataLoggerSettingsByNode[tagNode.NodeId].Contains(uaDataLogger))
                                                            {
                                                                dataLoggerSettingsByNode[tagNode.NodeId].Add(uaDataLogger);
                                                            }
                                                            if (!triggerNodeIdDataLoggerColumn.Contains(tagNode.NodeId))
                                                            {
                                                                triggerNodeIdDataLoggerColumn.Add(tagNode.NodeId);
                                                                tagNode.StateChanged += OnNodeSateChangedDataLogger;
                                                                RegisterNodeWithAncestors(tagNode);
                                                            }
                                                            tagNode.UpdateChangeMasks(NodeStateChangeMasks.NonValue);
                                                            nodeStates.Add(tagNode);
                                                            columnNodeIdList.Add(nodeIdMember);
                                                        }
                                                        // columnValue carries the list of node ids, with one
                                                        // entry for a scalar column and one per resolved
                                                        // member for an object-type column. It also carries
                                                        // the converter, which is null when there is no
                                                        // expression. The entity's nodeId falls back to
                                                        // NodeId.Null when ColumnTag is null.
                                                        dataLoggerEntity.listDataColumnEntities.Add(new DataColumEntity
                                                        {
                                                            nodeId = dataLoggerColumn.ColumnTag != null ? dataLoggerColumn.ColumnTag.ResolveNodeId(NamespaceIndex) : NodeId.Null,
                                                            columnName = dataLoggerColumn.ColumnName,
                                                            columnValue = new DataLoggerManager.DataColumnValue(columnNodeIdList, expressionValueConverter),
                                                            skipDataChange = dataLoggerColumn.SkipDataChange,
                                                            sourceTimeStampColumnEnabled = dataLoggerColumn.AddSourceTimeStampColumn,
                                                            serverTimeStampColumnEnabled = dataLoggerColumn.AddServerTimeStampColumn,
                                                            statusCodeColumnEnabled = dataLoggerColumn.AddStatusCodeColumn,
                                                            userColumnEnabled = dataLoggerColumn.AddUserColumn,
                                                            stringValueColumnEnabled = dataLoggerColumn.AddStringValueColumn,
                                                            expression = dataLoggerColumn.Expression
                                                        });
                                                    }
                                                    // Columns removed by the IsColumnNodeRegistered
                                                    // filter are passed to ExcludeColumn. Columns
                                                    // dropped later by a continue are not part of this
                                                    // set.
                                                    List<DataLoggerColumn> excludeColumns = uaDataLogger.Columns.AsParallel().Where(
                                                    r => !dataLoggerColumnList.Contains(r)).ToList();
                                                    if (excludeColumns.Count > 0)
                                                    {
                                                        excludeColumns.ForEach(uaDataLogger.ExcludeColumn);
                                                    }

                                                }
                                                else
                                                {
                                                    // Tab markers in the resource text are replaced with
                                                    // new lines before the logger name is formatted in.
                                                    string errorMessage = string.Format(Properties.Resources.DataLoggerFailedToInitialize.Replace(
                                                        CommConstants.Tab, Environment.NewLine), uaDataLogger.Name);
                                                    Logger.WriteToEventLog(Properties.Resources.LoggerSource,
                                                    errorMessage,
                                                    EventLogEntryType.Error);
                                                }
                                            }
                                        }
                                    }
                                }
                                // On-change loggers do not depend on dataLogger being created.
                                // Each is handed to UpdateDataLoggerTriggerColumns, even when no
                                // periodic logger exists.
                                if (onChangeDataLoggerList.Count > 0)
                                {
                                    onChangeDataLoggerList.ForEach(UpdateDataLoggerTriggerColumns);
                                }
                            }
                        }

                        using (StopWatcherLogger swLog = new StopWatcherLogger(Properties.Resources.LoggerSource,
                            LoggerDestination.EventLog, Properties.Resources.CreatingSystemTags, Properties.Resources.CreatedSystemTags))
                        {
                            // Create the system tags for the alarm
                            alarmPanel = new AlarmConditionRoot(null, SystemContext, NamespaceIndex);
                            // The alarm panel is linked with an inverse Organizes reference to the
                            // Objects folder, which makes it browsable from the Objects folder.
                            alarmPanel.AddReference(Opc.Ua.ReferenceTypeIds.Organizes, true, Opc.Ua.ObjectIds.ObjectsFolder);

                            // The beeper's shelve state starts as the opposite of
                            // AlarmsSoundState. Example: a sound state of true shelves nothing.
                            // The handler subscribed next keeps the two in step.
                            Beeper.BeepState.ChangeShelveState(!alarmPanel.AlarmsSoundState.Value);
                            alarmPanel.AlarmsSoundState.StateChanged += OnAlarmsSoundStateChanged;

                            // Assign the Alarm Update method
                            var alarmUpdateMethod = alarmPanel.RuntimeAlarmSettingsUpdateMethod;
                            // The handler is assigned and made user executable before the change
                            // masks are cleared, so the cleared state already includes the
                            // handler.
                            alarmUpdateMethod.OnCallMethod = OnRuntimeAlarmSettingsUpdate;
                            alarmUpdateMethod.UserExecutable = true;
                            alarmPanel.RuntimeAlarmSettingsUpdateMethod.ClearChangeMasks(SystemContext, true);

                            // Add root to the Server's dictionary of nodes - This is required for the CreateAddressSpace to succeed.
                            AddPredefinedNode(SystemContext, alarmPanel);
                            // The alarm panel is registered on every start, whether or not any
                            // alarm areas exist.
                            mapNodeIdToNodeState.Add(alarmPanel.NodeId, alarmPanel);
                        }
                    }
                }

                // This phase runs outside Lock. If a deferred action takes Lock on its worker
                // thread, it can run while this thread waits for it.
                using (StopWatcherLogger swLog = new StopWatcherLogger(Properties.Resources.LoggerSource,
                    LoggerDestination.EventLog, Properties.Resources.ProcessingPendingTask, Properties.Resources.ProcessedPendingTask))
                {
                    //
                    // Processes server events
                    //
                    if (server.PendingSystemEvents.Count > 0)
                    {
                        // Queued system events are handled in order and the queue is then emptied,
                        // so each event is handled once.
                        server.PendingSystemEvents.ForEach(HandleSystemEvent);
                        server.PendingSystemEvents.Clear();
                    }
                    // Each deferred action runs on its own thread-pool task. The count is updated
                    // with Interlocked because the tasks finish concurrently.
                    if (deferredActions.Count() > 0)
                    {
                        long count = 0;
                        int totalCount = deferredActions.Count;
                        List<Task> tasks = new List<Task>();
                        deferredActions.ForEach(task => tasks.Add(Task.Run(() =>
                        {
                            task();
                            Interlocked.Increment(ref count);
                        })));

                        // WaitAll with a 2000 ms timeout returns false while any task is still
                        // running, so progress is printed about every 2 seconds. Example: 40 of
                        // 160 actions done prints 25 percent. A faulted task makes WaitAll throw,
                        // and the outer catch marks the server Failed.
                        while (!Task.WaitAll(tasks.ToArray(), 2000))
                        {
                            long current = Interlocked.Read(ref count);
                            if (current < totalCount)
                            {
                                Console.WriteLine(string.Format(CommConstants.StatusPrint,
                                DateTime.Now,
                                Properties.Resources.ProcessingPendingTask,
                                (int)((current * 100) / totalCount)));
                            }
                        }
                        // The list is cleared only after every action has finished.
                        deferredActions.Clear();
                    }
                }

                // The timer is armed and the flag set under the pendingNodeStates lock, so code
                // taking that lock sees both together. A due time of 0 with an infinite period
                // fires the node change timer once, immediately.
                lock (pendingNodeStates)
                {
                    if (nodeChangeTimer != null)
                    {
                        nodeChangeTimer.Change(0, Timeout.Infinite);
                    }
                    isNodeChangeTimerEnabled = true;
                }
                // Alarm states are refreshed after the node change timer has been armed.
                RefreshAlarmStates();

                using (StopWatcherLogger swLog = new StopWatcherLogger(Properties.Resources.LoggerSource,
                    LoggerDestination.EventLog, Properties.Resources.InitializingAlarms, Properties.Resources.InitializedAlarms))
                {
                    // Lock is taken again because alarm source nodes are read from the shared
                    // tables and handlers are attached to them.
                    lock (Lock)
                    {
                        // Nodes carrying alarm statuses only get their masks raised and are queued
                        // in nodeStates. No handler is attached to them here.
                        foreach (NodeId nodeId in alarmStatuses.Keys)
                        {
                            if (mapNodeIdToNodeState.ContainsKey(nodeId))
                            {
                                NodeState node = mapNodeIdToNodeState[nodeId];
                                node.UpdateChangeMasks(NodeStateChangeMasks.NonValue);
                                nodeStates.Add(node);
                            }
                        }

                        // Each of these six tables maps a tag NodeId to alarms that use it as a
                        // source: enable, activation value, high-high, high, low and low-low
                        // limit. A node found in mapNodeIdToNodeState gets the handler for that
                        // role, and ids not found are skipped.
                        foreach (NodeId nodeId in alarmsByEnableTag.Keys)
                        {
                            if (mapNodeIdToNodeState.ContainsKey(nodeId))
                            {
                                BaseDataVariableState variableNode = mapNodeIdToNodeState[nodeId] as BaseDataVariableState;
                                variableNode.StateChanged += OnNodeStateChangedAlarmEnabled;
                                variableNode.UpdateChangeMasks(NodeStateChangeMasks.NonValue);
                                nodeStates.Add(variableNode);
                            }
                        }

                        foreach (NodeId nodeId in alarmsByActivationTag.Keys)
                        {
                            if (mapNodeIdToNodeState.ContainsKey(nodeId))
                            {
                                BaseDataVariableState variableNode = mapNodeIdToNodeState[nodeId] as BaseDataVariableState;
                                variableNode.StateChanged += OnNodeStateChangedActivationValue;
                                variableNode.UpdateChangeMasks(NodeStateChangeMasks.NonValue);
                                nodeStates.Add(variableNode);
                            }
                        }

                        foreach (NodeId nodeId in alarmsByHighHighLimitTag.Keys)
                        {
                            if (mapNodeIdToNodeState.ContainsKey(nodeId))
                            {
                                BaseDataVariableState variableNode = mapNodeIdToNodeState[nodeId] as BaseDataVariableState;
                                variableNode.StateChanged += OnNodeStateChangedHighHighLimit;
                                variableNode.UpdateChangeMasks(NodeStateChangeMasks.NonValue);
                                nodeStates.Add(variableNode);
                            }
                        }

                        foreach (NodeId nodeId in alarmsByHighLimitTag.Keys)
                        {
                            if (mapNodeIdToNodeState.ContainsKey(nodeId))
                            {
                                BaseDataVariableState variableNode = mapNodeIdToNodeState[nodeId] as BaseDataVariableState;
                                variableNode.StateChanged += OnNodeStateChangedHighLimit;
                                variableNode.UpdateChangeMasks(NodeStateChangeMasks.NonValue);
                                nodeStates.Add(variableNode);
                            }
                        }

                        foreach (NodeId nodeId in alarmsByLowLimitTag.Keys)
                        {
                            if (mapNodeIdToNodeState.ContainsKey(nodeId))
                            {
                                BaseDataVariableState variableNode = mapNodeIdToNodeState[nodeId] as BaseDataVariableState;
                                variableNode.StateChanged += OnNodeStateChangedLowLimit;
                                variableNode.UpdateChangeMasks(NodeStateChangeMasks.NonValue);
                                nodeStates.Add(variableNode);
                            }
                        }

                        foreach (NodeId nodeId in alarmsByLowLowLimitTag.Keys)
                        {
                            if (mapNodeIdToNodeState.ContainsKey(nodeId))
                            {
                                BaseDataVariableState variableNode = mapNodeIdToNodeState[nodeId] as BaseDataVariableState;
                                variableNode.StateChanged += OnNodeStateChangedLowLowLimit;
                                variableNode.UpdateChangeMasks(NodeStateChangeMasks.NonValue);
                                nodeStates.Add(variableNode);
                            }
                        }
                        // Calculated tags that alarms reference are queued too, so their masks are
                        // cleared with the rest. They are looked up with the map indexer, without
                        // a ContainsKey check.
                        foreach (AlarmNodeIds type in alarmNodesById.Values)
                        {
                            type.getReferencedCalculatedTags().ForEach(nodeId => this.nodeStates.Add(this.mapNodeIdToNodeState[nodeId]));
                        }
                    }
                }

                using (StopWatcherLogger swLog = new StopWatcherLogger(Properties.Resources.LoggerSource,
                    LoggerDestination.EventLog, Properties.Resources.UpdatingNodeState, Properties.Resources.UpdatedNodeState))
                {
                    // ClearNodeChangeMasks runs over every queued node. A node queued by several
                    // phases, such as an enable tag that is also an alarm source, appears more
                    // than once and is cleared each time.
                    nodeStates.ForEach(ClearNodeChangeMasks);
                }

                // The data logger starts only after all trigger handlers are attached and the
                // change masks are cleared.
                if (dataLogger != null)
                {
                    dataLogger.Start();
                }

                // The dynamic tag phase opens a fresh UnitOfWork and runs without holding Lock.
                using (UnitOfWork unitOfWork = new UnitOfWork(UFUAServer.DefaultDataLayer))
                {
                    using (StopWatcherLogger swLog = new StopWatcherLogger(Properties.Resources.LoggerSource,
                        LoggerDestination.EventLog, Properties.Resources.CreatingDynamics, Properties.Resources.CreatedDynamics))
                    {
                        // Create dynamic tags
                        Dictionary<UFUATag, List<string>> driverAndElementBrowsePath = unitOfWork.Query<UFUATag>().AsParallel().Where(ShouldExposeTag).
                        ToDictionary(p => p, p => p.GetElementBrowsePath());

                        // The dynamic tag count comes from DynamicTagsCounter over the exposed
                        // tags. It is published on the alarm panel's DynamicTagCount node.
                        totalCount = DynamicTagsCounter.GetDynamicTagsCounter(unitOfWork, driverAndElementBrowsePath.Keys.ToList());
                        alarmPanel.DynamicTagCount.Value = (long)totalCount;
                        alarmPanel.DynamicTagCount.ClearChangeMasks(SystemContext, true);

                        long dynamicTagLicense = LicenseView.GetModule(GetModuleIDModuleBuilder.DynamicTagLicense);

                        // When the count is above the licensed dynamic tag amount, a warning goes
                        // to console and event log and the process ends at once with code -11. No
                        // driver is bound, and the catch and finally blocks do not run.
                        if ((long)totalCount > dynamicTagLicense)
                        {
                            Logger.WriteToEventLog(Properties.Resources.LoggerSource,
                                    string.Format(Properties.Resources.LicenseTagExceeded, totalCount, dynamicTagLicense),
                                EventLogEntryType.Warning,
                                LoggerDestination.ConsoleAndEventLog);

                            Environment.Exit(-11);
                        }
                        // The progress throttle here counts drivers, not tags.
                        int count = 0;
                        int totalDrivers = server.CommDrivers.Count;
                        DateTime logWatch = DateTime.UtcNow;
                        DateTime nextWatchLog = logWatch.AddMilliseconds(2000);

                        foreach (string driver in server.CommDrivers.Keys)
                        {
                            count++;
                            if (count < totalDrivers && nextWatchLog <= DateTime.UtcNow)
                            {
                                logWatch = DateTime.UtcNow;
                                nextWatchLog = logWatch.AddMilliseconds(2000);
                                Console.WriteLine(string.Format(CommConstants.StatusPrint,
                                    DateTime.Now,
                                    Properties.Resources.CreatingDynamics,
                                    (count * 100) / totalDrivers));
                            }
                            // A separate dictionary is built for each driver, holding only the
                            // tags whose browse path starts with that driver.
                            Dictionary<UFUATag, string> dynamicsDefinition = new Dictionary<UFUATag, string>();
                            // The driver key is lower-cased and wrapped in brackets so it can be
                            // compared with the first browse path element. Example: driver
                            // "Modbus" gives "[modbus]". It matches a tag with path ["[MODBUS]",
                            // "Dev1", "T1"], whose name becomes "[MODBUS]/Dev1/T1".
                            string lowerDriver = string.Format("[{0}]", driver.ToLower());
                            // Each tag's first browse path element is read, so every exposed tag
                            // must have a non-empty path.
                            Parallel.ForEach(driverAndElementBrowsePath.Keys.ToList(), tag =>
                            {
                                if (driverAndElementBrowsePath[tag][0].ToLower() == lowerDriver)
                                {
                                    // The lock is needed because Dictionary is not safe for
                                    // concurrent Add from the parallel loop.
                                    lock (dynamicsDefinition)
                                    {
                                        dynamicsDefinition.Add(tag, String.Join("/", driverAndElementBrowsePath[tag]));
                                    }
                                }
                            });
                            List<TagDefinition> tags = new List<TagDefinition>();
                            // A tag becomes a TagDefinition only if its TagDataArea is Input or
                            // Output and the driver accepts its address, data type, symbol and
                            // polling time. Any other data area adds nothing, and a rejected
                            // address is only logged as a warning.
                            Parallel.ForEach(dynamicsDefinition.Keys, tag =>
                            {
                                //
                                // Checks address, verify datatype compatibility if willBeModified, address already in use and connection type of the driver
                                //
                                switch (tag.TagDataArea)
                                {
                                    // An input tag uses its input address, NodeId, browse path and
                                    // tracking mode. A polling time of 0 falls back to
                                    // ConfigPollingTime. Example: 0 becomes ConfigPollingTime,
                                    // while 500 stays 500.
                                    case TagDataArea.Input:
                                        if (!server.CommDrivers[driver].CanCreateDynamicAddress(tag.InputTagAddress, tag.DataTypeId, tag.GetTagSymbol(), tag.InputTagPollingTime))
                                        {
                                            Logger.WriteToEventLog(Properties.Resources.LoggerSource,
                                            string.Format(Properties.Resources.InvalidInputDynamicTag,
                                            dynamicsDefinition[tag]),
                                        EventLogEntryType.Warning);
                                            break;
                                        }
                                        // tags is filled from several threads, so each Add is
                                        // taken under its own lock. The order of the list is not
                                        // fixed.
                                        lock (tags) tags.Add(new TagDefinition()
                                        {
                                            NodeId = tag.InputTagDynamicNodeId,
                                            GenericAddressing = tag.InputTagBrowsePathGenericAddressing,
                                            Name = dynamicsDefinition[tag],
                                            Address = tag.InputTagAddress,
                                            MonitoredItemParameter =
                                            new MonitoredItemParameter()
                                            {
                                                SamplingInterval = tag.InputTagPollingTime == 0 ? ConfigPollingTime : tag.InputTagPollingTime,
                                                AnalogCorrectActive = tag.AnalogCorrect,
                                                AnalogCorrectRangeVariation = tag.AnalogCorrectRangVariation,
                                                AnalogCorrectPercentVariation = tag.AnalogCorrectPercentVariation,
                                                TrackingFlag = tag.InputTagTrackingMode,
                                                ForceImmediate = tag.ForceImmediate
                                            },
                                            SymbolName = tag.GetTagSymbol(),
                                            DataType = tag.DataTypeId
                                        });
                                        break;
                                    // The output branch mirrors the input branch, using the output
                                    // address, NodeId, browse path, polling time and tracking
                                    // mode.
                                    case TagDataArea.Output:
                                        if (!server.CommDrivers[driver].CanCreateDynamicAddress(tag.OutputTagAddress, tag.DataTypeId, tag.GetTagSymbol(), tag.OutputTagPollingTime))
                                        {
                                            Logger.WriteToEventLog(Properties.Resources.LoggerSource,
                                            string.Format(Properties.Resources.InvalidOutputDynamicTag,
                                            dynamicsDefinition[tag]),
                                        EventLogEntryType.Warning);
                                            break;
                                        }
                                        lock (tags) tags.Add(new TagDefinition()
                                        {
                                            NodeId = tag.OutputTagDynamicNodeId,
                                            GenericAddressing = tag.OutputTagBrowsePathGenericAddressing,
                                            Name = dynamicsDefinition[tag],
                                            Address = tag.OutputTagAddress,
                                            MonitoredItemParameter =
                                            new MonitoredItemParameter()
                                            {
                                                SamplingInterval = tag.OutputTagPollingTime == 0 ? ConfigPollingTime : tag.OutputTagPollingTime,
                                                AnalogCorrectActive = tag.AnalogCorrect,
                                                AnalogCorrectRangeVariation = tag.AnalogCorrectRangVariation,
                                                AnalogCorrectPercentVariation = tag.AnalogCorrectPercentVariation,
                                                TrackingFlag = tag.OutputTagTrackingMode,
                                                ForceImmediate = tag.ForceImmediate
                                            },
                                            SymbolName = tag.GetTagSymbol(),
                                            DataType = tag.DataTypeId
                                        });
                                        break;
                                }
                            });
                            // Get tag description => DataType;
                            List<TagDefinition> dynamicTagslist = new List<TagDefinition>();
                            // Each definition first has its node subtree set to
                            // BadWaitingForInitialData, so clients see no stale value before the
                            // driver reports.
                            for (int i = 0; i < tags.Count; i++)
                            {
                                TagDefinition tag = tags[i];
                                SetNodeStatusRecursive(tag.NodeId, StatusCodes.BadWaitingForInitialData, true);

                                // DataType is taken from the node itself. For a variable it is the
                                // variable's DataType, and its current Value becomes the initial
                                // value. For an object it is the TypeDefinitionId, and for a
                                // method it is the ReferenceTypeId.
                                if (mapNodeIdToNodeState[tag.NodeId] is BaseDataVariableState)
                                {
                                    tag.DataType = (mapNodeIdToNodeState[tag.NodeId] as BaseDataVariableState).DataType;
                                    tag.InitialValue = (mapNodeIdToNodeState[tag.NodeId] as BaseDataVariableState).Value;
                                }
                                else if (mapNodeIdToNodeState[tag.NodeId] is BaseObjectState)
                                {
                                    BaseObjectState node = mapNodeIdToNodeState[tag.NodeId] as BaseObjectState;
                                    tag.DataType = node.TypeDefinitionId;
                                }
                                else if (mapNodeIdToNodeState[tag.NodeId] is MethodState)
                                {
                                    tag.DataType = (mapNodeIdToNodeState[tag.NodeId] as MethodState).ReferenceTypeId;
                                }
                                // BindDriver ties the node to this driver, and the definition is
                                // then queued for AddDynamics.
                                BindDriver(mapNodeIdToNodeState[tag.NodeId], driver);

                                dynamicTagslist.Add(tag);
                            }

                            // The driver's events are subscribed before AddDynamics, so events it
                            // raises while adding dynamics already reach these handlers.
                            server.CommDrivers[driver].TagChanging += OnTagChanged;
                            server.CommDrivers[driver].TagChanged += EnqueueChangedTag;
                            server.CommDrivers[driver].SystemEvent += UANodeManager_SystemEvent;
                            server.CommDrivers[driver].AudiEvent += UANodeManager_AudiEvent;
                            server.CommDrivers[driver].TagPrototypeQuery += OnTagPrototypeRequested;

                            // StateChanged is subscribed only for drivers that implement
                            // ICommunicationDriver2.
                            if (server.CommDrivers[driver] is ICommunicationDriver2 commDriverStateChanged)
                            {
                                commDriverStateChanged.StateChanged += UANodeManager_StateChanged;
                            }

                            // AddDynamics receives the full list, even an empty one. The nodes the
                            // driver observes afterwards are recorded in
                            // workingNodesThroughDrivers.
                            server.CommDrivers[driver].AddDynamics(dynamicTagslist);
                            server.CommDrivers[driver].GetObservingNodes().ForEach(nodeId =>
                            {
                                workingNodesThroughDrivers.Add(nodeId);
                            });
                            // Samplers are registered in parallel and the dynamics are marked in
                            // use only when the driver has at least one dynamic tag.
                            if (dynamicTagslist.Count > 0)
                            {
                                Parallel.ForEach(dynamicTagslist, RegisterSampler);
                                server.CommDrivers[driver].InUseDynamics(dynamicTagslist, true);
                            }
                        }
                        // Tags bound to a disabled driver get Bad | SourceNotSupported on their
                        // input or output address. The status is chosen by the tag's data area.
                        foreach (string driver in server.CommDriversDisabled.Keys)
                        {
                            string lowerDriver = string.Format("[{0}]", driver.ToLower());
                            Parallel.ForEach(driverAndElementBrowsePath.Keys.ToList(), tag =>
                            {
                                if (driverAndElementBrowsePath[tag][0].ToLower() == lowerDriver)
                                {
                                    switch (tag.TagDataArea)
                                    {
                                        case TagDataArea.Input:
                                            UpdateInputAddressStatus(tag.Id, StatusCodes.Bad | StatusCodes.SourceNotSupported);
                                            break;
                                        case TagDataArea.Output:
                                            UpdateOutputAddressStatus(tag.Id, StatusCodes.Bad | StatusCodes.SourceNotSupported);
                                            break;
                                    }
                                }
                            });
                        }

                        // A faulted driver raises a high-severity system event with a
                        // missing-license message. Its tags are not handled in this loop.
                        foreach (string driver in server.CommDriversFaulted.Keys)
                        {
                            RaiseSystemEvents(null, driver,
                   string.Format(Properties.Resources.InitDriverMissingLicense, driver),
                   EventSeverity.High,
                   DateTime.UtcNow,
                   null,
                   true);
                        }

                        // Every exposed tag not served by an enabled driver has its input or output
                        // address status set to Bad | SourceNotSupported here.
                        if (driverAndElementBrowsePath.Keys.Count > 0)
                        {
                            // A tag whose first browse path element matches the bracketed,
                            // lower-cased name of an enabled driver is left alone. Any other tag
                            // has its input or output address status set to Bad |
                            // SourceNotSupported.
                            driverAndElementBrowsePath.Keys.ToList().ForEach(tag =>
                            {
                                if (server.CommDrivers.Keys.Any(d => string.Format("[{0}]", d.ToLower()) == driverAndElementBrowsePath[tag][0].ToLower()))
                                {
                                    return;
                                }
                                switch (tag.TagDataArea)
                                {
                                    case TagDataArea.Input:
                                        UpdateInputAddressStatus(tag.Id, StatusCodes.Bad | StatusCodes.SourceNotSupported);
                                        break;
                                    case TagDataArea.Output:
                                        UpdateOutputAddressStatus(tag.Id, StatusCodes.Bad | StatusCodes.SourceNotSupported);
                                        break;
                                }
                            });
                        }
                        // parentChildIds is emptied once dynamic binding is done.
                        parentChildIds.Clear();
                    }
                }
                // Reverse references are added under Lock, after every node exists. This lets the
                // forward references collected in externalReferences, including the HasNotifier
                // ones, be linked back from the targets.
                lock (Lock)
                {
                    // Add reverse references for external references.
                    AddReverseReferences(externalReferences);
                }
                // ServerStarted is logged only when every phase completed without an exception.
                Logger.WriteToEventLog(Properties.Resources.LoggerSource,
                    Properties.Resources.ServerStarted,
                    EventLogEntryType.Information);
            }
            catch (Exception e)
            {
                // The full exception text goes to the event log and the trace, and the server
                // state becomes Failed. The return still lets the finally block run.
                Logger.WriteToEventLog(Properties.Resources.LoggerSource,
                    e.ToString(),
                    EventLogEntryType.Error);

                Utils.Trace(e, "Error while starting UFUAServer.");
                server.UpdateServerState(ServerState.Failed);
                return;
            }
            finally
            {
                // The build-time caches are emptied under Lock on success and on failure alike.
                // The null checks cover a failure that happened before a cache was assigned.
                lock (Lock)
                {
                    if (enumStrings != null)
                        enumStrings.Clear();
                    if (alarmThresholds != null)
                        alarmThresholds.Clear();
                    if (nodeStates != null)
                        nodeStates.Clear();
                    if (pendingGuids != null)
                        pendingGuids.Clear();
                    if (warnedHistorianNames != null)
                        warnedHistorianNames.Clear();
                    if (warnedUnitNames != null)
                        warnedUnitNames.Clear();
                }
            }
        }
    }
}
