using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DevExpress.Xpo;
using Opc.Ua;
using AlriRex.Properties;
using UFUAHistorianModel;
using UFUAHistorianModel.Helpers;
using Utilities.Logger;
using XpoHelpers;

namespace AlriRex
{
    /// <summary>
    /// The history reads, updates and deletes the server asks of the historian, and the pieces of
    /// the flush and purge work that write a node's data log and items.
    /// </summary>
    public partial class UFUAHistorianLogger : IDisposable
    {
        private readonly Dictionary<Process, UFUAHistorianLogEntity> deleteToolEntities = new Dictionary<Process, UFUAHistorianLogEntity>();

        /// <summary>
        /// The recorded values of the node from the last one at or before the earlier time to the
        /// first one at or after the later time (the server takes its bounds from them), oldest
        /// first. DateTime.MinValue leaves that end open; isReadModified gives the values replaced
        /// or deleted by history updates instead. maxValues limits the count from the closed end.
        /// </summary>
        public IList<UFUAAuditDataItem> ReadHistory(UFUAHistorianLogEntity entity, DateTime start, DateTime end, bool isReadModified, int maxValues = 0)
        {
            accessSemaphore.WaitOne();
            try
            {
                using (var uow = new UnitOfWork(GetDataLayer(entity, true)))
                {
                    List<UFUAAuditDataItem> items = GetDataItems(uow, entity, isReadModified).ToList();
                    bool reverse = start == DateTime.MinValue || (end != DateTime.MinValue && end < start);
                    DateTime low = reverse ? end : start, high = reverse ? start : end;
                    int first = low == DateTime.MinValue ? 0 : Math.Max(0, items.FindLastIndex(i => i.SourceTimeStamp <= low));
                    int last = high == DateTime.MinValue ? items.Count - 1 : items.FindIndex(i => i.SourceTimeStamp >= high);
                    if (last < 0)
                        last = items.Count - 1;
                    items = items.Skip(first).Take(last - first + 1).ToList();
                    // One more than asked, for the bound.
                    if (maxValues > 0 && items.Count > maxValues + 1)
                        items = reverse ? items.Skip(items.Count - maxValues - 1).ToList() : items.Take(maxValues + 1).ToList();
                    return items;
                }
            }
            finally
            {
                accessSemaphore.Release();
            }
        }

        /// <summary>
        /// Writes entity.value at its source time as the update type says: Insert only where no
        /// value is recorded at that time, Replace only where one is, Update either way, Remove
        /// deletes it. A replaced value keeps its row, marked deleted, for the modified reads.
        /// </summary>
        public StatusCode UpdateHistory(UFUAHistorianLogEntity entity, PerformUpdateType performUpdateType)
        {
            accessSemaphore.WaitOne();
            try
            {
                using (var uow = new UnitOfWork(GetDataLayer(entity, true)))
                {
                    DateTime time = entity.value.SourceTimestamp;
                    List<UFUAAuditDataItem> existing = GetDataItems(uow, entity, false).Where(i => i.SourceTimeStamp == time).ToList();
                    StatusCode result;
                    switch (performUpdateType)
                    {
                        case PerformUpdateType.Insert:
                            if (existing.Count > 0)
                                return StatusCodes.BadEntryExists;
                            result = StatusCodes.Good;
                            break;
                        case PerformUpdateType.Replace:
                            if (existing.Count == 0)
                                return StatusCodes.BadNoEntryExists;
                            result = StatusCodes.Good;
                            break;
                        case PerformUpdateType.Update:
                            result = existing.Count > 0 ? StatusCodes.GoodEntryReplaced : StatusCodes.GoodEntryInserted;
                            break;
                        case PerformUpdateType.Remove:
                            return DeleteItems(uow, existing);
                        default:
                            return StatusCodes.BadHistoryOperationUnsupported;
                    }
                    MarkModified(existing);
                    entity.RecordDateTime = DateTime.UtcNow;
                    WriteAuditItem(uow, entity);
                    uow.CommitChanges();
                    return result;
                }
            }
            finally
            {
                accessSemaphore.Release();
            }
        }

