// Stand-in for the OPC UA .NET stack: the node ids, numeric ids, browse names and attribute,
// access-level and event-notifier constants of namespace 0 that this tree names (values as the
// OPC UA specification numbers them).
namespace Opc.Ua
{
    public static class Namespaces
    {
        public const string OpcUa = "http://opcfoundation.org/UA/";
        public const string OpcUaXsd = "http://opcfoundation.org/UA/2008/02/Types.xsd";
        public const string OpcUaConfig = "http://opcfoundation.org/UA/SDK/Configuration.xsd";
    }

    public static class Attributes
    {
        public const uint NodeId = 1;
        public const uint NodeClass = 2;
        public const uint BrowseName = 3;
        public const uint DisplayName = 4;
        public const uint Description = 5;
        public const uint WriteMask = 6;
        public const uint UserWriteMask = 7;
        public const uint IsAbstract = 8;
        public const uint Symmetric = 9;
        public const uint InverseName = 10;
        public const uint ContainsNoLoops = 11;
        public const uint EventNotifier = 12;
        public const uint DataType = 14;
        public const uint ValueRank = 15;
        public const uint ArrayDimensions = 16;
        public const uint AccessLevel = 17;
        public const uint UserAccessLevel = 18;
        public const uint MinimumSamplingInterval = 19;
        public const uint Historizing = 20;
        public const uint Executable = 21;
        public const uint UserExecutable = 22;
        public const uint Value = 13;
    }

    public static class AccessLevels
    {
        public const byte None = 0;
        public const byte CurrentRead = 1;
        public const byte CurrentWrite = 2;
        public const byte CurrentReadOrWrite = 3;
        public const byte HistoryRead = 4;
        public const byte HistoryWrite = 8;
        public const byte HistoryReadOrWrite = 12;
    }

    public static class MinimumSamplingIntervals
    {
        public const double Indeterminate = -1;
        public const double Continuous = 0;
    }

    public static class EventNotifiers
    {
        public const byte None = 0;
        public const byte SubscribeToEvents = 1;
        public const byte HistoryRead = 4;
        public const byte HistoryWrite = 8;
    }

    public static class BrowseNames
    {
        public const string BranchId = "BranchId";
        public const string ClientUserId = "ClientUserId";
        public const string Comment = "Comment";
        public const string ConditionName = "ConditionName";
        public const string EventId = "EventId";
        public const string EventType = "EventType";
        public const string Id = "Id";
        public const string LocalTime = "LocalTime";
        public const string Message = "Message";
        public const string ReceiveTime = "ReceiveTime";
        public const string Retain = "Retain";
        public const string Severity = "Severity";
        public const string Time = "Time";
        public const string AckedState = "AckedState";
        public const string ActiveState = "ActiveState";
        public const string AggregateConfiguration = "AggregateConfiguration";
        public const string ConfirmedState = "ConfirmedState";
        public const string EnabledState = "EnabledState";
        public const string InputArguments = "InputArguments";
        public const string OutputArguments = "OutputArguments";
        public const string Quality = "Quality";
        public const string SourceName = "SourceName";
        public const string SourceNode = "SourceNode";
        public const string SuppressedState = "SuppressedState";
    }

    /// <summary>Numeric ids of the data types.</summary>
    public static class DataTypes
    {
        public const uint Boolean = 1;
        public const uint SByte = 2;
        public const uint Byte = 3;
        public const uint Int16 = 4;
        public const uint UInt16 = 5;
        public const uint Int32 = 6;
        public const uint UInt32 = 7;
        public const uint Int64 = 8;
        public const uint UInt64 = 9;
        public const uint Float = 10;
        public const uint Double = 11;
        public const uint String = 12;
        public const uint UtcTime = 294;
    }

    /// <summary>Numeric ids of the standard objects.</summary>
    public static class Objects
    {
        public const uint ObjectsFolder = 85;
    }

    /// <summary>Numeric ids of the reference types.</summary>
    public static class ReferenceTypes
    {
        public const uint HasNotifier = 48;
    }

