/*
 * Serves historical reads for this node manager. Raw, modified and processed reads look up the
 * variable's UFUAHistorianLogEntity in historianEntities and fetch stored samples through
 * historianLogger.ReadHistory. Raw and modified reads walk those samples forward or backward to
 * pick the values in range and optional bound values. Processed reads feed each sample into an
 * aggregate calculator and collect the finished intervals through ApplyAggregateValues. Event
 * reads turn audit-log rows into BaseEventState objects, project them through the client's select
 * clauses, and keep paging state in the session as HistoryEventReadState continuation points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Opc.Ua;
using Opc.Ua.Server;
using AlriRex;
using UFUAHistorianModel;
using UFUAModel;

namespace JalvoVo
{
    /// <summary>
    /// A node manager for a server that exposes several variables.
    /// </summary>
    public partial class UANodeManager : CustomNodeManager2
    {
        #region 历史数据
        /// <summary>
        /// Produces one field per select clause, in clause order, so each position matches the
        /// column the client asked for.
        /// </summary>
        private HistoryEventFieldList BuildEventFields(HistoryEventReadState FilterDefinition, IFilterTarget Target)
        {
            HistoryEventFieldList FeildList = new HistoryEventFieldList();
            foreach (SimpleAttributeOperand Clause in FilterDefinition.eventFilter.SelectClauses)
            {
                object ReturnValue = Target.GetAttributeValue(FilterDefinition.filterContext, Clause.TypeDefinitionId, Clause.BrowsePath, Clause.AttributeId, Clause.ParsedIndexRange);
                if (ReturnValue is LocalizedText Ltext)
                {
                    // LocalizedText values are translated into the session's preferred locales
                    // before they are wrapped in a Variant.
                    ReturnValue = Server.ResourceManager.Translate(FilterDefinition.filterContext.PreferredLocales, Ltext);
                }
                if (ReturnValue == null)
                {
                    // A missing attribute is added as Variant.Null rather than skipped, so the
                    // fields after it keep their positions.
                    FeildList.EventFields.Add(Variant.Null);
                    continue;
                }
                FeildList.EventFields.Add(new Variant(ReturnValue));
            }
            return FeildList;
        }

        /// <summary>
        /// 审计日志转消息
        /// </summary>
        /// <param name="SystemContext"></param>
        /// <param name="namespaceIndex"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        static private BaseEventState RowToEventField(ISystemContext SystemContext
            , ushort namespaceIndex
            , UFUAHistorianModel.UFUAAuditLogItem row)
        {
            // The event is built with no parent. Initialize sets its type, severity and message
            // before any child property is filled.
            BaseEventState status = new BaseEventState(null);
            //依赖于BaseEventState.Initialize的EventType
            status.Initialize(SystemContext, null, (EventSeverity)row.Severity, row.EventMessage);
            //AuditLogType+Event.EventId
            status.EventId.Value = row.EventId.ToByteArray();
            //AuditLogType.Time
            status.Time.Value = row.EventDateTimeUtc;
            //AuditLogType.ReceiveTime
            status.ReceiveTime.Value = status.Time.Value;

            // TimeZone is optional and historical data may not have it.
            status.LocalTime = new PropertyState<TimeZoneDataType>(status);
            // The zone comes from Utils.GetTimeZoneInfo when the read runs, not from anything
            // stored in the row.
            status.LocalTime.Value = Utils.GetTimeZoneInfo();
            //AuditLogType+Event.EventDateTime
            status.SetChildValue(SystemContext, "EventDateTime", row.EventDateTime, false);
            //AuditLogType+Event.SourceNode
            status.SetChildValue(SystemContext, Opc.Ua.BrowseNames.SourceNode, new NodeId(row.SourceNode, namespaceIndex), false);
            //AuditLogType+Event.SourceName
            status.SetChildValue(SystemContext, Opc.Ua.BrowseNames.SourceName, row.SourceName, false);
            return status;
        }

        /// <summary>
        /// 从会话历史数据延续点恢复数据
        /// </summary>
        /// <param name="context"></param>
        /// <param name="continuationPoint">延续点id</param>
        /// <returns></returns>
        private static HistoryEventReadState RestoreHistoryContinuationPoint(
            ServerSystemContext context,
            byte[] continuationPoint)
        {
            // find the session.
            Session session = context.OperationContext.Session;

            // With no session there is nowhere to look up the point, so null is returned. The same
            // null comes back when the stored object is not a HistoryEventReadState, and callers
            // must treat both cases as an unusable continuation point.
            if (session != null)
            {
                // This gives null when there is no session, or when the stored object is not a
                // HistoryEventReadState.
                return session.RestoreHistoryContinuationPoint(continuationPoint) as HistoryEventReadState;
            }
            return null;
        }

        private static byte[] SaveHistoryContinuationPoint(ServerSystemContext ServerContext, HistoryEventReadState Point)
        {
            // A new Guid is made for every save, so saving the same state again yields a different
            // point.
            Guid id = Guid.NewGuid();
            Session session = ServerContext.OperationContext.Session;
            // Without a session nothing is stored, and Point.continuationPoint keeps its old
            // value.
            if (session == null)
            {
                return null;
            }
            // The state records its own point bytes, so later pages can report the same point
            // back.
            Point.continuationPoint = id.ToByteArray();
            session.SaveHistoryContinuationPoint(id, Point);

            return Point.continuationPoint;
        }

        /// <summary>
        /// 执行读取原始值/已修改值
        /// </summary>
        /// <param name="context"></param>
        /// <param name="details"></param>
        /// <param name="handle"></param>
        /// <param name="nodeToRead"></param>
        /// <returns></returns>
        private AggregateMonitorState ReadRawModified(
            ServerSystemContext context,
            ReadRawModifiedDetails details,
            NodeHandle handle,
            HistoryReadValueId nodeToRead)
        {
            //起始或结束时间未指定时按数量限制读取
            bool LimitByCount = details.StartTime == DateTime.MinValue || details.EndTime == DateTime.MinValue;
            // Each value is post-processed only when the client asked for a data encoding or an
            // index range.
            bool applyIndexRange = !QualifiedName.IsNull(nodeToRead.DataEncoding) || nodeToRead.ParsedIndexRange != NumericRange.Empty;
            // Bound values are produced only for raw reads; modified reads never get them.
            bool UseBounds = !details.IsReadModified && details.ReturnBounds;
            // The walk runs backward when StartTime is unset, or when both times are set and
            // EndTime comes before StartTime.
            bool ReverseTime = details.StartTime == DateTime.MinValue
                || (details.EndTime != DateTime.MinValue && details.EndTime < details.StartTime);

            // The dictionary indexer throws if the handle's node has no historian entry.
            UFUAHistorianLogEntity Variable = historianEntities[handle.NodeId];

            //the results.
            LinkedList<DataValue> valuesToReturn = new LinkedList<DataValue>();
            // The count limit reaches the store only when one end of the range is open. Otherwise
            // 0 is passed.
            IList<UFUAAuditDataItem> HistoryReadValues = historianLogger.ReadHistory(
                Variable,
                details.StartTime,
                details.EndTime,
                details.IsReadModified,
                LimitByCount ? (int)details.NumValuesPerNode : 0);

            // -1 means no sample was seen for that bound.
            int StartBoundIndex = -1;
            int EndBoundIndex = -1;
            int index = ReverseTime ? HistoryReadValues.Count - 1 : 0;

            while (index >= 0 && index < HistoryReadValues.Count)
            {
                // The finally block moves the index even after continue and break, so the loop
                // cannot stall on a skipped sample.
                try
                {
                    DateTime valueTimestamp = HistoryReadValues[index].SourceTimeStamp;

                    //起始时间之前的数据作为起始边界
                    bool BeforeStart = ReverseTime
                        ? valueTimestamp >= (details.StartTime != DateTime.MinValue ? details.StartTime : details.EndTime)
                        : valueTimestamp <= details.StartTime;
                    // Leading samples at or before the start keep overwriting StartBoundIndex
                    // until the first in-range value appears. Example: samples at 5, 10, 15 with
                    // StartTime 10 leave StartBoundIndex on 10.
                    if (valuesToReturn.Count == 0 && BeforeStart)
                    {
                        StartBoundIndex = index;
                        continue;
                    }

                    // 读取的数据大于需求的最大数据数
                    if (LimitByCount && details.NumValuesPerNode > 0 && details.NumValuesPerNode < valuesToReturn.Count)
                    {
                        break;
                    }

                    //到达结束时间
                    if (details.EndTime != DateTime.MinValue
                        && (ReverseTime
                            ? details.StartTime != DateTime.MinValue && valueTimestamp <= details.EndTime
                            : valueTimestamp >= details.EndTime))
                    {
                        EndBoundIndex = index;
                        break;
                    }

                    //添加起始边界
                    if (UseBounds && valuesToReturn.Count == 0 && details.StartTime != DateTime.MinValue)
                    {
                        if (StartBoundIndex != -1)
                        {
                            valuesToReturn.AddLast(CreateHistoryDataValue(context, nodeToRead, Variable.DataType, Variable.ArrayDimension, HistoryReadValues[StartBoundIndex], applyIndexRange));
                        }
                        else
                        {
                            // With no sample before the start, a null value with BadBoundNotFound
                            // stands in for the bound, stamped with StartTime.
                            valuesToReturn.AddLast(new DataValue(Variant.Null, StatusCodes.BadBoundNotFound, details.StartTime, details.StartTime));
                        }

                        if (LimitByCount && details.NumValuesPerNode > 0 && details.NumValuesPerNode < valuesToReturn.Count)
                        {
                            break;
                        }
                    }

                    //添加数据.
                    valuesToReturn.AddLast(CreateHistoryDataValue(context, nodeToRead, Variable.DataType, Variable.ArrayDimension, HistoryReadValues[index], applyIndexRange));
                }
                finally
                {
                    if (ReverseTime)
                    {
                        index--;
                    }
                    else index++;
                }
            }

            //添加边界
            if (UseBounds && details.EndTime != DateTime.MinValue)
            {
                // When no sample fell inside the range, the start bound is still emitted ahead of
                // the end bound.
                if (valuesToReturn.Count == 0)
                {
                    if (StartBoundIndex != -1)
                    {
                        valuesToReturn.AddLast(CreateHistoryDataValue(context, nodeToRead, Variable.DataType, Variable.ArrayDimension, HistoryReadValues[StartBoundIndex], applyIndexRange));
                    }
                    else
                    {
                        valuesToReturn.AddLast(new DataValue(Variant.Null, StatusCodes.BadBoundNotFound, details.StartTime, details.StartTime));
                    }
                }

                // The end bound is skipped when the value list is already past the requested
                // count.
                if (!(LimitByCount && details.NumValuesPerNode > 0 && details.NumValuesPerNode < valuesToReturn.Count))
                {
                    if (EndBoundIndex != -1)
                    {
                        valuesToReturn.AddLast(CreateHistoryDataValue(context, nodeToRead, Variable.DataType, Variable.ArrayDimension, HistoryReadValues[EndBoundIndex], applyIndexRange));
                    }
                    else
                    {
                        valuesToReturn.AddLast(new DataValue(Variant.Null, StatusCodes.BadBoundNotFound, details.EndTime, details.EndTime));
                    }
                }
            }

            // return block.
            return new AggregateMonitorState
            {
                values = valuesToReturn,
                maxValueCount = details.NumValuesPerNode,
                aggregateFilter = null
            };
        }
        /// <summary>
        /// 执行读取加工数据
        /// </summary>
        /// <param name="context"></param>
        /// <param name="details"></param>
        /// <param name="handle"></param>
        /// <param name="nodeToRead"></param>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        private AggregateMonitorState ReadProcessed(
            ServerSystemContext context,
            ReadProcessedDetails details,
            NodeHandle handle,
            HistoryReadValueId nodeToRead,
            NodeId nodeId)
        {
            //MonitoredItem definitions
            bool applyIndexRange = !QualifiedName.IsNull(nodeToRead.DataEncoding) || nodeToRead.ParsedIndexRange != NumericRange.Empty;
            // Unlike raw reads, only EndTime before StartTime reverses processed reads.
            bool reverseTime = details.EndTime < details.StartTime;

            UFUAHistorianLogEntity Variable = historianEntities[handle.NodeId];

            LinkedList<DataValue> valuesToReturn = new LinkedList<DataValue>();

            // All samples in the range are fetched, with no count limit and no modified-value
            // read.
            IList<UFUAAuditDataItem> SourceedValues = historianLogger.ReadHistory(Variable, details.StartTime, details.EndTime, false, 0);

            // 默认使用一致性策略
            AggregateConfiguration ConsistencyPolicy = new AggregateConfiguration();
            ConsistencyPolicy.PercentDataBad = details.AggregateConfiguration.PercentDataBad;
            ConsistencyPolicy.PercentDataGood = details.AggregateConfiguration.PercentDataGood;
            ConsistencyPolicy.TreatUncertainAsBad = details.AggregateConfiguration.TreatUncertainAsBad;
            ConsistencyPolicy.UseServerCapabilitiesDefaults = details.AggregateConfiguration.UseServerCapabilitiesDefaults;
            ConsistencyPolicy.UseSlopedExtrapolation = details.AggregateConfiguration.UseSlopedExtrapolation;
            ApplyAggregateConfiguration(context, Variable, ConsistencyPolicy);

            //系统计算
            IAggregateCalculator calculator = Server.AggregateManager.CreateCalculator(
                    nodeId,
                    details.StartTime,
                    details.EndTime,
                    details.ProcessingInterval,
                    Variable.Stepped,
                    ConsistencyPolicy);

            //向前或向后读取
            for (int ii = reverseTime ? SourceedValues.Count - 1 : 0; ii >= 0 && ii < SourceedValues.Count; ii = reverseTime ? ii - 1 : ii + 1)
            {
                // Each sample is queued in walk order, and any intervals it completes are drained
                // at once into valuesToReturn.
                DataValue value = CreateHistoryDataValue(context, nodeToRead, Variable.DataType, Variable.ArrayDimension, SourceedValues[ii], applyIndexRange);
                calculator.QueueRawValue(value);
                ApplyAggregateValues(context, calculator, nodeToRead.ParsedIndexRange, nodeToRead.DataEncoding, applyIndexRange, false, valuesToReturn);
            }

            // With tail set to true, the calculator releases the intervals still open after the
            // last sample.
            ApplyAggregateValues(context, calculator, nodeToRead.ParsedIndexRange, nodeToRead.DataEncoding, applyIndexRange, true, valuesToReturn);

            return new AggregateMonitorState
            {
                values = valuesToReturn,
                maxValueCount = 0,
                aggregateFilter = null
            };
        }

        private static void ApplyAggregateValues(ServerSystemContext context, IAggregateCalculator calculator, NumericRange indexRange, QualifiedName dataEncoding, bool applyIndexRange, bool tail, LinkedList<DataValue> valuesToReturn)
        {
            // Keeps pulling results until the calculator returns null, meaning none is ready for
            // the current tail mode.
            for (DataValue processedValue = calculator.GetProcessedValue(tail); processedValue != null; processedValue = calculator.GetProcessedValue(tail))
            {
                if (applyIndexRange)
                {
                    var oldValue = processedValue.Value;
                    // The value is replaced through ref with the selected range or encoding.
                    ServiceResult error = Opc.Ua.BaseVariableState.ApplyIndexRangeAndDataEncoding(context, indexRange, dataEncoding, ref oldValue);

                    if (ServiceResult.IsBad(error))
                    {
                        // If the range or encoding cannot be applied, the value is dropped and the
                        // result carries the error status instead.
                        processedValue.Value = null;
                        processedValue.StatusCode = error.StatusCode;
                    }
                    else
                    {
                        processedValue.Value = oldValue;
                    }
                }
                valuesToReturn.AddLast(processedValue);
            }
        }

        #endregion
    }
}
