/*
 * Holds the per-item work done when a tag value changes: refreshing data logger columns, writing
 * interval snapshot entries, switching recording on or off, recomputing alarm thresholds through
 * expression converters, and applying an alarm's enable and activation tags. Each nested class
 * carries the node manager and the changed value in public fields, and those fields must be set
 * before its method runs on one logger setting or alarm. The methods read and update state owned
 * by the node manager, such as loggerEntryByName, aliasIndexesByAlarm, mapNodeIdToNodeState,
 * expressionConverterByAlarm, sourceStateByAlarm and alarmStatuses. The enable and activation
 * paths remove the nodes listed against an alarm in alarmStatuses, but only once that alarm's
 * state has the Enabled bit set.
 */
namespace JalvoVo
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using DorsaNex;
    using Opc.Ua;
    using Opc.Ua.Server;
    using Utilities.Converters;
    using DataLoggerManager;
    using Utilities.Logger;

    public partial class UANodeManager : CustomNodeManager2
    {
        internal sealed partial class AlarmContext
        {
            /// <summary>
            /// True when the status's nodeId equals this context's ConditionId, using NodeId
            /// equality.
            /// </summary>
            internal bool MatchesNodeId(AlarmStatus c) { return c.nodeId == ConditionId; }
        }

        private sealed class BrowseNameFilter
        {
            public string browseName;
            /// <summary>
            /// A child with a null BrowseName never matches, so the Name property is only read when
            /// a browse name exists.
            /// </summary>
            internal bool MatchesBrowseName(BaseInstanceState child) {
                return child.BrowseName != null && child.BrowseName.Name == browseName; }
        }

        private sealed class DataLoggerRecordingUpdater
        {
            public UANodeManager nodeManager;
            public DataValue dataValue;

            internal void ApplyRecordingSetting(DataLoggerModel.DataLoggerSettings dlsettings)
            {
                // Any non-zero number turns recording on and zero turns it off. For example, 2.5
                // enables recording and 0 disables it. A null value converts to 0 and so disables
                // recording.
                nodeManager.dataLogger.EnableDataLoggerRecording(dlsettings.Name, Convert.ToDouble(dataValue.Value) != 0);
            }
        }

        private sealed class DataLoggerEntryWriter
        {
            public UANodeManager nodeManager;
            public ISystemContext systemContext;

            internal void WriteDataLoggerEntry(DataLoggerModel.DataLoggerSettings dlsettings)
            {
                DataLoggerManager.DataLoggerEntity loggerEntry = default;

                // The indexer throws if no logger entity is registered under this setting's name.
                // The new entry starts from the live entity's snapshot and is then stamped with
                // the current UTC time, the interval record type and the user from the system
                // context.
                loggerEntry = nodeManager.loggerEntryByName[dlsettings.Name].CreateSnapshot();

                loggerEntry.recordingTime = DateTime.UtcNow;
                loggerEntry.recordingType = DataLoggerModel.DataLoggerRecordingType.intervalRecord;

                loggerEntry.userName = GetUserName(systemContext);

                nodeManager.dataLogger.AddDataLoggerEntry(loggerEntry);
            }
        }


        private sealed class DataLoggerColumnUpdater
        {
            public UANodeManager nodeManager;
            public NodeState nodeState;
            public ISystemContext systemContext;
            public DataValue dataValue;

            /// <summary>
            /// Every column is offered the changed node and value, and the names of the columns
            /// that report a change are collected. A single UpdateDataLoggerEntry call then sends a
            /// snapshot of the entity together with those names.
            /// </summary>
            internal void UpdateDataLoggerColumns(DataLoggerModel.DataLoggerSettings dlsettings)
            {
                List<string> changedColumns = default;
                DataLoggerManager.DataLoggerEntity loggerEntity = default;
                DataLoggerManager.DataColumEntity column = default;

                changedColumns = null;

                loggerEntity = nodeManager.loggerEntryByName[dlsettings.Name];

                if (loggerEntity.listDataColumnEntities != null)
                {
                    changedColumns = new List<string>();

                    for (int index = 0; index < loggerEntity.listDataColumnEntities.Count; index++)
                    {
                        column = loggerEntity.listDataColumnEntities[index];

                        try
                        {
                            // A column counts as changed only when UpdateValue returns true and
                            // skipDataChange is off. The user name and string value are still
                            // refreshed for columns that are skipped.
                            if (column.columnValue.UpdateValue(nodeState.NodeId, dataValue))
                            {
                                if (column.skipDataChange == false)
                                {
                                    changedColumns.Add(column.columnName);
                                }
                            }

                            if (column.userColumnEnabled)
                            {
                                column.userName = GetUserName(systemContext);
                            }

                            if (column.stringValueColumnEnabled)
                            {
                                // The discrete text is set only on columns that reference the
                                // changed node, so other columns keep their previous string.
                                if (column.columnValue.Exists(nodeState.NodeId))
                                {
                                    column.stringValue = UANodeManager.GetDiscreteValueText(nodeState, dataValue, true);
                                }
                            }

                            // Stores the edited column back at its index so the list keeps the new
                            // user name and string value.
                            loggerEntity.listDataColumnEntities[index] = column;
                        }
                        catch (ExpressionValueConverterException converterException)
                        {
                            // A converter failure is logged and the loop moves on to the next
                            // column. The failing column is not written back, and its name is not
                            // reported as changed.
                            string errorMessage = default;

                            errorMessage = String.Format(Properties.Resources.DataLoggerColumnExpressionError, converterException.InnerException.Message, loggerEntity.dataLoggerName, column.columnName);
                            Logger.WriteToEventLog(Properties.Resources.LoggerSource, errorMessage, EventLogEntryType.Error, LoggerDestination.EventLog);
                        }
                    }
                }

                // changedColumns is null only when the entity has no column list. An empty list
                // still sends an update, with no column names.
                if (changedColumns != null)
                {
                    nodeManager.dataLogger.UpdateDataLoggerEntry(loggerEntity.CreateSnapshot(), changedColumns.ToArray());
                }
            }

        }

        private sealed class AlarmChangeState
        {
            public UANodeManager nodeManager;
            public ISystemContext systemContext;
            public DataValue dataValue;

            /// <summary>
            /// Refreshes the alarm's alias values first, then passes either the raw value or the
            /// expression result to the alarm's source state.
            /// </summary>
            internal void UpdateAlarmThreshold(AlarmStatus settings)
            {
                Dictionary<NodeId, Int32> tagIndexes = default;
                Dictionary<NodeId, Int32>.KeyCollection.Enumerator tagEnumerator = default;
                DataValue lastValue = default;
                NodeId tagId = default;
                int valueIndex = default;
                ExpressionValueConverter converter = default;
                DataValue convertedValue = null;

                // aliasIndexesByAlarm maps each tag NodeId to its slot in TagAliasLastValues. An
                // alarm with no entry keeps its previous alias values.
                if (nodeManager.aliasIndexesByAlarm.ContainsKey(settings) == true)
                {
                    tagIndexes = nodeManager.aliasIndexesByAlarm[settings];

                    tagEnumerator = tagIndexes.Keys.GetEnumerator();

                    try
                    {
                        while (tagEnumerator.MoveNext())
                        {
                            tagId = tagEnumerator.Current;

                            if (nodeManager.mapNodeIdToNodeState.ContainsKey(tagId))
                            {
                                NodeState tagState = nodeManager.mapNodeIdToNodeState[tagId];

                                // The read fills this prepared value, which starts Good with a
                                // minimum source timestamp. A tag missing from
                                // mapNodeIdToNodeState leaves its alias slot unchanged.
                                lastValue = new DataValue()
                                {
                                    Value = null,
                                    ServerTimestamp = DateTime.UtcNow,
                                    SourceTimestamp = DateTime.MinValue,
                                    StatusCode = StatusCodes.Good
                                };
                                tagState.ReadAttribute(systemContext, Attributes.Value, NumericRange.Empty, null, lastValue);
                                valueIndex = tagIndexes[tagId];
                                // The stored index must lie inside TagAliasLastValues, or the
                                // assignment throws.
                                settings.TagAliasLastValues[valueIndex] = lastValue;
                            }
                        }
                    }
                    finally
                    {
                        tagEnumerator.Dispose();
                    }
                }

                // With no expression, the incoming value goes to the source state unchanged. The
                // sourceStateByAlarm indexer throws if the alarm has no source state.
                if (string.IsNullOrEmpty(settings.Expression) == true)
                {
                    nodeManager.sourceStateByAlarm[settings].UpdateAlarmStatus(settings, dataValue);
                    return;
                }

                // An alarm that has an expression but no registered converter is not updated at
                // all.
                if (nodeManager.expressionConverterByAlarm.ContainsKey(settings) == false)
                {
                    return;
                }

                converter = nodeManager.expressionConverterByAlarm[settings];
                // The copy keeps the incoming status and timestamps, and only its value is
                // replaced by the double result. For example, a converter result of 42 becomes
                // Variant(42.0).
                convertedValue = new DataValue(dataValue);

                try
                {
                    object converted = converter.Convert(dataValue.Value, typeof(double), null, null);
                    convertedValue.WrappedValue = new Variant(Convert.ToDouble(converted));
                }
                catch (Exception exc)
                {
                    string errorMessage = String.Format(Properties.Resources.AlarmThresholdExpressionError, exc.Message, settings.Name);
                    Logger.WriteToEventLog(Properties.Resources.LoggerSource, errorMessage, EventLogEntryType.Error, LoggerDestination.EventLog);
                    // Null marks a failed conversion, so the alarm is not fed an unconverted
                    // value.
                    convertedValue = null;
                }

                if (convertedValue != null)
                {
                    nodeManager.sourceStateByAlarm[settings].UpdateAlarmStatus(settings, convertedValue);
                }
            }
        }

        /// <summary>
        /// Applies the enable tag's value to an alarm. When the alarm is enabled, every
        /// node whose status list holds it is removed.
        /// </summary>
        private sealed class AlarmEnabler
        {
            public UANodeManager nodeManager;
            public DataValue dataValue;

            internal void EnableAlarm(AlarmStatus settings)
            {
                // The holder gives the query predicate below access to the alarm being enabled.
                UANodeManager.AlarmStatusHolder statusHolder = new UANodeManager.AlarmStatusHolder();
                statusHolder.alarmStatus = settings;

                // The Enabled bit is tested only after EnableAlarmStatus has run on the alarm's
                // source state.
                nodeManager.sourceStateByAlarm[statusHolder.alarmStatus].EnableAlarmStatus(statusHolder.alarmStatus, dataValue);

                // The state is treated as a bit mask, and only the Enabled bit decides
                // whether the nodes are removed.
                if ((statusHolder.alarmStatus.state & DorsaNex.AlarmState.Enabled) == DorsaNex.AlarmState.Enabled)
                {
                    List<NodeId> alarmNodeIds;
                    // Collects every alarmStatuses key whose list contains this alarm, using the
                    // list's equality test. ToList fixes the set of ids before RemoveNodes is
                    // called.
                    alarmNodeIds = (from dictTmp in nodeManager.alarmStatuses where statusHolder.MatchesAlarmStatus(dictTmp) select dictTmp.Key).ToList();

                    nodeManager.RemoveNodes(alarmNodeIds);
                }

            }
        }

        private sealed class AlarmStatusHolder
        {
            public AlarmStatus alarmStatus;
            internal bool MatchesAlarmStatus(KeyValuePair<NodeId, List<AlarmStatus>> c) {
                // Uses List.Contains, so the match follows AlarmStatus equality.
                return (c.Value.Contains(alarmStatus));
            }
        }

        /// <summary>
        /// Records the activation tag's value and quality on the alarm. The nodes are removed only
        /// when the alarm is enabled.
        /// </summary>
        private sealed class ActivationAlarmScope
        {
            public UANodeManager nodeManager;
            public DataValue dataValue;

            internal void UpdateAlarmActivation(AlarmStatus settings)
            {
                UANodeManager.ActivationStatusHolder statusHolder = new UANodeManager.ActivationStatusHolder();

                statusHolder.alarmStatus = settings;

                // Only numeric or boolean values replace ActivationValue, so true becomes 1.0.
                // Other types keep the previous ActivationValue.
                if (UANodeManager.IsNumericOrBooleanValue(dataValue) == true)
                {
                    statusHolder.alarmStatus.ActivationValue = Convert.ToDouble(dataValue.Value);
                }
                // The quality is recorded for every value, including values whose type was not
                // converted.
                statusHolder.alarmStatus.ActivationValueQuality = dataValue.StatusCode.Code;

                // A disabled alarm stops here with its new value and quality recorded, and its
                // nodes stay in place.
                if ((statusHolder.alarmStatus.state & DorsaNex.AlarmState.Enabled) != DorsaNex.AlarmState.Enabled)
                {
                    return;
                }

                List<NodeId> alarmNodeIds;
                // Builds the same fixed list of alarmStatuses keys as the enable path, here for
                // the nodes whose status list contains this alarm.
                alarmNodeIds = (from dictTmp in nodeManager.alarmStatuses where statusHolder.MatchesActivationStatus(dictTmp) select dictTmp.Key).ToList();

                nodeManager.RemoveNodes(alarmNodeIds);
            }
        }

        private sealed class ActivationStatusHolder
        {
            public AlarmStatus alarmStatus;
            internal bool MatchesActivationStatus(KeyValuePair<NodeId, List<AlarmStatus>> c) {
                // Same membership test as MatchesAlarmStatus, applied to the alarm being
                // activated.
                return (c.Value.Contains(alarmStatus));
            }
        }

        private sealed partial class DataValueContext
        {
            public UANodeManager NodeManager;
            public DataValue Value;
        }
    }
}
