using System;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using Opc.Ua;
using StatDef;

namespace UFUAModel
{
    /// <summary>Comparison of a trip alarm between the tag's value and its activation value.</summary>
    public enum TripCondition
    {
        Equals,
        NotEqual,
        LessThan,
        LessThanOrEqual,
        GreaterThan,
        GreaterThanOrEqual,
    }

    /// <summary>
    /// A reference to a tag by its NodeId Guid (stored in a Guid column). Empty refers to no tag;
    /// Reserved marks a data-logger column that is not a tag.
    /// </summary>
    public class TagEntityReference
    {
        public static readonly TagEntityReference Empty = new TagEntityReference(System.Guid.Empty);
        public static readonly TagEntityReference Reserved = new TagEntityReference(new Guid("ffffffff-ffff-ffff-ffff-ffffffffffff"));

        public TagEntityReference(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; }

        public bool IsEmpty() => Guid == System.Guid.Empty;

        /// <summary>The node of the referenced tag in the server's namespace.</summary>
        public NodeId ResolveNodeId(ushort namespaceIndex) => new NodeId(Guid, namespaceIndex);

        public override bool Equals(object obj) => obj is TagEntityReference other && other.Guid == Guid;
        public override int GetHashCode() => Guid.GetHashCode();
        public override string ToString() => Guid.ToString();
    }

    /// <summary>Stores a TagEntityReference as its Guid; a missing value reads back as Empty.</summary>
    public class TagEntityReferenceConverter : ValueConverter
    {
        public override Type StorageType => typeof(Guid);
        public override object ConvertToStorageType(object value) => ((value as TagEntityReference) ?? TagEntityReference.Empty).Guid;
        public override object ConvertFromStorageType(object value) => value is Guid guid ? new TagEntityReference(guid) : TagEntityReference.Empty;
    }

    /// <summary>An alarm area: nested areas, their alarm sources, and the tags that receive the
    /// area's alarm and message counters.</summary>
    public class UFUAArea : UFUABaseObject
    {
        /// <summary>Separates the areas of a source path ("Plant.Line1.Pump").</summary>
        public const char AreaSeparator = '.';

        public UFUAArea(Session session) : base(session) { }

        [Association("UFUAArea-UFUAAreas")]
        public UFUAArea Parent { get => GetPropertyValue<UFUAArea>(nameof(Parent)); set => SetPropertyValue(nameof(Parent), value); }
        [Association("UFUAArea-UFUAAreas"), Aggregated]
        public XPCollection<UFUAArea> UFUAAreas => GetCollection<UFUAArea>(nameof(UFUAAreas));
        [Association("UFUAArea-DorsaNexSources"), Aggregated]
        public XPCollection<DorsaNexSource> DorsaNexSources => GetCollection<DorsaNexSource>(nameof(DorsaNexSources));

        [ValueConverter(typeof(TagEntityReferenceConverter))]
        public TagEntityReference AlarmsNumActiveOnTag { get => Tag(nameof(AlarmsNumActiveOnTag)); set => SetPropertyValue(nameof(AlarmsNumActiveOnTag), value); }
        [ValueConverter(typeof(TagEntityReferenceConverter))]
        public TagEntityReference AlarmsNumActiveOffTag { get => Tag(nameof(AlarmsNumActiveOffTag)); set => SetPropertyValue(nameof(AlarmsNumActiveOffTag), value); }
        [ValueConverter(typeof(TagEntityReferenceConverter))]
        public TagEntityReference AlarmsNumActiveOnOffTag { get => Tag(nameof(AlarmsNumActiveOnOffTag)); set => SetPropertyValue(nameof(AlarmsNumActiveOnOffTag), value); }
        [ValueConverter(typeof(TagEntityReferenceConverter))]
        public TagEntityReference AlarmsNumEnabledTag { get => Tag(nameof(AlarmsNumEnabledTag)); set => SetPropertyValue(nameof(AlarmsNumEnabledTag), value); }
        [ValueConverter(typeof(TagEntityReferenceConverter))]
        public TagEntityReference AlarmsNumNotAckTag { get => Tag(nameof(AlarmsNumNotAckTag)); set => SetPropertyValue(nameof(AlarmsNumNotAckTag), value); }
        [ValueConverter(typeof(TagEntityReferenceConverter))]
        public TagEntityReference AlarmsNumShelvedTag { get => Tag(nameof(AlarmsNumShelvedTag)); set => SetPropertyValue(nameof(AlarmsNumShelvedTag), value); }
        [ValueConverter(typeof(TagEntityReferenceConverter))]
        public TagEntityReference MessagesNumActiveOnTag { get => Tag(nameof(MessagesNumActiveOnTag)); set => SetPropertyValue(nameof(MessagesNumActiveOnTag), value); }
        [ValueConverter(typeof(TagEntityReferenceConverter))]
        public TagEntityReference MessagesNumEnabledTag { get => Tag(nameof(MessagesNumEnabledTag)); set => SetPropertyValue(nameof(MessagesNumEnabledTag), value); }
        [ValueConverter(typeof(TagEntityReferenceConverter))]
        public TagEntityReference MessagesNumShelvedTag { get => Tag(nameof(MessagesNumShelvedTag)); set => SetPropertyValue(nameof(MessagesNumShelvedTag), value); }

