/*
 * Handles the retry and deferral side of the historian logger's write pipeline. FlushErrorEntries
 * takes the failed entries under lockObject, then handles them one connection at a time. Each
 * group is either requeued or moved to the deferred list with an error event once its connection
 * runs past its error limit or cache size. Nested context classes carry a logger, an entry or a
 * batch into timer and work-item callbacks, which call back into RecordEntity, EnqueueEntities or
 * the persist and restore steps.
 */
namespace AlriRex
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Amib.Threading;

    using DevExpress.Xpo;

    using UFUAHistorianModel;
    using UFUAHistorianModel.Helpers;

    public partial class UFUAHistorianLogger: IDisposable
    {
        /// <summary>
        /// Retries or gives up on entries whose writes failed. dataInfo.FailsEntriesRunning goes up
        /// by the whole batch when it is taken and down as each connection group is handled, with
        /// statistics refreshed at every change.
        /// </summary>
        private void FlushErrorEntries()
        {
            // Entries are copied out and the shared list is cleared inside one lock, so later
            // failures collect in failedEntries without touching this batch.
            var currentEntries = new List<UFUAHistorianLogEntity>();

            lock (this.lockObject)
            {
                currentEntries.AddRange(this.failedEntries);

                this.failedEntries.Clear();

                this.dataInfo.FailsEntriesRunning += currentEntries.Count;

                this.UpdateStatistics();
            }

            while (currentEntries.Count > 0)
            {
                var connectionEntries = currentEntries.Where(c => c.HistoricalConnection == currentEntries[0].HistoricalConnection).ToList();

                if (connectionEntries.Count > 0)
                {
                    byte errorLevel = 0;

                    string exception = null;

                    // errorCounts also guards errorMessages here. This lock is never nested inside
                    // lockObject in this method.
                    lock (this.errorCounts)
                    {
                        if (this.errorCounts.ContainsKey(connectionEntries[0].HistoricalConnection))
                        {
                            errorLevel = this.errorCounts[connectionEntries[0].HistoricalConnection];
                        }

                        if (this.errorMessages.ContainsKey(connectionEntries[0].HistoricalConnection))
                        {
                            exception = this.errorMessages[connectionEntries[0].HistoricalConnection];

                            // The stored message is removed once read, so it goes with only one
                            // error event.
                            this.errorMessages.Remove(connectionEntries[0].HistoricalConnection);
                        }
                    }

                    // Gives up on the group when the logger is stopped, the group is larger than
                    // the cache size, or the error level has reached the limit. For example, 3
                    // entries with MaxErrorCacheSize 2 are deferred because 3 > 2, and error level
                    // 5 with MaxErrorBeforeFlush 5 is deferred because the test is >=.
                    if (this.isStopped || connectionEntries.Count > connectionEntries[0].MaxErrorCacheSize || errorLevel >= connectionEntries[0].MaxErrorBeforeFlush)
                    {
                        lock (this.lockObject)
                        {
                            this.deferredEntities.AddRange(connectionEntries);

                            this.UpdateStatistics();
                        }

                        this.EnsureDeleteWorkGroup();

                        this.OnErrorFlushingData(
                            new ErrorFlushingDataArgs
                                {
                                    connection = connectionEntries[0].HistoricalConnection,
                                    exception = exception ?? string.Empty
                                });

                        lock (this.errorCounts)
                        {
                            if (this.errorCounts.ContainsKey(connectionEntries[0].HistoricalConnection))
                            {
                                // Resets the counter only if the connection already has one, so a
                                // fresh connection gets no key from this step.
                                this.errorCounts[connectionEntries[0].HistoricalConnection] = 0;
                            }
                        }
                    }
                    else
                    {
                        // Below all limits the group goes back on the queue with flags (false,
                        // true). The timed flush below passes (true, false) instead.
                        this.EnqueueEntities(connectionEntries, false, true);
                    }
                }

                var connection = currentEntries[0].HistoricalConnection;

                // The group is dropped from the local list by connection, and the running count
                // falls by the number actually removed, keeping it matched to the earlier
                // increase.
                var removedCount = currentEntries.RemoveAll(c => c.HistoricalConnection == connection);

                lock (this.lockObject)
                {
                    this.dataInfo.FailsEntriesRunning -= removedCount;

                    this.UpdateStatistics();
                }
            }
        }

        private sealed class EntryPersister
        {
            public UFUAHistorianLogger logger;

            public UFUAHistorianLogEntity entry;

            /// <summary>
            /// Writes the restore point and audit log for every entry. Only the first call for each
            /// HistoricalName goes on to the schema update and restore start. This method does not
            /// take the name back out of pendingResumeNames, so later calls for that name stop
            /// early.
            /// </summary>
            internal void Persist()
            {
                this.logger.AddRestorePointIfNeeded(this.entry);

                this.logger.UpdateAuditLog(this.entry);

                var added = false;

                lock (this.logger.lockObject)
                {
                    if (!this.logger.pendingResumeNames.Contains(this.entry.HistoricalName))
                    {
                        added = true;

                        this.logger.pendingResumeNames.Add(this.entry.HistoricalName);
                    }
                }

                if (!added)
                {
                    return;
                }

                // Restoring starts only after the schema update for the connection succeeds and a
                // non-empty restoreHelper exists.
                if (!this.logger.TryUpdateSchema(this.entry.HistoricalConnection))
                {
                    return;
                }

                if (this.logger.restoreHelper == null || this.logger.restoreHelper.IsEmpty)
                {
                    return;
                }

                this.logger.restoreHelper.StartRestoring(this.entry.HistoricalConnection);
            }
        }

        private sealed class DelayedNodeUpdate
        {
            public UFUAHistorianLogger logger;

            public UFUAHistorianLogEntity entry;

            public DateTime scheduledTime;

            public TimeSpan saveDelay;

            internal void OnTimerElapsed(object state)
            {
                // The next recording time is the scheduled time plus the save delay, e.g.
                // 10:00:00 with a 30 s delay gives 10:00:30.
                this.logger.RecordEntity(this.entry.NodeId, this.scheduledTime + this.saveDelay, false);
            }
        }

        private sealed class BatchFlushContext
        {
            public IList<UFUAHistorianLogEntity> pendingEntries;

            public UFUAHistorianLogger logger;

            internal bool IsSameConnectionAsFirst(UFUAHistorianLogEntity entry)
            {
                return entry.HistoricalConnection == this.pendingEntries[0].HistoricalConnection;
            }

            internal bool IsSameConnection(UFUAHistorianLogEntity entry)
            {
                return entry.HistoricalConnection == this.pendingEntries[0].HistoricalConnection;
            }

            /// <summary>
            /// Timer callback that sends the stored batch to EnqueueEntities. The two connection
            /// tests above read pendingEntries[0], so they need a non-empty batch.
            /// </summary>
            internal void OnFlushTimer(object state)
            {
                this.logger.EnqueueEntities(this.pendingEntries, true, false);
            }
        }

        private sealed class IntervalTimerContext
        {
            public UFUAHistorianLogger logger;

            public UFUAHistorianLogEntity entry;

            public DateTime scheduledTime;

            public TimeSpan saveDelay;

            internal void OnIntervalElapsed(object state)
            {
                // Same time arithmetic as DelayedNodeUpdate, but it passes true as the last
                // argument to RecordEntity where that class passes false.
                this.logger.RecordEntity(this.entry.NodeId, this.scheduledTime + this.saveDelay, true);
            }
        }

        private sealed class EntryCapture
        {
            public UFUAHistorianLogEntity entry;
        }

        private sealed class ConnectionContext
        {
            public UFUAHistorianLogEntity entry;
        }

        private sealed class AuditLogBatch
        {
            public List<UFUAAuditDataLog> auditLogs;
        }

        private sealed class AuditInfoCapture
        {
            public AuditDataLogInfo auditInfo;
        }

        [Serializable]
        private sealed class WorkItemCanceller
        {
            public static readonly WorkItemCanceller Instance = new WorkItemCanceller();

            public static Action<IWorkItemsGroup> CancelAction;

            /// <summary>
            /// Cancels the given group through Cancel(true).
            /// </summary>
            internal void CancelWorkItem(IWorkItemsGroup workItem)
            {
                workItem.Cancel(true);
            }
        }

        private sealed class BatchFilter
        {
            public List<UFUAHistorianLogEntity> entries;

            public List<string> connectionNames;

            public List<string> historicalNames;

            public UFUAHistorianLogger logger;

            public Func<UFUAHistorianLogEntity, bool> predicate;

            /// <summary>
            /// Accepts an entry only if it shares the first entry's connection and then passes the
            /// deadband and quality checks, in that order. The logger checks run only for
            /// same-connection entries, and the method needs a non-empty entries list.
            /// </summary>
            internal bool Matches(UFUAHistorianLogEntity entry)
            {
                if (entry.HistoricalConnection != this.entries[0].HistoricalConnection)
                {
                    return false;
                }

                if (!this.logger.PassesDeadband(entry))
                {
                    return false;
                }

                return this.logger.PassesQualityFilter(entry);
            }
        }

        private sealed class ConnectionBatch
        {
            public List<UFUAHistorianLogEntity> entries;

            public string connectionName;

            public BatchFilter filter;

            /// <summary>
            /// Compares against entries[0], so it needs at least one entry. MatchesConnection
            /// compares against the stored connectionName instead.
            /// </summary>
            internal bool MatchesFirstEntry(UFUAHistorianLogEntity entry)
            {
                return entry.HistoricalConnection == this.entries[0].HistoricalConnection;
            }

            internal bool MatchesConnection(UFUAHistorianLogEntity entry)
            {
                return entry.HistoricalConnection == this.connectionName;
            }
        }

        private sealed partial class EntityContext
        {
            /// <summary>
            /// XPO unit of work paired with the connection batch it belongs to.
            /// </summary>
            public UnitOfWork Session;

            public ConnectionBatch State;
        }
    }
}
