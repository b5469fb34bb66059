using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Opc.Ua;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UFUAHistorianModel;
using UFUAServerInfo;
using Utilities.Logger;
using AlriRex.Properties;
using RestoreDataManager;

namespace AlriRex
{
    public partial class UFUAHistorianLogger : IDisposable
    {
        // Methods
        #region Methods

        #region Public methods

        /// <summary>
        /// Adds a log entity to check and save if is required the entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        public void AddLogEntity(UFUAHistorianLogEntity entity)
        {
            DelayedNodeUpdate update = new DelayedNodeUpdate();
            update.logger = this;
            update.entry = entity;
            if (this.isClosing)
            {
                return;
            }
            if (this.isStopped)
            {
                return;
            }
            // Checking entity
            lock ((this.lockObject))
            {
                // Samples for nodes that are not registered are dropped.
                if (!this.entitiesByNodeId.ContainsKey(update.entry.NodeId))
                {
                    return;
                }
                // Update recording values before to calculate exception deviation
                this.entitiesByNodeId[update.entry.NodeId].UpdateRecordingValues(update.entry);
                this.MarkNodeRecorded(update.entry.NodeId);

                if (!this.enabledFlag)
                {
                    return;
                }
                if ((!update.entry.Enabled))
                {
                    return;
                }
                // When MinTimeInterval equals a non-zero MaxTimeInterval, the node is saved only
                // by its periodic timer, so change-driven saves are skipped here.
                if ((update.entry.MinTimeInterval != TimeSpan.Zero) && (update.entry.MinTimeInterval == update.entry.MaxTimeInterval))
                {
                    return;
                }
                // The periodic timer is rescheduled on every accepted change, before the
                // minimum-interval check.
                this.StartNodeTimer(update.entry.NodeId);
                update.scheduledTime = DateTime.UtcNow;

                // A zero MinTimeInterval means every change is saved at once. Otherwise the sample
                // is saved now only if the interval since the last save has passed.
                if ((update.entry.MinTimeInterval == TimeSpan.Zero)
                            || (this.lastFlushTimes[update.entry.NodeId] + update.entry.MinTimeInterval <= update.scheduledTime))
                {
                    // Remove pending save timer if the node is changed
                    if ((this.delayedSaveTimers.ContainsKey(update.entry.NodeId)))
                    {
                        // Dispose current timer
                        this.delayedSaveTimers[update.entry.NodeId].Dispose();
                        this.delayedSaveTimers.Remove(update.entry.NodeId);
                    }
                    this.RecordEntity(update.entry.NodeId, update.scheduledTime, false);
                }
                else
                {
                    if ((this.delayedSaveTimers.ContainsKey(update.entry.NodeId)))
                    {
                        // Dispose current timer
                        this.delayedSaveTimers[update.entry.NodeId].Dispose();
                        this.delayedSaveTimers.Remove(update.entry.NodeId);
                    }
                    // Delay the save until the minimum time interval is reached
                    update.saveDelay = update.entry.MinTimeInterval - (update.scheduledTime - this.lastFlushTimes[update.entry.NodeId]);
                    // A period of -1 ms makes this a one-shot timer. Any earlier pending timer for
                    // the node was disposed above, so only the latest sample is saved when it
                    // fires.
                    System.Threading.Timer delayedSaveTimer = new System.Threading.Timer(new TimerCallback(update.OnTimerElapsed), update.entry, update.saveDelay, TimeSpan.FromMilliseconds(-1));
                    this.delayedSaveTimers[update.entry.NodeId] = delayedSaveTimer;
                }
            }
        }
        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Records the current value of a node to save it in history storage.
        /// </summary>
        /// <param name="nodeId">The node identifier.</param>
        /// <param name="recordTime">The record time.</param>
        /// <param name="resetDeviation">Whether the exception deviation is reset.</param>
        private void RecordEntity(string nodeId, DateTime recordTime, bool resetDeviation = false)
        {
            if (this.isClosing)
            {
                return;
            }
            if (this.isStopped)
            {
                return;
            }
            bool needFlush = false;
            bool needCleanup = false;
            bool needDequeue = false;
            // The periodic timer is rescheduled before the lock is taken. ScheduleIntervalTimer
            // takes the same lock itself.
            this.ScheduleIntervalTimer(nodeId, recordTime);
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(this.lockObject, ref lockTaken);
                // A clone is queued so that later updates to the live entity do not change a
                // sample that is already pending.
                UFUAHistorianLogEntity entity = this.entitiesByNodeId[nodeId].Clone() as UFUAHistorianLogEntity;
                this.MarkNodeRecorded(entity.NodeId);
                if (this.Enabled && this.enabledFlag && entity.Enabled)
                {
                    // The last save time is set before the cache check, so a held-back sample also
                    // restarts the minimum interval for its node.
                    this.lastFlushTimes[entity.NodeId] = entity.RecordDateTime = recordTime;
                    if (resetDeviation)
                    {
                        entity.ExceptionDeviation = 0;
                    }
                    // This is a hysteresis on the pending count. Once MaxPendingEntities has been
                    // reached, samples are accepted again only after the count drops below
                    // MinPendingEntities, so the state does not flip on every sample.
                    if (this.cacheExceeded
                                ? (this.pendingEntries.Count < this.configuration.MinPendingEntities)
                                : (this.pendingEntries.Count < this.configuration.MaxPendingEntities))
                    {
                        if (this.cacheExceeded)
                        {
                            Logger.WriteToEventLog(Resources.LoggerSource, Resources.MaxPendingEntitiesStopped, EventLogEntryType.Error, LoggerDestination.Log, new object[] { this.configuration.MinPendingEntities });
                        }
                        this.cacheExceeded = false;
                        // Log entities are added to pending entities
                        this.pendingEntries.Add(entity);
                        needFlush = true;
                        this.flushPending = false;
                        if (!this.isStopped && this.ClaimDeletionSlot(entity) && !this.runningDeleteNodeIds.Contains(entity.NodeId))
                        {
                            if (!this.deleteNodeIds.Contains(entity.NodeId))
                            {
                                this.pendingDeletes.Add(entity);
                                this.deleteNodeIds.Add(entity.NodeId);
                            }
                            needDequeue = true;
                        }
                    }
                    else if (this.deferredEntities.Count >= this.configuration.MaxPendingEntities)
                    {
                        if (!this.flushPending)
                        {
                            this.flushPending = true;
                            Logger.WriteToEventLog(Resources.LoggerSource, Resources.FlushDataSafelyCacheExceeded, EventLogEntryType.Error, LoggerDestination.Log, new object[] { this.configuration.MaxPendingEntities });
                        }
                    }
                    else
                    {
                        if (!this.cacheExceeded)
                        {
                            Logger.WriteToEventLog(Resources.LoggerSource, Resources.MaxPendingEntitiesEntered, EventLogEntryType.Error, LoggerDestination.Log, new object[] { this.configuration.MaxPendingEntities });
                        }
                        // The first time the cache overflows, the error is logged once. Later
                        // samples go to deferredEntities until the hysteresis lets them through
                        // again.
                        this.cacheExceeded = true;
                        this.deferredEntities.Add(entity);
                        needCleanup = true;
                        this.flushPending = false;
                    }
                }
                this.UpdateStatistics();
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(this.lockObject);
            }
            // Save data
            if (needFlush)
            {
                this.Start();
            }
            if (needCleanup)
            {
                this.EnsureDeleteWorkGroup();
            }
            if (needDequeue)
            {
                this.DequeueEntries();
            }
        }

