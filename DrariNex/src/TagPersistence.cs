using System;
using DevExpress.Xpo;

namespace DrariNex
{
    /// <summary>The stored row of a retained tag (one row per NodeId in the tag's own file).</summary>
    public class TagPersistence : XPObject
    {
        private string nodeId, tagValue, status, friendlyName;
        private uint statusCode;
        private DateTime sourceTimeStamp, serverTimeStamp, lastTotalTimeOn;
        private ushort sourcePicoseconds, serverPicoseconds;
        private double min, max, totAverage, lastDoubleValue;
        private long countUpdates;
        private TimeSpan totalTimeOn;

        public TagPersistence(Session session) : base(session) { }

        [Size(255), Indexed]
        public string NodeId { get { return nodeId; } set { SetPropertyValue(nameof(NodeId), ref nodeId, value); } }
        [Size(SizeAttribute.Unlimited)]
        public string Value { get { return tagValue; } set { SetPropertyValue(nameof(Value), ref tagValue, value); } }
        public uint StatusCode { get { return statusCode; } set { SetPropertyValue(nameof(StatusCode), ref statusCode, value); } }
        [Size(255)]
        public string Status { get { return status; } set { SetPropertyValue(nameof(Status), ref status, value); } }
        public DateTime SourceTimeStamp { get { return sourceTimeStamp; } set { SetPropertyValue(nameof(SourceTimeStamp), ref sourceTimeStamp, value); } }
        public ushort SourcePicoseconds { get { return sourcePicoseconds; } set { SetPropertyValue(nameof(SourcePicoseconds), ref sourcePicoseconds, value); } }
        public DateTime ServerTimeStamp { get { return serverTimeStamp; } set { SetPropertyValue(nameof(ServerTimeStamp), ref serverTimeStamp, value); } }
        public ushort ServerPicoseconds { get { return serverPicoseconds; } set { SetPropertyValue(nameof(ServerPicoseconds), ref serverPicoseconds, value); } }
        public double Min { get { return min; } set { SetPropertyValue(nameof(Min), ref min, value); } }
        public double Max { get { return max; } set { SetPropertyValue(nameof(Max), ref max, value); } }
        [Size(255)]
        public string FriendlyName { get { return friendlyName; } set { SetPropertyValue(nameof(FriendlyName), ref friendlyName, value); } }
        public long CountUpdates { get { return countUpdates; } set { SetPropertyValue(nameof(CountUpdates), ref countUpdates, value); } }
        public double TotAverage { get { return totAverage; } set { SetPropertyValue(nameof(TotAverage), ref totAverage, value); } }
        public double LastDoubleValue { get { return lastDoubleValue; } set { SetPropertyValue(nameof(LastDoubleValue), ref lastDoubleValue, value); } }
        public TimeSpan TotalTimeOn { get { return totalTimeOn; } set { SetPropertyValue(nameof(TotalTimeOn), ref totalTimeOn, value); } }
        public DateTime LastTotalTimeOn { get { return lastTotalTimeOn; } set { SetPropertyValue(nameof(LastTotalTimeOn), ref lastTotalTimeOn, value); } }
    }
}
