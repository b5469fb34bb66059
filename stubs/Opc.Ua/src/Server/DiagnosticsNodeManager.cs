// Stand-in for the OPC UA .NET stack (server side): the core node manager of namespace 0. It
// holds the standard folders (Root, Objects, Types, Views) and the Server object with its
// status (read live from the server's status object), service level, namespace and server
// arrays, capabilities and operation limits, history capabilities, diagnostics and redundancy.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Opc.Ua.Server
{
    public class DiagnosticsNodeManager : CustomNodeManager2
    {
        /// <summary>The operation limits the stand-in's server announces.</summary>
        public const uint MaxNodesPerOperation = 1000;

        public DiagnosticsNodeManager(IServerInternal server, ApplicationConfiguration configuration)
            : base(server, configuration, Namespaces.OpcUa)
        {
        }

        private static T Variable<T>(T variable, uint id, string name, NodeId dataType = null, int valueRank = ValueRanks.Scalar) where T : BaseVariableState
        {
            variable.NodeId = new NodeId(id);
            variable.BrowseName = new QualifiedName(name);
            variable.DisplayName = new LocalizedText(name);
            variable.SymbolicName = name;
            if (dataType != null)
                variable.DataType = dataType;
            variable.ValueRank = valueRank;
            variable.AccessLevel = AccessLevels.CurrentRead;
            variable.UserAccessLevel = AccessLevels.CurrentRead;
            return variable;
        }

        private static T Object<T>(T node, uint id, string name) where T : NodeState
        {
            node.NodeId = new NodeId(id);
            node.BrowseName = new QualifiedName(name);
            node.DisplayName = new LocalizedText(name);
            node.SymbolicName = name;
            return node;
        }

        /// <summary>The server's own variables are sampled, so a value set without ClearChangeMasks (ServiceLevel...) still reaches the clients.</summary>
        protected internal override bool IsSampled(NodeState node) => node is BaseVariableState;

        public override void CreateAddressSpace(IDictionary<NodeId, IList<IReference>> externalReferences)
        {
            lock (Lock)
            {
                var root = Object(new FolderState(null), 84, "Root");
                var objects = Object(new FolderState(null), 85, "Objects");
                var types = Object(new FolderState(null), 86, "Types");
                var views = Object(new FolderState(null), 87, "Views");
                foreach (FolderState folder in new[] { objects, types, views })
                {
                    folder.AddReference(ReferenceTypeIds.Organizes, true, root.NodeId);
                    root.AddReference(ReferenceTypeIds.Organizes, false, folder.NodeId);
                }

                ServerObjectState server = Object(new ServerObjectState(null), 2253, "Server");
                server.EventNotifier = EventNotifiers.SubscribeToEvents;
                server.AddReference(ReferenceTypeIds.Organizes, true, objects.NodeId);
                objects.AddReference(ReferenceTypeIds.Organizes, false, server.NodeId);

                server.ServerArray = Variable(new PropertyState<string[]>(server), 2254, "ServerArray", DataTypeIds.String, ValueRanks.OneDimension);
                server.ServerArray.OnSimpleReadValue = (ISystemContext c, NodeState n, ref object v) => { v = ReadTable(Server.ServerUris); return ServiceResult.Good; };
                server.NamespaceArray = Variable(new PropertyState<string[]>(server), 2255, "NamespaceArray", DataTypeIds.String, ValueRanks.OneDimension);
                server.NamespaceArray.OnSimpleReadValue = (ISystemContext c, NodeState n, ref object v) => { v = ReadTable(Server.NamespaceUris); return ServiceResult.Good; };

                ServerStatusState status = Variable(new ServerStatusState(server), 2256, "ServerStatus", DataTypeIds.ServerStatusDataType);
                server.ServerStatus = status;
                status.OnSimpleReadValue = (ISystemContext c, NodeState n, ref object v) => { v = CurrentStatus(); return ServiceResult.Good; };
                status.StartTime = Variable(new BaseDataVariableState<DateTime>(status), 2257, "StartTime", DataTypeIds.UtcTime);
                status.StartTime.OnSimpleReadValue = (ISystemContext c, NodeState n, ref object v) => { v = Server.Status.Value.StartTime; return ServiceResult.Good; };
                status.CurrentTime = Variable(new BaseDataVariableState<DateTime>(status), 2258, "CurrentTime", DataTypeIds.UtcTime);
                status.CurrentTime.OnSimpleReadValue = (ISystemContext c, NodeState n, ref object v) => { v = DateTime.UtcNow; return ServiceResult.Good; };
                status.State = Variable(new BaseDataVariableState<ServerState>(status), 2259, "State", DataTypeIds.ServerState);
                status.State.Value = Server.CurrentState;
                status.SecondsTillShutdown = Variable(new BaseDataVariableState<uint>(status), 2992, "SecondsTillShutdown", DataTypeIds.UInt32);
                status.SecondsTillShutdown.OnSimpleReadValue = (ISystemContext c, NodeState n, ref object v) => { v = Server.Status.Value.SecondsTillShutdown; return ServiceResult.Good; };
                status.ShutdownReason = Variable(new BaseDataVariableState<LocalizedText>(status), 2993, "ShutdownReason", DataTypeIds.LocalizedText);
                status.ShutdownReason.OnSimpleReadValue = (ISystemContext c, NodeState n, ref object v) => { v = Server.Status.Value.ShutdownReason; return ServiceResult.Good; };
                BuildInfoVariableState buildInfo = Variable(new BuildInfoVariableState(status), 2260, "BuildInfo", DataTypeIds.BuildInfo);
                status.BuildInfo = buildInfo;
                BuildInfo info = Server.Status.Value.BuildInfo;
                buildInfo.Value = info;
                buildInfo.ProductName = Variable(new BaseDataVariableState<string>(buildInfo), 2261, "ProductName", DataTypeIds.String);
                buildInfo.ProductName.Value = info.ProductName;
                buildInfo.ProductUri = Variable(new BaseDataVariableState<string>(buildInfo), 2262, "ProductUri", DataTypeIds.String);
                buildInfo.ProductUri.Value = info.ProductUri;
                buildInfo.ManufacturerName = Variable(new BaseDataVariableState<string>(buildInfo), 2263, "ManufacturerName", DataTypeIds.String);
                buildInfo.ManufacturerName.Value = info.ManufacturerName;
                buildInfo.SoftwareVersion = Variable(new BaseDataVariableState<string>(buildInfo), 2264, "SoftwareVersion", DataTypeIds.String);
                buildInfo.SoftwareVersion.Value = info.SoftwareVersion;
                buildInfo.BuildNumber = Variable(new BaseDataVariableState<string>(buildInfo), 2265, "BuildNumber", DataTypeIds.String);
                buildInfo.BuildNumber.Value = info.BuildNumber;
                buildInfo.BuildDate = Variable(new BaseDataVariableState<DateTime>(buildInfo), 2266, "BuildDate", DataTypeIds.UtcTime);
                buildInfo.BuildDate.Value = info.BuildDate;
                ((ServerInternalData)Server).Status.Variable = status;

                server.ServiceLevel = Variable(new PropertyState<byte>(server), 2267, "ServiceLevel", DataTypeIds.Byte);
                server.ServiceLevel.Value = 255;
                server.Auditing = Variable(new PropertyState<bool>(server), 2994, "Auditing", DataTypeIds.Boolean);

                ServerCapabilitiesState capabilities = Object(new ServerCapabilitiesState(server), 2268, "ServerCapabilities");
                server.ServerCapabilities = capabilities;
                OperationLimitsState limits = Object(new OperationLimitsState(capabilities), 11704, "OperationLimits");
                capabilities.OperationLimits = limits;
                limits.MaxNodesPerRead = Limit(limits, 11705, "MaxNodesPerRead");
                limits.MaxNodesPerWrite = Limit(limits, 11707, "MaxNodesPerWrite");
                limits.MaxNodesPerMethodCall = Limit(limits, 11709, "MaxNodesPerMethodCall");
                limits.MaxNodesPerBrowse = Limit(limits, 11710, "MaxNodesPerBrowse");
                limits.MaxNodesPerTranslateBrowsePathsToNodeIds = Limit(limits, 11712, "MaxNodesPerTranslateBrowsePathsToNodeIds");
                limits.MaxMonitoredItemsPerCall = Limit(limits, 11714, "MaxMonitoredItemsPerCall");
                HistoryServerCapabilitiesState history = Object(new HistoryServerCapabilitiesState(capabilities), 11192, "HistoryServerCapabilities");
                capabilities.HistoryServerCapabilities = history;
                history.AccessHistoryDataCapability = Variable(new PropertyState<bool>(history), 11193, "AccessHistoryDataCapability", DataTypeIds.Boolean);
                history.AccessHistoryDataCapability.Value = true;
                history.AccessHistoryEventsCapability = Variable(new PropertyState<bool>(history), 11242, "AccessHistoryEventsCapability", DataTypeIds.Boolean);
                history.AccessHistoryEventsCapability.Value = true;

                ServerDiagnosticsState diagnostics = Object(new ServerDiagnosticsState(server), 2274, "ServerDiagnostics");
                server.ServerDiagnostics = diagnostics;
                diagnostics.ServerDiagnosticsSummary = Variable(new BaseDataVariableState<ServerDiagnosticsSummaryDataType>(diagnostics), 2275, "ServerDiagnosticsSummary", null);
                diagnostics.ServerDiagnosticsSummary.OnSimpleReadValue = (ISystemContext c, NodeState n, ref object v) =>
                {
                    v = Server.ServerDiagnostics;
                    return ServiceResult.Good;
                };
                diagnostics.EnabledFlag = Variable(new PropertyState<bool>(diagnostics), 2294, "EnabledFlag", DataTypeIds.Boolean);
                diagnostics.EnabledFlag.Value = true;

                ServerRedundancyState redundancy = Object(new ServerRedundancyState(server), 2296, "ServerRedundancy");
                server.ServerRedundancy = redundancy;
                redundancy.RedundancySupport = Variable(new PropertyState<RedundancySupport>(redundancy), 3709, "RedundancySupport", DataTypeIds.RedundancySupport);
                redundancy.RedundancySupport.Value = RedundancySupport.None;
                redundancy.ServerUriArray = Variable(new PropertyState<string[]>(redundancy), 11492, "ServerUriArray", DataTypeIds.String, ValueRanks.OneDimension);
                redundancy.ServerUriArray.Value = new string[0];

                foreach (NodeState node in new NodeState[] { root, objects, types, views, server })
                    AddPredefinedNode(SystemContext, node);
            }
        }

        private static PropertyState<uint> Limit(NodeState parent, uint id, string name)
        {
            PropertyState<uint> limit = Variable(new PropertyState<uint>(parent), id, name, DataTypeIds.UInt32);
            limit.Value = MaxNodesPerOperation;
            return limit;
        }

        /// <summary>The strings of a table (the server or namespace URIs) by index.</summary>
        private static string[] ReadTable(StringTable table)
        {
            var uris = new string[table.Count];
            for (uint i = 0; i < uris.Length; i++)
                uris[i] = table.GetString(i);
            return uris;
        }

        private ServerStatusDataType CurrentStatus()
        {
            ServerStatusDataType status = Server.Status.Value;
            lock (Server.Status.Lock)
            {
                return new ServerStatusDataType
                {
                    StartTime = status.StartTime,
                    CurrentTime = DateTime.UtcNow,
                    State = status.State,
                    BuildInfo = status.BuildInfo,
                    SecondsTillShutdown = status.SecondsTillShutdown,
                    ShutdownReason = status.ShutdownReason
                };
            }
        }
    }
}
