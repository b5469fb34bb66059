using System;
using Opc.Ua;

namespace AlarmModel
{
    /// <summary>
    /// The server's alarm panel, under the Objects folder: how many alarms and messages are
    /// enabled, active, unacknowledged or shelved, whether the alarm sound is on and buzzing, the
    /// state of the history and event loggers, and the method that re-reads the runtime alarm
    /// texts. Its variables have fixed ids ("AlarmConditionRoot.&lt;name&gt;") in the server's
    /// namespace.
    /// </summary>
    public class AlarmConditionRoot : BaseObjectState
    {
        private readonly ushort namespaceIndex;

        public AlarmConditionRoot(NodeState parent, ISystemContext context, ushort namespaceIndex) : base(parent)
        {
            this.namespaceIndex = namespaceIndex;
            NodeId = new NodeId(nameof(AlarmConditionRoot), namespaceIndex);
            BrowseName = new QualifiedName(nameof(AlarmConditionRoot), namespaceIndex);
            DisplayName = new LocalizedText(BrowseName.Name);
            SymbolicName = BrowseName.Name;
            TypeDefinitionId = ObjectTypeIds.BaseObjectType;

            AlarmsSoundState = Add<bool>(nameof(AlarmsSoundState), true, AccessLevels.CurrentReadOrWrite);
            AlarmsSoundBuzzing = Add<bool>(nameof(AlarmsSoundBuzzing), false);
            AlarmsNumEnabled = Add<long>(nameof(AlarmsNumEnabled), 0L);
            AlarmsNumShelved = Add<long>(nameof(AlarmsNumShelved), 0L);
            AlarmsNumActiveOn = Add<long>(nameof(AlarmsNumActiveOn), 0L);
            AlarmsNumActiveOff = Add<long>(nameof(AlarmsNumActiveOff), 0L);
            AlarmsNumActiveOnOff = Add<long>(nameof(AlarmsNumActiveOnOff), 0L);
            AlarmsNumNotAck = Add<long>(nameof(AlarmsNumNotAck), 0L);
            MessagesNumEnabled = Add<long>(nameof(MessagesNumEnabled), 0L);
            MessagesNumActiveOn = Add<long>(nameof(MessagesNumActiveOn), 0L);
            MessagesNumShelved = Add<long>(nameof(MessagesNumShelved), 0L);
            DynamicTagCount = Add<long>(nameof(DynamicTagCount), 0L);
            RecordingInError = Add<bool>(nameof(RecordingInError), false);
            RecordHistoricalEntriesPending = Add<int>(nameof(RecordHistoricalEntriesPending), 0);
            RecordHistoricalEntriesRunning = Add<int>(nameof(RecordHistoricalEntriesRunning), 0);
            FlushHistoricalEntriesPending = Add<int>(nameof(FlushHistoricalEntriesPending), 0);
            FlushHistoricalEntriesRunning = Add<int>(nameof(FlushHistoricalEntriesRunning), 0);
            DeleteHistoricalEntriesPending = Add<int>(nameof(DeleteHistoricalEntriesPending), 0);
            DeleteHistoricalEntriesRunning = Add<int>(nameof(DeleteHistoricalEntriesRunning), 0);
            FailsHistoricalEntriesPending = Add<int>(nameof(FailsHistoricalEntriesPending), 0);
            FailsHistoricalEntriesRunning = Add<int>(nameof(FailsHistoricalEntriesRunning), 0);
            DischargingHistoricalEntriesMode = Add<bool>(nameof(DischargingHistoricalEntriesMode), false);
            RecordEventEntriesPending = Add<int>(nameof(RecordEventEntriesPending), 0);
            RecordEventEntriesRunning = Add<int>(nameof(RecordEventEntriesRunning), 0);
            FlushEventEntriesPending = Add<int>(nameof(FlushEventEntriesPending), 0);
            FlushEventEntriesRunning = Add<int>(nameof(FlushEventEntriesRunning), 0);
            DeleteEventEntriesPending = Add<int>(nameof(DeleteEventEntriesPending), 0);
            DeleteEventEntriesRunning = Add<int>(nameof(DeleteEventEntriesRunning), 0);
            FailsEventEntriesPending = Add<int>(nameof(FailsEventEntriesPending), 0);
            FailsEventEntriesRunning = Add<int>(nameof(FailsEventEntriesRunning), 0);
            DischargingEventEntriesMode = Add<bool>(nameof(DischargingEventEntriesMode), false);

            RuntimeAlarmSettingsUpdateMethod = new MethodState(this);
            Name(RuntimeAlarmSettingsUpdateMethod, nameof(RuntimeAlarmSettingsUpdateMethod));
            AddChild(RuntimeAlarmSettingsUpdateMethod);
        }

