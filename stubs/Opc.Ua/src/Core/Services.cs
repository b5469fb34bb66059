// Stand-in for the OPC UA .NET stack: the request and result types of the services (session,
// read, write, browse, call, history, subscriptions) as plain classes with public properties,
// which the stand-in's loopback protocol writes field by field.
using System;
using System.Collections.Generic;

namespace Opc.Ua
{
    public class RequestHeader
    {
        public NodeId AuthenticationToken { get; set; }
        public DateTime Timestamp { get; set; }
        public uint RequestHandle { get; set; }
        public uint ReturnDiagnostics { get; set; }
        public string AuditEntryId { get; set; }
        public uint TimeoutHint { get; set; }
    }

    public class ResponseHeader
    {
        public DateTime Timestamp { get; set; }
        public uint RequestHandle { get; set; }
        public StatusCode ServiceResult { get; set; }
        public StringCollection StringTable { get; set; }
    }

    public enum ApplicationType
    {
        Server = 0,
        Client = 1,
        ClientAndServer = 2,
        DiscoveryServer = 3
    }

    public class ApplicationDescription
    {
        public string ApplicationUri { get; set; }
        public string ProductUri { get; set; }
        public LocalizedText ApplicationName { get; set; }
        public ApplicationType ApplicationType { get; set; }
        public StringCollection DiscoveryUrls { get; set; }
    }

    public enum MessageSecurityMode
    {
        Invalid = 0,
        None = 1,
        Sign = 2,
        SignAndEncrypt = 3
    }

    public class EndpointDescription
    {
        public EndpointDescription() { }
        public EndpointDescription(string url) { EndpointUrl = url; }

        public string EndpointUrl { get; set; }
        public ApplicationDescription Server { get; set; }
        public MessageSecurityMode SecurityMode { get; set; } = MessageSecurityMode.None;
        public string SecurityPolicyUri { get; set; } = SecurityPolicies.None;
        public UserTokenPolicyCollection UserIdentityTokens { get; set; } = new UserTokenPolicyCollection();
        public byte SecurityLevel { get; set; }
    }

    public class EndpointDescriptionCollection : List<EndpointDescription>
    {
        public EndpointDescriptionCollection() { }
        public EndpointDescriptionCollection(IEnumerable<EndpointDescription> collection) : base(collection) { }
    }

    public static class SecurityPolicies
    {
        public const string None = "http://opcfoundation.org/UA/SecurityPolicy#None";
    }

    public class SignatureData
    {
        public string Algorithm { get; set; }
        public byte[] Signature { get; set; }
    }

    public class SignedSoftwareCertificate
    {
        public byte[] CertificateData { get; set; }
        public byte[] Signature { get; set; }
    }

    public class SignedSoftwareCertificateCollection : List<SignedSoftwareCertificate> { }

    public class DiagnosticInfo
    {
        public int SymbolicId { get; set; } = -1;
        public string AdditionalInfo { get; set; }
        public StatusCode InnerStatusCode { get; set; }
    }

    public class DiagnosticInfoCollection : List<DiagnosticInfo> { }

    public class DataValueCollection : List<DataValue>
    {
        public DataValueCollection() { }
        public DataValueCollection(IEnumerable<DataValue> collection) : base(collection) { }
        public DataValueCollection(int capacity) : base(capacity) { }
    }

    public class DateTimeCollection : List<DateTime>
    {
        public DateTimeCollection() { }
        public DateTimeCollection(IEnumerable<DateTime> collection) : base(collection) { }
    }

    public class QualifiedNameCollection : List<QualifiedName>
    {
        public QualifiedNameCollection() { }
        public QualifiedNameCollection(IEnumerable<QualifiedName> collection) : base(collection) { }
    }

    public class LocalizedTextCollection : List<LocalizedText>
    {
        public LocalizedTextCollection() { }
        public LocalizedTextCollection(IEnumerable<LocalizedText> collection) : base(collection) { }
    }

    public class ExtensionObjectCollection : List<ExtensionObject> { }

    #region Read, write
    public class ReadValueId
    {
        public NodeId NodeId { get; set; }
        public uint AttributeId { get; set; } = Attributes.Value;
        public string IndexRange { get; set; }
        public QualifiedName DataEncoding { get; set; }
        public NumericRange ParsedIndexRange { get; set; } = NumericRange.Empty;
        public object Handle { get; set; }
        public bool Processed { get; set; }
    }

