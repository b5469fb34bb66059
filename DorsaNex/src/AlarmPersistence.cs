using System;
using DevExpress.Xpo;
using Opc.Ua;

namespace DorsaNex
{
    /// <summary>
    /// The stored state of an alarm or of one of its branches (ParentId set), one row per node,
    /// in the alarm's persistence store (SourceState.SaveAlarmStatus / LoadAlarmStatus).
    /// </summary>
    public class AlarmPersistence : XPObject
    {
        public AlarmPersistence(Session session) : base(session) { }

        private string nodeId;
        private string parentId;
        private string comment;
        private string userName;
        private DataValue[] tagAliasValue;
        private double value;
        private uint quality;
        private AlarmState state;
        private bool offline;
        private ulong occurence;
        private ulong sequence;
        private DateTime timeStamp;
        private DateTime lastTimeUpdated;
        private DateTime enableTime;
        private DateTime acknowledgeTime;
        private DateTime confirmTime;
        private DateTime suppressTime;
        private DateTime activeTime;
        private DateTime shelvingTime;

        [Size(SizeAttribute.Unlimited)]
        public string NodeId { get { return nodeId; } set { SetPropertyValue(nameof(NodeId), ref nodeId, value); } }
        [Size(SizeAttribute.Unlimited)]
        public string ParentId { get { return parentId; } set { SetPropertyValue(nameof(ParentId), ref parentId, value); } }
        [Size(SizeAttribute.Unlimited)]
        public string Comment { get { return comment; } set { SetPropertyValue(nameof(Comment), ref comment, value); } }
        public string UserName { get { return userName; } set { SetPropertyValue(nameof(UserName), ref userName, value); } }
        [ValueConverter(typeof(ConvertDataValue))]
        public DataValue[] TagAliasValue { get { return tagAliasValue; } set { SetPropertyValue(nameof(TagAliasValue), ref tagAliasValue, value); } }
        public double Value { get { return value; } set { SetPropertyValue(nameof(Value), ref this.value, value); } }
        public uint Quality { get { return quality; } set { SetPropertyValue(nameof(Quality), ref quality, value); } }
        public AlarmState State { get { return state; } set { SetPropertyValue(nameof(State), ref state, value); } }
        public bool Offline { get { return offline; } set { SetPropertyValue(nameof(Offline), ref offline, value); } }
        public ulong Occurence { get { return occurence; } set { SetPropertyValue(nameof(Occurence), ref occurence, value); } }
        public ulong Sequence { get { return sequence; } set { SetPropertyValue(nameof(Sequence), ref sequence, value); } }
        public DateTime TimeStamp { get { return timeStamp; } set { SetPropertyValue(nameof(TimeStamp), ref timeStamp, value); } }
        public DateTime LastTimeUpdated { get { return lastTimeUpdated; } set { SetPropertyValue(nameof(LastTimeUpdated), ref lastTimeUpdated, value); } }
        public DateTime EnableTime { get { return enableTime; } set { SetPropertyValue(nameof(EnableTime), ref enableTime, value); } }
        public DateTime AcknowledgeTime { get { return acknowledgeTime; } set { SetPropertyValue(nameof(AcknowledgeTime), ref acknowledgeTime, value); } }
        public DateTime ConfirmTime { get { return confirmTime; } set { SetPropertyValue(nameof(ConfirmTime), ref confirmTime, value); } }
        public DateTime SuppressTime { get { return suppressTime; } set { SetPropertyValue(nameof(SuppressTime), ref suppressTime, value); } }
        public DateTime ActiveTime { get { return activeTime; } set { SetPropertyValue(nameof(ActiveTime), ref activeTime, value); } }
        public DateTime ShelvingTime { get { return shelvingTime; } set { SetPropertyValue(nameof(ShelvingTime), ref shelvingTime, value); } }
    }
}
