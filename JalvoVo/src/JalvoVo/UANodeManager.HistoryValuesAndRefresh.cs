/*
 * Converts stored history items into OPC UA data values, keeps history continuation points in the
 * client session, and flushes queued node changes and alarm counts from timer callbacks. The two
 * timer callbacks share state with other methods through locks: pendingNodeStates guards the node
 * queue and its timer, and syncLock guards the pending count dictionaries, hasActiveSampling and
 * systemTagTimer. Each callback copies and empties its queue under the lock, then does the slower
 * notification work outside it.
 */
using Opc.Ua;
using Opc.Ua.Server;
using System;
using System.Collections.Generic;
using System.Threading;
using Licensing.Payloads;
using DataLoggerModel;
using Beeper;
using Utilities;
using UFUAHistorianModel;

namespace JalvoVo
{
    public partial class UANodeManager : CustomNodeManager2
    {
        static UANodeManager()
        {
            ResourceTextOne = ResourceDecryptor.GetResourceString(2748);
            ResourceTextTwo = ResourceDecryptor.GetResourceString(2780);
            ResourceTextThree = ResourceDecryptor.GetResourceString(2808);
        }

        /// <summary>
        /// Another name for nextSequence; only this class can set it.
        /// </summary>
        internal uint totalCount { get => nextSequence; private set => nextSequence = value; }

        private void ResetDataLoggerEntries(DataLoggerSettings settings)
        {
            dataLogger.ResetDataLoggerEntries(settings.Name);
        }

        /// <summary>
        /// Builds a DataValue from an audit item, keeping the item's status and both timestamps.
        /// </summary>
        private DataValue CreateHistoryDataValue(ServerSystemContext context, HistoryReadValueId nodeToRead, NodeId dataType, uint valueRank, UFUAAuditDataItem item, bool applyIndexRange)
        {
            object value = null;
            var builtInType = TypeInfo.GetBuiltInType(dataType, Server.TypeTree);
            try
            {
                // A non-null dValue takes priority and is converted with rank 0, so it is treated
                // as a scalar. Otherwise Value is converted using the node's own valueRank.
                if (item.dValue != null)
                {
                    value = ConvertValue(item.dValue, builtInType, 0u, null, true);
                }
                else
                {
                    value = ConvertValue(item.Value, builtInType, valueRank, null, true);
                }
            }
            catch (Exception)
            {
            }

            var dataValue = new DataValue();
            dataValue.StatusCode = item.StatusCode;
            dataValue.ServerTimestamp = item.ServerTimeStamp;
            dataValue.SourceTimestamp = item.SourceTimeStamp;
            dataValue.Value = value;

            if (applyIndexRange)
            {
                object processedValue = dataValue.Value;

                var quality = BaseVariableState.ApplyIndexRangeAndDataEncoding(
                    context,
                    nodeToRead.ParsedIndexRange,
                    nodeToRead.DataEncoding,
                    ref processedValue);

                // A bad result from index range or encoding handling replaces both the value and
                // the status. For example, a range past the end of an array yields a null value
                // with that bad code.
                if (ServiceResult.IsBad(quality))
                {
                    dataValue.Value = null;
                    dataValue.StatusCode = quality.StatusCode;
                }
                else
                {
                    dataValue.Value = processedValue;
                }
            }

            return dataValue;
        }

        // <summary>
        // Gets the HDA continuation point from the session if it exists.
        // </summary>
        private static AggregateMonitorState RestoreContinuationPoint(ServerSystemContext context, byte[] continuationPoint)
        {
            var session = context.OperationContext.Session;
            if (session == null)
            {
                return null;
            }

            var state = session.RestoreHistoryContinuationPoint(continuationPoint) as AggregateMonitorState;

            // Returns null when the session holds nothing for this point or holds an object of
            // another type, so the caller cannot tell these cases apart.
            if (state == null)
            {
                return null;
            }

            return state;
        }

