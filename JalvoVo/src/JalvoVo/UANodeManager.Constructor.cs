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
        /// <summary>
        /// The node manager of the server's own namespace: it builds the address space from the
        /// project database (CreateAddressSpace) and serves its tags, drivers, alarms and history.
        /// It follows the server's state and session changes to log them as system events.
        /// </summary>
        public UANodeManager(UAServer uaServer, IServerInternal server, ApplicationConfiguration configuration)
            : base(server, configuration, Namespaces.ServerModel)
        {
            this.server = uaServer;
            serverConfiguration = new UAServerConfiguration();
            AliasRoot = UFUAServerInfo.UFUAServerInfo.GetDefaultAliasRootName();

            syncLock = new object();
            loggerLock = new object();
            prototypesInBuild = new List<string>();
            objectTypeStates = new Dictionary<string, BaseObjectTypeState>();
            enumStrings = new List<UFUAEnumString>();
            alarmThresholds = new List<DorsaNexThreshold>();
            nodeStates = new List<NodeState>();
            mapNodeIdToNodeState = new Dictionary<NodeId, NodeState>();
            mapNameToNodeState = new Dictionary<string, BaseInstanceState>();
            mapNodeStateToAccessSettings = new Dictionary<NodeState, AccessSettings>();
            alarmStatusById = new Dictionary<NodeId, AlarmStatus>();
            alarmStatuses = new Dictionary<NodeId, List<AlarmStatus>>();
            sourceNodeByNode = new Dictionary<NodeId, NodeId>();
            sourceStateByAlarm = new Dictionary<AlarmStatus, SourceState>();
            expressionConverterByAlarm = new Dictionary<AlarmStatus, ExpressionValueConverter>();
            alarmsByEnableTag = new Dictionary<NodeId, List<AlarmStatus>>();
            alarmsByActivationTag = new Dictionary<NodeId, List<AlarmStatus>>();
            alarmsByHighHighLimitTag = new Dictionary<NodeId, List<AlarmStatus>>();
            alarmsByHighLimitTag = new Dictionary<NodeId, List<AlarmStatus>>();
            alarmsByLowLimitTag = new Dictionary<NodeId, List<AlarmStatus>>();
            alarmsByLowLowLimitTag = new Dictionary<NodeId, List<AlarmStatus>>();
            aliasIndexesByAlarm = new Dictionary<AlarmStatus, Dictionary<NodeId, int>>();
            mapNodeIdToInputArgs = new Dictionary<NodeId, Argument[]>();
            mapNodeIdToOutputArgs = new Dictionary<NodeId, Argument[]>();
            historianEntities = new Dictionary<NodeId, UFUAHistorianLogEntity>();
            auditEntries = new Dictionary<NodeId, UFUAHistorianLogEntity>();
            enabledTagNodes = new Dictionary<NodeId, List<string>>();
            alarmChildNodes = new Dictionary<NodeId, List<NodeId>>();
            alarmNodesById = new Dictionary<NodeId, DriverModel.AlarmNodeIds>();
            tagLogEntities = new Dictionary<NodeId, UFUATagLogEntity>();
            dataLoggerSettingsByNode = new Dictionary<NodeId, List<DataLoggerSettings>>();
            loggerEntryByName = new Dictionary<string, DataLoggerEntity>();
            aggregateConfigStates = new Dictionary<string, AggregateConfigurationState>();
            dynamicSettingsByNodeId = new Dictionary<NodeId, string>();
            componentsByNode = new Dictionary<NodeId, List<NodeId>>();
            alarmSources = new Dictionary<NodeId, SourceState>();
            metricsByNode = new Dictionary<NodeId, Measurements.Reading>();
            memberOrderByType = new Dictionary<NodeId, Dictionary<string, int>>();
            nodeIdByName = new Dictionary<string, NodeId>();
            nameByNode = new Dictionary<NodeId, string>();
            driversByNodeState = new Dictionary<NodeState, List<ICommunicationDriver>>();
            parentChildIds = new Dictionary<NodeId, List<NodeId>>();
            activeErrors = new List<string>();
            deferredActions = new List<Action>();
            pendingNodeStates = new List<NodeState>();
            pendingIds = new List<NodeId>();

            uaServer.ServerStateChangeEvent += OnServerStateChanged;
            uaServer.SessionChangedEvent += OnSessionStateChanged;
        }
    }
}
