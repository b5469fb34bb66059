using System;
using DevExpress.Xpo;

namespace UFUAModel
{
    /// <summary>
    /// A named history setting that tags use (UFUATag.HistorianSettings): where and how the
    /// tag's values are logged, and the aggregate configuration of its history.
    /// </summary>
    public class UFUAHistorianSettings : UFUABaseObject
    {
        public UFUAHistorianSettings(Session session) : base(session) { }

        public bool? Enabled { get => GetPropertyValue<bool?>(nameof(Enabled)); set => SetPropertyValue(nameof(Enabled), value); }
        /// <summary>Connection of the history store; empty for the configuration's default.</summary>
        [Size(SizeAttribute.Unlimited)]
        public string ConnectionSettings { get => GetPropertyValue<string>(nameof(ConnectionSettings)); set => SetPropertyValue(nameof(ConnectionSettings), value); }
        public string TableName { get => GetPropertyValue<string>(nameof(TableName)); set => SetPropertyValue(nameof(TableName), value); }
        public bool EnableDataProtection { get => GetPropertyValue<bool>(nameof(EnableDataProtection)); set => SetPropertyValue(nameof(EnableDataProtection), value); }
        public bool IsNestedSetting { get => GetPropertyValue<bool>(nameof(IsNestedSetting)); set => SetPropertyValue(nameof(IsNestedSetting), value); }
        public TimeSpan MinTimeInterval { get => GetPropertyValue<TimeSpan>(nameof(MinTimeInterval)); set => SetPropertyValue(nameof(MinTimeInterval), value); }
        public TimeSpan MaxTimeInterval { get => GetPropertyValue<TimeSpan>(nameof(MaxTimeInterval)); set => SetPropertyValue(nameof(MaxTimeInterval), value); }
        public bool Stepped { get => GetPropertyValue<bool>(nameof(Stepped)); set => SetPropertyValue(nameof(Stepped), value); }
        public byte PercentDataGood { get => GetPropertyValue<byte>(nameof(PercentDataGood)); set => SetPropertyValue(nameof(PercentDataGood), value); }
        public byte PercentDataBad { get => GetPropertyValue<byte>(nameof(PercentDataBad)); set => SetPropertyValue(nameof(PercentDataBad), value); }
        public bool TreatUncertainAsBad { get => GetPropertyValue<bool>(nameof(TreatUncertainAsBad)); set => SetPropertyValue(nameof(TreatUncertainAsBad), value); }
        public TimeSpan MaxAge { get => GetPropertyValue<TimeSpan>(nameof(MaxAge)); set => SetPropertyValue(nameof(MaxAge), value); }
        public double ExceptionDeviation { get => GetPropertyValue<double>(nameof(ExceptionDeviation)); set => SetPropertyValue(nameof(ExceptionDeviation), value); }
        public Opc.Ua.ExceptionDeviationFormat? ExceptionDeviationFormat { get => GetPropertyValue<Opc.Ua.ExceptionDeviationFormat?>(nameof(ExceptionDeviationFormat)); set => SetPropertyValue(nameof(ExceptionDeviationFormat), value); }
        public bool RecordOnlyOnQualityGood { get => GetPropertyValue<bool>(nameof(RecordOnlyOnQualityGood)); set => SetPropertyValue(nameof(RecordOnlyOnQualityGood), value); }
        /// <summary>Seconds to wait before retrying a failed write.</summary>
        public int? WaitRetryTime { get => GetPropertyValue<int?>(nameof(WaitRetryTime)); set => SetPropertyValue(nameof(WaitRetryTime), value); }
        public int? MaxErrorBeforeFlush { get => GetPropertyValue<int?>(nameof(MaxErrorBeforeFlush)); set => SetPropertyValue(nameof(MaxErrorBeforeFlush), value); }
        public int? MaxErrorCacheSize { get => GetPropertyValue<int?>(nameof(MaxErrorCacheSize)); set => SetPropertyValue(nameof(MaxErrorCacheSize), value); }
        /// <summary>Tag that switches the logging on and off; Empty when always on.</summary>
        [DevExpress.Xpo.ValueConverter(typeof(TagEntityReferenceConverter))]
        public TagEntityReference EnableTag { get => GetPropertyValue<TagEntityReference>(nameof(EnableTag)) ?? TagEntityReference.Empty; set => SetPropertyValue(nameof(EnableTag), value); }
        public bool UseSlopedExtrapolation { get => GetPropertyValue<bool>(nameof(UseSlopedExtrapolation)); set => SetPropertyValue(nameof(UseSlopedExtrapolation), value); }
    }
}
