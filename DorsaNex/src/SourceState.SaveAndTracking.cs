/*
 * Persists alarm status changes for a source through XPO and schedules the timed work around them.
 * Changed statuses collect in lastChangesToPersist. ProcessAlarmStatuses drains them, writes
 * through SaveAlarmStatus those whose node was not saved within the given interval, and queues the
 * rest again before calling QueueSave. QueueSave registers the source in the shared pendingSources
 * list and arms a single one-shot save timer. A second, static path tracks alarms waiting for
 * total-time-on activation: UpdateAlarmTracking keeps the per-source pending set, TrackActivation
 * records a due time per node, and RescheduleActivationTimer keeps one one-shot timer aimed at the
 * earliest due time.
 */
using DevExpress.Xpo;
using log4net;
using Opc.Ua;
using ProtectionRuntime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DorsaNex.Properties;
using Utilities;

namespace DorsaNex
{
    public partial class SourceState : BaseObjectState
    {
        #region Utilities
        /// <summary>
        /// Registers this source for a save pass at most once, then asks for a timer with the
        /// DelaySavePersistence delay in milliseconds; if a timer is already armed or a pass is
        /// running, no new timer is made.
        /// </summary>
        private void QueueSave()
        {
            try
            {
                Monitor.Enter(pendingSources);
                if (pendingSources.Contains(this) == false)
                    pendingSources.Add(this);
                StartSaveTimer(TimeSpan.FromMilliseconds(Settings.Default.DelaySavePersistence));
            }
            finally
            {
                Monitor.Exit(pendingSources);
            }
        }

        /// <summary>
        /// Static, so one save timer is shared by every source; the delay travels in a
        /// SaveTimerState whose RunSavePass is the callback.
        /// </summary>
        private static void StartSaveTimer(TimeSpan howLong)
        {
            SaveTimerState timerState = new SaveTimerState();
            timerState.timeout = howLong;
            try
            {
                Monitor.Enter(pendingSources);
                if (!savePassRunning && saveTimer == null)
                {
                    // This is a one-shot timer because a period of -1 ms turns off repeats. It is
                    // created only when none exists and no save pass is running, so at most one save
                    // pass is scheduled at a time.
                    saveTimer = new Timer(timerState.RunSavePass, null, timerState.timeout, TimeSpan.FromMilliseconds(-1));
                }
            }
            finally
            {
                // IsEntered guards the exit so the finally releases the monitor only when this
                // thread holds it.
                if (Monitor.IsEntered(pendingSources))
                    Monitor.Exit(pendingSources);
            }
        }

        /// <summary>
        /// Saves queued statuses whose node is due, with howLong as the minimum gap between saves
        /// of one node, and TimeSpan.Zero saving everything. Example: with howLong of 5 s and a
        /// node last saved 2 s ago, its status is held back, put back in the queue and retried on a
        /// later pass.
        /// </summary>
        private void ProcessAlarmStatuses(TimeSpan howLong)
        {
            List<AlarmStatus> armsPersist = new List<AlarmStatus>();
            List<AlarmStatus> armsRemove = new List<AlarmStatus>();
            try
            {
                // The queue is copied and cleared under its lock so the database writes below run
                // without holding it while new changes keep arriving.
                Monitor.Enter(lastChangesToPersist);
                armsPersist.AddRange(lastChangesToPersist.Values);
                lastChangesToPersist.Clear();
            }
            finally
            {
                if (Monitor.IsEntered(lastChangesToPersist))
                    Monitor.Exit(lastChangesToPersist);
            }

            while (armsPersist.Count > 0)
            {
                AlarmStatus acStat = armsPersist[0];
                armsPersist.RemoveAt(0);
                // A node with no entry in lastSaveTimes has never been saved and is written at
                // once.
                if (howLong == TimeSpan.Zero
                    || !this.lastSaveTimes.ContainsKey(acStat.nodeId)
                    || DateTime.UtcNow - this.lastSaveTimes[acStat.nodeId] > howLong)
                {
                    this.SaveAlarmStatus(acStat);
                    this.lastSaveTimes[acStat.nodeId] = DateTime.UtcNow;
                }
                else
                    armsRemove.Add(acStat);
            }

            if (armsRemove.Count <= 0)
                return;

            try
            {
                Monitor.Enter(lastChangesToPersist);
                while (armsRemove.Count > 0)
                {
                    AlarmStatus item = armsRemove[0];
                    armsRemove.RemoveAt(0);
                    // A status queued for the same node while this pass ran is newer, so it is
                    // kept and the held-back one is dropped.
                    if (!this.lastChangesToPersist.ContainsKey(item.nodeId))
                        this.lastChangesToPersist.Add(item.nodeId, item);
                }
            }
            finally
            {
                if (Monitor.IsEntered(lastChangesToPersist))
                    Monitor.Exit(lastChangesToPersist);
            }
            // Schedules another pass so the held-back statuses are written later.
            QueueSave();
        }