    /// <summary>Node ids of the data types.</summary>
    public static class DataTypeIds
    {
        public static readonly NodeId Number = new NodeId(26u);
        public static readonly NodeId Integer = new NodeId(27u);
        public static readonly NodeId UInteger = new NodeId(28u);
        public static readonly NodeId Enumeration = new NodeId(29u);
        public static readonly NodeId DateTime = new NodeId(13u);
        public static readonly NodeId Guid = new NodeId(14u);
        public static readonly NodeId ByteString = new NodeId(15u);
        public static readonly NodeId XmlElement = new NodeId(16u);
        public static readonly NodeId ExpandedNodeId = new NodeId(18u);
        public static readonly NodeId StatusCode = new NodeId(19u);
        public static readonly NodeId QualifiedName = new NodeId(20u);
        public static readonly NodeId Structure = new NodeId(22u);
        public static readonly NodeId DataValue = new NodeId(23u);
        public static readonly NodeId Duration = new NodeId(290u);
        public static readonly NodeId UtcTime = new NodeId(294u);
        public static readonly NodeId LocaleId = new NodeId(295u);
        public static readonly NodeId ServerState = new NodeId(852u);
        public static readonly NodeId RedundancySupport = new NodeId(851u);
        public static readonly NodeId ServerStatusDataType = new NodeId(862u);
        public static readonly NodeId BuildInfo = new NodeId(338u);
        public static readonly NodeId TimeZoneDataType = new NodeId(8912u);
        public static readonly NodeId BaseDataType = new NodeId(24u);
        public static readonly NodeId Boolean = new NodeId(1u);
        public static readonly NodeId SByte = new NodeId(2u);
        public static readonly NodeId Byte = new NodeId(3u);
        public static readonly NodeId Int16 = new NodeId(4u);
        public static readonly NodeId UInt16 = new NodeId(5u);
        public static readonly NodeId Int32 = new NodeId(6u);
        public static readonly NodeId UInt32 = new NodeId(7u);
        public static readonly NodeId Int64 = new NodeId(8u);
        public static readonly NodeId UInt64 = new NodeId(9u);
        public static readonly NodeId Float = new NodeId(10u);
        public static readonly NodeId Double = new NodeId(11u);
        public static readonly NodeId String = new NodeId(12u);
        public static readonly NodeId NodeId = new NodeId(17u);
        public static readonly NodeId LocalizedText = new NodeId(21u);
        public static readonly NodeId Argument = new NodeId(296u);
        public static readonly NodeId Range = new NodeId(884u);
        public static readonly NodeId EUInformation = new NodeId(887u);
    }

    /// <summary>Node ids of the standard objects.</summary>
    public static class ObjectIds
    {
        public static readonly NodeId AggregateFunction_Interpolative = new NodeId(2341u);
        public static readonly NodeId AggregateFunction_Average = new NodeId(2342u);
        public static readonly NodeId AggregateFunction_TimeAverage = new NodeId(2343u);
        public static readonly NodeId AggregateFunction_Total = new NodeId(2344u);
        public static readonly NodeId AggregateFunction_Minimum = new NodeId(2346u);
        public static readonly NodeId AggregateFunction_Maximum = new NodeId(2347u);
        public static readonly NodeId AggregateFunction_Count = new NodeId(2352u);
        public static readonly NodeId AggregateFunction_Start = new NodeId(2357u);
        public static readonly NodeId AggregateFunction_End = new NodeId(2358u);
        public static readonly NodeId RootFolder = new NodeId(84u);
        public static readonly NodeId TypesFolder = new NodeId(86u);
        public static readonly NodeId Server_ServerCapabilities = new NodeId(2268u);
        public static readonly NodeId Server_ServerCapabilities_OperationLimits = new NodeId(11704u);
        public static readonly NodeId Server_ServerDiagnostics = new NodeId(2274u);
        public static readonly NodeId Server_ServerRedundancy = new NodeId(2296u);
        public static readonly NodeId ObjectsFolder = new NodeId(85u);
        public static readonly NodeId ViewsFolder = new NodeId(87u);
        public static readonly NodeId Server = new NodeId(2253u);
        public static readonly NodeId HistoryServerCapabilities = new NodeId(11192u);
    }