    public class ReadValueIdCollection : List<ReadValueId>
    {
        public ReadValueIdCollection() { }
        public ReadValueIdCollection(IEnumerable<ReadValueId> collection) : base(collection) { }
    }

    public class WriteValue
    {
        public NodeId NodeId { get; set; }
        public uint AttributeId { get; set; } = Attributes.Value;
        public string IndexRange { get; set; }
        public DataValue Value { get; set; }
        public NumericRange ParsedIndexRange { get; set; } = NumericRange.Empty;
        public object Handle { get; set; }
        public bool Processed { get; set; }
    }

    public class WriteValueCollection : List<WriteValue>
    {
        public WriteValueCollection() { }
        public WriteValueCollection(IEnumerable<WriteValue> collection) : base(collection) { }
    }
    #endregion

    #region Browse
    public enum BrowseDirection
    {
        Forward = 0,
        Inverse = 1,
        Both = 2
    }

    [Flags]
    public enum BrowseResultMask : uint
    {
        None = 0,
        ReferenceTypeId = 1,
        IsForward = 2,
        NodeClass = 4,
        BrowseName = 8,
        DisplayName = 16,
        TypeDefinition = 32,
        All = 63
    }

    public class BrowseDescription
    {
        public NodeId NodeId { get; set; }
        public BrowseDirection BrowseDirection { get; set; }
        public NodeId ReferenceTypeId { get; set; }
        public bool IncludeSubtypes { get; set; } = true;
        public uint NodeClassMask { get; set; }
        public uint ResultMask { get; set; } = (uint)BrowseResultMask.All;
        public object Handle { get; set; }
    }

    public class BrowseDescriptionCollection : List<BrowseDescription> { }

    public class ViewDescription
    {
        public NodeId ViewId { get; set; }
        public DateTime Timestamp { get; set; }
        public uint ViewVersion { get; set; }
    }

    public class ReferenceDescription
    {
        public NodeId ReferenceTypeId { get; set; }
        public bool IsForward { get; set; }
        public ExpandedNodeId NodeId { get; set; }
        public QualifiedName BrowseName { get; set; }
        public LocalizedText DisplayName { get; set; }
        public NodeClass NodeClass { get; set; }
        public ExpandedNodeId TypeDefinition { get; set; }

        public override string ToString() => DisplayName?.Text ?? BrowseName?.Name ?? NodeId?.ToString();
    }

    public class ReferenceDescriptionCollection : List<ReferenceDescription>
    {
        public ReferenceDescriptionCollection() { }
        public ReferenceDescriptionCollection(IEnumerable<ReferenceDescription> collection) : base(collection) { }
    }

    public class BrowseResult
    {
        public StatusCode StatusCode { get; set; }
        public byte[] ContinuationPoint { get; set; }
        public ReferenceDescriptionCollection References { get; set; } = new ReferenceDescriptionCollection();
    }

    public class BrowseResultCollection : List<BrowseResult> { }

    public class RelativePathElement
    {
        public NodeId ReferenceTypeId { get; set; }
        public bool IsInverse { get; set; }
        public bool IncludeSubtypes { get; set; } = true;
        public QualifiedName TargetName { get; set; }
    }

    public class BrowsePath
    {
        public NodeId StartingNode { get; set; }
        public List<RelativePathElement> RelativePath { get; set; } = new List<RelativePathElement>();
    }

    public class BrowsePathCollection : List<BrowsePath> { }

    public class BrowsePathTarget
    {
        public ExpandedNodeId TargetId { get; set; }
        public uint RemainingPathIndex { get; set; } = uint.MaxValue;
    }

    public class BrowsePathResult
    {
        public StatusCode StatusCode { get; set; }
        public List<BrowsePathTarget> Targets { get; set; } = new List<BrowsePathTarget>();
    }

    public class BrowsePathResultCollection : List<BrowsePathResult> { }
    #endregion

    #region Call
    public class CallMethodRequest
    {
        public NodeId ObjectId { get; set; }
        public NodeId MethodId { get; set; }
        public VariantCollection InputArguments { get; set; } = new VariantCollection();
        public bool Processed { get; set; }
    }