        private TagEntityReference Tag(string name) => GetPropertyValue<TagEntityReference>(name) ?? TagEntityReference.Empty;
    }

    /// <summary>An alarm source of an area: its alarm definitions become its conditions.</summary>
    public class DorsaNexSource : UFUABaseObject
    {
        public DorsaNexSource(Session session) : base(session) { }

        [Association("UFUAArea-DorsaNexSources")]
        public UFUAArea Area { get => GetPropertyValue<UFUAArea>(nameof(Area)); set => SetPropertyValue(nameof(Area), value); }
        [Association("DorsaNexSource-Definitions"), Aggregated]
        public XPCollection<DorsaNexDefinition> Definitions => GetCollection<DorsaNexDefinition>(nameof(Definitions));

        /// <summary>The source's path: its areas and its name, joined with the area separator.</summary>
        public string GetRelativeName()
        {
            string name = Name;
            for (UFUAArea area = Area; area != null; area = area.Parent)
                name = area.Name + UFUAArea.AreaSeparator + name;
            return name;
        }
    }

    /// <summary>An alarm definition: type, limits, timing and the members its conditions get.</summary>
    public class DorsaNexDefinition : UFUABaseObject
    {
        public DorsaNexDefinition(Session session) : base(session) { }

        /// <summary>The alarm source the definition belongs to.</summary>
        [Association("DorsaNexSource-Definitions")]
        public DorsaNexSource DorsaNexDefinitions { get => GetPropertyValue<DorsaNexSource>(nameof(DorsaNexDefinitions)); set => SetPropertyValue(nameof(DorsaNexDefinitions), value); }

