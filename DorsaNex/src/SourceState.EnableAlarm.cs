/*
 * Turns a boolean or numeric data value into an enable flag for the given alarm settings, then
 * queues any alarm states this produces for background processing. The settings update and the
 * append to pendingAlarms each run under syncLock.
 */
using System;
using System.Collections.Generic;
using DorsaNex;
using Opc.Ua;
using Amib.Threading;

namespace DorsaNex
{
    public partial class SourceState : BaseObjectState
    {
        public bool EnableAlarmStatus(AlarmStatus settings, DataValue value)
        {
            // A null value is rejected before the settings are touched, so the method returns
            // false.
            if (value.Value == null)
                return false;
            List<AlarmStatus> states = new List<AlarmStatus>();
            lock (syncLock)
            {
                // Values of any other built-in type leave states empty, so nothing is queued and
                // the method returns false.
                if (value.WrappedValue.TypeInfo.BuiltInType == BuiltInType.Boolean)
                {
                    states.AddRange(settings.SetValue(Convert.ToBoolean(value.Value)));
                }
                else if (TypeInfo.IsNumericType(value.WrappedValue.TypeInfo.BuiltInType))
                {
                     // Numbers count as enabled only when strictly positive: 0.5 gives true, while
                     // 0 or -3 give false.
                     states.AddRange(settings.SetValue(Convert.ToDouble(value.Value) > 0));
                }
            }

            if (states.Count > 0)
            {
                lock (syncLock)
                {
                    pendingAlarms.AddRange(states);
                    // The work item is queued only after the states are appended, and inside the
                    // same lock.
                    workerPool.QueueWorkItem(ProcessEnableValue);
                }
            }
            return states.Count > 0;

        }
    }
}