    /// <summary>Node ids of the standard variables of the Server object.</summary>
    public static class VariableIds
    {
        public static readonly NodeId Server_ServerArray = new NodeId(2254u);
        public static readonly NodeId Server_NamespaceArray = new NodeId(2255u);
        public static readonly NodeId Server_ServerStatus = new NodeId(2256u);
        public static readonly NodeId Server_ServerStatus_StartTime = new NodeId(2257u);
        public static readonly NodeId Server_ServerStatus_CurrentTime = new NodeId(2258u);
        public static readonly NodeId Server_ServerStatus_BuildInfo = new NodeId(2260u);
        public static readonly NodeId Server_ServerStatus_BuildInfo_ProductName = new NodeId(2261u);
        public static readonly NodeId Server_ServerStatus_BuildInfo_ProductUri = new NodeId(2262u);
        public static readonly NodeId Server_ServerStatus_BuildInfo_ManufacturerName = new NodeId(2263u);
        public static readonly NodeId Server_ServerStatus_BuildInfo_SoftwareVersion = new NodeId(2264u);
        public static readonly NodeId Server_ServerStatus_BuildInfo_BuildNumber = new NodeId(2265u);
        public static readonly NodeId Server_ServerStatus_BuildInfo_BuildDate = new NodeId(2266u);
        public static readonly NodeId Server_ServerStatus_ShutdownReason = new NodeId(2993u);
        public static readonly NodeId Server_Auditing = new NodeId(2994u);
        public static readonly NodeId Server_ServerDiagnostics_EnabledFlag = new NodeId(2294u);
        public static readonly NodeId Server_ServerStatus_State = new NodeId(2259u);
        public static readonly NodeId Server_ServiceLevel = new NodeId(2267u);
        public static readonly NodeId Server_ServerStatus_SecondsTillShutdown = new NodeId(2992u);
        public static readonly NodeId Server_ServerRedundancy_RedundancySupport = new NodeId(3709u);
        public static readonly NodeId Server_ServerRedundancy_ServerUriArray = new NodeId(11492u);
        public static readonly NodeId Server_ServerCapabilities_OperationLimits_MaxNodesPerBrowse = new NodeId(11710u);
        public static readonly NodeId Server_ServerCapabilities_OperationLimits_MaxNodesPerTranslateBrowsePathsToNodeIds = new NodeId(11712u);
        public static readonly NodeId Server_ServerCapabilities_OperationLimits_MaxMonitoredItemsPerCall = new NodeId(11714u);
    }

    /// <summary>Node ids of the reference types.</summary>
    public static class ReferenceTypeIds
    {
        public static readonly NodeId References = new NodeId(31u);
        public static readonly NodeId NonHierarchicalReferences = new NodeId(32u);
        public static readonly NodeId HierarchicalReferences = new NodeId(33u);
        public static readonly NodeId HasChild = new NodeId(34u);
        public static readonly NodeId HasModellingRule = new NodeId(37u);
        public static readonly NodeId HasTypeDefinition = new NodeId(40u);
        public static readonly NodeId GeneratesEvent = new NodeId(41u);
        public static readonly NodeId Aggregates = new NodeId(44u);
        public static readonly NodeId HasSubtype = new NodeId(45u);
        public static readonly NodeId HasOrderedComponent = new NodeId(49u);
        public static readonly NodeId Organizes = new NodeId(35u);
        public static readonly NodeId HasEventSource = new NodeId(36u);
        public static readonly NodeId HasProperty = new NodeId(46u);
        public static readonly NodeId HasComponent = new NodeId(47u);
        public static readonly NodeId HasNotifier = new NodeId(48u);
        public static readonly NodeId HasHistoricalConfiguration = new NodeId(56u);
        public static readonly NodeId HasCondition = new NodeId(9006u);
    }

