// Stand-in for the OPC UA .NET stack: the node types of the standard Server object (server
// status, capabilities with operation limits and history capabilities, diagnostics,
// redundancy, aggregate configuration).
using System;

namespace Opc.Ua
{
    public class BuildInfoVariableState : BaseDataVariableState<BuildInfo>
    {
        public BuildInfoVariableState(NodeState parent) : base(parent) { TypeDefinitionId = VariableTypeIds.BuildInfoType; }

        public BaseDataVariableState<string> ProductUri { get => GetSlot<BaseDataVariableState<string>>("ProductUri"); set => SetSlot("ProductUri", value); }
        public BaseDataVariableState<string> ManufacturerName { get => GetSlot<BaseDataVariableState<string>>("ManufacturerName"); set => SetSlot("ManufacturerName", value); }
        public BaseDataVariableState<string> ProductName { get => GetSlot<BaseDataVariableState<string>>("ProductName"); set => SetSlot("ProductName", value); }
        public BaseDataVariableState<string> SoftwareVersion { get => GetSlot<BaseDataVariableState<string>>("SoftwareVersion"); set => SetSlot("SoftwareVersion", value); }
        public BaseDataVariableState<string> BuildNumber { get => GetSlot<BaseDataVariableState<string>>("BuildNumber"); set => SetSlot("BuildNumber", value); }
        public BaseDataVariableState<DateTime> BuildDate { get => GetSlot<BaseDataVariableState<DateTime>>("BuildDate"); set => SetSlot("BuildDate", value); }
    }

    public class ServerStatusState : BaseDataVariableState<ServerStatusDataType>
    {
        public ServerStatusState(NodeState parent) : base(parent) { TypeDefinitionId = VariableTypeIds.ServerStatusType; }

        public BaseDataVariableState<DateTime> StartTime { get => GetSlot<BaseDataVariableState<DateTime>>("StartTime"); set => SetSlot("StartTime", value); }
        public BaseDataVariableState<DateTime> CurrentTime { get => GetSlot<BaseDataVariableState<DateTime>>("CurrentTime"); set => SetSlot("CurrentTime", value); }
        public BaseDataVariableState<ServerState> State { get => GetSlot<BaseDataVariableState<ServerState>>("State"); set => SetSlot("State", value); }
        public BuildInfoVariableState BuildInfo { get => GetSlot<BuildInfoVariableState>("BuildInfo"); set => SetSlot("BuildInfo", value); }
        public BaseDataVariableState<uint> SecondsTillShutdown { get => GetSlot<BaseDataVariableState<uint>>("SecondsTillShutdown"); set => SetSlot("SecondsTillShutdown", value); }
        public BaseDataVariableState<LocalizedText> ShutdownReason { get => GetSlot<BaseDataVariableState<LocalizedText>>("ShutdownReason"); set => SetSlot("ShutdownReason", value); }
    }

    public class OperationLimitsState : FolderState
    {
        public OperationLimitsState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.OperationLimitsType; }

