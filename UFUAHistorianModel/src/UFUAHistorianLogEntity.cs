using System;
using Opc.Ua;

namespace UFUAHistorianModel
{
    /// <summary>
    /// One historized node as the server registers it with the historian logger: where and how
    /// its values are recorded, and the current and previous value to record.
    /// </summary>
    public class UFUAHistorianLogEntity : ICloneable
    {
        public string NodeId;
        public string Name;
        public string Description;
        public string HistoricalName;
        public string HistoricalConnection;
        public NodeId DataType;
        public uint ArrayDimension;
        public TimeSpan MaxAge;
        public double ExceptionDeviation;
        public ExceptionDeviationFormat ExceptionDeviationFormat;
        public Opc.Ua.Range range;
        public Opc.Ua.Range instrumentRange;
        public TimeSpan MinTimeInterval;
        public TimeSpan MaxTimeInterval;
        public TimeSpan ErrorTimeInterval;
        public int MaxErrorBeforeFlush;
        public int MaxErrorCacheSize;
        public bool Stepped;
        public bool OnlyGood;
        public bool Enabled;
        public bool EnableDataProtection;

        public DataValue value;
        public DataValue valueBefore;
        public string resolvedValue;
        public string resolvedValueBefore;
        public string User;
        public string Reason;
        /// <summary>The UTC time the value is recorded at.</summary>
        public DateTime RecordDateTime;

        public UFUAHistorianLogEntity()
        {
        }

        public UFUAHistorianLogEntity(UFUAHistorianLogEntity entity)
        {
            foreach (var field in typeof(UFUAHistorianLogEntity).GetFields())
                field.SetValue(this, field.GetValue(entity));
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>Takes the values to record (current, previous, their texts, user and reason).</summary>
        public void UpdateRecordingValues(UFUAHistorianLogEntity entity)
        {
            value = entity.value;
            valueBefore = entity.valueBefore;
            resolvedValue = entity.resolvedValue;
            resolvedValueBefore = entity.resolvedValueBefore;
            User = entity.User;
            Reason = entity.Reason;
        }
    }
}
