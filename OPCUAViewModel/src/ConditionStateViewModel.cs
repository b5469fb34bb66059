using System;
using Opc.Ua;
using Opc.Ua.Client;
using ViewModelLib;

namespace OPCUAViewModel
{
    /// <summary>
    /// The state of one condition (alarm) as its last event reported it, on the event item of a
    /// notifier, with the calls that acknowledge or confirm it on the server.
    /// </summary>
    public class ConditionStateViewModel : TreeViewItemViewModel
    {
        /// <summary>
        /// The event fields an event item selects, in this order (see FromEvent).
        /// </summary>
        internal static EventFilter CreateEventFilter()
        {
            EventFilter filter = new EventFilter();
            filter.SelectClauses.Add(new SimpleAttributeOperand(ObjectTypeIds.BaseEventType, new QualifiedName("EventId")));
            filter.SelectClauses.Add(new SimpleAttributeOperand(ObjectTypeIds.BaseEventType, new QualifiedName(BrowseNames.SourceName)));
            filter.SelectClauses.Add(new SimpleAttributeOperand(ObjectTypeIds.BaseEventType, new QualifiedName("Time")));
            filter.SelectClauses.Add(new SimpleAttributeOperand(ObjectTypeIds.BaseEventType, new QualifiedName("Message")));
            filter.SelectClauses.Add(new SimpleAttributeOperand(ObjectTypeIds.BaseEventType, new QualifiedName("Severity")));
            filter.SelectClauses.Add(new SimpleAttributeOperand { TypeDefinitionId = ObjectTypeIds.ConditionType, AttributeId = Attributes.NodeId });
            filter.SelectClauses.Add(new SimpleAttributeOperand(ObjectTypeIds.ConditionType, new QualifiedName("ConditionName")));
            filter.SelectClauses.Add(new SimpleAttributeOperand(ObjectTypeIds.ConditionType, new QualifiedName("Retain")));
            filter.SelectClauses.Add(new SimpleAttributeOperand(ObjectTypeIds.AlarmConditionType, new[] { new QualifiedName(BrowseNames.ActiveState), new QualifiedName("Id") }));
            filter.SelectClauses.Add(new SimpleAttributeOperand(ObjectTypeIds.AcknowledgeableConditionType, new[] { new QualifiedName(BrowseNames.AckedState), new QualifiedName("Id") }));
            filter.SelectClauses.Add(new SimpleAttributeOperand(ObjectTypeIds.AcknowledgeableConditionType, new[] { new QualifiedName(BrowseNames.ConfirmedState), new QualifiedName("Id") }));
            return filter;
        }

        private readonly MonitoredItemViewModel parent;

        private ConditionStateViewModel(MonitoredItemViewModel parent, NodeId conditionId)
            : base(parent, false)
        {
            this.parent = parent;
            ConditionId = conditionId;
        }

        /// <summary>
        /// The condition an event reports, with its state taken from the event's fields; null for
        /// an event that is not about a condition.
        /// </summary>
        internal static ConditionStateViewModel FromEvent(MonitoredItemViewModel parent, VariantCollection fields)
        {
            if (fields.Count < 11 || !(fields[5].Value is NodeId conditionId))
                return null;
            ConditionStateViewModel condition = new ConditionStateViewModel(parent, conditionId)
            {
                EventId = fields[0].Value as byte[],
                SourceName = fields[1].Value as string,
                Time = fields[2].Value is DateTime time ? time : DateTime.MinValue,
                Message = fields[3].Value?.ToString(),
                Severity = fields[4].Value == null ? (ushort)0 : Convert.ToUInt16(fields[4].Value),
                ConditionName = fields[6].Value as string,
                Retain = fields[7].Value is bool retain && retain,
                IsActive = fields[8].Value is bool active && active,
                IsAcked = fields[9].Value is bool acked && acked,
                IsConfirmed = fields[10].Value is bool confirmed && confirmed
            };
            condition.Title = condition.ConditionName;
            return condition;
        }

        public NodeId ConditionId { get; }

        public string NodeIdString => ConditionId.ToString();

        public byte[] EventId { get; private set; }

        public string SourceName { get; private set; }

        public string ConditionName { get; private set; }

        public DateTime Time { get; private set; }

        public string Message { get; private set; }

        public ushort Severity { get; private set; }

        /// <summary>False once the server no longer keeps the condition for display.</summary>
        public bool Retain { get; private set; }

        public bool IsActive { get; private set; }

        public bool IsAcked { get; private set; }

        public bool IsConfirmed { get; private set; }

        public bool IsEnableCallAcknowledge => !IsAcked;

        public bool IsEnableCallConfirm => IsAcked && !IsConfirmed;

        /// <summary>
        /// Acknowledges the condition's last event on the server. With updateState, the state
        /// shown here changes at once instead of with the server's next event.
        /// </summary>
        public void CallAcknowledge(bool updateState)
        {
            Call(MethodIds.AcknowledgeableConditionType_Acknowledge);
            if (updateState)
                IsAcked = true;
        }

        public void CallConfirm(bool updateState)
        {
            Call(MethodIds.AcknowledgeableConditionType_Confirm);
            if (updateState)
                IsConfirmed = true;
        }

        private void Call(NodeId methodId)
        {
            Session session = parent.GetSubscriptionViewModelParent().GetSessionViewModelParent().Session;
            if (session == null)
                throw new ServiceResultException(StatusCodes.BadNotConnected);
            session.Call(ConditionId, methodId, EventId, new LocalizedText(string.Empty));
        }
    }
}
