/*
 * Holds the value-scaling and discrete-text helpers and the state-change handlers of this node
 * manager partial class, which pass node values on to tag logging, data logging and alarm checks.
 * Every handler returns unless the change mask carries the NonValue bit; otherwise it reads the
 * node's Value into a fresh DataValue. It then passes that value to per-node entries found by
 * NodeId in tagLogEntities, dataLoggerSettingsByNode or alarmStatuses. The data logger and alarm
 * handlers put the value and context on one helper object and share it across a Parallel.ForEach
 * over the node's configurations. The recording and resetting handlers treat the node as a
 * trigger: they act only on a nonzero value and then write the default value of its built-in type
 * back to the node.
 */
using Opc.Ua;
using Opc.Ua.Server;
using System;
using System.Globalization;
using System.Threading.Tasks;

using UFUAHistorianModel;
using DorsaNex;
using DrariNex;
using UFInterfaces;
using UFUAServerInfo;
using DataLoggerModel;

namespace JalvoVo
{
    public partial class UANodeManager : CustomNodeManager2
    {
        /// <summary>
        /// 範囲間で数値をスケールします
        /// </summary>
        /// <param name="value"></param>
        /// <param name="dataType"></param>
        /// <param name="arrayDimensions"></param>
        /// <param name="inputRangeUARangeType"></param>
        /// <param name="outputRangeUARangeType"></param>
        /// <param name="toOutputRange"></param>
        /// <returns></returns>
        private static object ScaleValue(object value, uint dataType, uint arrayDimensions, 
            Range inputRangeUARangeType, Range outputRangeUARangeType, bool toOutputRange)
        {
            // The cases below scale or return this clone, not the value passed in; array elements
            // are rewritten in place on the clone.
            object eValue = Utils.Clone(value);

            switch (dataType)
            {
                // Booleans and strings have no numeric range, so the clone comes back unscaled.
                case DataTypes.Boolean:
                case DataTypes.String:
                    {
                        return eValue;
                    }

                // All numeric built-in types share one linear mapping done in double;
                // ConvertToBuiltInType turns the result back into the node's own data type.
                case DataTypes.SByte:
                case DataTypes.Byte:
                case DataTypes.Int16:
                case DataTypes.UInt16:
                case DataTypes.Int32:
                case DataTypes.UInt32:
                case DataTypes.Int64:
                case DataTypes.UInt64:
                case DataTypes.Float:
                case DataTypes.Double:
                    {
                        // A nonzero arrayDimensions means the value is handled as an array; if the
                        // clone is not an Array, the method returns null instead of scaling a
                        // scalar.
                        if (arrayDimensions != 0)
                        {
                            System.Array values = eValue as System.Array;

                            if (values == null)
                            {
                                return null;
                            }

                            // Each element is mapped on its own, so one out-of-range element is
                            // set to null without stopping the others.
                            for (int ii = 0; ii < values.Length; ii++)
                            {
                                double sValue = ConvertToDouble(values.GetValue(ii), dataType);

                                if (toOutputRange)
                                {
                                    // Bounds are inclusive: with an input range of 0..100 and an
                                    // output range of 0..10, the element 100 becomes 10 and the
                                    // element 101 is nulled.
                                    if (sValue >= inputRangeUARangeType.Low && sValue <= inputRangeUARangeType.High)
                                    {
                                        // Linear map from input range to output range, e.g. input
                                        // 0..100 and output 0..10 turn 50 into 10/100*50+0 = 5.
                                        double eValue1 = (outputRangeUARangeType.High - outputRangeUARangeType.Low) / (inputRangeUARangeType.High - inputRangeUARangeType.Low) * (sValue - inputRangeUARangeType.Low) + outputRangeUARangeType.Low;

                                        values.SetValue(ConvertToBuiltInType(eValue1, dataType), ii);
                                    }
                                    else
                                    {
                                        values.SetValue(null, ii);
                                    }
                                }
                                else
                                {
                                    // With toOutputRange false the ranges swap roles: an element
                                    // is checked against the output range and mapped back to the
                                    // input range.
                                    if (sValue >= outputRangeUARangeType.Low && sValue <= outputRangeUARangeType.High)
                                    {
                                        // Inverse of the mapping above: with the same ranges, 5
                                        // becomes 100/10*5+0 = 50.
                                        double value1 = (inputRangeUARangeType.High - inputRangeUARangeType.Low) / (outputRangeUARangeType.High - outputRangeUARangeType.Low) * (sValue - outputRangeUARangeType.Low) + inputRangeUARangeType.Low;

                                        values.SetValue(ConvertToBuiltInType(value1, dataType), ii);
                                    }
                                    else
                                    {
                                        values.SetValue(null, ii);
                                    }
                                }
                            }

                            return values;
                        }

                        // Scalar path, with the same inclusive range checks and formulas as the
                        // array path but with multiplication before division.
                        var sValue1 = ConvertToDouble(eValue, dataType);

                        if (toOutputRange)
                        {
                            if (sValue1 >= inputRangeUARangeType.Low && sValue1 <= inputRangeUARangeType.High)
                            {
                                return ConvertToBuiltInType((outputRangeUARangeType.High - outputRangeUARangeType.Low) * (sValue1 - inputRangeUARangeType.Low) / (inputRangeUARangeType.High - inputRangeUARangeType.Low) + outputRangeUARangeType.Low, dataType);
                            }

                            // A scalar outside the source range gives null rather than a clipped
                            // value.
                            return null;
                        }

                        if (sValue1 >= outputRangeUARangeType.Low && sValue1 <= outputRangeUARangeType.High)
                        {
                            return ConvertToBuiltInType((inputRangeUARangeType.High - inputRangeUARangeType.Low) * (sValue1 - outputRangeUARangeType.Low) / (outputRangeUARangeType.High - outputRangeUARangeType.Low) + inputRangeUARangeType.Low, dataType);
                        }

                        return null;
                    }
            }

            // Data types outside the listed cases come back as the unscaled clone.
            return eValue;
        }//private static object ScaleValue(object value, uint dataType, uint arrayDimensions, Range inputRangeUARangeType, Range outputRangeUARangeType, bool toOutputRange)

