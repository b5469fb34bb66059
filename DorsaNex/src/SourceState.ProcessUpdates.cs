/*
 * Turns queued alarm statuses into OPC UA alarm condition state, and reports that state to
 * clients. ProcessAlarmUpdates drains pendingAlarms, creates conditions for items not yet tracked,
 * and applies each status in order of last update time. It then removes conditions flagged Deleted
 * and queues condition and alarm notifications on workerPool. ConditionRefresh answers a client
 * refresh with snapshots of the retained dialog, main conditions and branch conditions.
 * SnapshotAlarmStatuses republishes accumulated on-time totals for node ids whose activation due
 * time has expired. Shared collections are read and written under syncLock, and activationDueTimes
 * under StaticLock.
 */
using Amib.Threading;
using Opc.Ua;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DorsaNex
{
    public partial class SourceState : BaseObjectState
    {
        /// <summary>
        /// Pushes accumulated on-time totals for pending alarms whose node ids have expired in
        /// activationDueTimes.
        /// </summary>
        private void SnapshotAlarmStatuses()
        {
            NodeIdFilter filter = new NodeIdFilter();
            filter.nodeIds = new List<NodeId>();
            lock (StaticLock)
            {
                // Only the expired keys are copied while StaticLock is held, so the second lock is
                // taken separately rather than nested inside it.
                filter.nodeIds.AddRange(activationDueTimes.Keys.Where(CallbackHolder.Instance.IsExpired));
            }
            List<AlarmStatus> list = new List<AlarmStatus>();
            lock (syncLock)
            {
                list.AddRange(timeOnPendingAlarms.Where(filter.IsNodeListed));
            }
            // The updates run on the copied list, so neither lock is held while UpdateAlarmStatus
            // executes.
            foreach (AlarmStatus updateItem in list)
            {
                // The total is formatted with the invariant culture, so the string does not depend
                // on the server locale, and it is sent with the last known quality.
                UpdateAlarmStatus(updateItem, new DataValue(
                    new Variant(updateItem.StatisticsData.TotalTimeOn.ToString(null,
                            CultureInfo.InvariantCulture)), updateItem.lastQuality));
            }
        }

        public override void ConditionRefresh(ISystemContext context, List<IFilterTarget> events, bool includeChildren)
        {
            // If a snapshot from this source is already in the list, the method stops, so a second
            // refresh pass adds no duplicates.
            for (int i = 0; i < events.Count; i++)
            {
                InstanceStateSnapshot instanceStateSnapshot = events[i] as InstanceStateSnapshot;
                if (instanceStateSnapshot != null && instanceStateSnapshot.Handle == this)
                {
                    return;
                }
            }
            // The dialog is added before syncLock is taken and before the shutdown check, so a
            // retained dialog is still reported after shutdown.
            if (ActiveDialog != null && ActiveDialog.Retain.Value)
            {
                InstanceStateSnapshot dialogSnapshot = new InstanceStateSnapshot();
                dialogSnapshot.Initialize(context, ActiveDialog);
                dialogSnapshot.Handle = this;
                events.Add(dialogSnapshot);
            }
            lock (syncLock)
            {
                if (IsShutdown)
                {
                    return;
                }
                foreach (AlarmConditionState alarmConditionState in mainConditions.Values)
                {
                    if (alarmConditionState.Retain.Value)
                    {
                        InstanceStateSnapshot snapshot = new InstanceStateSnapshot();
                        snapshot.Initialize(context, alarmConditionState);
                        snapshot.Handle = this;
                        events.Add(snapshot);
                    }
                }
                foreach (AlarmConditionState branchCondition in branchConditions.Values)
                {
                    // A branch that is also stored in mainConditions was already added by the loop
                    // above, so it is skipped to avoid reporting it twice.
                    if (!branchCondition.Retain.Value || mainConditions.Values.Contains(branchCondition))
                    {
                        continue;
                    }
                    InstanceStateSnapshot snapshot = new InstanceStateSnapshot();
                    snapshot.Initialize(context, branchCondition);
                    snapshot.Handle = this;
                    events.Add(snapshot);
                }
            }
        }

        private void ProcessAlarmUpdates()
        {
            AlarmBatch batch = new AlarmBatch();
            batch.owner = this;
            List<AlarmStatus> newItems = new List<AlarmStatus>();
            List<AlarmStatus> list = new List<AlarmStatus>();
            lock (syncLock)
            {
                // The queue is copied and cleared in one locked step, so statuses that arrive
                // later wait for the next call instead of being lost or handled twice.
                list.AddRange(pendingAlarms.ToList());
                pendingAlarms.Clear();
                newItems.AddRange(list.Where(batch.IsNotTracked).ToList());
            }
            foreach (AlarmStatus newItem in newItems)
            {
                // A status that has a parent but no node id gets a fresh Guid id in this source's
                // namespace, so its branch condition has a stable identity before it is created.
                if (!NodeId.IsNull(newItem.parentId) && NodeId.IsNull(newItem.nodeId))
                {
                    newItem.nodeId = new NodeId(Guid.NewGuid(), BrowseName.NamespaceIndex);
                }
                // Conditions are created outside the lock. The locked loop below then finds them
                // through the same GetOrCreateAlarmConditionState call.
                GetOrCreateAlarmConditionState(newItem, newItem.nodeId, null);
            }
            batch.conditions = new List<AlarmConditionState>();
            List<NodeId> deletedNodes = new List<NodeId>();
            lock (syncLock)
            {
                // Statuses are applied oldest update first, so the newest status for a condition
                // is the last one written.
                foreach (AlarmStatus status in list.OrderBy(CallbackHolder.Instance.GetLastUpdateTime).ToList())
                {
                    // A status with no parent updates the main condition, which is looked up
                    // without a node id. A status with a parent updates a branch keyed by its own
                    // node id.
                    if (NodeId.IsNull(status.parentId))
                    {
                        AlarmConditionState condition = GetOrCreateAlarmConditionState(status, null, null);
                        batch.conditions.Add(condition);
                        // The active flag is read before the update. UseTimeStamp is passed as
                        // true only when the status asks for it and ApplyAlarmStatus actually
                        // changed the active state, for example from false to true.
                        bool wasActive = condition.ActiveState.Id.Value;
                        ApplyAlarmStatus(condition, status);
                        CacheAlarmStatus(status);
                        if (status.StatusChanged && status.SaveEventsLog && status.NotifyEvent)
                        {
                            OnUpdatedStatusEvent(new UpdatedStatusEventArgs
                            {
                                NodeId = status.nodeId,
                                Condition = condition,
                                EventComment = status.EventComment,
                                EventUserName = status.EventUserName,
                                Occurence = status.Occurence,
                                Sequence = status.Sequence,
                                Duration = status.Duration,
                                UseTimeStamp = (status.UseTimeStamp && wasActive != condition.ActiveState.Id.Value)
                            });
                        }
                        continue;
                    }
                    if (NodeId.IsNull(status.nodeId))
                    {
                        status.nodeId = new NodeId(Guid.NewGuid(), BrowseName.NamespaceIndex);
                    }
                    AlarmConditionState branchCondition = GetOrCreateAlarmConditionState(status, status.nodeId, null);
                    batch.conditions.Add(branchCondition);
                    ApplyAlarmStatus(branchCondition, status);
                    CacheAlarmStatus(status);
                    if (status.StatusChanged && status.SaveEventsLog && status.NotifyEvent)
                    {
                        OnUpdatedStatusEvent(new UpdatedStatusEventArgs
                        {
                            NodeId = status.nodeId,
                            Condition = branchCondition,
                            EventComment = status.EventComment,
                            EventUserName = status.EventUserName,
                            Occurence = status.Occurence,
                            Sequence = status.Sequence,
                            Duration = status.Duration
                        });
                    }
                    // Deleted branches are collected here and removed after the loop, so the
                    // conditions collection is not changed while the loop is still walking the
                    // statuses.
                    if ((status.state & AlarmState.Deleted) != 0)
                    {
                        deletedNodes.Add(status.nodeId);
                    }
                }
            }
            if (deletedNodes.Count > 0)
            {
                lock (syncLock)
                {
                    deletedNodes.ForEach(batch.RemoveCondition);
                }
            }
            // Notifications run on the worker pool, so this method returns without waiting for
            // subscribers.
            workerPool.QueueWorkItem(batch.NotifyConditions);
            // Only enabled statuses are sent as alarm notifications. If none are enabled, no alarm
            // work item is queued.
            batch.alarms = list.Where(CallbackHolder.Instance.IsEnabled).ToList();
            if (batch.alarms.Count > 0)
            {
                workerPool.QueueWorkItem(batch.NotifyAlarms);
            }
        }
    }
}
