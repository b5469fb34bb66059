/*
 * Shuts down the OPC UA node manager and controls how clients reach and write its nodes.
 * DeleteAddressSpace tears down in a fixed order: drivers are terminated and unhooked, worker
 * threads and the node change timer are stopped, alarm sources, the system tag timer and the
 * lookup maps are cleared, and then the historian, event, tag and data loggers are disposed.
 * GetManagerHandle and ValidateNode turn a NodeId into a NodeState using the shared name and id
 * maps, the monitored nodes, the predefined nodes and a per-call cache. Write checks analog items
 * against their engineering unit range before passing the batch to the base class.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Opc.Ua;
using Opc.Ua.Server;
using AuthTokenStore;
using Beeper;
using DriverBaseInterfaces;
using DorsaNex;

namespace JalvoVo
{
    public partial class UANodeManager : CustomNodeManager2
    {
        #region Public Methods

        /// <summary>
        /// Runs in four phases, each wrapped in a StopWatcherLogger that writes a start and a stop
        /// message to the event log: drivers, pending tasks, alarms, then historical data. Because
        /// of this order, the worker threads and the node change timer callback have already
        /// stopped by the time the lookup maps are emptied in the alarm phase.
        /// </summary>
        public override void DeleteAddressSpace()
        {
            AutoResetEvent timerDisposed = null;

            // Driver teardown holds Lock for the whole loop, so it cannot interleave with handle
            // lookups or alarm cleanup that use the same lock.
            lock (Lock)
            {
                using (new Utilities.Logger.StopWatcherLogger(Properties.Resources.LoggerSource, Utilities.Logger.LoggerDestination.EventLog, Properties.Resources.StoppingDrivers, Properties.Resources.StoppedDrivers))
                {
                    foreach (string driverName in server.CommDrivers.Keys)
                    {
                        // Terminate is called before the handlers are removed, so any events the
                        // driver raises while terminating still reach this manager.
                        server.CommDrivers[driverName].Terminate();
                        server.CommDrivers[driverName].TagChanging -= OnTagChanged;
                        server.CommDrivers[driverName].TagChanged -= EnqueueChangedTag;
                        server.CommDrivers[driverName].SystemEvent -= UANodeManager_SystemEvent;
                        server.CommDrivers[driverName].AudiEvent -= UANodeManager_AudiEvent;
                        server.CommDrivers[driverName].TagPrototypeQuery -= OnTagPrototypeRequested;

                        // Only drivers that also implement ICommunicationDriver2 expose
                        // StateChanged. For other drivers the cast yields null and that step is
                        // skipped.
                        ICommunicationDriver2 driver2 = server.CommDrivers[driverName] as ICommunicationDriver2;

                        if (driver2 != null)
                        {
                            driver2.StateChanged -= UANodeManager_StateChanged;
                        }
                    }
                }
            }

            timerDisposed = null;

            // This phase runs outside Lock, so a worker thread or timer callback that needs Lock
            // can still finish while StopThreads and the timer wait below are blocking.
            using (new Utilities.Logger.StopWatcherLogger(Properties.Resources.LoggerSource, Utilities.Logger.LoggerDestination.EventLog, Properties.Resources.StoppingPendingTask, Properties.Resources.StoppedPendingTask))
            {
                // Worker threads are stopped before the node change timer is disposed so no thread can
                // re-arm or queue work against a timer that no longer exists.
                StopThreads();

                // The node change timer is swapped out under the pendingNodeStates lock, the same lock
                // its callback state uses, so a running tick cannot observe a half-disposed timer.
                lock (pendingNodeStates)
                {
                    if (nodeChangeTimer != null)
                    {
                        // The event is created only when a timer exists. Otherwise timerDisposed
                        // stays null, and the check below uses that to skip the wait.
                        timerDisposed = new AutoResetEvent(false);
                        nodeChangeTimer.Change(0, Timeout.Infinite);
                        // Dispose(WaitHandle) signals the event only after any callback already in
                        // progress has returned, so waiting on it guarantees no timer tick runs
                        // past this point.
                        nodeChangeTimer.Dispose(timerDisposed);
                        nodeChangeTimer = null;
                    }
                }

                // The wait happens after the pendingNodeStates lock is released, so a callback
                // blocked on that lock can still take it, return, and let the event be signaled.
                if (timerDisposed != null)
                {
                    timerDisposed.WaitOne();
                    timerDisposed.Dispose();
                    timerDisposed = null;
                }
            }

            lock (Lock)
            {
                using (new Utilities.Logger.StopWatcherLogger(Properties.Resources.LoggerSource, Utilities.Logger.LoggerDestination.EventLog, Properties.Resources.StoppingAlarms, Properties.Resources.StoppedAlarms))
                {
                    foreach (SourceState sourceState in alarmSources.Values)
                    {
                        // Each alarm source is unhooked before it is disposed, so events raised
                        // during Dispose no longer reach this manager's handlers.
                        sourceState.UpdatedStatusEvent -= OnSourceStateChangedAlarm;
                        sourceState.AlarmsStatusChanged -= HandleChangedAlarms;
                        sourceState.AlarmStateChanged -= OnAlarmStateChanged;
                        sourceState.Dispose();
                    }

                    // These three calls go through static members, so they act on state shared
                    // across the process rather than on this instance alone.
                    BeepState.ShutDown();
                    SourceState.ExitPendingThreads();
                    UserToken.RemoveAll();

                    // The system tag timer reuses timerDisposed; this is only valid because the
                    // node-change-timer wait above has already consumed and reset it to null.
                    if (systemTagTimer != null)
                    {
                        timerDisposed = new AutoResetEvent(false);
                        systemTagTimer.Change(0, Timeout.Infinite);
                        systemTagTimer.Dispose(timerDisposed);
                        systemTagTimer = null;
                    }

                    // The maps are emptied only after every alarm source has been disposed.
                    // Afterwards ValidateNode and Write find no node in mapNodeIdToNodeState, and
                    // GetManagerHandle finds no name mappings.
                    alarmStatusById.Clear();
                    sourceStateByAlarm.Clear();
                    expressionConverterByAlarm.Clear();
                    alarmStatuses.Clear();
                    sourceNodeByNode.Clear();
                    alarmsByEnableTag.Clear();
                    alarmsByActivationTag.Clear();
                    alarmsByHighHighLimitTag.Clear();
                    alarmsByHighLimitTag.Clear();
                    alarmsByLowLimitTag.Clear();
                    alarmsByLowLowLimitTag.Clear();
                    aliasIndexesByAlarm.Clear();
                    mapNodeStateToAccessSettings.Clear();
                    mapNodeIdToNodeState.Clear();
                    nodeIdByName.Clear();
                    nameByNode.Clear();
                    metricsByNode.Clear();
                    mapNodeIdToInputArgs.Clear();
                    mapNodeIdToOutputArgs.Clear();
                    historianEntities.Clear();
                    auditEntries.Clear();
                    enabledTagNodes.Clear();
                    dataLoggerSettingsByNode.Clear();
                    loggerEntryByName.Clear();
                    alarmChildNodes.Clear();
                    alarmNodesById.Clear();
                    tagLogEntities.Clear();
                    aggregateConfigStates.Clear();
                    dynamicSettingsByNodeId.Clear();
                    componentsByNode.Clear();
                    alarmSources.Clear();
                }

                // This wait is still inside Lock, which assumes a system tag timer callback never
                // takes Lock; if it did, shutdown would deadlock here.
                if (timerDisposed != null)
                {
                    timerDisposed.WaitOne();
                    timerDisposed.Dispose();
                    timerDisposed = null;
                }
            }

            // Loggers are closed under loggerLock, the lock that guards logger use, so no write can
            // reach a logger after it is disposed.
            lock (loggerLock)
            {
                // Each logger is disposed only if it was created, so a null logger is skipped. All
                // of this runs while loggerLock is held.
                using (new Utilities.Logger.StopWatcherLogger(Properties.Resources.LoggerSource, Utilities.Logger.LoggerDestination.EventLog, Properties.Resources.StoppingHistoricalData, Properties.Resources.StoppedHistoricalData))
                {
                    if (historianLogger != null)
                    {
                        historianLogger.Dispose();
                        historianLogger.RecyclingData -= OnRecyclingData;
                        historianLogger.FlushedData -= OnDataFlushed;
                        historianLogger.FlushedDataSafely -= OnDataFlushedSafely;
                        historianLogger.ErrorFlushingData -= OnErrorFlushingData;
                        historianLogger.StatisticDataChanged -= OnHistoricalStatisticsChanged;
                    }

                    if (eventLogger != null)
                    {
                        eventLogger.Dispose();
                        eventLogger.RecyclingEvent -= OnRecyclingDataChanged;
                        eventLogger.FlushedEvent -= OnFlushedData;
                        eventLogger.FlushedDataSafely -= OnFlushedDataSafely;
                        eventLogger.ErrorFlushingData -= OnEventErrorFlushingData;
                        eventLogger.StatisticDataChanged -= OnEventStatisticsChanged;
                    }

                    if (tagLogger != null)
                    {
                        // Unlike the other three loggers, tagLogger has no event handlers to
                        // remove here.
                        tagLogger.Dispose();
                    }

                    if (dataLogger != null)
                    {
                        dataLogger.Dispose();
                        dataLogger.FlushedDataSafely -= OnLoggerFlushedDataSafely;
                        dataLogger.ErrorStateChanged -= OnDataLoggerErrorStateChanged;
                    }
                }
            }
        } 

        #endregion

        #region Protected Methods

        /// <summary>
        /// Returns the display name of the context's user identity, or null when the context has no
        /// identity. A null context is not handled and throws when UserIdentity is read.
        /// </summary>
        protected static String GetUserName(ISystemContext context)
        {
            IUserIdentity effectiveIdentity = context.UserIdentity;

            if (effectiveIdentity == null)
            {
                return null;
            }

            return effectiveIdentity.DisplayName;
        }
        /// <summary>
        /// Returns a unique handle for the node.
        /// </summary>
        protected override NodeHandle GetManagerHandle(ServerSystemContext context, NodeId nodeId, IDictionary<NodeId, NodeState> cache)
        {
            // The whole lookup runs under Lock because it reads nameByNode and nodeIdByName and
            // adds to nameByNode, and DeleteAddressSpace clears both maps under the same lock.
            lock (Lock)
            {
                // quickly exclude nodes that are not in the namespace.
                if (!IsNodeIdInNamespace(nodeId))
                {
                    return null;
                }

                NodeId newNodeId = nodeId;

                // Every in-namespace NodeId that is asked about gets a nameByNode entry holding
                // its ToString form, even when no node is found for it. The map therefore grows
                // with each distinct id queried.
                if (!nameByNode.ContainsKey(newNodeId))
                {
                    nameByNode.Add(newNodeId, newNodeId.ToString());
                }

                // If that string is registered in nodeIdByName, the lookup continues with the
                // NodeId stored there instead of the caller's id. Otherwise the caller's id is
                // used unchanged, and the returned handle carries whichever id was resolved.
                if (nodeIdByName.ContainsKey(nameByNode[nodeId]))
                {
                    newNodeId = nodeIdByName[nameByNode[nodeId]];
                }

                NodeHandle handle = null;
                NodeState state = null;

                MonitoredNode2 monitoredNode = null;

                // check if node is being monitored.
                if (MonitoredNodes.TryGetValue(newNodeId, out monitoredNode))
                {
                    // Monitored nodes are checked before predefined ones, so an id found in both
                    // gets the monitored node. The handle is built already validated, so
                    // ValidateNode returns its Node at once without touching the cache.
                    handle = new NodeHandle()
                    {
                        NodeId = newNodeId,
                        Validated = true,
                        Node = monitoredNode.Node
                    };

                    return handle;
                }

                // look up predefined node.
                if (PredefinedNodes.TryGetValue(newNodeId, out state))
                {
                    handle = new NodeHandle()
                    {
                        NodeId = newNodeId,
                        Node = state,
                        Validated = true
                    };
                    return handle;
                }

                // A null result means the id is in the namespace but is neither monitored nor
                // predefined.
                return null;
            }
        }


        /// <summary>
        /// Verifies that the specified node exists.
        /// </summary>
        protected override NodeState ValidateNode(ServerSystemContext context, NodeHandle handle, IDictionary<NodeId, NodeState> cache)
        {
            // not valid if no root.
            if (handle == null)
            {
                return null;
            }

            // check if previously validated.
            if (handle.Validated)
            {
                // Handles produced by GetManagerHandle are always marked validated, so they leave
                // here.
                return handle.Node;
            }

            // check if node already in the cache.
            NodeState node = null;

            if (cache != null)
            {
                // A cached null records an earlier failed lookup for this id, so that failure is
                // returned without searching again.
                if (cache.TryGetValue(handle.NodeId, out node))
                {
                    if (node == null)
                    {
                        return null;
                    }

                    handle.Node = node;
                    handle.Validated = true;

                    return handle.Node;
                }

                node = null;
            }


            // Every outcome of this try, including each failure return, stores node in the cache
            // in the finally block. Failures store null, which the cached-null check above returns
            // on the next call for the same id.
            try
            {
                // parse the identifiers.
                if (handle.ParsedNodeId == null)
                {
                    return null;
                }

                // check if the root is supported.
                NodeState root = null;

                // The root must be a node registered in mapNodeIdToNodeState. A missing or unknown
                // RootId means the node cannot be resolved here.
                if (handle.RootId == null || !mapNodeIdToNodeState.TryGetValue(handle.RootId, out root))
                {
                        return null;
                }

                // process simple case.
                if (String.IsNullOrEmpty(handle.ComponentPath))
                {
                    // An empty component path means the handle names the root itself.
                    handle.Validated = true;

                    handle.Node = node = root;

                    return handle.Node;
                }

                // find the child specified in the path.
                NodeState child = root.FindChildBySymbolicName(context, handle.ComponentPath);

                // cannot find node.
                if (child == null)
                {
                    return null;
                }

                // update the handle.
                handle.Validated = true;
                // A non-empty component path is resolved from the root by symbolic name. Only a
                // child that is found marks the handle validated.
                handle.Node = node = child;

                return handle.Node;
            }
            finally
            {
                // save in cache.
                if (cache != null)
                {
                    // cache.Add cannot meet a duplicate key here, because this point is reached
                    // only after the TryGetValue above missed for the same NodeId.
                    cache.Add(handle.NodeId, node);
                }
            }
        }

        /// <summary>
        /// Called for a batch of write operations.
        /// </summary>
        public override void Write(
            OperationContext context,
            IList<WriteValue> nodesToWrite,
            IList<ServiceResult> errors)
        {
            // Only analog items with an EURange value are screened. Every other node, and every
            // in-range value, is left to base.Write.
            if (nodesToWrite != null && nodesToWrite.Count > 0)
            {
                for (int i = 0; i < nodesToWrite.Count; i++)
                {
                    WriteValue nodeToWrite = nodesToWrite[i];

                    NodeState nodeState = null;
                    if (mapNodeIdToNodeState.ContainsKey(nodeToWrite.NodeId)) nodeState = mapNodeIdToNodeState[nodeToWrite.NodeId];

                    if (nodeState != null)
                    {
                        AnalogItemState analogNodeState = nodeState as AnalogItemState;

                        if (analogNodeState != null && analogNodeState.EURange != null && analogNodeState.EURange.Value != null)
                        {
                            // check for numeric value.
                            BuiltInType type = TypeInfo.GetBuiltInType(TypeInfo.GetDataTypeId(nodeToWrite.Value.Value));
                            // The range check applies only when the node's data type id is numeric
                            // and the written value is a numeric built-in type. Any other value
                            // goes on to base.Write without being checked here.
                            if (analogNodeState.DataType.IdType == IdType.Numeric && TypeInfo.IsNumericType(type))
                            {
                                UInt32 arrayLength = 0;
                                // For a non-scalar node with ArrayDimensions, the first dimension
                                // decides whether the array branch runs. A first dimension of
                                // zero, or missing dimensions, falls back to the scalar path.
                                if (analogNodeState.ValueRank != ValueRanks.Scalar && analogNodeState.ArrayDimensions != null)
                                {
                                    arrayLength = analogNodeState.ArrayDimensions[0];
                                }

                                double value = 0;
                                Array values = null;
                                // String and Boolean data type ids are excluded before the value
                                // is converted to double for comparison.
                                if ((uint)analogNodeState.DataType.Identifier != (uint)BuiltInType.String && (uint)analogNodeState.DataType.Identifier != (uint)BuiltInType.Boolean)
                                {
                                    // process scalar value.
                                    uint dataType = (uint)analogNodeState.DataType.Identifier;
                                    if (arrayLength == 0)
                                    {
                                        // Example: with EURange Low 0 and High 100, a written 150
                                        // converts to 150.0, fails the High test and gets
                                        // BadOutOfRange. A written 100 passes, because both bounds
                                        // are inclusive.
                                        value = ConvertToDouble(nodesToWrite[i].Value.Value, dataType);

                                        // check if value is outside the valid range.
                                        if (value < analogNodeState.EURange.Value.Low || value > analogNodeState.EURange.Value.High)
                                        {
                                            errors[i] = StatusCodes.BadOutOfRange;
                                            // Setting Processed makes base.Write skip this item,
                                            // so the error set here is the result the client
                                            // receives.
                                            nodesToWrite[i].Processed = true;
                                        }
                                    }
                                    else
                                    // process array values.
                                    {
                                        // If the value is not an Array, values is null and the
                                        // loop below does not run, so the item is left to
                                        // base.Write.
                                        values = nodesToWrite[i].Value.Value as Array;

                                        for (int j = 0; values != null && j < values.Length; j++)
                                        {
                                            value = ConvertToDouble(values.GetValue(j), dataType);

                                            // check if value is outside the valid range.
                                            if (value < analogNodeState.EURange.Value.Low || value > analogNodeState.EURange.Value.High)
                                            {
                                                nodesToWrite[i].Processed = true;
                                                // Example: for [10, 120, 50] with range 0 to 100,
                                                // index 1 fails and the whole item is rejected, so
                                                // 50 is never checked.
                                                errors[i] = StatusCodes.BadOutOfRange;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // pass the write operation to the NodeManager for normal processing.
            base.Write(context, nodesToWrite, errors);
        }
        #endregion
    }
}