        /// <summary>
        /// 状態を文字列型に変換します
        /// </summary>
        /// <param name="state"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string GetDiscreteValueText(NodeState state, DataValue value, bool usingExtendedCsv = false)
        {
            // Any failure inside, such as an index past the end of EnumStrings or a value that
            // cannot be converted, ends in the catch below and yields the InvalidValue text.
            try
            {
                // For a multi-state node the value is an index into EnumStrings, e.g. value 2
                // gives the Key of EnumStrings[2].
                if (state is MultiStateDiscreteState discreteState)
                {
                    if (discreteState.EnumStrings != null)
                    {
                        // Arrays are mapped element by element only when usingExtendedCsv is set;
                        // otherwise the whole value goes through the scalar conversion.
                        if (usingExtendedCsv && value.Value is Array)
                        {
                            Array values = value.Value as Array;
                            string[] strings = new string[values.Length];

                            for (int ii = 0; ii < values.Length; ii++)
                            {
                                var index = Convert.ToUInt32(values.GetValue(ii));
                                strings[ii] = discreteState.EnumStrings.Value[(int)index].Key;
                            }

                            // The mapped strings are formatted with the invariant culture, so the
                            // text does not depend on the server's locale.
                            return new Variant(strings).ToString(null, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            // Convert.ToUInt32 returns 0 for a null value, so a null maps to the
                            // first enum string.
                            var index = Convert.ToUInt32(value.Value);
                            return discreteState.EnumStrings.Value[(int)index].Key;
                        }
                    }
                }
                else if (state is TwoStateDiscreteState twoStateDiscreteState) 
                {
                    // TrueState alone is checked; FalseState is read without its own null test.
                    if (twoStateDiscreteState.TrueState != null)
                    {
                        if (usingExtendedCsv && value.Value is Array)
                        {
                            Array values = value.Value as Array;
                            Array results = Array.CreateInstance(typeof(string), values.Length);

                            for (int ii = 0; ii < values.Length; ii++)
                            {
                                // Each element's boolean picks the Key of either TrueState or
                                // FalseState.
                                var isTrue = Convert.ToBoolean(values.GetValue(ii));
                                results.SetValue(isTrue ? twoStateDiscreteState.TrueState.Value.Key : twoStateDiscreteState.FalseState.Value.Key, ii);
                            }
                            return new Variant(results).ToString(null, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            // Convert.ToBoolean returns false for a null value, so a null maps to
                            // FalseState.
                            var isTrue = Convert.ToBoolean(value.Value);
                            return isTrue ? twoStateDiscreteState.TrueState.Value.Key : twoStateDiscreteState.FalseState.Value.Key;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return String.Format("InvalidValue({0})", value.WrappedValue);
            }
            // Reached when the node is neither discrete type or has no EnumStrings or TrueState.
            return String.Format("InvalidValue({0})", value.WrappedValue);
        }

        /// <summary>
        /// ツリーのノードの値が変わったときに呼び出されます
        /// </summary>
        /// <param name="context"></param>
        /// <param name="node"></param>
        /// <param name="changes"></param>
        public void OnNodeStateChangedTagLogger(ISystemContext context, NodeState node, NodeStateChangeMasks changes)
        {
            DataValue dNewValue;
            ServiceResult result;
            if ((changes & NodeStateChangeMasks.NonValue) != 0)
            {
                // Timestamps and status here are defaults that ReadAttribute can overwrite with
                // the node's own.
                dNewValue = new DataValue()
                {
                    Value = null,
                    ServerTimestamp = DateTime.UtcNow,
                    SourceTimestamp = DateTime.MinValue,
                    StatusCode = StatusCodes.Good
                };
                result = node.ReadAttribute(context, Attributes.Value, NumericRange.Empty, null, dNewValue);
            }
            else
            {
                return;
            }
            // The entity is looked up by NodeId with the indexer, so the node is expected to be
            // registered in tagLogEntities.
            var te = tagLogEntities[node.NodeId];
            te.Value = dNewValue;

            // Statistics take in only successfully read values, but the entity is still handed to
            // the tag logger after a failed read.
            if (te.enableStatistics && ServiceResult.IsGood(result))
            {
                te.UpdateStatistics(dNewValue);
            }
            tagLogger.AddLogEntity(te);
        }

        public void OnNodeEnableRecordingChangedDataLogger(ISystemContext context, NodeState node, NodeStateChangeMasks changes)
        {
            // The updater is created before the early returns and carries this manager into
            // ApplyRecordingSetting.
            var updater = new DataLoggerRecordingUpdater();
            updater.nodeManager = this;

            if ((changes & NodeStateChangeMasks.NonValue) == 0)
            {
                return;
            }
            if (!(node is BaseVariableState))
            {
                return;
            }
            updater.dataValue = new DataValue()
            {
                Value = null,
                ServerTimestamp = DateTime.UtcNow,
                SourceTimestamp = DateTime.MinValue,
                StatusCode = StatusCodes.Good
            };

            // The read result is not checked; whatever ReadAttribute leaves in the DataValue is
            // what the recording settings see.
            node.ReadAttribute(context, Attributes.Value, NumericRange.Empty, null, updater.dataValue);

            // One updater instance, holding one DataValue, serves every configuration registered
            // for this node.
            Parallel.ForEach(dataLoggerSettingsByNode[node.NodeId],
                config =>
                {
                    updater.ApplyRecordingSetting(config);
                });
        }

        public void OnNodeRecordingChangedDataLogger(ISystemContext context, NodeState node, NodeStateChangeMasks changes)
        {
            // The writer carries the context and this manager into each WriteDataLoggerEntry call.
            var writer = new DataLoggerEntryWriter();
            writer.nodeManager = this;
            writer.systemContext = context;

            DataValue counterValue;
            if ((changes & NodeStateChangeMasks.NonValue) == 0)
            {
                return;
            }
            if (!(node is BaseVariableState))
            {
                return;
            }
            counterValue = new DataValue()
            {
                Value = null,
                ServerTimestamp = DateTime.UtcNow,
                SourceTimestamp = DateTime.MinValue,
                StatusCode = StatusCodes.Good
            };
            node.ReadAttribute(writer.systemContext, Attributes.Value, NumericRange.Empty, null, counterValue);

            if (Convert.ToDouble(counterValue.Value) == 0)
            {
                return;
            }

            // One entry is written per configuration tied to this node, concurrently.
            Parallel.ForEach(dataLoggerSettingsByNode[node.NodeId],
                config =>
                {
                    writer.WriteDataLoggerEntry(config);
                });

            // The counter is reset to the default of its own built-in type, so the written value
            // has the node's data type.
            var vType = TypeInfo.GetBuiltInType((node as BaseVariableState).DataType, Server.TypeTree);
            DataValue newValue = new DataValue()
            {
                Value = TypeInfo.GetDefaultValue(vType),
                ServerTimestamp = DateTime.MinValue,
                SourceTimestamp = DateTime.MinValue,
                StatusCode = StatusCodes.Good
            };

            // 記録カウンタをデフォルト値(0)に戻す。
            if (!ServiceResult.IsGood(node.WriteAttribute(writer.systemContext, Attributes.Value, NumericRange.Empty, newValue)))
            {
                // If the reset write fails, the change masks are left as they are.
                return;
            }
            // 変更されたので変更マスクを初期化する
            node.ClearChangeMasks(SystemContext, true);
        }


        /// <summary>
        /// A nonzero value on this node is a reset request for every data logger configuration
        /// linked to it.
        /// </summary>
        public void OnNodeResettingChangedDataLogger(ISystemContext context, NodeState node, NodeStateChangeMasks changes)
        {
            DataValue dNewValue;

            if ((changes & NodeStateChangeMasks.NonValue) == 0)
            {
                return;
            }
            if (!(node is BaseVariableState))
            {
                return;
            }
            dNewValue = new DataValue()
            {
                Value = null,
                ServerTimestamp = DateTime.UtcNow,
                SourceTimestamp = DateTime.MinValue,
                StatusCode = StatusCodes.Good
            };
            node.ReadAttribute(context, Attributes.Value, NumericRange.Empty, null, dNewValue);

            // Zero, or a null that converts to 0, is read as no reset request, so nothing is reset
            // or written back.
            if (Convert.ToDouble(dNewValue.Value) != 0)
            {
                Parallel.ForEach(dataLoggerSettingsByNode[node.NodeId],
                    config =>
                    {
                        // Each configuration's entries are reset concurrently through
                        // ResetDataLoggerEntries.
                        ResetDataLoggerEntries(config);
                    });
                // As with the recording counter, the signal is set back to its type's default so
                // that later handler calls see zero.
                var vType = TypeInfo.GetBuiltInType((node as BaseVariableState).DataType, Server.TypeTree);
                DataValue newValue = new DataValue()
                {
                    Value = TypeInfo.GetDefaultValue(vType),
                    ServerTimestamp = DateTime.MinValue,
                    SourceTimestamp = DateTime.MinValue,
                    StatusCode = StatusCodes.Good
                };

                // リセット信号をデフォルトの値に戻す
                if (!ServiceResult.IsGood(node.WriteAttribute(context, Attributes.Value, NumericRange.Empty, newValue)))
                {
                    return;
                }

                // 変更されたのでマスクを初期化
                node.ClearChangeMasks(SystemContext, true);
            }
        }

        /// <summary>
        /// Unlike the recording handlers, this one has no BaseVariableState check and reads the
        /// value of any node that changes.
        /// </summary>
        public void OnNodeSateChangedDataLogger(ISystemContext context, NodeState node, NodeStateChangeMasks changes)
        {
            var updater = new DataLoggerColumnUpdater();
            updater.nodeManager = this;
            updater.nodeState = node;
            updater.systemContext = context;

            if ((changes & NodeStateChangeMasks.NonValue) == 0)
            {
                return;
            }
            updater.dataValue = new DataValue()
            {
                Value = null,
                ServerTimestamp = DateTime.UtcNow,
                SourceTimestamp = DateTime.MinValue,
                StatusCode = StatusCodes.Good
            };
            updater.nodeState.ReadAttribute(updater.systemContext, Attributes.Value, NumericRange.Empty, null, updater.dataValue);

            // Every configuration for the node gets its columns updated from the same updater,
            // node and DataValue.
            Parallel.ForEach(dataLoggerSettingsByNode[updater.nodeState.NodeId],
                config =>
                {
                    updater.UpdateDataLoggerColumns(config);
                });
        }

        /// <summary>
        /// Holds the read value and context in one AlarmChangeState shared by the threshold checks
        /// that follow.
        /// </summary>
        public void OnNodeStateChangedAlarm(ISystemContext context, NodeState node, NodeStateChangeMasks changes)
        {
            var state = new AlarmChangeState();
            state.nodeManager = this;
            state.systemContext = context;

            if ((changes & NodeStateChangeMasks.NonValue) != 0)
            {
                state.dataValue = new DataValue()
                {
                    Value = null,
                    ServerTimestamp = DateTime.UtcNow,
                    SourceTimestamp = DateTime.MinValue,
                    StatusCode = StatusCodes.Good
                };
                node.ReadAttribute(state.systemContext, Attributes.Value, NumericRange.Empty, null, state.dataValue);
            }
            else
            {
                return;
            }
            // Unlike the other handlers, a node without registered alarm statuses is skipped
            // instead of being looked up.
            if (!alarmStatuses.ContainsKey(node.NodeId))
            {
                return;
            }
            // Each alarm status linked to the node is checked against the same read value,
            // concurrently.
            Parallel.ForEach(alarmStatuses[node.NodeId], alarmStatus =>
            {
                state.UpdateAlarmThreshold(alarmStatus);
            });
        }//public void OnNodeStateChangedAlarm(ISystemContext context, NodeState node, NodeStateChangeMasks changes)
    }//public partial class UANodeManager : CustomNodeManager2
}//namespace JalvoVo
