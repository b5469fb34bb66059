/*
 * Registers OPC UA variable nodes for historical recording and audit tracing, and handles events
 * raised by the recording pipeline. The two register methods build a UFUAHistorianLogEntity from
 * the variable's current value and its settings. Under Lock they store it in historianEntities or
 * auditEntries, pass it to historianLogger.Init and call RegisterNodeById. A historian node can
 * also be tied to an enable-tag node, whose StateChanged event goes to
 * OnEnabledNodeStateChangedHistorian and whose dependents are listed in enabledTagNodes. The flush
 * handlers keep activeErrors, a collection of per-connection keys, in step with
 * alarmPanel.RecordingInError, and StopThreads wakes and joins the worker and event threads.
 */
using Opc.Ua;
using Opc.Ua.Server;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AlriRex;
using UFUAHistorianModel;
using UFUAModel;
using JalvoVo.Properties;
using System.IO;
using UFUAModel.Helpers;
using XpoHelpers;
using UFUAHistorianModel.Helpers;
using DriverBaseInterfaces;
using System.Runtime.Caching;

namespace JalvoVo
{
    /// <summary>
    /// A node manager for a server that exposes several variables.
    /// </summary>
    public partial class UANodeManager : CustomNodeManager2
    {
        #region Historian Registration Methods