        public BaseDataVariableState<bool> AlarmsSoundState { get; }
        public BaseDataVariableState<bool> AlarmsSoundBuzzing { get; }
        public BaseDataVariableState<long> AlarmsNumEnabled { get; }
        public BaseDataVariableState<long> AlarmsNumShelved { get; }
        public BaseDataVariableState<long> AlarmsNumActiveOn { get; }
        public BaseDataVariableState<long> AlarmsNumActiveOff { get; }
        public BaseDataVariableState<long> AlarmsNumActiveOnOff { get; }
        public BaseDataVariableState<long> AlarmsNumNotAck { get; }
        public BaseDataVariableState<long> MessagesNumEnabled { get; }
        public BaseDataVariableState<long> MessagesNumActiveOn { get; }
        public BaseDataVariableState<long> MessagesNumShelved { get; }
        public BaseDataVariableState<long> DynamicTagCount { get; }
        public BaseDataVariableState<bool> RecordingInError { get; }
        public BaseDataVariableState<int> RecordHistoricalEntriesPending { get; }
        public BaseDataVariableState<int> RecordHistoricalEntriesRunning { get; }
        public BaseDataVariableState<int> FlushHistoricalEntriesPending { get; }
        public BaseDataVariableState<int> FlushHistoricalEntriesRunning { get; }
        public BaseDataVariableState<int> DeleteHistoricalEntriesPending { get; }
        public BaseDataVariableState<int> DeleteHistoricalEntriesRunning { get; }
        public BaseDataVariableState<int> FailsHistoricalEntriesPending { get; }
        public BaseDataVariableState<int> FailsHistoricalEntriesRunning { get; }
        public BaseDataVariableState<bool> DischargingHistoricalEntriesMode { get; }
        public BaseDataVariableState<int> RecordEventEntriesPending { get; }
        public BaseDataVariableState<int> RecordEventEntriesRunning { get; }
        public BaseDataVariableState<int> FlushEventEntriesPending { get; }
        public BaseDataVariableState<int> FlushEventEntriesRunning { get; }
        public BaseDataVariableState<int> DeleteEventEntriesPending { get; }
        public BaseDataVariableState<int> DeleteEventEntriesRunning { get; }
        public BaseDataVariableState<int> FailsEventEntriesPending { get; }
        public BaseDataVariableState<int> FailsEventEntriesRunning { get; }
        public BaseDataVariableState<bool> DischargingEventEntriesMode { get; }
        public MethodState RuntimeAlarmSettingsUpdateMethod { get; }

        /// <summary>Told the fastest sampling interval clients ask for on a node of the server;
        /// the panel shows nothing of it.</summary>
        public void UpdateSubscription(ISystemContext context, NodeState node, double samplingInterval)
        {
        }

        /// <summary>Told that clients no longer sample a node; the panel shows nothing of it.</summary>
        public void RemoveSubscription(ISystemContext context, NodeState node)
        {
        }

        private BaseDataVariableState<T> Add<T>(string name, T value, byte accessLevel = AccessLevels.CurrentRead)
        {
            var variable = new BaseDataVariableState<T>(this);
            Name(variable, name);
            variable.Value = value;
            variable.Timestamp = DateTime.UtcNow;
            variable.AccessLevel = variable.UserAccessLevel = accessLevel;
            AddChild(variable);
            return variable;
        }

        private void Name(BaseInstanceState child, string name)
        {
            child.NodeId = new NodeId(nameof(AlarmConditionRoot) + "." + name, namespaceIndex);
            child.BrowseName = new QualifiedName(name, namespaceIndex);
            child.DisplayName = new LocalizedText(name);
            child.SymbolicName = name;
        }
    }
}