        /// <summary>
        /// Saves the HDA continuation point with the session.
        /// </summary>
        private static byte[] CreateContinuationPoint(ServerSystemContext context, AggregateMonitorState state)
        {
            var session = context.OperationContext.Session;

            if (session == null)
            {
                // Without a session no point can be stored, and the caller gets null.
                return null;
            }

            // The same Guid keys the session entry and fills the returned bytes, so the client can
            // pass those bytes back to look up this state.
            var id = Guid.NewGuid();
            state.continuationPoint = id.ToByteArray();

            session.SaveHistoryContinuationPoint(id, state);
            return state.continuationPoint;
        }

        private void UnregisterNode(NodeId nodeId)
        {
            QueueNodeChangeById(nodeId);
        }

        /// <summary>
        /// Timer callback. It copies and empties the queue and drops the timer while holding the
        /// lock, then updates the nodes outside it, so notifying subscribers never blocks code
        /// waiting on pendingNodeStates.
        /// </summary>
        private void ClearPendingChanges(object state)
        {
            List<NodeState> nodes;
            nodes = new List<NodeState>();
            lock (pendingNodeStates)
            {
                nodes.AddRange(pendingNodeStates);
                pendingNodeStates.Clear();
                nodeChangeTimer?.Dispose();
                nodeChangeTimer = null;
            }
            nodes.ForEach(ApplyNodeChangeMasks);
        }

        private void ApplyNodeChangeMasks(NodeState node)
        {
            // Marks the node as changed in a non-value way, then clears its masks and its
            // children's masks, which reports the change to monitors.
            node.UpdateChangeMasks(NodeStateChangeMasks.NonValue);
            node.ClearChangeMasks(SystemContext, true);
        }

        /// <summary>
        /// Timer callback that pushes pending alarm and message counts, and the buzzer state, into
        /// the address space.
        /// </summary>
        private void RefreshMonitoredValues(object state)
        {
            List<ReadWriteTasks.AlarmCounts> alarmCounts, conditionCounts;
            alarmCounts = new List<ReadWriteTasks.AlarmCounts>();
            conditionCounts = new List<ReadWriteTasks.AlarmCounts>();
            lock (syncLock)
            {
                if (pendingAlarmCounts != null)
                {
                    alarmCounts.AddRange(pendingAlarmCounts.Values);
                    pendingAlarmCounts.Clear();
                }
                if (pendingMessageCounts != null)
                {
                    conditionCounts.AddRange(pendingMessageCounts.Values);
                    pendingMessageCounts.Clear();
                }
                // hasActiveSampling stays true while the counts are applied outside the lock and
                // is reset below.
                hasActiveSampling = true;
                if (systemTagTimer != null)
                {
                    systemTagTimer.Dispose();
                    systemTagTimer = null;
                }
            }

            using (new ChangeThreadPriority(ThreadPriority.Lowest))
            {
                if (alarmPanel != null)
                {
                    bool isBeeping = BeepState.IsBeeping;
                    // The node is only written and queued when the buzzer state actually changes,
                    // which avoids sending notifications that carry no change.
                    if (alarmPanel.AlarmsSoundBuzzing.Value != isBeeping)
                    {
                        alarmPanel.AlarmsSoundBuzzing.Value = isBeeping;
                        alarmPanel.AlarmsSoundBuzzing.Timestamp = DateTime.UtcNow;
                        QueueNodeChange(alarmPanel.AlarmsSoundBuzzing);
                    }
                }
                alarmCounts.ForEach(UpdateAlarmCounts);
                conditionCounts.ForEach(UpdateConditionCounts);
            }

            lock (syncLock)
            {
                hasActiveSampling = false;
                // Counts queued while this pass ran are not applied here. For example, if two
                // arrive during the update, Count is 2 and the timer is started again for them.
                if ((pendingAlarmCounts != null && pendingAlarmCounts.Count > 0) ||
                    (pendingMessageCounts != null && pendingMessageCounts.Count > 0))
                {
                    StartSystemTagTimer();
                }
            }
        }
    }
}
