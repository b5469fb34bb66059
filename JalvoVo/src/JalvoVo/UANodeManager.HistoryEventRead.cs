/*
 * Collects the event history of a node, plus any alarm child nodes registered for it, into a
 * pending list for a history read. It builds one event-log descriptor per reporting node and
 * fetches records from the event logger for the requested time range. It then walks the records
 * forward or backward, skips records before the boundary, stops at the count or end-time limit,
 * and applies the where clause. The result goes into a HistoryEventReadState together with the
 * filter and its context. The shared alarmChildNodes map is read under Lock.
 */
using System;
using System.Collections.Generic;

using Opc.Ua;
using Opc.Ua.Server;
using AlriRex;
namespace JalvoVo
{
    public partial class UANodeManager : CustomNodeManager2
    {
        /// <summary>
        /// Builds the request for reading the event history of a node.
        /// </summary>
        private HistoryEventReadState BuildEventReadContext(ServerSystemContext context, ReadEventDetails details, NodeHandle handle, HistoryReadValueId nodeToRead)
        {
            dynamic source = null;

            FilterContext filterContext = new FilterContext(context.NamespaceUris, context.TypeTable, context.PreferredLocales);

            // When either bound is missing, NumValuesPerNode is passed to GetEvents as the limit;
            // otherwise 0 is passed.
            bool isLimited = details.StartTime == DateTime.MinValue || details.EndTime == DateTime.MinValue;
            // Example: StartTime 10:00 and EndTime 09:00 gives a reverse walk, as does a missing
            // StartTime.
            bool isReverse = details.StartTime == DateTime.MinValue || (details.EndTime != DateTime.MinValue && details.EndTime < details.StartTime);

            List<NodeId> reporterList = new List<NodeId>();
            reporterList.Add(handle.NodeId);

            lock (Lock)
            {
                if (alarmChildNodes.ContainsKey(handle.NodeId))
                {
                    reporterList.AddRange(alarmChildNodes[handle.NodeId]);
                }
            }

            // A count of 1 means no child nodes were found, so the logger gets one entity instead
            // of a list; source is dynamic so both shapes can be passed.
            if (reporterList.Count == 1)
            {
                source = new UFUAEventLogEntity
                {
                    EventConnection = server.UFUAConfiguration.EventDefaultConnection,
                    MaxAge = server.UFUAConfiguration.EventMaxAge,
                    SourceNode = handle.NodeId.ToString()
                };
            }
            else
            {
                source = new List<UFUAEventLogEntity>(reporterList.Count);

                reporterList.ForEach(reporter =>
                {
                    source.Add(new UFUAEventLogEntity
                    {
                        EventConnection = server.UFUAConfiguration.EventDefaultConnection,
                        MaxAge = server.UFUAConfiguration.EventMaxAge,
                        SourceNode = reporter.ToString()
                    });
                });
            }

            LinkedList<BaseEventState> events = new LinkedList<BaseEventState>();

            if (eventLogger != null)
            {
                dynamic records = eventLogger.GetEvents(source, details.StartTime, details.EndTime, isLimited ? (int)details.NumValuesPerNode : 0);

                // In reverse the index starts at the last record and counts down; the bounds test
                // ends the loop in either direction.
                for (int ii = isReverse ? (int)(records.Count - 1) : 0; ii >= 0 && ii < records.Count; ii = isReverse ? ii - 1 : ii + 1)
                {
                    DateTime time = (DateTime)records[ii].Time;

                    // Boundary records are skipped only until the first event is accepted; after
                    // that this check no longer runs.
                    if (events.Count == 0)
                    {
                        if (isReverse)
                        {
                            // In reverse with a StartTime, records at or after StartTime are
                            // skipped; without one, records at or after EndTime are skipped.
                            if (details.StartTime != DateTime.MinValue && time >= details.StartTime)
                            {
                                continue;
                            }

                            if (details.StartTime == DateTime.MinValue && time >= details.EndTime)
                            {
                                continue;
                            }
                        }
                        else if (time <= details.StartTime)
                        {
                            // Going forward, records at or before StartTime are skipped.
                            continue;
                        }
                    }

                    // This runs before the add, so with NumValuesPerNode 2 the loop stops once the
                    // list already holds 3 events.
                    if (isLimited && details.NumValuesPerNode > 0 && details.NumValuesPerNode < events.Count)
                    {
                        break;
                    }

                    // In reverse, the end-time stop applies only when StartTime is also set.
                    if (details.EndTime != DateTime.MinValue && (isReverse ? (details.StartTime != DateTime.MinValue && time <= details.EndTime) : time >= details.EndTime))
                    {
                        break;
                    }

                    dynamic evt = RowToEventField(context, NamespaceIndex, records[ii]);

                    // A where clause with no elements is treated as no filter.
                    if (details.Filter.WhereClause != null && (details.Filter.WhereClause.Elements.Count > 0))
                    {
                        if (!details.Filter.WhereClause.Evaluate(filterContext, evt))
                        {
                            continue;
                        }
                    }

                    events.AddLast(evt);
                }
            }

            // hasOverflowed is set from the walk direction alone.
            return new HistoryEventReadState
            {
                pendingEvents = events,
                hasOverflowed = isReverse,
                maxEventCount = details.NumValuesPerNode,
                eventFilter = details.Filter,
                filterContext = filterContext
            };
        }
    }
}