    /// <summary>Node ids of the variable types.</summary>
    public static class VariableTypeIds
    {
        public static readonly NodeId BaseVariableType = new NodeId(62u);
        public static readonly NodeId BaseDataVariableType = new NodeId(63u);
        public static readonly NodeId DataItemType = new NodeId(2365u);
        public static readonly NodeId AnalogItemType = new NodeId(2368u);
        public static readonly NodeId DiscreteItemType = new NodeId(2372u);
        public static readonly NodeId TwoStateDiscreteType = new NodeId(2373u);
        public static readonly NodeId MultiStateDiscreteType = new NodeId(2376u);
        public static readonly NodeId StateVariableType = new NodeId(2755u);
        public static readonly NodeId FiniteStateVariableType = new NodeId(2760u);
        public static readonly NodeId TransitionVariableType = new NodeId(2762u);
        public static readonly NodeId FiniteTransitionVariableType = new NodeId(2767u);
        public static readonly NodeId TwoStateVariableType = new NodeId(8995u);
        public static readonly NodeId ConditionVariableType = new NodeId(9002u);
        public static readonly NodeId ServerStatusType = new NodeId(2138u);
        public static readonly NodeId BuildInfoType = new NodeId(3051u);
        public static readonly NodeId PropertyType = new NodeId(68u);
    }