        /// <summary>
        /// Replaces the stored row for this alarm: every row matching the node and parent is
        /// deleted, then one new row is added, and both changes commit in one unit of work. Errors
        /// are logged and not rethrown; once the data layer exists, it and the extra disposables
        /// from CreateLogDataLayer are disposed whatever happens.
        /// </summary>
        public void SaveAlarmStatus(AlarmStatus alarmstatus)
        {
            IDisposable[] disposables;
            IDataLayer dataLayer = CreateLogDataLayer(alarmstatus, out disposables, true, null);
            if (dataLayer == null)
                return;
            try
            {
                using (UnitOfWork unitOfWork = new UnitOfWork(dataLayer))
                {
                    // A null parent is stored as null, so top-level alarms match rows that have no
                    // parent.
                    string parentId = NodeId.IsNull(alarmstatus.parentId) ? null : alarmstatus.parentId.ToString();
                    List<AlarmPersistence> existing = new XPQuery<AlarmPersistence>(unitOfWork)
                        .Where(t => t.NodeId == alarmstatus.nodeId.ToString() && t.ParentId == parentId)
                        .ToList();
                    unitOfWork.Delete((ICollection)existing);

                    // A child alarm flagged Deleted is only removed; a top-level alarm always gets
                    // a new row, even when Deleted.
                    if (NodeId.IsNull(alarmstatus.parentId) || (alarmstatus.state & AlarmState.Deleted) == 0)
                    {
                        // Creating the object inside the unit of work is enough for CommitChanges
                        // to insert it.
                        AlarmPersistence persistence = new AlarmPersistence(unitOfWork);
                        persistence.NodeId = alarmstatus.nodeId.ToString();
                        persistence.Comment = alarmstatus.Comment;
                        persistence.UserName = alarmstatus.UserName;
                        persistence.Value = alarmstatus.lastValue;
                        persistence.TagAliasValue = alarmstatus.TagAliasShowValues;
                        persistence.Quality = alarmstatus.lastQuality;
                        persistence.LastTimeUpdated = alarmstatus.lastTimeUpdated;
                        persistence.TimeStamp = alarmstatus.Time;
                        persistence.EnableTime = alarmstatus.EnableTime;
                        persistence.AcknowledgeTime = alarmstatus.AcknowledgeTime;
                        persistence.ConfirmTime = alarmstatus.ConfirmTime;
                        persistence.SuppressTime = alarmstatus.SuppressTime;
                        persistence.ActiveTime = alarmstatus.ActiveTime;
                        persistence.ShelvingTime = alarmstatus.ShelvingTime;
                        persistence.State = alarmstatus.state;
                        persistence.Offline = alarmstatus.isOffline;
                        persistence.ParentId = parentId;
                        persistence.Occurence = alarmstatus.Occurence;
                        persistence.Sequence = alarmstatus.Sequence;
                    }

                    unitOfWork.CommitChanges();
                }
            }
            catch (Exception e)
            {
                // The console line gets the local time and the message through a format from
                // CryptoHelper; the log gets only the message.
                string message = string.Format(Resources.ErrorOnSaving, alarmstatus.Name, e.Message);
                Console.WriteLine(string.Format(CryptoHelper.GetResourceString(628), DateTime.Now, message));
                logger.Error(message);
            }
            finally
            {
                dataLayer.Dispose();
                for (int i = 0; i < disposables.Length; i++)
                    disposables[i].Dispose();
            }
        }