        /// <summary>
        /// When settingsOnly is false, component must be a BaseVariableState, because its
        /// ValueRank, Description, DataType and Value are read. The nullable settings
        /// ExceptionDeviationFormat, WaitRetryTime, MaxErrorBeforeFlush, MaxErrorCacheSize and
        /// Enabled must all hold values, since .Value is read on each of them.
        /// </summary>
        private void RegisterHistorianNode(string displayName, NodeId node, NodeState component, UFUAHistorianSettings settings, bool settingsOnly = false)
        {
            //Define if this is an analog type
            BaseVariableState variable = component as BaseVariableState;

            // This runs before the settingsOnly check, so the settings are applied in both modes.
            ConfigureHistorian(settings, component as BaseDataVariableState);

            // With settingsOnly set, only the historian settings are applied; no log entity,
            // registration or enable-tag link is created.
            if (settingsOnly)
                return;

            uint variableArrayDimension;

            // Only the first dimension is kept. For example, ArrayDimensions {10, 5} gives 10. A
            // scalar, or a non-scalar with no ArrayDimensions, gives 0.
            if (variable.ValueRank != ValueRanks.Scalar)
            {
                if (variable.ArrayDimensions != null)
                {
                    variableArrayDimension = variable.ArrayDimensions[0];
                }
                else
                {
                    variableArrayDimension = 0;
                }
            }
            else
            {
                variableArrayDimension = 0;
            }

            //Add history client node information
            UFUAHistorianLogEntity logEntity = new UFUAHistorianLogEntity()
            {
                NodeId = node.ToString(),
                Name = displayName,
                Description = variable.Description != null ? variable.Description.Text : null,
                HistoricalName = settings.Name,
                MaxAge = settings.MaxAge,
                ExceptionDeviation = settings.ExceptionDeviation,
                HistoricalConnection = !string.IsNullOrWhiteSpace(settings.ConnectionSettings) ? settings.ConnectionSettings : server.UFUAConfiguration.HistorianDefaultConnection,
                DataType = variable.DataType,
                ExceptionDeviationFormat = settings.ExceptionDeviationFormat.Value,
                range = component is AnalogItemState && ((AnalogItemState)component).EURange != null ? ((AnalogItemState)component).EURange.Value : null,
                instrumentRange = component is AnalogItemState && ((AnalogItemState)component).InstrumentRange != null ? ((AnalogItemState)component).InstrumentRange.Value : null,
                MinTimeInterval = settings.MinTimeInterval,
                MaxTimeInterval = settings.MaxTimeInterval,
                ErrorTimeInterval = TimeSpan.FromSeconds(settings.WaitRetryTime.Value),
                MaxErrorBeforeFlush = settings.MaxErrorBeforeFlush.Value,
                MaxErrorCacheSize = settings.MaxErrorCacheSize.Value,
                Stepped = settings.Stepped,
                OnlyGood = settings.RecordOnlyOnQualityGood,
                Enabled = settings.Enabled.Value,
                EnableDataProtection = settings.EnableDataProtection,
                ArrayDimension = variableArrayDimension,

                //Default values for current and before
                value = new DataValue()
                {
                    Value = variable.Value,
                    StatusCode = variable.StatusCode,
                    SourceTimestamp = variable.Timestamp,
                    ServerTimestamp = DateTime.UtcNow,
                },
                valueBefore = new DataValue()
                {
                    Value = variable.Value,
                    StatusCode = variable.StatusCode,
                    SourceTimestamp = variable.Timestamp,
                    ServerTimestamp = DateTime.UtcNow,
                }
            };

            // The connection has already fallen back to HistorianDefaultConnection when
            // ConnectionSettings is blank. EURange and InstrumentRange are filled only for an
            // AnalogItemState. Because value and valueBefore both start from the same current
            // value, the two resolved texts start out equal too.
            logEntity.resolvedValue = GetDiscreteValueText(component, logEntity.value, false);
            logEntity.resolvedValueBefore = GetDiscreteValueText(component, logEntity.valueBefore, false);

            //Fixing Col
            if (!string.IsNullOrWhiteSpace(settings.TableName))
                logEntity.HistoricalConnection = HistorianHelper.SetTableName<UFUAAuditDataItem>(logEntity.HistoricalConnection, settings.TableName);

            // The entity is stored before Init and RegisterNodeById run. The enable-tag
            // bookkeeping happens inside the same lock, so other code holding Lock never sees a
            // half-registered node.
            lock (Lock)
            {
                //Set the record State for this node
                historianEntities.Add(node, logEntity);

                historianLogger.Init(logEntity);

                RegisterNodeById(node);

                //Add this node to the enabled list
                //1. Get Enabled state
                if (settings.EnableTag != null && !settings.EnableTag.IsEmpty())
                {
                    // The flag is cleared only when the tag resolves to a known node that is
                    // numeric or boolean. In every other case an error is written to the file log,
                    // and the historian stays registered with no enable link.
                    bool invalidEnableTag = true;

                    // The tag is resolved against this manager's NamespaceIndex. Only nodes in
                    // mapNodeIdToNodeState count as valid.
                    if (mapNodeIdToNodeState.ContainsKey(settings.EnableTag.ResolveNodeId(NamespaceIndex)))
                    {
                        NodeState state = mapNodeIdToNodeState[settings.EnableTag.ResolveNodeId(NamespaceIndex)];

                        if (IsNumericOrBooleanVariable(state))
                        {
                            invalidEnableTag = false;

                            // The handler is attached once per enable node. For example, with two
                            // historians sharing one enable tag, the first creates the list and
                            // subscribes. The second only appends its NodeId string, so one
                            // StateChanged event reaches both.
                            if (!enabledTagNodes.ContainsKey(state.NodeId))
                            {
                                enabledTagNodes.Add(state.NodeId, new List<string>());
                                //2. Subscribe to change
                                //Subscribe to the node state change
                                state.StateChanged += new NodeStateChangedHandler(OnEnabledNodeStateChangedHistorian);
                            }

                            enabledTagNodes[state.NodeId].Add(logEntity.NodeId);

                            // A non-value change is flagged on the enable node for every historian
                            // linked to it, not only the first.
                            state.UpdateChangeMasks(NodeStateChangeMasks.NonValue);

                            nodeStates.Add(state);
                        }
                    }

                    if (invalidEnableTag)
                    {
                        Utilities.Logger.Logger.WriteToEventLog(Resources.LoggerSource, string.Format(Resources.HistorianInvalidEnabledTag,
                            settings.Name, settings.EnableTag),
                            EventLogEntryType.Error, Utilities.Logger.LoggerDestination.File);
                    }
                }
            }
        }

