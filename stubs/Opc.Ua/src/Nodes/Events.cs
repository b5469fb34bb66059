// Stand-in for the OPC UA .NET stack: event and condition nodes. An event is a node whose
// children (EventId, EventType, SourceNode, Time, Message, Severity...) are its fields; event
// filters read them by browse path (IFilterTarget). Conditions and alarms keep their two-state
// variables and run their methods (Enable/Disable, AddComment, Acknowledge, Confirm, Shelve,
// Respond) through the handlers their owner sets.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Opc.Ua
{
    /// <summary>What an event filter reads its fields from.</summary>
    public interface IFilterTarget
    {
        bool IsTypeOf(FilterContext context, NodeId typeDefinitionId);
        object GetAttributeValue(FilterContext context, NodeId typeDefinitionId, IList<QualifiedName> relativePath, uint attributeId, NumericRange indexRange);
    }

    public class FilterContext
    {
        public FilterContext(NamespaceTable namespaceUris, ITypeTable typeTree) : this(namespaceUris, typeTree, null) { }

        public FilterContext(NamespaceTable namespaceUris, ITypeTable typeTree, IList<string> preferredLocales)
        {
            NamespaceUris = namespaceUris;
            TypeTree = typeTree;
            PreferredLocales = preferredLocales;
        }

        public NamespaceTable NamespaceUris { get; }
        public ITypeTable TypeTree { get; }
        public IList<string> PreferredLocales { get; }
    }

    public abstract partial class BaseInstanceState : IFilterTarget
    {
        public virtual bool IsTypeOf(FilterContext context, NodeId typeDefinitionId)
        {
            if (NodeId.IsNull(typeDefinitionId) || typeDefinitionId == TypeDefinitionId)
                return true;
            ITypeTable tree = context?.TypeTree ?? TypeTable.Standard;
            return tree.IsTypeOf(TypeDefinitionId, typeDefinitionId);
        }

        /// <summary>The attribute of the child at the path; the node itself for an empty path.</summary>
        public virtual object GetAttributeValue(FilterContext context, NodeId typeDefinitionId, IList<QualifiedName> relativePath, uint attributeId, NumericRange indexRange)
        {
            if (!IsTypeOf(context, typeDefinitionId))
                return null;
            NodeState node = relativePath == null || relativePath.Count == 0 ? this : FindChild(null, relativePath);
            if (node == null)
                return null;
            if (node == this && attributeId == Attributes.NodeId)
                return NodeId;
            var value = new DataValue();
            ServiceResult result = node.ReadAttribute(null, attributeId, indexRange, null, value);
            return ServiceResult.IsBad(result) ? null : value.Value;
        }
    }

    /// <summary>A copy of an instance's field values, taken when an event is reported.</summary>
    public class InstanceStateSnapshot : IFilterTarget
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private NodeId typeDefinitionId;
        private NodeId nodeId;

        public object Handle { get; set; }

        public void Initialize(ISystemContext context, BaseInstanceState state)
        {
            values.Clear();
            typeDefinitionId = state.TypeDefinitionId;
            nodeId = state.NodeId;
            Handle = state;
            Copy(context, state, string.Empty);
        }

        private void Copy(ISystemContext context, NodeState node, string path)
        {
            foreach (BaseInstanceState child in node.Children())
            {
                string name = (child.BrowseName ?? new QualifiedName(child.SlotName)).Name;
                string childPath = path.Length == 0 ? name : path + "/" + name;
                if (child is BaseVariableState variable)
                    values[childPath] = Utils.Clone(variable.Value);
                Copy(context, child, childPath);
            }
        }

        public bool IsTypeOf(FilterContext context, NodeId typeDefinitionId)
        {
            if (NodeId.IsNull(typeDefinitionId) || typeDefinitionId == this.typeDefinitionId)
                return true;
            return (context?.TypeTree ?? TypeTable.Standard).IsTypeOf(this.typeDefinitionId, typeDefinitionId);
        }

        public object GetAttributeValue(FilterContext context, NodeId typeDefinitionId, IList<QualifiedName> relativePath, uint attributeId, NumericRange indexRange)
        {
            if (!IsTypeOf(context, typeDefinitionId))
                return null;
            if (relativePath == null || relativePath.Count == 0)
                return attributeId == Attributes.NodeId ? nodeId : null;
            object value;
            values.TryGetValue(string.Join("/", relativePath.Select(q => q.Name)), out value);
            return value;
        }
    }

    public class BaseEventState : BaseObjectState
    {
        public BaseEventState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.BaseEventType; }

        public PropertyState<byte[]> EventId { get => GetSlot<PropertyState<byte[]>>("EventId"); set => SetSlot("EventId", value); }
        public PropertyState<NodeId> EventType { get => GetSlot<PropertyState<NodeId>>("EventType"); set => SetSlot("EventType", value); }
        public PropertyState<NodeId> SourceNode { get => GetSlot<PropertyState<NodeId>>("SourceNode"); set => SetSlot("SourceNode", value); }
        public PropertyState<string> SourceName { get => GetSlot<PropertyState<string>>("SourceName"); set => SetSlot("SourceName", value); }
        public PropertyState<DateTime> Time { get => GetSlot<PropertyState<DateTime>>("Time"); set => SetSlot("Time", value); }
        public PropertyState<DateTime> ReceiveTime { get => GetSlot<PropertyState<DateTime>>("ReceiveTime"); set => SetSlot("ReceiveTime", value); }
        public PropertyState<TimeZoneDataType> LocalTime { get => GetSlot<PropertyState<TimeZoneDataType>>("LocalTime"); set => SetSlot("LocalTime", value); }
        public PropertyState<LocalizedText> Message { get => GetSlot<PropertyState<LocalizedText>>("Message"); set => SetSlot("Message", value); }
        public PropertyState<ushort> Severity { get => GetSlot<PropertyState<ushort>>("Severity"); set => SetSlot("Severity", value); }

        protected override void OnCreateChildren(ISystemContext context)
        {
            base.OnCreateChildren(context);
            if (EventId == null) EventId = new PropertyState<byte[]>(this);
            if (EventType == null) EventType = new PropertyState<NodeId>(this);
            if (SourceNode == null) SourceNode = new PropertyState<NodeId>(this);
            if (SourceName == null) SourceName = new PropertyState<string>(this);
            if (Time == null) Time = new PropertyState<DateTime>(this);
            if (ReceiveTime == null) ReceiveTime = new PropertyState<DateTime>(this);
            if (Message == null) Message = new PropertyState<LocalizedText>(this);
            if (Severity == null) Severity = new PropertyState<ushort>(this);
        }

        /// <summary>Fills in a new event: a fresh EventId, its type, source, now as its times, severity and message.</summary>
        public virtual void Initialize(ISystemContext context, NodeState source, EventSeverity severity, LocalizedText message)
        {
            OnCreateChildren(context);
            foreach (BaseInstanceState child in Children())
            {
                if (child.BrowseName == null)
                    child.BrowseName = new QualifiedName(child.SlotName);
            }
            EventId.Value = Guid.NewGuid().ToByteArray();
            EventType.Value = TypeDefinitionId;
            if (source != null)
            {
                if (!NodeId.IsNull(source.NodeId))
                    SourceNode.Value = source.NodeId;
                if (!QualifiedName.IsNull(source.BrowseName))
                    SourceName.Value = source.BrowseName.Name;
            }
            DateTime now = DateTime.UtcNow;
            Time.Value = now;
            ReceiveTime.Value = now;
            if (LocalTime != null)
                LocalTime.Value = Utils.GetTimeZoneInfo();
            Severity.Value = (ushort)severity;
            Message.Value = message;
        }
    }

    public class SystemEventState : BaseEventState
    {
        public SystemEventState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.SystemEventType; }
    }

    public class AuditEventState : BaseEventState
    {
        public AuditEventState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.AuditEventType; }

        public PropertyState<DateTime> ActionTimeStamp { get => GetSlot<PropertyState<DateTime>>("ActionTimeStamp"); set => SetSlot("ActionTimeStamp", value); }
        public PropertyState<bool> Status { get => GetSlot<PropertyState<bool>>("Status"); set => SetSlot("Status", value); }
        public PropertyState<string> ServerId { get => GetSlot<PropertyState<string>>("ServerId"); set => SetSlot("ServerId", value); }
        public PropertyState<string> ClientAuditEntryId { get => GetSlot<PropertyState<string>>("ClientAuditEntryId"); set => SetSlot("ClientAuditEntryId", value); }
        public PropertyState<string> ClientUserId { get => GetSlot<PropertyState<string>>("ClientUserId"); set => SetSlot("ClientUserId", value); }

        protected override void OnCreateChildren(ISystemContext context)
        {
            base.OnCreateChildren(context);
            if (ActionTimeStamp == null) ActionTimeStamp = new PropertyState<DateTime>(this);
            if (Status == null) Status = new PropertyState<bool>(this);
            if (ServerId == null) ServerId = new PropertyState<string>(this);
            if (ClientAuditEntryId == null) ClientAuditEntryId = new PropertyState<string>(this);
            if (ClientUserId == null) ClientUserId = new PropertyState<string>(this);
        }

        /// <summary>An audit event: the base fields plus the action's outcome, time and the acting user.</summary>
        public virtual void Initialize(ISystemContext context, NodeState source, EventSeverity severity, LocalizedText message, bool status, DateTime actionTimestamp)
        {
            Initialize(context, source, severity, message);
            Status.Value = status;
            ActionTimeStamp.Value = actionTimestamp;
            ClientUserId.Value = context?.UserIdentity?.DisplayName;
            ClientAuditEntryId.Value = context?.AuditEntryId;
        }
    }

    /// <summary>The events that bracket the conditions resent by ConditionRefresh.</summary>
    public class RefreshStartEventState : SystemEventState
    {
        public RefreshStartEventState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.RefreshStartEventType; }
    }

    public class RefreshEndEventState : SystemEventState
    {
        public RefreshEndEventState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.RefreshEndEventType; }
    }

    public delegate ServiceResult ConditionEnableEventHandler(ISystemContext context, ConditionState condition, bool enabling);
    public delegate ServiceResult ConditionAddCommentEventHandler(ISystemContext context, ConditionState condition, byte[] eventId, LocalizedText comment);
    public delegate ServiceResult AlarmConditionShelveEventHandler(ISystemContext context, AlarmConditionState alarm, bool shelving, bool oneShot, double shelvingTime);
    public delegate ServiceResult AlarmConditionTimedUnshelveEventHandler(ISystemContext context, AlarmConditionState alarm);
    public delegate ServiceResult DialogResponseEventHandler(ISystemContext context, DialogConditionState dialog, int selectedResponse);

    /// <summary>The method node of AddComment, Acknowledge and Confirm (inputs: EventId, Comment).</summary>
    public class AddCommentMethodState : MethodState
    {
        public AddCommentMethodState(NodeState parent) : base(parent) { }
    }

    public class ConditionState : BaseEventState
    {
        public ConditionState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.ConditionType; }

        public PropertyState<NodeId> ConditionClassId { get => GetSlot<PropertyState<NodeId>>("ConditionClassId"); set => SetSlot("ConditionClassId", value); }
        public PropertyState<LocalizedText> ConditionClassName { get => GetSlot<PropertyState<LocalizedText>>("ConditionClassName"); set => SetSlot("ConditionClassName", value); }
        public PropertyState<string> ConditionName { get => GetSlot<PropertyState<string>>("ConditionName"); set => SetSlot("ConditionName", value); }
        public PropertyState<NodeId> BranchId { get => GetSlot<PropertyState<NodeId>>("BranchId"); set => SetSlot("BranchId", value); }
        public PropertyState<bool> Retain { get => GetSlot<PropertyState<bool>>("Retain"); set => SetSlot("Retain", value); }
        public TwoStateVariableState EnabledState { get => GetSlot<TwoStateVariableState>("EnabledState"); set => SetSlot("EnabledState", value); }
        public ConditionVariableState<StatusCode> Quality { get => GetSlot<ConditionVariableState<StatusCode>>("Quality"); set => SetSlot("Quality", value); }
        public ConditionVariableState<ushort> LastSeverity { get => GetSlot<ConditionVariableState<ushort>>("LastSeverity"); set => SetSlot("LastSeverity", value); }
        public ConditionVariableState<LocalizedText> Comment { get => GetSlot<ConditionVariableState<LocalizedText>>("Comment"); set => SetSlot("Comment", value); }
        public PropertyState<string> ClientUserId { get => GetSlot<PropertyState<string>>("ClientUserId"); set => SetSlot("ClientUserId", value); }
        public MethodState Disable { get => GetSlot<MethodState>("Disable"); set => SetSlot("Disable", value); }
        public MethodState Enable { get => GetSlot<MethodState>("Enable"); set => SetSlot("Enable", value); }
        public AddCommentMethodState AddComment { get => GetSlot<AddCommentMethodState>("AddComment"); set => SetSlot("AddComment", value); }

        public ConditionEnableEventHandler OnEnableDisable;
        public ConditionAddCommentEventHandler OnAddComment;
        /// <summary>When set, a state changed by one of the condition's methods is reported as an event.</summary>
        public bool AutoReportStateChanges { get; set; }

        protected override void OnCreateChildren(ISystemContext context)
        {
            base.OnCreateChildren(context);
            if (ConditionClassId == null) ConditionClassId = new PropertyState<NodeId>(this);
            if (ConditionClassName == null) ConditionClassName = new PropertyState<LocalizedText>(this);
            if (ConditionName == null) ConditionName = new PropertyState<string>(this);
            if (BranchId == null) BranchId = new PropertyState<NodeId>(this);
            if (Retain == null) Retain = new PropertyState<bool>(this);
            if (EnabledState == null) EnabledState = new TwoStateVariableState(this);
            if (Quality == null) Quality = new ConditionVariableState<StatusCode>(this);
            if (LastSeverity == null) LastSeverity = new ConditionVariableState<ushort>(this);
            if (Comment == null) Comment = new ConditionVariableState<LocalizedText>(this);
            if (ClientUserId == null) ClientUserId = new PropertyState<string>(this);
            if (Disable == null) Disable = new MethodState(this);
            if (Enable == null) Enable = new MethodState(this);
            if (AddComment == null) AddComment = new AddCommentMethodState(this);
            Enable.OnCallMethod = (c, m, i, o) => OnEnableDisableCalled(c, true);
            Disable.OnCallMethod = (c, m, i, o) => OnEnableDisableCalled(c, false);
            AddComment.OnCallMethod = (c, m, i, o) => OnCommentCalled(c, i, OnAddComment, null);
        }

        public bool IsEnabled => EnabledState?.Id?.Value ?? false;

        private ServiceResult OnEnableDisableCalled(ISystemContext context, bool enabling)
        {
            if (IsEnabled == enabling && EnabledState?.Id != null)
                return enabling ? StatusCodes.BadConditionAlreadyEnabled : StatusCodes.BadConditionAlreadyDisabled;
            ServiceResult result = OnEnableDisable?.Invoke(context, this, enabling) ?? ServiceResult.Good;
            if (ServiceResult.IsBad(result))
                return result;
            SetEnableState(context, enabling);
            ReportStateChange(context);
            return result;
        }

        /// <summary>Runs AddComment/Acknowledge/Confirm: the handler decides; a good result then applies the change.</summary>
        protected ServiceResult OnCommentCalled(ISystemContext context, IList<object> inputs, ConditionAddCommentEventHandler handler, Action<ISystemContext> apply)
        {
            byte[] eventId = inputs.Count > 0 ? inputs[0] as byte[] : null;
            LocalizedText comment = inputs.Count > 1 ? inputs[1] as LocalizedText ?? (inputs[1] is string s ? new LocalizedText(s) : null) : null;
            if (eventId == null)
                return StatusCodes.BadEventIdUnknown;
            ServiceResult result = handler?.Invoke(context, this, eventId, comment) ?? ServiceResult.Good;
            if (ServiceResult.IsBad(result))
                return result;
            apply?.Invoke(context);
            if (comment != null)
                SetComment(context, comment, context?.UserIdentity?.DisplayName);
            ReportStateChange(context);
            return result;
        }

        private void ReportStateChange(ISystemContext context)
        {
            if (!AutoReportStateChanges)
                return;
            EventId.Value = Guid.NewGuid().ToByteArray();
            Time.Value = DateTime.UtcNow;
            ReceiveTime.Value = Time.Value;
            ClearChangeMasks(context, true);
            var snapshot = new InstanceStateSnapshot();
            snapshot.Initialize(context, this);
            ReportEvent(context, snapshot);
        }

        protected static void SetTwoState(TwoStateVariableState state, bool value, string trueText, string falseText)
        {
            if (state == null)
                return;
            if (state.Id == null)
                state.Id = new PropertyState<bool>(state);
            state.Id.Value = value;
            state.Value = new LocalizedText(value ? trueText : falseText);
            if (state.TransitionTime != null)
                state.TransitionTime.Value = DateTime.UtcNow;
            if (state.EffectiveDisplayName != null)
                state.EffectiveDisplayName.Value = state.Value;
        }

        public virtual void SetEnableState(ISystemContext context, bool enabled)
        {
            SetTwoState(EnabledState, enabled, "Enabled", "Disabled");
            UpdateRetain();
        }

        public virtual void SetSeverity(ISystemContext context, EventSeverity severity)
        {
            if (LastSeverity != null && Severity != null)
                LastSeverity.Value = Severity.Value;
            if (Severity != null)
                Severity.Value = (ushort)severity;
        }

        public virtual void SetComment(ISystemContext context, LocalizedText comment, string clientUserId)
        {
            if (Comment != null)
            {
                Comment.Value = comment;
                if (Comment.SourceTimestamp != null)
                    Comment.SourceTimestamp.Value = DateTime.UtcNow;
            }
            if (ClientUserId != null)
                ClientUserId.Value = clientUserId;
        }

        /// <summary>A condition is retained while enabled and in a state that needs attention.</summary>
        protected virtual bool GetRetainState() => IsEnabled;

        protected void UpdateRetain()
        {
            if (Retain != null)
                Retain.Value = GetRetainState();
        }

        /// <summary>An enabled condition is resent by ConditionRefresh while it is retained.</summary>
        public override void ConditionRefresh(ISystemContext context, List<IFilterTarget> events, bool includeChildren)
        {
            if (Retain != null && Retain.Value)
            {
                var snapshot = new InstanceStateSnapshot();
                snapshot.Initialize(context, this);
                events.Add(snapshot);
            }
        }
    }

    public class AcknowledgeableConditionState : ConditionState
    {
        public AcknowledgeableConditionState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.AcknowledgeableConditionType; }

        public TwoStateVariableState AckedState { get => GetSlot<TwoStateVariableState>("AckedState"); set => SetSlot("AckedState", value); }
        public TwoStateVariableState ConfirmedState { get => GetSlot<TwoStateVariableState>("ConfirmedState"); set => SetSlot("ConfirmedState", value); }
        public AddCommentMethodState Acknowledge { get => GetSlot<AddCommentMethodState>("Acknowledge"); set => SetSlot("Acknowledge", value); }
        public AddCommentMethodState Confirm { get => GetSlot<AddCommentMethodState>("Confirm"); set => SetSlot("Confirm", value); }

        public ConditionAddCommentEventHandler OnAcknowledge;
        public ConditionAddCommentEventHandler OnConfirm;

        protected override void OnCreateChildren(ISystemContext context)
        {
            base.OnCreateChildren(context);
            if (AckedState == null) AckedState = new TwoStateVariableState(this);
            if (Acknowledge == null) Acknowledge = new AddCommentMethodState(this);
            Acknowledge.OnCallMethod = (c, m, i, o) =>
            {
                if (AckedState?.Id != null && AckedState.Id.Value)
                    return StatusCodes.BadConditionBranchAlreadyAcked;
                return OnCommentCalled(c, i, OnAcknowledge, ctx => SetAcknowledgedState(ctx, true));
            };
            if (Confirm != null)
            {
                Confirm.OnCallMethod = (c, m, i, o) =>
                {
                    if (ConfirmedState?.Id != null && ConfirmedState.Id.Value)
                        return StatusCodes.BadConditionBranchAlreadyConfirmed;
                    return OnCommentCalled(c, i, OnConfirm, ctx => SetConfirmedState(ctx, true));
                };
            }
        }

        public virtual void SetAcknowledgedState(ISystemContext context, bool acknowledged)
        {
            SetTwoState(AckedState, acknowledged, "Acknowledged", "Unacknowledged");
            UpdateRetain();
        }

        public virtual void SetConfirmedState(ISystemContext context, bool confirmed)
        {
            SetTwoState(ConfirmedState, confirmed, "Confirmed", "Unconfirmed");
            UpdateRetain();
        }

        protected override bool GetRetainState()
        {
            if (!IsEnabled)
                return false;
            bool unacked = AckedState?.Id != null && !AckedState.Id.Value;
            bool unconfirmed = ConfirmedState?.Id != null && !ConfirmedState.Id.Value;
            return unacked || unconfirmed;
        }
    }

    public class FiniteStateMachineState : BaseObjectState
    {
        public FiniteStateMachineState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.FiniteStateMachineType; }

        public FiniteStateVariableState CurrentState { get => GetSlot<FiniteStateVariableState>("CurrentState"); set => SetSlot("CurrentState", value); }
        public FiniteTransitionVariableState LastTransition { get => GetSlot<FiniteTransitionVariableState>("LastTransition"); set => SetSlot("LastTransition", value); }

        protected override void OnCreateChildren(ISystemContext context)
        {
            base.OnCreateChildren(context);
            if (CurrentState == null) CurrentState = new FiniteStateVariableState(this);
        }

        /// <summary>Moves to the named state and records the transition time.</summary>
        protected void SetState(string stateName, uint stateNumber)
        {
            if (CurrentState == null)
                CurrentState = new FiniteStateVariableState(this);
            CurrentState.Value = new LocalizedText(stateName);
            if (CurrentState.Id == null)
                CurrentState.Id = new PropertyState<NodeId>(CurrentState);
            CurrentState.Id.Value = new NodeId(stateNumber);
            if (LastTransition != null)
            {
                LastTransition.Value = new LocalizedText(stateName);
                if (LastTransition.TransitionTime != null)
                    LastTransition.TransitionTime.Value = DateTime.UtcNow;
            }
        }
    }

    public class ShelvedStateMachineState : FiniteStateMachineState
    {
        public ShelvedStateMachineState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.ShelvedStateMachineType; }

        public PropertyState<double> UnshelveTime { get => GetSlot<PropertyState<double>>("UnshelveTime"); set => SetSlot("UnshelveTime", value); }
        public MethodState Unshelve { get => GetSlot<MethodState>("Unshelve"); set => SetSlot("Unshelve", value); }
        public MethodState OneShotShelve { get => GetSlot<MethodState>("OneShotShelve"); set => SetSlot("OneShotShelve", value); }
        public MethodState TimedShelve { get => GetSlot<MethodState>("TimedShelve"); set => SetSlot("TimedShelve", value); }

        public bool IsShelved => CurrentState?.Value != null && CurrentState.Value.Text != "Unshelved";

        internal void SetShelved(bool shelved, bool oneShot)
        {
            // state numbers of the shelved state machine: Unshelved 2930, TimedShelved 2932, OneShotShelved 2933
            if (!shelved)
                SetState("Unshelved", 2930);
            else if (oneShot)
                SetState("OneShotShelved", 2933);
            else
                SetState("TimedShelved", 2932);
        }

        protected override void OnCreateChildren(ISystemContext context)
        {
            base.OnCreateChildren(context);
            if (UnshelveTime == null) UnshelveTime = new PropertyState<double>(this);
            if (Unshelve == null) Unshelve = new MethodState(this);
            if (OneShotShelve == null) OneShotShelve = new MethodState(this);
            if (TimedShelve == null) TimedShelve = new MethodState(this);
        }
    }

    public class AlarmConditionState : AcknowledgeableConditionState
    {
        private System.Threading.Timer unshelveTimer;

        public AlarmConditionState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.AlarmConditionType; }

        public TwoStateVariableState ActiveState { get => GetSlot<TwoStateVariableState>("ActiveState"); set => SetSlot("ActiveState", value); }
        public TwoStateVariableState SuppressedState { get => GetSlot<TwoStateVariableState>("SuppressedState"); set => SetSlot("SuppressedState", value); }
        public ShelvedStateMachineState ShelvingState { get => GetSlot<ShelvedStateMachineState>("ShelvingState"); set => SetSlot("ShelvingState", value); }
        public PropertyState<bool> SuppressedOrShelved { get => GetSlot<PropertyState<bool>>("SuppressedOrShelved"); set => SetSlot("SuppressedOrShelved", value); }
        public PropertyState<double> MaxTimeShelved { get => GetSlot<PropertyState<double>>("MaxTimeShelved"); set => SetSlot("MaxTimeShelved", value); }
        public PropertyState<NodeId> InputNode { get => GetSlot<PropertyState<NodeId>>("InputNode"); set => SetSlot("InputNode", value); }

        public AlarmConditionShelveEventHandler OnShelve;
        public AlarmConditionTimedUnshelveEventHandler OnTimedUnshelve;

        protected override void OnCreateChildren(ISystemContext context)
        {
            base.OnCreateChildren(context);
            if (ActiveState == null) ActiveState = new TwoStateVariableState(this);
            if (SuppressedOrShelved == null) SuppressedOrShelved = new PropertyState<bool>(this);
            if (InputNode == null) InputNode = new PropertyState<NodeId>(this);
            ShelvedStateMachineState shelving = ShelvingState;
            if (shelving != null)
            {
                shelving.Create(context, null, new QualifiedName("ShelvingState"), null, false);
                shelving.Unshelve.OnCallMethod = (c, m, i, o) => ShelveCalled(c, false, false, 0);
                shelving.OneShotShelve.OnCallMethod = (c, m, i, o) => ShelveCalled(c, true, true, 0);
                shelving.TimedShelve.OnCallMethod = (c, m, i, o) => ShelveCalled(c, true, false, i.Count > 0 ? Convert.ToDouble(i[0]) : 0);
            }
        }

        private ServiceResult ShelveCalled(ISystemContext context, bool shelving, bool oneShot, double shelvingTime)
        {
            bool shelved = ShelvingState?.IsShelved ?? false;
            if (shelving && shelved && oneShot)
                return StatusCodes.BadConditionAlreadyShelved;
            if (!shelving && !shelved)
                return StatusCodes.BadConditionNotShelved;
            ServiceResult result = OnShelve?.Invoke(context, this, shelving, oneShot, shelvingTime) ?? ServiceResult.Good;
            if (ServiceResult.IsBad(result))
                return result;
            SetShelvingState(context, shelving, oneShot, shelvingTime);
            return result;
        }

        public virtual void SetActiveState(ISystemContext context, bool active)
        {
            SetTwoState(ActiveState, active, "Active", "Inactive");
            UpdateRetain();
        }

        public virtual void SetSuppressedState(ISystemContext context, bool suppressed)
        {
            SetTwoState(SuppressedState, suppressed, "Suppressed", "Unsuppressed");
            UpdateSuppressedOrShelved();
        }

        /// <summary>
        /// Shelves or unshelves the alarm; a timed shelve ends after shelvingTime milliseconds,
        /// when OnTimedUnshelve is called.
        /// </summary>
        public virtual void SetShelvingState(ISystemContext context, bool shelved, bool oneShot, double shelvingTime)
        {
            unshelveTimer?.Dispose();
            unshelveTimer = null;
            ShelvingState?.SetShelved(shelved, oneShot);
            if (ShelvingState?.UnshelveTime != null)
                ShelvingState.UnshelveTime.Value = shelved && !oneShot ? shelvingTime : 0;
            if (shelved && !oneShot && shelvingTime > 0)
            {
                unshelveTimer = new System.Threading.Timer(_ =>
                {
                    ServiceResult result = OnTimedUnshelve?.Invoke(context, this) ?? ServiceResult.Good;
                    if (ServiceResult.IsGood(result))
                        SetShelvingState(context, false, false, 0);
                }, null, (long)Math.Min(shelvingTime, int.MaxValue), System.Threading.Timeout.Infinite);
            }
            UpdateSuppressedOrShelved();
        }

        private void UpdateSuppressedOrShelved()
        {
            if (SuppressedOrShelved != null)
                SuppressedOrShelved.Value = (SuppressedState?.Id?.Value ?? false) || (ShelvingState?.IsShelved ?? false);
        }

        protected override bool GetRetainState()
        {
            if (!IsEnabled)
                return false;
            return (ActiveState?.Id?.Value ?? false) || base.GetRetainState();
        }
    }

    [Flags]
    public enum LimitAlarmStates
    {
        Inactive = 0,
        HighHigh = 1,
        High = 2,
        Low = 4,
        LowLow = 8
    }

    public class LimitAlarmState : AlarmConditionState
    {
        public LimitAlarmState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.LimitAlarmType; }

        public PropertyState<double> HighHighLimit { get => GetSlot<PropertyState<double>>("HighHighLimit"); set => SetSlot("HighHighLimit", value); }
        public PropertyState<double> HighLimit { get => GetSlot<PropertyState<double>>("HighLimit"); set => SetSlot("HighLimit", value); }
        public PropertyState<double> LowLimit { get => GetSlot<PropertyState<double>>("LowLimit"); set => SetSlot("LowLimit", value); }
        public PropertyState<double> LowLowLimit { get => GetSlot<PropertyState<double>>("LowLowLimit"); set => SetSlot("LowLowLimit", value); }
    }

    public class ExclusiveLimitStateMachineState : FiniteStateMachineState
    {
        public ExclusiveLimitStateMachineState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.ExclusiveLimitStateMachineType; }

        internal void SetLimit(LimitAlarmStates limit)
        {
            // state numbers of the exclusive limit state machine: HighHigh 9329, High 9331, Low 9333, LowLow 9335
            switch (limit)
            {
                case LimitAlarmStates.HighHigh: SetState("HighHigh", 9329); break;
                case LimitAlarmStates.High: SetState("High", 9331); break;
                case LimitAlarmStates.Low: SetState("Low", 9333); break;
                case LimitAlarmStates.LowLow: SetState("LowLow", 9335); break;
                default: CurrentState = null; break;
            }
        }
    }

    public class ExclusiveLimitAlarmState : LimitAlarmState
    {
        public ExclusiveLimitAlarmState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.ExclusiveLimitAlarmType; }

        public ExclusiveLimitStateMachineState LimitState { get => GetSlot<ExclusiveLimitStateMachineState>("LimitState"); set => SetSlot("LimitState", value); }

        protected override void OnCreateChildren(ISystemContext context)
        {
            base.OnCreateChildren(context);
            if (LimitState == null) LimitState = new ExclusiveLimitStateMachineState(this);
        }

        /// <summary>The limit the value is in (the most severe one when several are given).</summary>
        public virtual void SetLimitState(ISystemContext context, LimitAlarmStates limit)
        {
            LimitAlarmStates exclusive = (limit & LimitAlarmStates.HighHigh) != 0 ? LimitAlarmStates.HighHigh
                : (limit & LimitAlarmStates.LowLow) != 0 ? LimitAlarmStates.LowLow
                : (limit & LimitAlarmStates.High) != 0 ? LimitAlarmStates.High
                : (limit & LimitAlarmStates.Low) != 0 ? LimitAlarmStates.Low : LimitAlarmStates.Inactive;
            LimitState?.SetLimit(exclusive);
        }
    }

    public class NonExclusiveLimitAlarmState : LimitAlarmState
    {
        public NonExclusiveLimitAlarmState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.NonExclusiveLimitAlarmType; }

        public TwoStateVariableState HighHighState { get => GetSlot<TwoStateVariableState>("HighHighState"); set => SetSlot("HighHighState", value); }
        public TwoStateVariableState HighState { get => GetSlot<TwoStateVariableState>("HighState"); set => SetSlot("HighState", value); }
        public TwoStateVariableState LowState { get => GetSlot<TwoStateVariableState>("LowState"); set => SetSlot("LowState", value); }
        public TwoStateVariableState LowLowState { get => GetSlot<TwoStateVariableState>("LowLowState"); set => SetSlot("LowLowState", value); }

        /// <summary>Each limit's two-state variable is active when its flag is set.</summary>
        public virtual void SetLimitState(ISystemContext context, LimitAlarmStates limit)
        {
            SetTwoState(HighHighState, (limit & LimitAlarmStates.HighHigh) != 0, "HighHigh active", "HighHigh inactive");
            SetTwoState(HighState, (limit & LimitAlarmStates.High) != 0, "High active", "High inactive");
            SetTwoState(LowState, (limit & LimitAlarmStates.Low) != 0, "Low active", "Low inactive");
            SetTwoState(LowLowState, (limit & LimitAlarmStates.LowLow) != 0, "LowLow active", "LowLow inactive");
        }
    }

    public class ExclusiveLevelAlarmState : ExclusiveLimitAlarmState
    {
        public ExclusiveLevelAlarmState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.ExclusiveLevelAlarmType; }
    }

    public class ExclusiveDeviationAlarmState : ExclusiveLimitAlarmState
    {
        public ExclusiveDeviationAlarmState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.ExclusiveDeviationAlarmType; }

        public PropertyState<NodeId> SetpointNode { get => GetSlot<PropertyState<NodeId>>("SetpointNode"); set => SetSlot("SetpointNode", value); }
    }

    public class ExclusiveRateOfChangeAlarmState : ExclusiveLimitAlarmState
    {
        public ExclusiveRateOfChangeAlarmState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.ExclusiveRateOfChangeAlarmType; }
    }

    public class NonExclusiveLevelAlarmState : NonExclusiveLimitAlarmState
    {
        public NonExclusiveLevelAlarmState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.NonExclusiveLevelAlarmType; }
    }

    public class NonExclusiveDeviationAlarmState : NonExclusiveLimitAlarmState
    {
        public NonExclusiveDeviationAlarmState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.NonExclusiveDeviationAlarmType; }

        public PropertyState<NodeId> SetpointNode { get => GetSlot<PropertyState<NodeId>>("SetpointNode"); set => SetSlot("SetpointNode", value); }
    }

    public class NonExclusiveRateOfChangeAlarmState : NonExclusiveLimitAlarmState
    {
        public NonExclusiveRateOfChangeAlarmState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.NonExclusiveRateOfChangeAlarmType; }
    }

    public class DiscreteAlarmState : AlarmConditionState
    {
        public DiscreteAlarmState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.DiscreteAlarmType; }
    }

    public class OffNormalAlarmState : DiscreteAlarmState
    {
        public OffNormalAlarmState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.OffNormalAlarmType; }

        public PropertyState<NodeId> NormalState { get => GetSlot<PropertyState<NodeId>>("NormalState"); set => SetSlot("NormalState", value); }

        protected override void OnCreateChildren(ISystemContext context)
        {
            base.OnCreateChildren(context);
            if (NormalState == null) NormalState = new PropertyState<NodeId>(this);
        }
    }

    public class TripAlarmState : OffNormalAlarmState
    {
        public TripAlarmState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.TripAlarmType; }
    }

    public class DialogConditionState : ConditionState
    {
        public DialogConditionState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.DialogConditionType; }

        public TwoStateVariableState DialogState { get => GetSlot<TwoStateVariableState>("DialogState"); set => SetSlot("DialogState", value); }
        public PropertyState<LocalizedText> Prompt { get => GetSlot<PropertyState<LocalizedText>>("Prompt"); set => SetSlot("Prompt", value); }
        public PropertyState<LocalizedText[]> ResponseOptionSet { get => GetSlot<PropertyState<LocalizedText[]>>("ResponseOptionSet"); set => SetSlot("ResponseOptionSet", value); }
        public PropertyState<int> DefaultResponse { get => GetSlot<PropertyState<int>>("DefaultResponse"); set => SetSlot("DefaultResponse", value); }
        public PropertyState<int> OkResponse { get => GetSlot<PropertyState<int>>("OkResponse"); set => SetSlot("OkResponse", value); }
        public PropertyState<int> CancelResponse { get => GetSlot<PropertyState<int>>("CancelResponse"); set => SetSlot("CancelResponse", value); }
        public PropertyState<int> LastResponse { get => GetSlot<PropertyState<int>>("LastResponse"); set => SetSlot("LastResponse", value); }
        public MethodState Respond { get => GetSlot<MethodState>("Respond"); set => SetSlot("Respond", value); }

        public DialogResponseEventHandler OnRespond;

        protected override void OnCreateChildren(ISystemContext context)
        {
            base.OnCreateChildren(context);
            if (DialogState == null) DialogState = new TwoStateVariableState(this);
            if (Prompt == null) Prompt = new PropertyState<LocalizedText>(this);
            if (ResponseOptionSet == null) ResponseOptionSet = new PropertyState<LocalizedText[]>(this);
            if (DefaultResponse == null) DefaultResponse = new PropertyState<int>(this);
            if (OkResponse == null) OkResponse = new PropertyState<int>(this);
            if (CancelResponse == null) CancelResponse = new PropertyState<int>(this);
            if (LastResponse == null) LastResponse = new PropertyState<int>(this);
            if (Respond == null) Respond = new MethodState(this);
            Respond.OnCallMethod = (c, m, i, o) =>
            {
                int response = i.Count > 0 ? Convert.ToInt32(i[0]) : -1;
                string[] options = (ResponseOptionSet?.Value ?? new LocalizedText[0]).Select(t => t?.Text).ToArray();
                if (response < 0 || response >= options.Length)
                    return StatusCodes.BadInvalidArgument;
                ServiceResult result = OnRespond?.Invoke(c, this, response) ?? ServiceResult.Good;
                if (ServiceResult.IsGood(result))
                    SetResponse(c, response);
                return result;
            };
        }

        /// <summary>Records the chosen response and closes the dialog.</summary>
        public virtual void SetResponse(ISystemContext context, int response)
        {
            if (LastResponse != null)
                LastResponse.Value = response;
            SetTwoState(DialogState, false, "Active", "Inactive");
            UpdateRetain();
        }

        public virtual void Activate(ISystemContext context)
        {
            SetTwoState(DialogState, true, "Active", "Inactive");
            UpdateRetain();
        }

        protected override bool GetRetainState() => IsEnabled && (DialogState?.Id?.Value ?? false);
    }
}