    public class CallMethodRequestCollection : List<CallMethodRequest> { }

    public class CallMethodResult
    {
        public StatusCode StatusCode { get; set; }
        public StatusCodeCollection InputArgumentResults { get; set; } = new StatusCodeCollection();
        public VariantCollection OutputArguments { get; set; } = new VariantCollection();
    }

    public class CallMethodResultCollection : List<CallMethodResult> { }
    #endregion

    #region History
    public class HistoryReadDetails { }

    public class ReadRawModifiedDetails : HistoryReadDetails
    {
        public bool IsReadModified { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public uint NumValuesPerNode { get; set; }
        public bool ReturnBounds { get; set; }
    }

    public class ReadProcessedDetails : HistoryReadDetails
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public double ProcessingInterval { get; set; }
        public NodeIdCollection AggregateType { get; set; } = new NodeIdCollection();
        public AggregateConfiguration AggregateConfiguration { get; set; } = new AggregateConfiguration();
    }

    public class ReadAtTimeDetails : HistoryReadDetails
    {
        public DateTimeCollection ReqTimes { get; set; } = new DateTimeCollection();
        public bool UseSimpleBounds { get; set; }
    }

    public class ReadEventDetails : HistoryReadDetails
    {
        public uint NumValuesPerNode { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public EventFilter Filter { get; set; } = new EventFilter();
    }

    public class HistoryReadValueId
    {
        public NodeId NodeId { get; set; }
        public string IndexRange { get; set; }
        public QualifiedName DataEncoding { get; set; }
        public byte[] ContinuationPoint { get; set; }
        public NumericRange ParsedIndexRange { get; set; } = NumericRange.Empty;
        public object Handle { get; set; }
        public bool Processed { get; set; }
    }

    public class HistoryReadValueIdCollection : List<HistoryReadValueId> { }

    public class HistoryReadResult
    {
        public StatusCode StatusCode { get; set; }
        public byte[] ContinuationPoint { get; set; }
        public ExtensionObject HistoryData { get; set; }
    }

    public class HistoryReadResultCollection : List<HistoryReadResult> { }

    public class HistoryData
    {
        public DataValueCollection DataValues { get; set; } = new DataValueCollection();
    }

    public class HistoryEventFieldList
    {
        public VariantCollection EventFields { get; set; } = new VariantCollection();
        public object Handle { get; set; }
    }

    public class HistoryEventFieldListCollection : List<HistoryEventFieldList> { }

    public class HistoryEvent
    {
        public HistoryEventFieldListCollection Events { get; set; } = new HistoryEventFieldListCollection();
    }

    public enum PerformUpdateType
    {
        Insert = 1,
        Replace = 2,
        Update = 3,
        Remove = 4
    }

    public class HistoryUpdateDetails
    {
        public NodeId NodeId { get; set; }
    }

    public class UpdateDataDetails : HistoryUpdateDetails
    {
        public PerformUpdateType PerformInsertReplace { get; set; }
        public DataValueCollection UpdateValues { get; set; } = new DataValueCollection();
    }

    public class UpdateStructureDataDetails : UpdateDataDetails { }

    public class UpdateEventDetails : HistoryUpdateDetails
    {
        public PerformUpdateType PerformInsertReplace { get; set; }
        public EventFilter Filter { get; set; } = new EventFilter();
        public HistoryEventFieldListCollection EventData { get; set; } = new HistoryEventFieldListCollection();
    }