    /// <summary>Node ids of the object types.</summary>
    public static class ObjectTypeIds
    {
        public static readonly NodeId AcknowledgeableConditionType = new NodeId(2881u);
        public static readonly NodeId AddressSpaceFileType = new NodeId(11595u);
        public static readonly NodeId AggregateConfigurationType = new NodeId(11187u);
        public static readonly NodeId AggregateFunctionType = new NodeId(2340u);
        public static readonly NodeId AlarmConditionType = new NodeId(2915u);
        public static readonly NodeId AuditActivateSessionEventType = new NodeId(2075u);
        public static readonly NodeId AuditAddNodesEventType = new NodeId(2091u);
        public static readonly NodeId AuditAddReferencesEventType = new NodeId(2095u);
        public static readonly NodeId AuditCancelEventType = new NodeId(2078u);
        public static readonly NodeId AuditCertificateDataMismatchEventType = new NodeId(2082u);
        public static readonly NodeId AuditCertificateEventType = new NodeId(2080u);
        public static readonly NodeId AuditCertificateExpiredEventType = new NodeId(2085u);
        public static readonly NodeId AuditCertificateInvalidEventType = new NodeId(2086u);
        public static readonly NodeId AuditCertificateMismatchEventType = new NodeId(2089u);
        public static readonly NodeId AuditCertificateRevokedEventType = new NodeId(2088u);
        public static readonly NodeId AuditCertificateUntrustedEventType = new NodeId(2087u);
        public static readonly NodeId AuditChannelEventType = new NodeId(2059u);
        public static readonly NodeId AuditConditionAcknowledgeEventType = new NodeId(8944u);
        public static readonly NodeId AuditConditionCommentEventType = new NodeId(2829u);
        public static readonly NodeId AuditConditionConfirmEventType = new NodeId(8961u);
        public static readonly NodeId AuditConditionEnableEventType = new NodeId(2803u);
        public static readonly NodeId AuditConditionEventType = new NodeId(2790u);
        public static readonly NodeId AuditConditionRespondEventType = new NodeId(8927u);
        public static readonly NodeId AuditConditionShelvingEventType = new NodeId(11093u);
        public static readonly NodeId AuditCreateSessionEventType = new NodeId(2071u);
        public static readonly NodeId AuditDeleteNodesEventType = new NodeId(2093u);
        public static readonly NodeId AuditDeleteReferencesEventType = new NodeId(2097u);
        public static readonly NodeId AuditEventType = new NodeId(2052u);
        public static readonly NodeId AuditHistoryAtTimeDeleteEventType = new NodeId(3019u);
        public static readonly NodeId AuditHistoryDeleteEventType = new NodeId(3012u);
        public static readonly NodeId AuditHistoryEventDeleteEventType = new NodeId(3022u);
        public static readonly NodeId AuditHistoryEventUpdateEventType = new NodeId(2999u);
        public static readonly NodeId AuditHistoryRawModifyDeleteEventType = new NodeId(3014u);
        public static readonly NodeId AuditHistoryUpdateEventType = new NodeId(2104u);
        public static readonly NodeId AuditHistoryValueUpdateEventType = new NodeId(3006u);
        public static readonly NodeId AuditNodeManagementEventType = new NodeId(2090u);
        public static readonly NodeId AuditOpenSecureChannelEventType = new NodeId(2060u);
        public static readonly NodeId AuditProgramTransitionEventType = new NodeId(11856u);
        public static readonly NodeId AuditSecurityEventType = new NodeId(2058u);
        public static readonly NodeId AuditSessionEventType = new NodeId(2069u);
        public static readonly NodeId AuditUpdateEventType = new NodeId(2099u);
        public static readonly NodeId AuditUpdateMethodEventType = new NodeId(2127u);
        public static readonly NodeId AuditUpdateStateEventType = new NodeId(2315u);
        public static readonly NodeId AuditUrlMismatchEventType = new NodeId(2748u);
        public static readonly NodeId AuditWriteUpdateEventType = new NodeId(2100u);
        public static readonly NodeId BaseConditionClassType = new NodeId(11163u);
        public static readonly NodeId BaseEventType = new NodeId(2041u);
        public static readonly NodeId BaseModelChangeEventType = new NodeId(2132u);
        public static readonly NodeId BaseObjectType = new NodeId(58u);
        public static readonly NodeId ConditionType = new NodeId(2782u);
        public static readonly NodeId DataTypeEncodingType = new NodeId(76u);
        public static readonly NodeId DataTypeSystemType = new NodeId(75u);
        public static readonly NodeId DeviceFailureEventType = new NodeId(2131u);
        public static readonly NodeId DialogConditionType = new NodeId(2830u);
        public static readonly NodeId DiscreteAlarmType = new NodeId(10523u);
        public static readonly NodeId EventQueueOverflowEventType = new NodeId(3035u);
        public static readonly NodeId ExclusiveDeviationAlarmType = new NodeId(9764u);
        public static readonly NodeId ExclusiveLevelAlarmType = new NodeId(9482u);
        public static readonly NodeId ExclusiveLimitAlarmType = new NodeId(9341u);
        public static readonly NodeId ExclusiveLimitStateMachineType = new NodeId(9318u);
        public static readonly NodeId ExclusiveRateOfChangeAlarmType = new NodeId(9623u);
        public static readonly NodeId FileType = new NodeId(11575u);
        public static readonly NodeId FiniteStateMachineType = new NodeId(2771u);
        public static readonly NodeId FolderType = new NodeId(61u);
        public static readonly NodeId GeneralModelChangeEventType = new NodeId(2133u);
        public static readonly NodeId HistoricalDataConfigurationType = new NodeId(2318u);
        public static readonly NodeId HistoryServerCapabilitiesType = new NodeId(2330u);
        public static readonly NodeId InitialStateType = new NodeId(2309u);
        public static readonly NodeId LimitAlarmType = new NodeId(2955u);
        public static readonly NodeId MaintenanceConditionClassType = new NodeId(11165u);
        public static readonly NodeId ModellingRuleType = new NodeId(77u);
        public static readonly NodeId NamespaceMetadataType = new NodeId(11616u);
        public static readonly NodeId NamespacesType = new NodeId(11645u);
        public static readonly NodeId NonExclusiveDeviationAlarmType = new NodeId(10368u);
        public static readonly NodeId NonExclusiveLevelAlarmType = new NodeId(10060u);
        public static readonly NodeId NonExclusiveLimitAlarmType = new NodeId(9906u);
        public static readonly NodeId NonExclusiveRateOfChangeAlarmType = new NodeId(10214u);
        public static readonly NodeId NonTransparentNetworkRedundancyType = new NodeId(11945u);
        public static readonly NodeId NonTransparentRedundancyType = new NodeId(2039u);
        public static readonly NodeId OffNormalAlarmType = new NodeId(10637u);
        public static readonly NodeId OperationLimitsType = new NodeId(11564u);
        public static readonly NodeId ProcessConditionClassType = new NodeId(11164u);
        public static readonly NodeId ProgramStateMachineType = new NodeId(2391u);
        public static readonly NodeId ProgramTransitionAuditEventType = new NodeId(3806u);
        public static readonly NodeId ProgramTransitionEventType = new NodeId(2378u);
        public static readonly NodeId ProgressEventType = new NodeId(11436u);
        public static readonly NodeId RefreshEndEventType = new NodeId(2788u);
        public static readonly NodeId RefreshRequiredEventType = new NodeId(2789u);
        public static readonly NodeId RefreshStartEventType = new NodeId(2787u);
        public static readonly NodeId SemanticChangeEventType = new NodeId(2738u);
        public static readonly NodeId ServerCapabilitiesType = new NodeId(2013u);
        public static readonly NodeId ServerDiagnosticsType = new NodeId(2020u);
        public static readonly NodeId ServerRedundancyType = new NodeId(2034u);
        public static readonly NodeId ServerType = new NodeId(2004u);
        public static readonly NodeId SessionDiagnosticsObjectType = new NodeId(2029u);
        public static readonly NodeId SessionsDiagnosticsSummaryType = new NodeId(2026u);
        public static readonly NodeId ShelvedStateMachineType = new NodeId(2929u);
        public static readonly NodeId StateMachineType = new NodeId(2299u);
        public static readonly NodeId StateType = new NodeId(2307u);
        public static readonly NodeId SystemConditionClassType = new NodeId(11166u);
        public static readonly NodeId SystemEventType = new NodeId(2130u);
        public static readonly NodeId SystemOffNormalAlarmType = new NodeId(11753u);
        public static readonly NodeId SystemStatusChangeEventType = new NodeId(11446u);
        public static readonly NodeId TransitionEventType = new NodeId(2311u);
        public static readonly NodeId TransitionType = new NodeId(2310u);
        public static readonly NodeId TransparentRedundancyType = new NodeId(2036u);
        public static readonly NodeId TripAlarmType = new NodeId(10751u);
        public static readonly NodeId VendorServerInfoType = new NodeId(2033u);
    }

