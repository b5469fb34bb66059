using System;
using DevExpress.Xpo;

namespace UFUAHistorianModel
{
    /// <summary>One recorded value of a historized node (see UFUAAuditDataLog). A value replaced
    /// or deleted through a history update keeps its row, marked Deleted with its UpdatedUtcTime.</summary>
    [Persistent("UFUA_Data_AuditData_Items")]
    public class UFUAAuditDataItem : XPObject
    {
        private int dataLogRef;
        private DateTime recordDateTimeUtc, recordDateTime, sourceTimeStamp, serverTimeStamp;
        private DateTime? redundancySyncTime, updatedTime, updatedUtcTime;
        private ushort recordDateTimeMilliseconds, sourcePicoseconds, serverPicoseconds;
        private string name, itemValue, valueBefore, status, reason, userName;
        private Guid eventId;
        private uint statusCode;
        private double? dValueField, dValueBeforeField;
        private bool deleted;

        public UFUAAuditDataItem(Session session) : base(session) { }

        [Indexed]
        public int DataLogRef { get { return dataLogRef; } set { SetPropertyValue(nameof(DataLogRef), ref dataLogRef, value); } }
        public DateTime RecordDateTimeUtc { get { return recordDateTimeUtc; } set { SetPropertyValue(nameof(RecordDateTimeUtc), ref recordDateTimeUtc, value); } }
        public DateTime RecordDateTime { get { return recordDateTime; } set { SetPropertyValue(nameof(RecordDateTime), ref recordDateTime, value); } }
        public ushort RecordDateTimeMilliseconds { get { return recordDateTimeMilliseconds; } set { SetPropertyValue(nameof(RecordDateTimeMilliseconds), ref recordDateTimeMilliseconds, value); } }
        [Size(255)]
        public string Name { get { return name; } set { SetPropertyValue(nameof(Name), ref name, value); } }
        public Guid EventId { get { return eventId; } set { SetPropertyValue(nameof(EventId), ref eventId, value); } }
        public uint StatusCode { get { return statusCode; } set { SetPropertyValue(nameof(StatusCode), ref statusCode, value); } }
        [Size(255)]
        public string Status { get { return status; } set { SetPropertyValue(nameof(Status), ref status, value); } }
        public DateTime SourceTimeStamp { get { return sourceTimeStamp; } set { SetPropertyValue(nameof(SourceTimeStamp), ref sourceTimeStamp, value); } }
        public ushort SourcePicoseconds { get { return sourcePicoseconds; } set { SetPropertyValue(nameof(SourcePicoseconds), ref sourcePicoseconds, value); } }
        public DateTime ServerTimeStamp { get { return serverTimeStamp; } set { SetPropertyValue(nameof(ServerTimeStamp), ref serverTimeStamp, value); } }
        public ushort ServerPicoseconds { get { return serverPicoseconds; } set { SetPropertyValue(nameof(ServerPicoseconds), ref serverPicoseconds, value); } }
        [Size(SizeAttribute.Unlimited)]
        public string Value { get { return itemValue; } set { SetPropertyValue(nameof(Value), ref itemValue, value); } }
        [Size(SizeAttribute.Unlimited)]
        public string ValueBefore { get { return valueBefore; } set { SetPropertyValue(nameof(ValueBefore), ref valueBefore, value); } }
        public double? dValue { get { return dValueField; } set { SetPropertyValue(nameof(dValue), ref dValueField, value); } }
        public double? dValueBefore { get { return dValueBeforeField; } set { SetPropertyValue(nameof(dValueBefore), ref dValueBeforeField, value); } }
        [Size(SizeAttribute.Unlimited)]
        public string Reason { get { return reason; } set { SetPropertyValue(nameof(Reason), ref reason, value); } }
        [Size(255)]
        public string UserName { get { return userName; } set { SetPropertyValue(nameof(UserName), ref userName, value); } }
        public DateTime? RedundancySyncTime { get { return redundancySyncTime; } set { SetPropertyValue(nameof(RedundancySyncTime), ref redundancySyncTime, value); } }
        public DateTime? UpdatedTime { get { return updatedTime; } set { SetPropertyValue(nameof(UpdatedTime), ref updatedTime, value); } }
        public DateTime? UpdatedUtcTime { get { return updatedUtcTime; } set { SetPropertyValue(nameof(UpdatedUtcTime), ref updatedUtcTime, value); } }
        public bool Deleted { get { return deleted; } set { SetPropertyValue(nameof(Deleted), ref deleted, value); } }
    }
}
