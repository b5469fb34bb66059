using System;
using System.Runtime.Serialization;

namespace MSModel
{
    /// <summary>
    /// A scheduled action as the scheduler hands it out at run time (as XML): its plain values,
    /// without the folder tree. The variables hold the XML of their entity references.
    /// </summary>
    [DataContract]
    public class SimpleScheduledEvent
    {
        [DataMember] public string FullName { get; set; }

        /// <summary>The kind of schedule, by name (a Cron schedule keeps no Time/TimeOff).</summary>
        [DataMember] public string Type { get; set; }

        [DataMember] public DateTime Time { get; set; }

        [DataMember] public DateTime TimeOff { get; set; }

        [DataMember] public string ScheduleVariable { get; set; }

        [DataMember] public string EnableVariable { get; set; }

        [DataMember] public string ValueOn { get; set; }

        [DataMember] public string ValueOff { get; set; }

        [DataMember] public bool ExecOnAtStartup { get; set; }

        [DataMember] public bool ExecOffAtStartup { get; set; }

        [DataMember] public string AccessRole { get; set; }

        [DataMember] public int AccessLevels { get; set; }

        [DataMember] public int AccessMasks { get; set; }
    }
}