        /// <summary>
        /// Queues the entities of a connection to save them in history storage.
        /// </summary>
        /// <returns></returns>
        private bool EnqueueEntities(IList<UFUAHistorianLogEntity> entities, bool forceFlush = false, bool cachedEntity = false)
        {
            BatchFlushContext context = new BatchFlushContext();
            context.pendingEntries = entities;
            context.logger = this;
            bool needFlush = false;
            bool needCleanup = false;

            bool processEntities = false;
            bool reject = false;
            lock (this.lockObject)
            {
                // While stopped, the whole batch goes to deferredEntities instead of being saved.
                // The retry timer's batch (forceFlush) is not added again: it went to
                // failedEntries, which the flush loop's last pass moves there, or straight to
                // deferredEntities.
                if (isStopped)
                {
                    if (!forceFlush)
                        this.deferredEntities.AddRange(entities);
                    needCleanup = true;
                }
                else
                {
                    // While failedEntries is at MaxPendingEntities, the batch goes to
                    // deferredEntities instead, so it can still reach a safe file.
                    if ((!forceFlush)
                                && (this.failedEntries.Count < this.configuration.MaxPendingEntities))
                    {
                        this.failedEntries.AddRange(entities);
                        processEntities = true;
                    }
                    else if (!forceFlush)
                    {
                        this.deferredEntities.AddRange(entities);
                        needCleanup = true;
                    }

                    // Log entity do not need history log resolution
                    if (forceFlush
                                || (entities[0].ErrorTimeInterval == TimeSpan.Zero))
                    {
                        // Remove the entity from rejected entities dictionary if entity is accepted
                        if (this.errorRetryTimers.ContainsKey(entities[0].HistoricalConnection))
                        {
                            this.errorRetryTimers[entities[0].HistoricalConnection].Dispose();
                            this.errorRetryTimers.Remove(entities[0].HistoricalConnection);
                        }
                        // Recover values of rejected connection
                        var pendingRejectedConnectionEntities = this.failedEntries.Where(a => a.HistoricalConnection.Equals(entities[0].HistoricalConnection)).ToList();
                        // Add it to pending list
                        pendingEntries.AddRange(pendingRejectedConnectionEntities);
                        needFlush = true;
                        // Delete from rejected connection
                        this.failedEntries.RemoveAll(a => ((a.HistoricalConnection == entities[0].HistoricalConnection)));
                        // A forced flush reports no rejection. Otherwise a batch with no error
                        // interval is reported as rejected after its held entities are moved.
                        reject = !forceFlush;
                    }
                    else
                    {
                        // Only one retry timer exists per connection. A batch arriving while a
                        // timer is running adds its entities but is not reported as rejected.
                        if ((!this.errorRetryTimers.ContainsKey(entities[0].HistoricalConnection)))
                        {
                            // The retry timer is one-shot and fires after the entity's
                            // ErrorTimeInterval.
                            System.Threading.Timer timer = new System.Threading.Timer(new TimerCallback(context.OnFlushTimer), entities[0], entities[0].ErrorTimeInterval, TimeSpan.FromMilliseconds(-1));
                            this.errorRetryTimers[entities[0].HistoricalConnection] = timer;
                            reject = true;
                        }
                    }
                }
                this.UpdateStatistics();
            }
            if (needFlush)
            {
                this.Start();
            }
            if (needCleanup)
            {
                this.EnsureDeleteWorkGroup();
            }
            // The fail work group is started only for new batches that were stored in failedEntries,
            // not for entities replayed from the cache.
            if (!cachedEntity & processEntities)
            {
                this.EnsureFailWorkGroup();
            }
            return reject;
        }