    public class DeleteRawModifiedDetails : HistoryUpdateDetails
    {
        public bool IsDeleteModified { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    public class DeleteAtTimeDetails : HistoryUpdateDetails
    {
        public DateTimeCollection ReqTimes { get; set; } = new DateTimeCollection();
    }

    public class DeleteEventDetails : HistoryUpdateDetails
    {
        public List<byte[]> EventIds { get; set; } = new List<byte[]>();
    }

    public class HistoryUpdateResult
    {
        public StatusCode StatusCode { get; set; }
        public StatusCodeCollection OperationResults { get; set; } = new StatusCodeCollection();
        public DiagnosticInfoCollection DiagnosticInfos { get; set; } = new DiagnosticInfoCollection();
    }

    public class HistoryUpdateResultCollection : List<HistoryUpdateResult> { }
    #endregion

    #region Aggregates
    public class AggregateConfiguration
    {
        public bool UseServerCapabilitiesDefaults { get; set; } = true;
        public bool TreatUncertainAsBad { get; set; } = true;
        public byte PercentDataBad { get; set; } = 100;
        public byte PercentDataGood { get; set; } = 100;
        public bool UseSlopedExtrapolation { get; set; }
    }

    public class AggregateFilter : MonitoringFilter
    {
        public DateTime StartTime { get; set; }
        public NodeId AggregateType { get; set; }
        public double ProcessingInterval { get; set; }
        public AggregateConfiguration AggregateConfiguration { get; set; } = new AggregateConfiguration();
    }

    #endregion

    #region Subscriptions and filters
    public enum MonitoringMode
    {
        Disabled = 0,
        Sampling = 1,
        Reporting = 2
    }

    public class MonitoringFilter { }

    public enum DataChangeTrigger
    {
        Status = 0,
        StatusValue = 1,
        StatusValueTimestamp = 2
    }

    public enum DeadbandType
    {
        None = 0,
        Absolute = 1,
        Percent = 2
    }

    public class DataChangeFilter : MonitoringFilter
    {
        public DataChangeTrigger Trigger { get; set; } = DataChangeTrigger.StatusValue;
        public uint DeadbandType { get; set; }
        public double DeadbandValue { get; set; }
    }

    public class SimpleAttributeOperand : FilterOperand
    {
        public SimpleAttributeOperand() { }

        public SimpleAttributeOperand(NodeId typeDefinitionId, QualifiedName browseName)
        {
            TypeDefinitionId = typeDefinitionId;
            BrowsePath = new QualifiedNameCollection { browseName };
        }

        public SimpleAttributeOperand(NodeId typeDefinitionId, IList<QualifiedName> browsePath)
        {
            TypeDefinitionId = typeDefinitionId;
            BrowsePath = new QualifiedNameCollection(browsePath);
        }

        public NodeId TypeDefinitionId { get; set; } = ObjectTypeIds.BaseEventType;
        public QualifiedNameCollection BrowsePath { get; set; } = new QualifiedNameCollection();
        public uint AttributeId { get; set; } = Attributes.Value;
        public string IndexRange { get; set; }

        public NumericRange ParsedIndexRange => NumericRange.Parse(IndexRange);
    }

    public class SimpleAttributeOperandCollection : List<SimpleAttributeOperand>
    {
        public SimpleAttributeOperandCollection() { }
        public SimpleAttributeOperandCollection(IEnumerable<SimpleAttributeOperand> collection) : base(collection) { }
    }

    public class EventFilter : MonitoringFilter
    {
        public SimpleAttributeOperandCollection SelectClauses { get; set; } = new SimpleAttributeOperandCollection();
        public ContentFilter WhereClause { get; set; } = new ContentFilter();

        /// <summary>Adds a select clause for a field of the event type.</summary>
        public void AddSelectClause(NodeId eventTypeId, QualifiedName propertyName)
        {
            SelectClauses.Add(new SimpleAttributeOperand(eventTypeId, propertyName));
        }

        public void AddSelectClause(NodeId eventTypeId, string browsePath, uint attributeId)
        {
            var operand = new SimpleAttributeOperand { TypeDefinitionId = eventTypeId, AttributeId = attributeId };
            if (!string.IsNullOrEmpty(browsePath))
                foreach (string name in browsePath.Split('/'))
                    operand.BrowsePath.Add(QualifiedName.Parse(name));
            SelectClauses.Add(operand);
        }
    }

    public class MonitoringParameters
    {
        public uint ClientHandle { get; set; }
        public double SamplingInterval { get; set; }
        public MonitoringFilter Filter { get; set; }
        public uint QueueSize { get; set; } = 1;
        public bool DiscardOldest { get; set; } = true;
    }

    public class MonitoredItemCreateRequest
    {
        public ReadValueId ItemToMonitor { get; set; }
        public MonitoringMode MonitoringMode { get; set; } = MonitoringMode.Reporting;
        public MonitoringParameters RequestedParameters { get; set; } = new MonitoringParameters();
        public bool Processed { get; set; }
    }

    public class MonitoredItemCreateRequestCollection : List<MonitoredItemCreateRequest> { }

    public class MonitoredItemCreateResult
    {
        public StatusCode StatusCode { get; set; }
        public uint MonitoredItemId { get; set; }
        public double RevisedSamplingInterval { get; set; }
        public uint RevisedQueueSize { get; set; }
    }

    public class MonitoredItemCreateResultCollection : List<MonitoredItemCreateResult>
    {
        public MonitoredItemCreateResultCollection() { }
        public MonitoredItemCreateResultCollection(IEnumerable<MonitoredItemCreateResult> collection) : base(collection) { }
    }

    public class MonitoredItemModifyRequest
    {
        public uint MonitoredItemId { get; set; }
        public MonitoringParameters RequestedParameters { get; set; } = new MonitoringParameters();
        public bool Processed { get; set; }
    }

    public class MonitoredItemModifyResult
    {
        public StatusCode StatusCode { get; set; }
        public double RevisedSamplingInterval { get; set; }
        public uint RevisedQueueSize { get; set; }
    }

    public class MonitoredItemModifyRequestCollection : List<MonitoredItemModifyRequest> { }

    public class MonitoredItemModifyResultCollection : List<MonitoredItemModifyResult> { }

    public class MonitoredItemNotification
    {
        public uint ClientHandle { get; set; }
        public DataValue Value { get; set; }
    }

    public class EventFieldList
    {
        public uint ClientHandle { get; set; }
        public VariantCollection EventFields { get; set; } = new VariantCollection();
    }

    public class NotificationData { }

    public class DataChangeNotification : NotificationData
    {
        public List<MonitoredItemNotification> MonitoredItems { get; set; } = new List<MonitoredItemNotification>();
    }

    public class EventNotificationList : NotificationData
    {
        public List<EventFieldList> Events { get; set; } = new List<EventFieldList>();
    }

    public class NotificationMessage
    {
        public uint SequenceNumber { get; set; }
        public DateTime PublishTime { get; set; }
        public ExtensionObjectCollection NotificationData { get; set; } = new ExtensionObjectCollection();

        public bool IsEmpty => NotificationData == null || NotificationData.Count == 0;
    }
    #endregion

    #region Server status and diagnostics
    public class BuildInfo
    {
        public string ProductUri { get; set; }
        public string ManufacturerName { get; set; }
        public string ProductName { get; set; }
        public string SoftwareVersion { get; set; }
        public string BuildNumber { get; set; }
        public DateTime BuildDate { get; set; }
    }

    public class ServerStatusDataType
    {
        public DateTime StartTime { get; set; }
        public DateTime CurrentTime { get; set; }
        public ServerState State { get; set; }
        public BuildInfo BuildInfo { get; set; } = new BuildInfo();
        public uint SecondsTillShutdown { get; set; }
        public LocalizedText ShutdownReason { get; set; }
    }

    public class SessionDiagnosticsDataType
    {
        public NodeId SessionId { get; set; }
        public string SessionName { get; set; }
        public ApplicationDescription ClientDescription { get; set; }
        public string ServerUri { get; set; }
        public string EndpointUrl { get; set; }
        public StringCollection LocaleIds { get; set; }
        public double ActualSessionTimeout { get; set; }
        public DateTime ClientConnectionTime { get; set; }
        public DateTime ClientLastContactTime { get; set; }
        public uint CurrentSubscriptionsCount { get; set; }
        public uint CurrentMonitoredItemsCount { get; set; }
    }

    public class ServerDiagnosticsSummaryDataType
    {
        public uint ServerViewCount { get; set; }
        public uint CurrentSessionCount { get; set; }
        public uint CumulatedSessionCount { get; set; }
        public uint SecurityRejectedSessionCount { get; set; }
        public uint RejectedSessionCount { get; set; }
        public uint SessionTimeoutCount { get; set; }
        public uint SessionAbortCount { get; set; }
        public uint CurrentSubscriptionCount { get; set; }
        public uint CumulatedSubscriptionCount { get; set; }
        public uint PublishingIntervalCount { get; set; }
        public uint SecurityRejectedRequestsCount { get; set; }
        public uint RejectedRequestsCount { get; set; }
    }
    #endregion
}