        /// <summary>Deletes the value recorded at the time; BadNoEntryExists when there is none.</summary>
        public StatusCode DeleteHistory(UFUAHistorianLogEntity entity, DateTime time)
        {
            accessSemaphore.WaitOne();
            try
            {
                using (var uow = new UnitOfWork(GetDataLayer(entity, true)))
                    return DeleteItems(uow, GetDataItems(uow, entity, false).Where(i => i.SourceTimeStamp == time).ToList());
            }
            finally
            {
                accessSemaphore.Release();
            }
        }

        private static IEnumerable<UFUAAuditDataItem> GetDataItems(UnitOfWork uow, UFUAHistorianLogEntity entity, bool modified)
        {
            AuditDataLogInfo info = HistorianHelper.GetAuditDataLogInfo(entity.NodeId, uow);
            if (info == null)
                return new UFUAAuditDataItem[0];
            return new XPQuery<UFUAAuditDataItem>(uow)
                .Where(i => i.DataLogRef == info.Oid && (modified ? i.UpdatedUtcTime != null : !i.Deleted))
                .OrderBy(i => i.SourceTimeStamp).ThenBy(i => i.Oid);
        }

        private static StatusCode DeleteItems(UnitOfWork uow, List<UFUAAuditDataItem> items)
        {
            if (items.Count == 0)
                return StatusCodes.BadNoEntryExists;
            MarkModified(items);
            uow.CommitChanges();
            return StatusCodes.Good;
        }

        private static void MarkModified(List<UFUAAuditDataItem> items)
        {
            foreach (UFUAAuditDataItem item in items)
            {
                item.Deleted = true;
                item.UpdatedUtcTime = DateTime.UtcNow;
                item.UpdatedTime = item.UpdatedUtcTime.Value.ToLocalTime();
            }
        }

        /// <summary>Adds a data item for the entity's value to the session, under the node's data
        /// log (made, and committed to get its Oid, when the node has none yet).</summary>
        private void WriteAuditItem(UnitOfWork session, UFUAHistorianLogEntity entity)
        {
            int dataRef = HistorianHelper.GetOrCreateAuditDataLogOid(session, entity.NodeId, entity.Name, entity.HistoricalName, entity.Description);
            FillAuditItem(new UFUAAuditDataItem(session), entity, dataRef);
        }

        /// <summary>Each error line of the delete tool is logged with the node it purges.</summary>
        private void ErrorDeleteDataReceived(object sender, DataReceivedEventArgs e)
        {
            UFUAHistorianLogEntity log;
            if (isClosing || string.IsNullOrEmpty(e.Data) || !TryGetDeleteToolEntity(sender, out log))
                return;
            Logger.WriteToEventLog(Resources.LoggerSource, Resources.FailedDeleteEntities, EventLogEntryType.Error, LoggerDestination.EventLog,
                log.HistoricalConnection.GetConnectionStringWithoutPassword(), log.Name, e.Data);
        }

        /// <summary>The delete tool prints the count of each batch it deleted; each is reported as
        /// recycled data of the node.</summary>
        private void SuccessDeleteDataRecieved(object sender, DataReceivedEventArgs e)
        {
            UFUAHistorianLogEntity log;
            if (!TryGetDeleteToolEntity(sender, out log))
                return;
            int count;
            if (e.Data == null)
            {
                lock (deleteToolEntities)
                    deleteToolEntities.Remove((Process)sender);
            }
            else if (int.TryParse(e.Data, out count))
                OnRecyclingData(new RecyclingDataArgs { nodeId = log.NodeId, name = log.Name, count = count });
        }

        private bool TryGetDeleteToolEntity(object sender, out UFUAHistorianLogEntity log)
        {
            lock (deleteToolEntities)
                return deleteToolEntities.TryGetValue((Process)sender, out log);
        }

        private sealed partial class EntityContext
        {
            internal void ProcessEntity(UFUAHistorianLogEntity entity)
            {
                State.filter.logger.WriteAuditItem(Session, entity);
            }
        }

        private sealed class CleanupBatch
        {
            public List<UFUAHistorianLogEntity> Entries;

            internal bool MatchesHistoricalName(UFUAHistorianLogEntity entry)
            {
                return entry.HistoricalName == Entries[0].HistoricalName;
            }
        }

        private sealed class CleanupState
        {
            public string Name;

            internal bool MatchesName(UFUAHistorianLogEntity entry)
            {
                return entry.HistoricalName == Name;
            }
        }
    }
}