        /// <summary>
        /// Calculates the next periodic save, for each subscribed node.
        /// </summary>
        /// <param name="nodeId"></param>
        private void StartNodeTimer(string nodeId)
        {
            // DateTime.MinValue is passed so that the extra interval is never added.
            this.ScheduleIntervalTimer(nodeId, DateTime.MinValue);
        }
        /// <summary>
        /// Calculates the next periodic save, for each subscribed node.
        /// </summary>
        /// <param name="nodeId"></param>
        private void ScheduleIntervalTimer(string nodeId, DateTime referenceTime)
        {
            IntervalTimerContext context = new IntervalTimerContext();
            context.logger = this;

            bool lockTaken = false;

            try
            {
                System.Threading.Monitor.Enter(this.lockObject, ref lockTaken);
                // Get the last saved value to know the delay between cache initialization and dead-band timer
                context.entry = this.entitiesByNodeId[nodeId];
                // Check if a previous timer have been created for this nodeId
                if ((this.intervalTimers.ContainsKey(context.entry.NodeId)))
                {
                    // Dispose the current timer
                    this.intervalTimers[context.entry.NodeId].Dispose();
                    this.intervalTimers.Remove(context.entry.NodeId);
                }
                if (!this.enabledFlag)
                {
                    return;
                }
                if (!context.entry.Enabled)
                {
                    return;
                }
                // A zero MaxTimeInterval means no periodic save. It also avoids a modulo by zero
                // below.
                if ((context.entry.MaxTimeInterval == TimeSpan.Zero))
                {
                    return;
                }
                context.scheduledTime = DateTime.UtcNow;
                // The next save is aligned to whole multiples of MaxTimeInterval counted in UTC
                // ticks, not to the last save. For example, with a 10 minute interval at 12:07:00
                // the remainder is 7 minutes, so the timer fires 3 minutes later, at 12:10:00.
                TimeSpan delayOfSave = new TimeSpan(context.scheduledTime.Ticks % context.entry.MaxTimeInterval.Ticks);
                context.saveDelay = context.entry.MaxTimeInterval - delayOfSave;

                // When the reference time is later than now, one extra interval is added so the
                // timer lands on the following grid point. StartNodeTimer passes
                // DateTime.MinValue, so this never applies there.
                if ((context.scheduledTime < referenceTime))
                {
                    // Increment the delay of the next save
                    context.saveDelay = context.saveDelay + context.entry.MaxTimeInterval;
                }
                // Create the next save timer
                System.Threading.Timer nextSaveTimer = new System.Threading.Timer(new TimerCallback(context.OnIntervalElapsed), context.entry, context.saveDelay, TimeSpan.FromMilliseconds(-1));
                this.intervalTimers[context.entry.NodeId] = nextSaveTimer;
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(this.lockObject);
            }
        }

        /// <summary>
        /// Registers the first save time of a node.
        /// </summary>
        /// <param name="nodeId"></param>
        private void MarkNodeRecorded(string nodeId)
        {
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(this.lockObject, ref lockTaken);
                // The first time a node is seen, its last save time is set to now. The first
                // minimum interval is therefore counted from registration.
                if (!this.lastFlushTimes.ContainsKey(nodeId))
                {
                    this.lastFlushTimes[nodeId] = DateTime.UtcNow;
                }
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(this.lockObject);
            }
        }

        #endregion Private methods

        #endregion Methods
    }
}
