using System.Collections.Generic;
using System.Threading;
using Opc.Ua;

namespace DorsaNex
{
    public partial class SourceState : BaseObjectState
    {
        private sealed partial class AlarmUpdateContext
        {
            /// <summary>
            /// Work item of UpdateAlarmStatus: applies the queued statuses to their conditions.
            /// </summary>
            internal void ProcessQueuedAlarms()
            {
                owner.ProcessAlarmUpdates();
            }

            /// <summary>
            /// End of an on/off delay: the state the reading set when the delay started still holds
            /// (a change inside the delay cancelled the timer), so it is now reported.
            /// </summary>
            internal void ApplyDelayedState(object state)
            {
                lock (owner.syncLock)
                {
                    Timer timer;
                    if (owner.IsShutdown || !owner.pendingTimers.TryGetValue(alarm.nodeId, out timer))
                        return;
                    timer.Dispose();
                    owner.pendingTimers.Remove(alarm.nodeId);

                    alarm.previousState = alarm.state;
                    owner.pendingAlarms.Add(alarm.CreateSnapshot(true));
                    workerPool.QueueWorkItem(new Amib.Threading.Action(ProcessQueuedAlarms));
                }
            }
        }
    }
}