        public AlarmType? AlarmType { get => GetPropertyValue<AlarmType?>(nameof(AlarmType)); set => SetPropertyValue(nameof(AlarmType), value); }
        public StatProps StatisticData { get => GetPropertyValue<StatProps>(nameof(StatisticData)); set => SetPropertyValue(nameof(StatisticData), value); }
        public int? Severity { get => GetPropertyValue<int?>(nameof(Severity)); set => SetPropertyValue(nameof(Severity), value); }
        public TripCondition? ConditionType { get => GetPropertyValue<TripCondition?>(nameof(ConditionType)); set => SetPropertyValue(nameof(ConditionType), value); }
        public ExceptionDeviationFormat? DeviationType { get => GetPropertyValue<ExceptionDeviationFormat?>(nameof(DeviationType)); set => SetPropertyValue(nameof(DeviationType), value); }
        public double? ActivationValue { get => GetPropertyValue<double?>(nameof(ActivationValue)); set => SetPropertyValue(nameof(ActivationValue), value); }
        public bool EnableHighHighLimit { get => GetPropertyValue<bool>(nameof(EnableHighHighLimit)); set => SetPropertyValue(nameof(EnableHighHighLimit), value); }
        public bool EnableHighLimit { get => GetPropertyValue<bool>(nameof(EnableHighLimit)); set => SetPropertyValue(nameof(EnableHighLimit), value); }
        public bool EnableLowLimit { get => GetPropertyValue<bool>(nameof(EnableLowLimit)); set => SetPropertyValue(nameof(EnableLowLimit), value); }
        public bool EnableLowLowLimit { get => GetPropertyValue<bool>(nameof(EnableLowLowLimit)); set => SetPropertyValue(nameof(EnableLowLowLimit), value); }
        public double HighHighLimit { get => GetPropertyValue<double>(nameof(HighHighLimit)); set => SetPropertyValue(nameof(HighHighLimit), value); }
        public double HighLimit { get => GetPropertyValue<double>(nameof(HighLimit)); set => SetPropertyValue(nameof(HighLimit), value); }
        public double LowLimit { get => GetPropertyValue<double>(nameof(LowLimit)); set => SetPropertyValue(nameof(LowLimit), value); }
        public double LowLowLimit { get => GetPropertyValue<double>(nameof(LowLowLimit)); set => SetPropertyValue(nameof(LowLowLimit), value); }
        public TimeSpan TimeUnit { get => GetPropertyValue<TimeSpan>(nameof(TimeUnit)); set => SetPropertyValue(nameof(TimeUnit), value); }
        public TimeSpan DelayTimeOn { get => GetPropertyValue<TimeSpan>(nameof(DelayTimeOn)); set => SetPropertyValue(nameof(DelayTimeOn), value); }
        public TimeSpan DelayTimeOff { get => GetPropertyValue<TimeSpan>(nameof(DelayTimeOff)); set => SetPropertyValue(nameof(DelayTimeOff), value); }
        public bool UseTimeStamp { get => GetPropertyValue<bool>(nameof(UseTimeStamp)); set => SetPropertyValue(nameof(UseTimeStamp), value); }
        public bool SaveBranches { get => GetPropertyValue<bool>(nameof(SaveBranches)); set => SetPropertyValue(nameof(SaveBranches), value); }
        public bool? SaveEventsLog { get => GetPropertyValue<bool?>(nameof(SaveEventsLog)); set => SetPropertyValue(nameof(SaveEventsLog), value); }
        public bool? SupportAck { get => GetPropertyValue<bool?>(nameof(SupportAck)); set => SetPropertyValue(nameof(SupportAck), value); }
        public bool? SupportReset { get => GetPropertyValue<bool?>(nameof(SupportReset)); set => SetPropertyValue(nameof(SupportReset), value); }
        public string SoundFile { get => GetPropertyValue<string>(nameof(SoundFile)); set => SetPropertyValue(nameof(SoundFile), value); }
        public bool RepeatSoundContinuously { get => GetPropertyValue<bool>(nameof(RepeatSoundContinuously)); set => SetPropertyValue(nameof(RepeatSoundContinuously), value); }
        public bool? CreateAlrMemberAckedState { get => GetPropertyValue<bool?>(nameof(CreateAlrMemberAckedState)); set => SetPropertyValue(nameof(CreateAlrMemberAckedState), value); }
        public bool? CreateAlrMemberConfirmedState { get => GetPropertyValue<bool?>(nameof(CreateAlrMemberConfirmedState)); set => SetPropertyValue(nameof(CreateAlrMemberConfirmedState), value); }
        public bool? CreateAlrMemberConfirm { get => GetPropertyValue<bool?>(nameof(CreateAlrMemberConfirm)); set => SetPropertyValue(nameof(CreateAlrMemberConfirm), value); }
        public bool? CreateAlrMemberSuppressedState { get => GetPropertyValue<bool?>(nameof(CreateAlrMemberSuppressedState)); set => SetPropertyValue(nameof(CreateAlrMemberSuppressedState), value); }
        public bool? CreateAlrMemberShelvingState { get => GetPropertyValue<bool?>(nameof(CreateAlrMemberShelvingState)); set => SetPropertyValue(nameof(CreateAlrMemberShelvingState), value); }
        public bool? CreateAlrMemberEnabledState { get => GetPropertyValue<bool?>(nameof(CreateAlrMemberEnabledState)); set => SetPropertyValue(nameof(CreateAlrMemberEnabledState), value); }
        public bool? CreateAlrMemberActiveState { get => GetPropertyValue<bool?>(nameof(CreateAlrMemberActiveState)); set => SetPropertyValue(nameof(CreateAlrMemberActiveState), value); }
        public bool? CreateAlrMemberQuality { get => GetPropertyValue<bool?>(nameof(CreateAlrMemberQuality)); set => SetPropertyValue(nameof(CreateAlrMemberQuality), value); }
        public bool? CreateAlrMemberLocalTime { get => GetPropertyValue<bool?>(nameof(CreateAlrMemberLocalTime)); set => SetPropertyValue(nameof(CreateAlrMemberLocalTime), value); }
    }

    /// <summary>
    /// A tag's alarm: the tag (UFUATagAss) checked against a definition, optionally through an
    /// expression, with tags that enable it, give its limits or its activation value, and alias
    /// tags the expression and message may name as {0}, {1}, ...
    /// </summary>
    public class DorsaNexThreshold : UFUABaseObject
    {
        public DorsaNexThreshold(Session session) : base(session) { }