    /// <summary>Node ids of the standard methods (conditions and their refresh).</summary>
    public static class MethodIds
    {
        public static readonly NodeId ConditionType_ConditionRefresh = new NodeId(3875u);
        public static readonly NodeId ConditionType_Enable = new NodeId(9027u);
        public static readonly NodeId ConditionType_Disable = new NodeId(9028u);
        public static readonly NodeId ConditionType_AddComment = new NodeId(9029u);
        public static readonly NodeId DialogConditionType_Respond = new NodeId(9069u);
        public static readonly NodeId AcknowledgeableConditionType_Acknowledge = new NodeId(9111u);
        public static readonly NodeId AcknowledgeableConditionType_Confirm = new NodeId(9113u);
        public static readonly NodeId AlarmConditionType_ShelvingState_Unshelve = new NodeId(9211u);
        public static readonly NodeId AlarmConditionType_ShelvingState_OneShotShelve = new NodeId(9212u);
        public static readonly NodeId AlarmConditionType_ShelvingState_TimedShelve = new NodeId(9213u);
        public static readonly NodeId ShelvedStateMachineType_Unshelve = new NodeId(2947u);
        public static readonly NodeId ShelvedStateMachineType_OneShotShelve = new NodeId(2948u);
        public static readonly NodeId ShelvedStateMachineType_TimedShelve = new NodeId(2949u);
    }
}
