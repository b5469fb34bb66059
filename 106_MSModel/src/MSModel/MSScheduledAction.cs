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