        public UFUATag UFUATagAss { get => GetPropertyValue<UFUATag>(nameof(UFUATagAss)); set => SetPropertyValue(nameof(UFUATagAss), value); }
        public DorsaNexDefinition DorsaNexDefinitionRef { get => GetPropertyValue<DorsaNexDefinition>(nameof(DorsaNexDefinitionRef)); set => SetPropertyValue(nameof(DorsaNexDefinitionRef), value); }
        [Size(SizeAttribute.Unlimited)]
        public string Expression { get => GetPropertyValue<string>(nameof(Expression)); set => SetPropertyValue(nameof(Expression), value); }
        /// <summary>Message of the alarm; {0} is the tag's name.</summary>
        public string Message { get => GetPropertyValue<string>(nameof(Message)); set => SetPropertyValue(nameof(Message), value); }
        public bool? Enabled { get => GetPropertyValue<bool?>(nameof(Enabled)); set => SetPropertyValue(nameof(Enabled), value); }
        public bool? AddToArea { get => GetPropertyValue<bool?>(nameof(AddToArea)); set => SetPropertyValue(nameof(AddToArea), value); }
        public bool IsBeepEnabled { get => GetPropertyValue<bool>(nameof(IsBeepEnabled)); set => SetPropertyValue(nameof(IsBeepEnabled), value); }
        public bool IsQualityGoodEnabled { get => GetPropertyValue<bool>(nameof(IsQualityGoodEnabled)); set => SetPropertyValue(nameof(IsQualityGoodEnabled), value); }
        public DateTime SettingsTimeStamp { get => GetPropertyValue<DateTime>(nameof(SettingsTimeStamp)); set => SetPropertyValue(nameof(SettingsTimeStamp), value); }

        [ValueConverter(typeof(TagEntityReferenceConverter))]
        public TagEntityReference EnableTag { get => Tag(nameof(EnableTag)); set => SetPropertyValue(nameof(EnableTag), value); }
        [ValueConverter(typeof(TagEntityReferenceConverter))]
        public TagEntityReference ActivationValueTag { get => Tag(nameof(ActivationValueTag)); set => SetPropertyValue(nameof(ActivationValueTag), value); }
        [ValueConverter(typeof(TagEntityReferenceConverter))]
        public TagEntityReference HighHighLimitTag { get => Tag(nameof(HighHighLimitTag)); set => SetPropertyValue(nameof(HighHighLimitTag), value); }
        [ValueConverter(typeof(TagEntityReferenceConverter))]
        public TagEntityReference HighLimitTag { get => Tag(nameof(HighLimitTag)); set => SetPropertyValue(nameof(HighLimitTag), value); }
        [ValueConverter(typeof(TagEntityReferenceConverter))]
        public TagEntityReference LowLimitTag { get => Tag(nameof(LowLimitTag)); set => SetPropertyValue(nameof(LowLimitTag), value); }
        [ValueConverter(typeof(TagEntityReferenceConverter))]
        public TagEntityReference LowLowLimitTag { get => Tag(nameof(LowLowLimitTag)); set => SetPropertyValue(nameof(LowLowLimitTag), value); }

        [Association("DorsaNexThreshold-AliasTags"), Aggregated]
        public XPCollection<DorsaNexAliasTag> AliasTags => GetCollection<DorsaNexAliasTag>(nameof(AliasTags));

        private TagEntityReference Tag(string name) => GetPropertyValue<TagEntityReference>(name) ?? TagEntityReference.Empty;

        /// <summary>The alarm's message for the named component: the threshold's message with the
        /// name put in, or the definition's name after the component's.</summary>
        public string GetAlarmMessage(string componentName)
        {
            if (!string.IsNullOrEmpty(Message))
                return string.Format(Message, componentName);
            return string.Format("{0} {1}", componentName, DorsaNexDefinitionRef?.Name).Trim();
        }

        /// <summary>The expression as shown in messages: " (expression)", or nothing.</summary>
        public string GetFriendlyExpressionString()
        {
            return string.IsNullOrEmpty(Expression) ? string.Empty : string.Format(" ({0})", Expression);
        }

        /// <summary>Name of the condition: the definition's name, with the threshold's name when
        /// the threshold has one, so two thresholds of one definition get two conditions.</summary>
        public string GetUniqueConditionName()
        {
            string definition = DorsaNexDefinitionRef?.Name;
            return string.IsNullOrEmpty(Name) ? definition : string.Format("{0}_{1}", definition, Name);
        }
    }

    /// <summary>One alias tag of a threshold, in the order of its Oid.</summary>
    public class DorsaNexAliasTag : XPObject
    {
        public DorsaNexAliasTag(Session session) : base(session) { }

        [Association("DorsaNexThreshold-AliasTags")]
        public DorsaNexThreshold Threshold { get => GetPropertyValue<DorsaNexThreshold>(nameof(Threshold)); set => SetPropertyValue(nameof(Threshold), value); }
        [ValueConverter(typeof(TagEntityReferenceConverter))]
        public TagEntityReference TagEntity { get => GetPropertyValue<TagEntityReference>(nameof(TagEntity)) ?? TagEntityReference.Empty; set => SetPropertyValue(nameof(TagEntity), value); }
    }
}
