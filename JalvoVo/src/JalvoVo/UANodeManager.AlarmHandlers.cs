/*
 * Pushes value changes from tag nodes to the alarms that use them as settings, and turns alarm
 * condition changes into event log entries. Each OnNodeStateChanged handler ignores changes
 * without the Value bit. It then reads the node's current value, converts it, and passes it to
 * every alarm registered for that node id in a per-setting lookup: enable, activation value, or
 * one of the four limits. OnSourceStateChangedAlarm copies fields from the condition and the event
 * arguments into one log entity and gives it to the event logger. It does nothing while events are
 * suspended or when no logger can be obtained.
 */
using System;
using Opc.Ua;
using Opc.Ua.Server;
using DorsaNex;
using AlriRex;
using System.Threading.Tasks;

namespace JalvoVo
{
    public partial class UANodeManager : CustomNodeManager2
    {
        public void OnNodeStateChangedAlarmEnabled(ISystemContext context,
           NodeState node,
           NodeStateChangeMasks changes
           )
        {
            // Changes that do not include the Value bit return here, so only a value change leads
            // to a read and a push to the alarms.
            if ((changes & NodeStateChangeMasks.Value) == 0)
            {
                return;
            }
            // ReadAttribute below fills this object in place; these defaults remain only where the
            // read leaves a field untouched.
            DataValue currentValue = new DataValue() { Value = null, ServerTimestamp = DateTime.UtcNow, SourceTimestamp = DateTime.MinValue, StatusCode = StatusCodes.Good };

           
            node.ReadAttribute(context, Attributes.Value, NumericRange.Empty, null, currentValue);

            // Parallel.ForEach calls SetEnabled on the registered alarms concurrently and in no
            // fixed order, so the calls must not depend on each other; the value is converted once
            // for each alarm.
            Parallel.ForEach(alarmsByEnableTag[node.NodeId], (enablePoint) => { enablePoint.SetEnabled(ConvertHelper.ToEnableBoolean(currentValue.Value)); });

        }
        public void OnNodeStateChangedActivationValue(ISystemContext context,
           NodeState node,
           NodeStateChangeMasks changes
           )
        {
            if ((changes & NodeStateChangeMasks.Value) == 0)
            {
                return;
            }
            DataValue currentValue = new DataValue() { Value = null, ServerTimestamp = DateTime.UtcNow, SourceTimestamp = DateTime.MinValue, StatusCode = StatusCodes.Good };
            node.ReadAttribute(context, Attributes.Value, NumericRange.Empty, null, currentValue);
            // The node value is converted to double and applied to each alarm keyed by this
            // activation tag, concurrently.
            Parallel.ForEach(alarmsByActivationTag[node.NodeId], (activatationValue) => { activatationValue.SetActivationValue(ConvertHelper.ToDouble(currentValue.Value)); });
        }
        public void OnNodeStateChangedHighHighLimit(ISystemContext context,
          NodeState node,
          NodeStateChangeMasks changes
          )
        {
            if ((changes & NodeStateChangeMasks.Value) == 0)
            {
                return;
            }
            DataValue currentValue = new DataValue() { Value = null, ServerTimestamp = DateTime.UtcNow, SourceTimestamp = DateTime.MinValue, StatusCode = StatusCodes.Good };
            node.ReadAttribute(context, Attributes.Value, NumericRange.Empty, null, currentValue);

            // The same fan-out as the other handlers, applying the new value as each alarm's
            // high-high limit.
            Parallel.ForEach(alarmsByHighHighLimitTag[node.NodeId], (highHighValue) => { highHighValue.HighHigh(ConvertHelper.ToDouble(currentValue.Value)); });
        }
        public void OnNodeStateChangedHighLimit(ISystemContext context,
           NodeState node,
           NodeStateChangeMasks changes
           )
        {
            if ((changes & NodeStateChangeMasks.Value) == 0)
            {
                return;
            }
            DataValue currentValue = new DataValue() { Value = null, ServerTimestamp = DateTime.UtcNow, SourceTimestamp = DateTime.MinValue, StatusCode = StatusCodes.Good };
            node.ReadAttribute(context, Attributes.Value, NumericRange.Empty, null, currentValue);

            Parallel.ForEach(alarmsByHighLimitTag[node.NodeId], (highValue) => { highValue.High(ConvertHelper.ToDouble(currentValue.Value)); });
        }
        public void OnNodeStateChangedLowLimit(ISystemContext context,
         NodeState node,
         NodeStateChangeMasks changes
         )
        {
            if ((changes & NodeStateChangeMasks.Value) == 0)
            {
                return;
            }
            DataValue currentValue = new DataValue() { Value = null, ServerTimestamp = DateTime.UtcNow, SourceTimestamp = DateTime.MinValue, StatusCode = StatusCodes.Good };
            node.ReadAttribute(context, Attributes.Value, NumericRange.Empty, null, currentValue);

            // The low limit is applied to each alarm keyed by this tag; a single tag can drive
            // several alarms.
            Parallel.ForEach(alarmsByLowLimitTag[node.NodeId], (lowValue) => { lowValue.Low(ConvertHelper.ToDouble(currentValue.Value)); });
        }
        public void OnNodeStateChangedLowLowLimit(ISystemContext context,
         NodeState node,
         NodeStateChangeMasks changes
         )
        {
            if ((changes & NodeStateChangeMasks.Value) == 0)
            {
                return;
            }
            DataValue currentValue = new DataValue() { Value = null, ServerTimestamp = DateTime.UtcNow, SourceTimestamp = DateTime.MinValue, StatusCode = StatusCodes.Good };
            node.ReadAttribute(context, Attributes.Value, NumericRange.Empty, null, currentValue);

            Parallel.ForEach(alarmsByLowLowLimitTag[node.NodeId], (lowLowValue) => { lowLowValue.LowLow(ConvertHelper.ToDouble(currentValue.Value)); });
        }
        public void OnSourceStateChangedAlarm(
         object sender,
          UpdatedStatusEventArgs e)
        {
            // While suspended, condition changes are dropped rather than queued, so they never
            // reach the log.
            if (eventsSuspended)
            {
                return;
            }

            // The logger is initialised before every entry and checked afterwards; if it is still
            // null, the entry is lost.
            InitEventLogger();

            if (eventLogger == null)
            {

                return;

            }
            UFUAEventLogEntity eventLogEntity = default(UFUAEventLogEntity);
            // Without UseTimeStamp the condition's own Time is used, or the current UTC time if
            // Time is absent.
            if (!e.UseTimeStamp)
            {

                eventLogEntity.EventDateTime = e.Condition.Time?.Value ?? DateTime.UtcNow;
            }
            else
            {
                // With UseTimeStamp the active-state transition time wins. Example: transition at
                // 10:00:05 and Time at 10:00:07 logs 10:00:05; with no transition time it falls
                // back to Time, then to now.
                eventLogEntity.EventDateTime = e.Condition.ActiveState.TransitionTime?.Value ?? e.Condition.Time?.Value ?? DateTime.UtcNow;
            }
            eventLogEntity.MaxAge = server.UFUAConfiguration.EventMaxAge;
            eventLogEntity.EventConnection = server.UFUAConfiguration.EventDefaultConnection;
            // The Guid constructor needs an EventId of exactly 16 bytes; a missing EventId gets a
            // new random Guid instead.
            eventLogEntity.EventId = e.Condition.EventId != null ? new Guid(e.Condition.EventId.Value) : Guid.NewGuid();
            eventLogEntity.EventType = e.Condition.EventType?.Value != null ? e.Condition.EventType.Value : null;
            // A missing severity is logged as 0, and missing text fields below are logged as empty
            // strings.
            eventLogEntity.Severity = e.Condition.Severity != null ? e.Condition.Severity.Value : (ushort)0;
            eventLogEntity.SourceNode = e.Condition.SourceNode != null ? e.Condition.SourceNode.Value.ToString() : null;
            eventLogEntity.SourceName = e.Condition.SourceName != null ? e.Condition.SourceName.Value : String.Empty;
            eventLogEntity.EventMessage = e.Condition.Message != null ? e.Condition.Message.Value.Text : String.Empty;
            eventLogEntity.EventDetails = e.Condition.ConditionName != null ? e.Condition.ConditionName.Value : String.Empty;
            // The state column takes the text of the enabled state's effective display name.
            eventLogEntity.EventState = e.Condition.EnabledState?.EffectiveDisplayName != null ? e.Condition.EnabledState.EffectiveDisplayName.Value.Text : String.Empty;
            eventLogEntity.EventOccurence = e.Occurence;
            eventLogEntity.EventComment = e.EventComment;
            eventLogEntity.EventSequence = e.Sequence;
            eventLogEntity.DurationTime = e.Duration;
            // Entries raised under the beeper's own user name are stored with no user name.
            eventLogEntity.UserName = e.EventUserName == GenericAlarmBeeper.FBeeperUserName ? null : e.EventUserName;


            eventLogger.AddLogEntity(eventLogEntity);


        }
        private void HandleChangedAlarms(
           object sender,
            ChangedAlarmsArgs e)
        { }
    }
}
