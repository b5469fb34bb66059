using System;
using DevExpress.Xpo;

namespace UFUAHistorianModel
{
    /// <summary>One logged event or audit entry (table _tblAuditLog, which the DeleteHistoryData
    /// tool purges).</summary>
    [Persistent("_tblAuditLog")]
    public class UFUAAuditLogItem : XPObject
    {
        private Guid eventId;
        private string eventType, sourceNode, sourceName, eventMessage, eventDetails, eventComment, eventState, userName;
        private DateTime eventDateTime, eventDateTimeUtc;
        private DateTime? redundancySyncTime;
        private TimeSpan eventDuration;
        private ulong eventOccurence, eventSequence;
        private ushort severity;

        public UFUAAuditLogItem(Session session) : base(session) { }

        public Guid EventId { get { return eventId; } set { SetPropertyValue(nameof(EventId), ref eventId, value); } }
        [Size(255)]
        public string EventType { get { return eventType; } set { SetPropertyValue(nameof(EventType), ref eventType, value); } }
        [Size(255), Indexed]
        public string SourceNode { get { return sourceNode; } set { SetPropertyValue(nameof(SourceNode), ref sourceNode, value); } }
        [Size(255)]
        public string SourceName { get { return sourceName; } set { SetPropertyValue(nameof(SourceName), ref sourceName, value); } }
        public DateTime EventDateTime { get { return eventDateTime; } set { SetPropertyValue(nameof(EventDateTime), ref eventDateTime, value); } }
        [Indexed]
        public DateTime EventDateTimeUtc { get { return eventDateTimeUtc; } set { SetPropertyValue(nameof(EventDateTimeUtc), ref eventDateTimeUtc, value); } }
        [Size(SizeAttribute.Unlimited)]
        public string EventMessage { get { return eventMessage; } set { SetPropertyValue(nameof(EventMessage), ref eventMessage, value); } }
        [Size(SizeAttribute.Unlimited)]
        public string EventDetails { get { return eventDetails; } set { SetPropertyValue(nameof(EventDetails), ref eventDetails, value); } }
        [Size(SizeAttribute.Unlimited)]
        public string EventComment { get { return eventComment; } set { SetPropertyValue(nameof(EventComment), ref eventComment, value); } }
        [Size(255)]
        public string EventState { get { return eventState; } set { SetPropertyValue(nameof(EventState), ref eventState, value); } }
        public TimeSpan EventDuration { get { return eventDuration; } set { SetPropertyValue(nameof(EventDuration), ref eventDuration, value); } }
        public ulong EventOccurence { get { return eventOccurence; } set { SetPropertyValue(nameof(EventOccurence), ref eventOccurence, value); } }
        public ulong EventSequence { get { return eventSequence; } set { SetPropertyValue(nameof(EventSequence), ref eventSequence, value); } }
        public ushort Severity { get { return severity; } set { SetPropertyValue(nameof(Severity), ref severity, value); } }
        [Size(255)]
        public string UserName { get { return userName; } set { SetPropertyValue(nameof(UserName), ref userName, value); } }
        public DateTime? RedundancySyncTime { get { return redundancySyncTime; } set { SetPropertyValue(nameof(RedundancySyncTime), ref redundancySyncTime, value); } }

        /// <summary>The event time, as the server's event history read takes it from each record.</summary>
        [NonPersistent]
        public DateTime Time => EventDateTimeUtc;
    }
}