        /// <summary>
        /// Audit entities use a fixed error policy: retry after 60 seconds, flush after 3 errors,
        /// cache up to 10000 items. They use recordInterval as MaxAge and are always enabled. Their
        /// historical name is the application name plus the audit suffix.
        /// </summary>
        private void RegisterAuditTrace(NodeState component, TimeSpan recordInterval)
        {
            //Define if this is an analog type
            BaseVariableState variable = component as BaseVariableState;

            uint variableArrayDimension;
            // The array dimension follows the same rule as in RegisterHistorianNode: first
            // dimension for non-scalars with known dimensions, otherwise 0.
            if (variable.ValueRank != ValueRanks.Scalar)
            {
                if (variable.ArrayDimensions != null)
                {
                    variableArrayDimension = variable.ArrayDimensions[0];
                }
                else
                {
                    variableArrayDimension = 0;
                }
            }
            else
            {
                variableArrayDimension = 0;
            }

            string historicalConnection = server.UFUAConfiguration.AuditTraceDefaultConnection;
            // IsNullOrEmpty is used here, so an audit connection made of whitespace is kept rather
            // than replaced by the historian default.
            if (string.IsNullOrEmpty(historicalConnection))
                historicalConnection = server.UFUAConfiguration.HistorianDefaultConnection;

            //Add history client node information
            UFUAHistorianLogEntity logEntity = new UFUAHistorianLogEntity()
            {
                NodeId = new NodeId($"{component.NodeId.Identifier}{UFUAServerInfo.UFUAServerInfo.GetAuditTraceSuffix()}", NamespaceIndex).ToString(),
                Name = ModelUtils.ConstructNameForComponent(component),
                Description = variable.Description != null ? variable.Description.Text : null,
                HistoricalName = $"{server.UFUAConfiguration.ApplicationName}{UFUAServerInfo.UFUAServerInfo.GetAuditTraceSuffix()}",
                MaxAge = recordInterval,
                HistoricalConnection = historicalConnection,
                DataType = variable.DataType,
                ExceptionDeviationFormat = Opc.Ua.ExceptionDeviationFormat.AbsoluteValue,
                ErrorTimeInterval = TimeSpan.FromSeconds(60),
                MaxErrorBeforeFlush = 3,
                MaxErrorCacheSize = 10000,
                Enabled = true,
                EnableDataProtection = server.UFUAConfiguration.EnableEventDataProtection,
                ArrayDimension = variableArrayDimension,

                //Default values for current and before
                value = new DataValue()
                {
                    Value = variable.Value,
                    StatusCode = variable.StatusCode,
                    SourceTimestamp = variable.Timestamp,
                    ServerTimestamp = DateTime.UtcNow,
                },
                valueBefore = new DataValue()
                {
                    Value = variable.Value,
                    StatusCode = variable.StatusCode,
                    SourceTimestamp = variable.Timestamp,
                    ServerTimestamp = DateTime.UtcNow,
                }
            };

            logEntity.resolvedValue = GetDiscreteValueText(component, logEntity.value, false);
            logEntity.resolvedValueBefore = GetDiscreteValueText(component, logEntity.valueBefore, false);

            //Set the record State for this node
            lock (Lock)
            {
                // The dictionary key is the component's own NodeId, while the entity's NodeId
                // string carries the audit suffix. Lookups into auditEntries must therefore use
                // the unsuffixed id.
                auditEntries.Add(component.NodeId, logEntity);

                historianLogger.Init(logEntity);

                RegisterNodeById(component.NodeId);
            }
        }

        #endregion

        #region Monitoring Recording Errors and Events

        /// <summary>
        /// Stop the back end processing threads
        /// </summary>
        private void StopThreads()
        {
            // The flag is raised before either thread is woken.
            eventsSuspended = true;

            //Process to handle the dataflush
            var worker = workerThread;

            // Each thread reference is copied to a local first, so Join waits on the thread that
            // was running even if the field changes. Signals are set under Lock and skipped when
            // null, while Join runs outside the lock. A thread that was never started makes Join a
            // no-op.
            lock (Lock)
            {
                if (changesSignal != null)
                    changesSignal.Set();
            }

            //Wait
            worker?.Join();

            //Do the same for recording error thread
            var t = eventThread;

            //Killing the thread
            lock (Lock)
            {
                // The event thread is signalled only after the worker thread has ended, so the two
                // threads stop one after the other.
                if (pendingChangesSignal != null)
                {
                    pendingChangesSignal.Set();
                }
            }

            //wait for thread to complete
            t?.Join();
        }

        /// <summary>
        /// Reports a recycling count for one node as a low-severity system event, with alert set to
        /// false.
        /// </summary>
        private void OnRecyclingData(object sender, RecyclingDataArgs e)
        {
            var sourceMessage = string.Format(Resources.SourceNodeLogWithName, e.nodeId, e.name);

            var eventMessage = string.Format(Resources.RecyclingDataEventLog, e.count);
            RaiseSystemEvents(e.nodeId, sourceMessage, eventMessage, EventSeverity.Low, DateTime.UtcNow, null, false);
        }

