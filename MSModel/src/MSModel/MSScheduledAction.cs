using System;
using DevExpress.Xpo;
using UFUAModel;

namespace MSModel
{
    /// <summary>
    /// A scheduled action of the scheduler; one with no MSFolderAss is at the root.
    /// </summary>
    public class MSScheduledAction : UFUABaseObject
    {
        public MSScheduledAction(Session session) : base(session) { }

        /// <summary>The runtime (HMI) may choose the action.</summary>
        public bool RuntimeSelectable { get => GetPropertyValue<bool>(nameof(RuntimeSelectable)); set => SetPropertyValue(nameof(RuntimeSelectable), value); }

        [Association("MSFolder-MSScheduledActions")]
        public MSFolder MSFolderAss { get => GetPropertyValue<MSFolder>(nameof(MSFolderAss)); set => SetPropertyValue(nameof(MSFolderAss), value); }

        /// <summary>The path of the action from the root folder, "Folder/Action".</summary>
        public string FullName => GetRelativeName();

        public string GetRelativeName() => MSFolderAss == null ? Name : MSFolderAss.GetRelativeName() + "/" + Name;

        public string Type { get => GetPropertyValue<string>(nameof(Type)); set => SetPropertyValue(nameof(Type), value); }
        public DateTime Time { get => GetPropertyValue<DateTime>(nameof(Time)); set => SetPropertyValue(nameof(Time), value); }
        public DateTime TimeOff { get => GetPropertyValue<DateTime>(nameof(TimeOff)); set => SetPropertyValue(nameof(TimeOff), value); }
        public string ScheduleVariable { get => GetPropertyValue<string>(nameof(ScheduleVariable)); set => SetPropertyValue(nameof(ScheduleVariable), value); }
        public string EnableVariable { get => GetPropertyValue<string>(nameof(EnableVariable)); set => SetPropertyValue(nameof(EnableVariable), value); }
        public string ValueOn { get => GetPropertyValue<string>(nameof(ValueOn)); set => SetPropertyValue(nameof(ValueOn), value); }
        public string ValueOff { get => GetPropertyValue<string>(nameof(ValueOff)); set => SetPropertyValue(nameof(ValueOff), value); }
        public bool ExecOnAtStartup { get => GetPropertyValue<bool>(nameof(ExecOnAtStartup)); set => SetPropertyValue(nameof(ExecOnAtStartup), value); }
        public bool ExecOffAtStartup { get => GetPropertyValue<bool>(nameof(ExecOffAtStartup)); set => SetPropertyValue(nameof(ExecOffAtStartup), value); }
        public string AccessRole { get => GetPropertyValue<string>(nameof(AccessRole)); set => SetPropertyValue(nameof(AccessRole), value); }
        public int AccessLevels { get => GetPropertyValue<int>(nameof(AccessLevels)); set => SetPropertyValue(nameof(AccessLevels), value); }
        public int AccessMasks { get => GetPropertyValue<int>(nameof(AccessMasks)); set => SetPropertyValue(nameof(AccessMasks), value); }

        /// <summary>Takes the plain values of a scheduled event handed out at run time; the
        /// folder stays as it is.</summary>
        public void Fill(SimpleScheduledEvent e)
        {
            if (MSFolderAss == null)
                Name = e.FullName;
            Type = e.Type;
            Time = e.Time;
            TimeOff = e.TimeOff;
            ScheduleVariable = e.ScheduleVariable;
            EnableVariable = e.EnableVariable;
            ValueOn = e.ValueOn;
            ValueOff = e.ValueOff;
            ExecOnAtStartup = e.ExecOnAtStartup;
            ExecOffAtStartup = e.ExecOffAtStartup;
            AccessRole = e.AccessRole;
            AccessLevels = e.AccessLevels;
            AccessMasks = e.AccessMasks;
        }
    }

    /// <summary>
    /// What the scheduler service keeps of an action while it runs: when it last ran.
    /// </summary>
    public class MSScheduledActionRuntime : UFUABaseObject
    {
        public MSScheduledActionRuntime(Session session) : base(session) { }

        /// <summary>The NodeId of the scheduled action.</summary>
        public Guid ActionNodeId { get => GetPropertyValue<Guid>(nameof(ActionNodeId)); set => SetPropertyValue(nameof(ActionNodeId), value); }

        public DateTime LastExecution { get => GetPropertyValue<DateTime>(nameof(LastExecution)); set => SetPropertyValue(nameof(LastExecution), value); }
    }
}