        public PropertyState<uint> MaxNodesPerRead { get => GetSlot<PropertyState<uint>>("MaxNodesPerRead"); set => SetSlot("MaxNodesPerRead", value); }
        public PropertyState<uint> MaxNodesPerWrite { get => GetSlot<PropertyState<uint>>("MaxNodesPerWrite"); set => SetSlot("MaxNodesPerWrite", value); }
        public PropertyState<uint> MaxNodesPerMethodCall { get => GetSlot<PropertyState<uint>>("MaxNodesPerMethodCall"); set => SetSlot("MaxNodesPerMethodCall", value); }
        public PropertyState<uint> MaxNodesPerBrowse { get => GetSlot<PropertyState<uint>>("MaxNodesPerBrowse"); set => SetSlot("MaxNodesPerBrowse", value); }
        public PropertyState<uint> MaxNodesPerTranslateBrowsePathsToNodeIds { get => GetSlot<PropertyState<uint>>("MaxNodesPerTranslateBrowsePathsToNodeIds"); set => SetSlot("MaxNodesPerTranslateBrowsePathsToNodeIds", value); }
        public PropertyState<uint> MaxMonitoredItemsPerCall { get => GetSlot<PropertyState<uint>>("MaxMonitoredItemsPerCall"); set => SetSlot("MaxMonitoredItemsPerCall", value); }
    }

    public class HistoryServerCapabilitiesState : BaseObjectState
    {
        public HistoryServerCapabilitiesState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.HistoryServerCapabilitiesType; }

        public PropertyState<bool> AccessHistoryDataCapability { get => GetSlot<PropertyState<bool>>("AccessHistoryDataCapability"); set => SetSlot("AccessHistoryDataCapability", value); }
        public PropertyState<bool> AccessHistoryEventsCapability { get => GetSlot<PropertyState<bool>>("AccessHistoryEventsCapability"); set => SetSlot("AccessHistoryEventsCapability", value); }
    }

    public class ServerCapabilitiesState : BaseObjectState
    {
        public ServerCapabilitiesState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.ServerCapabilitiesType; }

        public OperationLimitsState OperationLimits { get => GetSlot<OperationLimitsState>("OperationLimits"); set => SetSlot("OperationLimits", value); }
        public HistoryServerCapabilitiesState HistoryServerCapabilities { get => GetSlot<HistoryServerCapabilitiesState>("HistoryServerCapabilities"); set => SetSlot("HistoryServerCapabilities", value); }
    }

    public class ServerDiagnosticsState : BaseObjectState
    {
        public ServerDiagnosticsState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.ServerDiagnosticsType; }

        public BaseDataVariableState<ServerDiagnosticsSummaryDataType> ServerDiagnosticsSummary { get => GetSlot<BaseDataVariableState<ServerDiagnosticsSummaryDataType>>("ServerDiagnosticsSummary"); set => SetSlot("ServerDiagnosticsSummary", value); }
        public PropertyState<bool> EnabledFlag { get => GetSlot<PropertyState<bool>>("EnabledFlag"); set => SetSlot("EnabledFlag", value); }
    }

    public class ServerRedundancyState : BaseObjectState
    {
        public ServerRedundancyState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.ServerRedundancyType; }

        public PropertyState<RedundancySupport> RedundancySupport { get => GetSlot<PropertyState<RedundancySupport>>("RedundancySupport"); set => SetSlot("RedundancySupport", value); }
        public PropertyState<string[]> ServerUriArray { get => GetSlot<PropertyState<string[]>>("ServerUriArray"); set => SetSlot("ServerUriArray", value); }
    }

    public class ServerObjectState : BaseObjectState
    {
        public ServerObjectState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.ServerType; }

        public PropertyState<string[]> ServerArray { get => GetSlot<PropertyState<string[]>>("ServerArray"); set => SetSlot("ServerArray", value); }
        public PropertyState<string[]> NamespaceArray { get => GetSlot<PropertyState<string[]>>("NamespaceArray"); set => SetSlot("NamespaceArray", value); }
        public ServerStatusState ServerStatus { get => GetSlot<ServerStatusState>("ServerStatus"); set => SetSlot("ServerStatus", value); }
        public PropertyState<byte> ServiceLevel { get => GetSlot<PropertyState<byte>>("ServiceLevel"); set => SetSlot("ServiceLevel", value); }
        public PropertyState<bool> Auditing { get => GetSlot<PropertyState<bool>>("Auditing"); set => SetSlot("Auditing", value); }
        public ServerCapabilitiesState ServerCapabilities { get => GetSlot<ServerCapabilitiesState>("ServerCapabilities"); set => SetSlot("ServerCapabilities", value); }
        public ServerDiagnosticsState ServerDiagnostics { get => GetSlot<ServerDiagnosticsState>("ServerDiagnostics"); set => SetSlot("ServerDiagnostics", value); }
        public ServerRedundancyState ServerRedundancy { get => GetSlot<ServerRedundancyState>("ServerRedundancy"); set => SetSlot("ServerRedundancy", value); }
    }

    /// <summary>The aggregate configuration of a historized variable.</summary>
    public class AggregateConfigurationState : BaseObjectState
    {
        public AggregateConfigurationState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.AggregateConfigurationType; }

        public PropertyState<bool> TreatUncertainAsBad { get => GetSlot<PropertyState<bool>>("TreatUncertainAsBad"); set => SetSlot("TreatUncertainAsBad", value); }
        public PropertyState<byte> PercentDataBad { get => GetSlot<PropertyState<byte>>("PercentDataBad"); set => SetSlot("PercentDataBad", value); }
        public PropertyState<byte> PercentDataGood { get => GetSlot<PropertyState<byte>>("PercentDataGood"); set => SetSlot("PercentDataGood", value); }
        public PropertyState<bool> UseSlopedExtrapolation { get => GetSlot<PropertyState<bool>>("UseSlopedExtrapolation"); set => SetSlot("UseSlopedExtrapolation", value); }

        protected override void OnCreateChildren(ISystemContext context)
        {
            base.OnCreateChildren(context);
            if (TreatUncertainAsBad == null) TreatUncertainAsBad = new PropertyState<bool>(this);
            if (PercentDataBad == null) PercentDataBad = new PropertyState<byte>(this);
            if (PercentDataGood == null) PercentDataGood = new PropertyState<byte>(this);
            if (UseSlopedExtrapolation == null) UseSlopedExtrapolation = new PropertyState<bool>(this);
        }
    }

    /// <summary>The historical configuration of a variable (its aggregate configuration and stepped flag).</summary>
    public class HistoricalDataConfigurationState : BaseObjectState
    {
        public HistoricalDataConfigurationState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.HistoricalDataConfigurationType; }

        public AggregateConfigurationState AggregateConfiguration { get => GetSlot<AggregateConfigurationState>("AggregateConfiguration"); set => SetSlot("AggregateConfiguration", value); }
        public PropertyState<bool> Stepped { get => GetSlot<PropertyState<bool>>("Stepped"); set => SetSlot("Stepped", value); }
        public PropertyState<double> MinTimeInterval { get => GetSlot<PropertyState<double>>("MinTimeInterval"); set => SetSlot("MinTimeInterval", value); }
        public PropertyState<double> MaxTimeInterval { get => GetSlot<PropertyState<double>>("MaxTimeInterval"); set => SetSlot("MaxTimeInterval", value); }
        public PropertyState<string> Definition { get => GetSlot<PropertyState<string>>("Definition"); set => SetSlot("Definition", value); }

        protected override void OnCreateChildren(ISystemContext context)
        {
            base.OnCreateChildren(context);
            if (AggregateConfiguration == null) AggregateConfiguration = new AggregateConfigurationState(this);
            if (Stepped == null) Stepped = new PropertyState<bool>(this);
        }
    }
}
