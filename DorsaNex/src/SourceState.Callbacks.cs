/*
 * Holds the SourceState members that shut it down, take in alarm-status updates and pass them to
 * subscribers, plus small nested types that carry state for timer and work-pool callbacks.
 * UpdateAlarmStatus matches each incoming status against the main or branch conditions under
 * syncLock, merges child items into their parent, and queues the gathered changes to workerPool
 * for delivery through OnAlarmsStatusChanged. Dispose stops the pending and await timers, waits
 * for their disposal and clears the alarm collections. SaveTimerState and CallbackHolder run
 * one-shot timer passes over shared static lists and start a new timer while work remains.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Amib.Threading;
using Opc.Ua;
using Utilities;

namespace DorsaNex
{
    public partial class SourceState : BaseObjectState
    {
        #region Constructor, Destructor, Initialization
        /// <summary>
        /// The shutdown work runs only once, because IsShutdown guards it, and timers are stopped
        /// only when disposing is true; base.Dispose is still called on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsShutdown)
            {
                // Set before any cleanup so that callbacks checking IsShutdown, such as
                // AlarmUpdateContext.ApplyUpdate, stop applying updates from this point on.
                IsShutdown = true;

                if (disposing)
                {
                    var waitHandles = new List<WaitHandle>();

                    lock (syncLock)
                    {
                        foreach (var timer in pendingTimers.Values)
                        {
                            var disposed = new AutoResetEvent(false);
                            // A due time of 0 with an infinite period makes the timer fire once
                            // more right away and never again; Dispose(WaitHandle) then signals
                            // the event once the timer is disposed.
                            timer.Change(0, Timeout.Infinite);
                            timer.Dispose(disposed);
                            waitHandles.Add(disposed);
                        }
                        pendingTimers.Clear();

                        // The await timers are stopped the same way, and each adds its own event
                        // to the same wait list.
                        foreach (var timer in m_awaitTimers.Values)
                        {
                            var disposed = new AutoResetEvent(false);
                            timer.Change(0, Timeout.Infinite);
                            timer.Dispose(disposed);
                            waitHandles.Add(disposed);
                        }
                        m_awaitTimers.Clear();

                        pendingAlarms.Clear();

                        if (alarmStates != null)
                            alarmStates.Clear();
                    }

                    // The wait happens after syncLock is released, so a timer callback that needs
                    // syncLock can still finish and let its handle be signaled.
                    foreach (var handle in waitHandles)
                    {
                        handle.WaitOne();
                        handle.Dispose();
                    }
                }
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// More efficient way to update Server EventId Only.
        /// </summary>
        /// <param name="alarmStatus"></param>
        public void UpdateEventId(AlarmStatus alarmStatus)
        {
            // Only alarmStatus.serverEventId is written, on the caller's object, so this works in
            // place of a full UpdateAlarmStatus call.
            lock (syncLock)
            {
                AlarmConditionState conditionState;
                // A main condition takes priority. The branch conditions are only consulted when
                // the node has no main condition. If neither holds the node, serverEventId is left
                // unchanged.
                if (!mainConditions.TryGetValue(alarmStatus.nodeId, out conditionState))
                    branchConditions.TryGetValue(alarmStatus.nodeId, out conditionState);

                if (conditionState != null)
                    alarmStatus.serverEventId = conditionState.EventId.Value;
            }
        }

        /// <summary>
        /// Update Alarm Status Object. If new alarms appear and notify flag is true -> we notify on them. 
        /// </summary>
        /// <param name="alarmsStatus"></param>
        /// <param name="notify"></param>
        public void UpdateAlarmStatus(IList<AlarmStatus> alarmsStatus, bool notify = true)
        {
            lock (syncLock)
            {
                // Collects only statuses that a condition or a parent condition tracks; untracked
                // items are dropped from notification.
                var updatedAlarms = new List<AlarmStatus>();

                foreach (var item in alarmsStatus)
                {
                    AlarmStatus alarm = null;
                    AlarmStatus parentAlarm = null;

                    if (mainConditions.ContainsKey(item.nodeId))
                        alarm = mainConditions[item.nodeId].Handle as AlarmStatus;
                    else if (!NodeId.IsNull(item.parentId))
                    {
                        // A branch condition is only looked up for items that have a parent,
                        // meaning child alarms.
                        if (branchConditions.ContainsKey(item.nodeId)) //Only check inactive
                            alarm = branchConditions[item.nodeId].Handle as AlarmStatus;
                    }

                    // Here alarm is the tracked object stored as the condition's Handle, so Update
                    // changes it in place from the incoming item.
                    if (alarm != null)
                        alarm.Update(item);

                    if (!NodeId.IsNull(item.parentId))
                    {
                        // Child status is merged into the parent only while the parent has a
                        // main condition. The child item then takes over the parent's Name and
                        // Message so subscribers see the parent's text.
                        if (!NodeId.IsNull(item.parentId) && mainConditions.ContainsKey(item.parentId))
                            parentAlarm = mainConditions[item.parentId].Handle as AlarmStatus;

                        if (parentAlarm != null)
                        {
                            parentAlarm.UpdateChilds(item);
                            //Override name and message! with parameters from initial value. 
                            item.Name = parentAlarm.Name;
                            item.Message = parentAlarm.Message;
                        }
                    }

                    //Add Only Tracked Items
                    if (alarm != null)
                        updatedAlarms.Add((AlarmStatus)alarm.Clone());
                    else if (parentAlarm != null)
                        updatedAlarms.Add(item);
                }

                //Notify Server
                if (updatedAlarms.Count > 0)
                {
                    // This stamps the queued objects, which in the child case is the caller's own
                    // item.
                    updatedAlarms.ForEach(
                        c => { c.lastTimeUpdated = DateTime.UtcNow; }
                    );
                    // Updates accumulate in pendingAlarms across calls until a queued work item
                    // delivers them, so several calls between runs reach subscribers as one batch.
                    // The queued item copies and clears the list under syncLock, then delivers the copy.
                    pendingAlarms.AddRange(updatedAlarms); //Store
                    // Each call queues one work item. If an earlier item has already drained
                    // pendingAlarms, a later one copies an empty list and calls
                    // OnAlarmsStatusChanged with zero alarms.
                    workerPool.QueueWorkItem(() =>
                    {
                        List<AlarmStatus> batch;
                        lock (syncLock)
                        {
                            batch = new List<AlarmStatus>(pendingAlarms);
                            pendingAlarms.Clear();
                        }
                        OnAlarmsStatusChanged(batch);
                    });
                }
            }
        }

        /// <summary>
        /// Each of these handlers calls ProcessAlarmUpdates, so enable, comment, acknowledge,
        /// confirm, shelve, unshelve and enable-value events all follow the same update path.
        /// </summary>
        private void ProcessEnableDisable()
        {
            ProcessAlarmUpdates();
        }

        private void ProcessAddComment()
        {
            ProcessAlarmUpdates();
        }

        private void ProcessAcknowledge()
        {
            ProcessAlarmUpdates();
        }

        private void ProcessConfirm()
        {
            ProcessAlarmUpdates();
        }

        private void ProcessShelve()
        {
            ProcessAlarmUpdates();
        }

        private void ProcessUnshelve()
        {
            ProcessAlarmUpdates();
        }

        private void ProcessEnableValue()
        {
            ProcessAlarmUpdates();
        }
        #endregion

        #region Nested Types
        /// <summary>
        /// Bundles an owner with a list of conditions so that NotifyConditions can be passed as a
        /// parameterless callback.
        /// </summary>
        private sealed class ConditionBatch
        {
            public AlarmStatus alarm;
            public SourceState owner;
            public List<AlarmConditionState> conditions;

            internal void NotifyConditions()
            {
                owner.ReportAlarmChanges(conditions);
            }
        }

        private sealed class SaveTimerState
        {
            public TimeSpan timeout;

            /// <summary>
            /// pendingSources serves as the lock and the queue. The pass copies the queue under the
            /// lock and processes the copy outside it, so sources added during the pass wait in
            /// pendingSources for the next run.
            /// </summary>
            internal void RunSavePass(object state)
            {
                var sources = new List<SourceState>();
                try
                {
                    lock (pendingSources)
                    {
                        // The save timer fires once. It is disposed and cleared here so that
                        // only the finally block can schedule the next run.
                        if (saveTimer != null)
                        {
                            saveTimer.Dispose();
                            saveTimer = null;
                        }

                        // savePassRunning stays true while sources are being processed and is
                        // reset in the finally block.
                        savePassRunning = true;
                        sources.AddRange(pendingSources);
                        pendingSources.Clear();
                    }

                    // If ProcessAlarmStatuses throws, the sources left in this local list are not
                    // processed and are not put back into pendingSources; the finally block still
                    // runs.
                    while (sources.Count > 0)
                    {
                        sources[0].ProcessAlarmStatuses(timeout);
                        sources.RemoveAt(0);
                    }
                }
                finally
                {
                    // Any source queued during the pass triggers a new one-shot timer with the
                    // same timeout, started while the pendingSources lock is held.
                    lock (pendingSources)
                    {
                        savePassRunning = false;
                        if (pendingSources.Count > 0)
                            StartSaveTimer(timeout);
                    }
                }
            }
        }

        private sealed class AlarmSaveContext
        {
            public AlarmStatus alarm;
            public string sourcePath;
        }

        /// <summary>
        /// The static delegate fields hold reused callbacks, and Instance supplies the methods that
        /// back them.
        /// </summary>
        [Serializable]
        private sealed class CallbackHolder
        {
            public static readonly CallbackHolder Instance = new CallbackHolder();
            public static Action<SourceState> snapshotSource;
            public static TimerCallback flushCallback;
            public static Func<NodeId, bool> hasNodeKey;
            public static Func<AlarmStatus, DateTime> lastUpdateTime;
            public static Func<AlarmStatus, bool> isActive;

            /// <summary>
            /// Disposes the one-shot activationTimer and copies trackedSources under StaticLock,
            /// then snapshots each source outside the lock so the lock is not held during
            /// SnapshotAlarmStatuses.
            /// </summary>
            internal void SnapshotTrackedSources(object state)
            {
                var sources = new List<SourceState>();

                lock (StaticLock)
                {
                    if (activationTimer != null)
                    {
                        activationTimer.Dispose();
                        activationTimer = null;
                    }

                    if (trackedSources != null)
                        sources.AddRange(trackedSources);
                }

                try
                {
                    // On the first call snapshotSource is null, so a delegate to
                    // Instance.SnapshotSource is created and stored; later calls reuse the stored
                    // delegate.
                    sources.ForEach(snapshotSource ?? (snapshotSource = Instance.SnapshotSource));
                }
                finally
                {
                    lock (StaticLock)
                    {
                        // trackedSources must not be null here, even though the earlier check
                        // allowed null. If sources remain, the activation timer is rescheduled.
                        if (trackedSources.Count > 0)
                            RescheduleActivationTimer();
                    }
                }
            }

            internal void SnapshotSource(SourceState source)
            {
                source.SnapshotAlarmStatuses();
            }

            /// <summary>
            /// Example: a stored time of 10:00:00 UTC checked at exactly 10:00:00 UTC counts as
            /// expired, because the comparison is &lt;=.
            /// </summary>
            internal bool IsExpired(NodeId key)
            {
                // A key counts as expired once its stored time is not later than the current UTC
                // time. The indexer throws if the key is missing from activationDueTimes.
                return activationDueTimes[key] <= DateTime.UtcNow;
            }

            /// <summary>
            /// Returns the stamp that UpdateAlarmStatus sets to DateTime.UtcNow on each queued
            /// status.
            /// </summary>
            internal DateTime GetLastUpdateTime(AlarmStatus alarm)
            {
                return alarm.lastTimeUpdated;
            }

            internal bool IsEnabled(AlarmStatus alarm)
            {
                return alarm.isEnabled;
            }
        }

        /// <summary>
        /// Membership test over nodeIds for use as a predicate; List.Contains scans linearly using
        /// NodeId equality.
        /// </summary>
        private sealed class NodeIdFilter
        {
            public List<NodeId> nodeIds;

            internal bool IsNodeListed(AlarmStatus alarm)
            {
                return nodeIds.Contains(alarm.nodeId);
            }
        }

        private sealed class AlarmBatch
        {
            public SourceState owner;
            public List<AlarmConditionState> conditions;
            public List<AlarmStatus> alarms;

            /// <summary>
            /// Returns true only when the node has neither a main condition nor a branch condition
            /// on the owner.
            /// </summary>
            internal bool IsNotTracked(AlarmStatus alarm)
            {
                if (owner.mainConditions.ContainsKey(alarm.nodeId))
                    return false;

                return !owner.branchConditions.ContainsKey(alarm.nodeId);
            }

            /// <summary>
            /// Before the branch condition is dropped, its activeConditions entry, keyed by the hex
            /// string of its EventId, is removed. For a node with no branch condition both removals
            /// change nothing.
            /// </summary>
            internal void RemoveCondition(NodeId item)
            {
                AlarmConditionState condition;
                if (owner.branchConditions.TryGetValue(item, out condition))
                    owner.activeConditions.Remove(Utils.ToHexString(condition.EventId.Value));

                owner.branchConditions.Remove(item);
            }

            internal void NotifyConditions()
            {
                owner.ReportAlarmChanges(conditions);
            }

            /// <summary>
            /// Delivers this batch's alarms directly, without going through pendingAlarms or
            /// workerPool.
            /// </summary>
            internal void NotifyAlarms()
            {
                owner.OnAlarmsStatusChanged(alarms);
            }
        }

        private sealed partial class AlarmUpdateContext
        {
            public SourceState owner;
            public AlarmStatus alarm;
            public DataValue value;
            public List<AlarmStatus> alarms;

            /// <summary>
            /// The state argument is ignored, and the update uses this context's alarm and value.
            /// Nothing is applied once the owner is shut down.
            /// </summary>
            internal void ApplyUpdate(object state)
            {
                if (!owner.IsShutdown)
                    owner.UpdateAlarmStatus(alarm, value);
            }

            /// <summary>
            /// Same body as ApplyUpdate, so it also ignores state and skips the update after
            /// shutdown.
            /// </summary>
            internal void ApplyUpdateDeferred(object state)
            {
                if (!owner.IsShutdown)
                    owner.UpdateAlarmStatus(alarm, value);
            }
        }
        #endregion
    }
}