        /// <summary>
        /// Sets a node's due time to now plus ActivationValue minus lastValue seconds, floored at
        /// zero, overwriting any earlier due time for that node. Example: ActivationValue 30 and
        /// lastValue 12 give a due time 18 s ahead; lastValue 40 gives a due time of now.
        /// </summary>
        private static void TrackActivation(SourceState source, AlarmStatus alarm)
        {
            lock (StaticLock)
            {
                // The static collections are created on first use.
                if (trackedSources == null)
                    trackedSources = new List<SourceState>();
                if (!trackedSources.Contains(source))
                    trackedSources.Add(source);
                if (activationDueTimes == null)
                    activationDueTimes = new Dictionary<NodeId, DateTime>();
                activationDueTimes[alarm.nodeId] = DateTime.UtcNow.AddSeconds(Math.Max(alarm.ActivationValue - alarm.lastValue, 0d));
                // Called while StaticLock is held; the monitor is reentrant, so the nested lock in
                // RescheduleActivationTimer does not block.
                RescheduleActivationTimer();
            }
        }

        /// <summary>
        /// Aims the single activation timer at the earliest due time; it needs at least one entry
        /// in activationDueTimes, which TrackActivation adds before calling. An existing timer is
        /// only moved earlier: with the timer due in 10 s and the earliest node now 4 s away, it is
        /// changed to 4 s, while a later due time leaves it alone.
        /// </summary>
        private static void RescheduleActivationTimer()
        {
            lock (StaticLock)
            {
                if (activationTimer != null)
                {
                    TimeSpan untilDue = activationDueTimes.Values.Min() - DateTime.UtcNow;
                    double nextDue = Math.Max(untilDue.TotalSeconds, 0d);
                    if (nextDue < nextDueSeconds)
                    {
                        nextDueSeconds = nextDue;
                        activationTimer.Change(TimeSpan.FromSeconds(nextDueSeconds), TimeSpan.FromMilliseconds(-1));
                    }
                }
                else
                {
                    TimeSpan untilDue = activationDueTimes.Values.Min() - DateTime.UtcNow;
                    nextDueSeconds = Math.Max(untilDue.TotalSeconds, 0d);
                    // The period of -1 ms makes the timer fire once, calling
                    // SnapshotTrackedSources on the CallbackHolder singleton.
                    activationTimer = new Timer(CallbackHolder.Instance.SnapshotTrackedSources, null, TimeSpan.FromSeconds(nextDueSeconds), TimeSpan.FromMilliseconds(-1));
                }
            }
        }

        /// <summary>
        /// Keeps timeOnPendingAlarms holding the alarms whose total-time-on statistic is active
        /// while the alarm itself is not active, and mirrors each change into the static activation
        /// tracking. Alarms without isTotalTimeOn or StatisticsData are ignored.
        /// </summary>
        private void UpdateAlarmTracking(AlarmStatus alarm)
        {
            if (!alarm.isTotalTimeOn || alarm.StatisticsData == null)
                return;

            bool added = false;
            bool removed = false;
            bool becameEmpty;
            lock (syncLock)
            {
                // wasEmpty lets the code detect the moment the set goes from non-empty to empty.
                bool wasEmpty = timeOnPendingAlarms.Count == 0;
                if (alarm.StatisticsData.IsTotalTimeOnActive && (alarm.state & AlarmState.Active) == 0)
                {
                    if (!timeOnPendingAlarms.Contains(alarm))
                    {
                        added = true;
                        timeOnPendingAlarms.Add(alarm);
                    }
                }
                else
                    removed = timeOnPendingAlarms.Remove(alarm);
                becameEmpty = !wasEmpty && timeOnPendingAlarms.Count == 0;
            }

            // The flags are acted on after syncLock is released, so this method never holds
            // syncLock and StaticLock together.
            if (added)
            {
                // A newly pending alarm gets a due time, which may pull the shared timer earlier.
                TrackActivation(this, alarm);
                return;
            }

            // With no pending alarms left, this source leaves tracking, and the timer is disposed
            // once no tracked source remains.
            if (becameEmpty)
            {
                lock (StaticLock)
                {
                    if (activationDueTimes != null)
                        activationDueTimes.Remove(alarm.nodeId);
                    if (trackedSources != null)
                        trackedSources.Remove(this);
                    if (trackedSources.Count == 0 && activationTimer != null)
                    {
                        activationTimer.Dispose();
                        activationTimer = null;
                    }
                }
            }
            else if (removed)
            {
                // Other alarms of this source are still pending, so only this node's due time is
                // dropped.
                lock (StaticLock)
                {
                    if (activationDueTimes != null)
                        activationDueTimes.Remove(alarm.nodeId);
                }
            }
        }
        #endregion
    }
}