        /// <summary>
        /// A successful flush of a connection removes that connection's key from activeErrors.
        /// RecordingInError then reflects whether any other connection is still failing.
        /// </summary>
        private void OnDataFlushed(object sender, FlushedDataArgs e)
        {
            bool localError = false;

            // activeErrors serves as its own lock here rather than Lock. The count is read inside
            // it, so the decision matches the collection as it was at that moment.
            lock (activeErrors)
            {
                // The key is built with the same format and ResourceTextTwo as in
                // OnErrorFlushingData, so Remove here matches Add there.
                string connString = string.Format(Resources.FlushedDbConnectionStringRemoved, ResourceTextTwo, e.connection);
                activeErrors.Remove(connString);
                localError = activeErrors.Count > 0;
            }

            var eventMessage = string.Format(Resources.FlushedDataEventLog, e.count);
            RaiseSystemEvents(null, Resources.FlushedDataEventLogSource, eventMessage, EventSeverity.Low, DateTime.UtcNow, null, false);

            // The panel node is written and queued only when its value actually changes. The alert
            // fires only when the value becomes true.
            if (alarmPanel != null && alarmPanel.RecordingInError.Value != localError)
            {
                alarmPanel.RecordingInError.Value = localError;
                QueueNodeChange(alarmPanel.RecordingInError);

                if (localError)
                {
                    server.OnAlertEvent(Resources.RecordingDataInError.Replace(@"<br />", Environment.NewLine));
                }
            }
        }

        /// <summary>
        /// Both outcomes are raised at High severity with alert set to false. They differ only in
        /// the message resource used.
        /// </summary>
        private void OnDataFlushedSafely(object sender, FlushedDataSafelyArgs e)
        {
            var eventMessage = string.Empty;

            var sourceMessage = string.Format(Resources.SourceNameLog, e.Name);

            if (!e.Result)
            {
                eventMessage = string.Format(Resources.FlushedDataSafelyError, e.Connection, e.Count);
                RaiseSystemEvents(null, sourceMessage, eventMessage, EventSeverity.High, DateTime.UtcNow, null, false);
            }
            else
            {
                eventMessage = string.Format(Resources.FlushedDataSafelyOK, e.Connection, e.Count);
                RaiseSystemEvents(null, sourceMessage, eventMessage, EventSeverity.High, DateTime.UtcNow, null, false);
            }
        }

        /// <summary>
        /// A connection's key is added on its first failure. Later failures of the same connection
        /// still raise a system event, but they do not alert, write to the log or show a balloon.
        /// For example, if connection A fails twice, only the first failure does all of these.
        /// </summary>
        private void OnErrorFlushingData(object sender, ErrorFlushingDataArgs e)
        {
            bool localError = false;
            bool alert = false;

            lock (activeErrors)
            {
                string connString = string.Format(Resources.FlushedDbConnectionStringRemoved, ResourceTextTwo, e.connection);
                if (!activeErrors.Contains(connString))
                {
                    // alert marks a newly seen failing connection, and that same flag is passed to
                    // RaiseSystemEvents below.
                    alert = true;
                    activeErrors.Add(connString);
                }
                localError = activeErrors.Count > 0;
            }

            // The password is removed from the connection string before it goes into the message.
            // The exception is formatted through string.Format.
            var eventMessage = string.Format(Resources.ErrorFlushingData, XpoHelper.GetConnectionStringWithoutPassword(e.connection), e.exception);
            RaiseSystemEvents(null, Resources.FlushedDataEventLogSource, eventMessage, EventSeverity.High, DateTime.UtcNow, null, alert);

            // If this is the first failing connection, RecordingInError changes from false to
            // true, which queues the node change and sends the alert.
            if (alarmPanel != null && alarmPanel.RecordingInError.Value != localError)
            {
                alarmPanel.RecordingInError.Value = localError;
                QueueNodeChange(alarmPanel.RecordingInError);

                if (localError)
                {
                    server.OnAlertEvent(Resources.RecordingDataInError.Replace(@"<br />", Environment.NewLine));
                }
            }

            // The file log entry and the error balloon happen once per newly failing connection.
            // They can happen again for that connection only after a successful flush has removed
            // its key.
            if (alert)
            {
                Utilities.Logger.Logger.WriteToEventLog(Resources.LoggerSource, eventMessage, EventLogEntryType.Error, Utilities.Logger.LoggerDestination.File);
                server.OnBalloonEvent(Resources.HistorianDataErrorOccured, ToolTipIcon.Error);
            }
        }

        #endregion
    }
}
