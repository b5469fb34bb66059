/*
 * Implements the OPC UA condition methods for a source object: enable/disable, add comment,
 * acknowledge, confirm, shelve, unshelve and the dialog response. Every handler except the dialog
 * one gets the AlarmStatus stored in the condition's Handle and asks it for the statuses the call
 * affects. A non-empty list is appended to the shared pendingAlarms list under syncLock, and a
 * matching Process* work item is queued on workerPool, so the handler returns before that work
 * runs. Handlers that receive an event id first resolve it through activeConditions, and
 * acknowledge and confirm are refused while pendingTimers holds the node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Opc.Ua;
using UFUAModel;

using Amib.Threading;

namespace DorsaNex
{
    /// <summary>
    /// Stores an instance of the SourceState ObjectType.
    /// </summary>
    public partial class SourceState : BaseObjectState
    {
        #region private
        /// <summary>
        /// Enables or disables the alarm of the condition.
        /// </summary>
        private ServiceResult EnableDisableAlarm(ISystemContext context, ConditionState condition, bool enabling)
        {
            // A missing or foreign Handle is reported as BadEventIdUnknown instead of throwing,
            // and nothing is changed.
            AlarmStatus status = condition.Handle as AlarmStatus;
            if (status == null)
            {
                return StatusCodes.BadEventIdUnknown;
            }

            // An empty result means the alarm was already in the requested state, and the final
            // return maps that case to a status code.
            IList<AlarmStatus> array = status.EnableDisable(enabling);
            if (array.Count > 0)
            {
                // pendingAlarms is shared by all handlers, so it is only appended under syncLock;
                // ProcessEnableDisable runs later on workerPool.
                lock (syncLock)
                {
                    pendingAlarms.AddRange(array);
                    workerPool.QueueWorkItem(new Amib.Threading.Action(ProcessEnableDisable));
                }
                return ServiceResult.Good;
            }

            // For example, enabling an alarm that is already enabled gives an empty list and
            // returns BadConditionAlreadyEnabled.
            return enabling ? StatusCodes.BadConditionAlreadyEnabled : StatusCodes.BadConditionAlreadyDisabled;
        }

        /// <summary>
        /// activeConditions is keyed by the hex string of the event id, so the bytes must match a
        /// stored id exactly; a null id or an unknown id returns null, which the callers map to
        /// BadEventIdUnknown.
        /// </summary>
        private AlarmConditionState FindConditionByEventId(byte[] eventId)
        {
            if (eventId == null)
            {
                return null;
            }

            AlarmConditionState target = null;
            // The dictionary is shared with the other handlers, so the lookup is done under
            // syncLock.
            lock (syncLock)
            {
                if (activeConditions.TryGetValue(Utils.ToHexString(eventId), out target))
                {
                    return target;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Handles the AddComment Method Call
        /// </summary>
        private ServiceResult AddCommentAlarm(ISystemContext context, ConditionState condition, byte[] eventId, LocalizedText comment)
        {
            // The condition argument is not used; the target is whichever condition the event id
            // names, which may be a branch rather than the main condition.
            AlarmConditionState target = FindConditionByEventId(eventId);
            if (target == null)
            {
                return StatusCodes.BadEventIdUnknown;
            }

            var status = target.Handle as AlarmStatus;
            if (status == null)
            {
                return StatusCodes.BadEventIdUnknown;
            }
            // GetBranchId yields NodeId.Null when the target has no branch, and the user name is
            // null when the session has no identity.
            IList<AlarmStatus> array = status.AddComment(GetBranchId(target), comment, GetUserName(context));
            lock (syncLock)
            {
                if (array.Count > 0)
                {
                    pendingAlarms.AddRange(array);
                    workerPool.QueueWorkItem(new Amib.Threading.Action(ProcessAddComment));
                }
            }
            // A comment that changes nothing (its branch is gone) is reported as BadNotSupported.
            return array.Count > 0 ? ServiceResult.Good : StatusCodes.BadNotSupported;
        }

        /// <summary>
        /// Handles the Acknowledge Method Call
        /// </summary>
        private ServiceResult AcknowledgeAlarm(ISystemContext context, ConditionState condition, byte[] eventId, LocalizedText comment)
        {
            // Resolved through the event id, the same way as in AddCommentAlarm.
            AlarmConditionState target = FindConditionByEventId(eventId);
            if (target == null)
            {
                return StatusCodes.BadEventIdUnknown;
            }

            var status = target.Handle as AlarmStatus;
            if (status == null)
            {
                return StatusCodes.BadEventIdUnknown;
            }

            // Acknowledge is refused unless the alarm supports acknowledgement, and it gets the
            // same status code as the timer check below.
            if (!status.SupportAck)
            {
                return StatusCodes.BadEventNotAcknowledgeable;
            }

            lock (syncLock)
            {
                // While a timer for this node is pending, acknowledge is refused, and no state
                // change or queued work happens.
                if (pendingTimers.ContainsKey(status.nodeId))
                {
                    return StatusCodes.BadEventNotAcknowledgeable;
                }
            }

            // An empty list means this branch was already acknowledged, which returns
            // BadConditionBranchAlreadyAcked and queues nothing.
            IList<AlarmStatus> array = status.Acknowledge(GetBranchId(target), comment, GetUserName(context));
            lock (syncLock)
            {
                if (array.Count > 0)
                {
                    pendingAlarms.AddRange(array);
                    workerPool.QueueWorkItem(new Amib.Threading.Action(ProcessAcknowledge));
                }
            }
            return array.Count > 0 ? ServiceResult.Good : StatusCodes.BadConditionBranchAlreadyAcked;
        }

        /// <summary>
        /// Handles the Confirm (reset) Method Call
        /// </summary>
        private ServiceResult ConfirmAlarm(ISystemContext context, ConditionState condition, byte[] eventId, LocalizedText comment)
        {
            AlarmConditionState target = FindConditionByEventId(eventId);
            if (target == null)
            {
                return StatusCodes.BadEventIdUnknown;
            }

            var status = target.Handle as AlarmStatus;
            if (status == null)
            {
                return StatusCodes.BadEventIdUnknown;
            }

            // Confirm requires SupportReset; a refusal reuses BadEventNotAcknowledgeable, the same
            // code as the pending-timer case below.
            if (!status.SupportReset)
            {
                return StatusCodes.BadEventNotAcknowledgeable;
            }

            lock (syncLock)
            {
                // This is the same pending-timer guard as in acknowledge: while a timer for the
                // node exists, Confirm returns without changing state.
                if (pendingTimers.ContainsKey(status.nodeId))
                {
                    return StatusCodes.BadEventNotAcknowledgeable;
                }
            }

            // An empty result means the branch was already confirmed and gives
            // BadConditionBranchAlreadyConfirmed.
            var array = status.Confirm(GetBranchId(target), comment, GetUserName(context));
            lock (syncLock)
            {
                if (array.Count > 0)
                {
                    pendingAlarms.AddRange(array);
                    workerPool.QueueWorkItem(new Amib.Threading.Action(ProcessConfirm));
                }
            }
            return array.Count > 0 ? ServiceResult.Good : StatusCodes.BadConditionBranchAlreadyConfirmed;
        }

        /// <summary>
        /// Handles the Shelve Method Call
        /// </summary>
        private ServiceResult ShelveAlarm(ISystemContext context, AlarmConditionState alarmConditionState, bool shelving, bool oneShot, double shelvingTime)
        {
            // Shelve acts on the condition node it is given, not on an event id lookup.
            AlarmStatus status = alarmConditionState.Handle as AlarmStatus;
            if (status == null)
            {
                return StatusCodes.BadEventIdUnknown;
            }

            // The node's shelving state is written before status.Shelve runs and whatever it
            // returns, so it is updated even when BadConditionAlreadyShelved is the result.
            alarmConditionState.SetShelvingState(context, shelving, oneShot, shelvingTime);
            IList<AlarmStatus> array = status.Shelve(shelving);
            lock (syncLock)
            {
                if (array.Count > 0)
                {
                    pendingAlarms.AddRange(array);
                    workerPool.QueueWorkItem(new Amib.Threading.Action(ProcessShelve));
                }
            }

            // Only a non-empty list queues ProcessShelve; an empty one reports the alarm as
            // already shelved.
            return array.Count > 0 ? ServiceResult.Good : StatusCodes.BadConditionAlreadyShelved;
        }

        /// <summary>
        /// Handles the Unshelve method call
        /// </summary>
        private ServiceResult UnshelveAlarm(ISystemContext context, AlarmConditionState alarmConditionState)
        {
            AlarmStatus status = alarmConditionState.Handle as AlarmStatus;
            if (status == null)
            {
                return StatusCodes.BadEventIdUnknown;
            }

            // The node is set to unshelved, with no one-shot and zero time, before TimedUnshelve
            // reports which statuses actually change.
            alarmConditionState.SetShelvingState(context, false, false, 0);
            IList<AlarmStatus> array = status.TimedUnshelve();
            // If nothing was shelved, BadConditionNotShelved is returned and no work is queued,
            // although the node state was already reset above.
            if (array.Count <= 0)
            {
                return StatusCodes.BadConditionNotShelved;
            }

            lock (syncLock)
            {
                pendingAlarms.AddRange(array);
                workerPool.QueueWorkItem(new Amib.Threading.Action(ProcessUnshelve));
            }
            return ServiceResult.Good;
        }

        /// <summary>
        /// 处理Dialog Respond
        /// </summary>
        private ServiceResult RespondToDialog(ISystemContext context, DialogConditionState dialogState, int selectedResponse)
        {
            // The whole walk over mainConditions runs under syncLock, so the dictionary cannot
            // change while the offline flags are set.
            lock (syncLock)
            {
                // The explicit enumerator, with Dispose in finally, behaves like a foreach loop
                // over the values.
                Dictionary<NodeId, AlarmConditionState>.ValueCollection.Enumerator valueCollection = mainConditions.Values.GetEnumerator();
                try
                {
                    while (valueCollection.MoveNext())
                    {
                        AlarmStatus status = valueCollection.Current.Handle as AlarmStatus;
                        if (status == null)
                        {
                            // The first main condition without an AlarmStatus handle ends the call
                            // with BadEventIdUnknown; conditions visited before it keep their new
                            // offline flag.
                            return StatusCodes.BadEventIdUnknown;
                        }
                        else
                        {
                            // A response of 0 sets the status online and 1 sets it offline; any
                            // other value changes no status but still updates the dialog below.
                            if (selectedResponse == 0)
                            {
                                status.SetOffline(false);
                            }
                            else if (selectedResponse == 1)
                            {
                                status.SetOffline(true);
                            }

                        }

                        // The response, message and Retain are written once for every main
                        // condition, so with no main conditions the dialog is left unchanged
                        // but Good is still returned.
                        dialogState.SetResponse(context, selectedResponse);
                        dialogState.Message.Value = new LocalizedText(DorsaNex.Properties.Resources.DialogMessageDeactivated, string.Empty, DorsaNex.Properties.Resources.DialogMessageDeactivated);
                        dialogState.Retain.Value = false;
                    }
                }
                finally
                {
                    valueCollection.Dispose();
                }

            }
            return ServiceResult.Good;
        }

        /// <summary>
        /// Reports the given conditions as events.
        /// </summary>
        private void ReportAlarmChanges(IList<AlarmConditionState> conditions)
        {
            // After shutdown no changes are cleared or reported.
            if (IsShutdown)
            {
                return;
            }

            foreach (AlarmConditionState condition in conditions)
            {
                // Change masks are cleared on the condition and its children before the event is
                // built, and this happens even when no one monitors events.
                condition.ClearChangeMasks(systemContext, true);

                // An event is only built and sent when this notifier's events are monitored.
                if (base.AreEventsMonitored)
                {
                    // The snapshot copies the condition's current values, so later changes to the
                    // condition do not alter the event already reported.
                    InstanceStateSnapshot e = new InstanceStateSnapshot();
                    e.Initialize(this.systemContext, condition);
                    this.ReportEvent(this.systemContext, e);
                }
            }
        }

        private NodeId GetBranchId(AlarmConditionState c)
        {
            // A null condition, a missing BranchId property or a null value all give NodeId.Null,
            // which stands for the main condition.
            return c != null && c.BranchId != null && c.BranchId.Value != null ? c.BranchId.Value : NodeId.Null;
        }

        private static string GetUserName(ISystemContext c)
        {
            // Sessions without an identity give a null user name, which is passed on to
            // AlarmStatus unchanged.
            if (c.UserIdentity == null)
            {
                return null;
            }
            else
            {
                return c.UserIdentity.DisplayName;
            }
        }

        /// <summary>
        /// True for every type except AlarmType.NoType; HasNoAlarmType below returns the exact
        /// opposite.
        /// </summary>
        private bool HasAlarmType(AlarmStatus c)
        {
            if (c.type == AlarmType.NoType)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        private bool HasNoAlarmType(AlarmStatus c)
        {
            if (c.type != AlarmType.NoType)
            {
                return false;
            }
            else
            {
                return true;
            }
        }        
        #endregion
    }
}
