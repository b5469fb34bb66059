/*
 * Validates one alarm threshold's configuration, builds an AlarmStatus from the alarm definition
 * and threshold, and wires it into the node manager's lookup tables so later value changes can
 * reach it. A configuration error is written to the event log and ends the method before anything
 * is registered. The status object is built outside the lock. All shared dictionaries on the node
 * manager are then changed inside one lock on nodeManager.Lock, including the duplicate check, the
 * per-tag alarm lists and the alias index map. Only after that is the condition state obtained
 * from Source, given a HasCondition reference under the lock again, and loaded with the status.
 */
using Opc.Ua;
using Opc.Ua.Server;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using DorsaNex;
using UFUAModel;
using Utilities.Logger;
using Utilities.Converters;
using JalvoVo.Properties;
using UFUAHistorianModel;
using UFUAServerInfo;
using DrariNex;
using StatDef;

namespace JalvoVo
{
    public partial class UANodeManager : Opc.Ua.Server.CustomNodeManager2
    {
        internal sealed partial class AlarmContext
        {
            /// <summary>
            /// Called on an AlarmContext whose AlarmDefinition, Threshold, Binding, Source,
            /// AlarmState, ConditionId, MessageBuilder and TagReferences are already set; every
            /// early exit logs and returns without registering anything in the node manager.
            /// </summary>
            internal void ApplyAlarmThreshold()
            {
                // Stays null unless the threshold has an expression; only a non-null converter is
                // stored in expressionConverterByAlarm below.
                ExpressionValueConverter expressionEvaluator = null;
                UANodeManager nodeManager = Binding.Binding.manager;

                // A TotalTimeOn statistic is accepted only when the alarm type is NoType; with any
                // other type the threshold is rejected and logged as an error.
                if (AlarmDefinition.StatisticData == StatProps.TotalTimeOn && AlarmDefinition.AlarmType != AlarmType.NoType)
                {
                    Logger.WriteToEventLog(Resources.LoggerSource, string.Format(Resources.AlarmThresholdUnsupportedStaticData, Threshold.Name, AlarmDefinition.StatisticData),
                                                                                    EventLogEntryType.Error, LoggerDestination.EventLog);
                    return;
                }

                // An empty or null Expression skips parsing entirely, and the alarm is then
                // evaluated without a converter.
                if (!string.IsNullOrEmpty(Threshold.Expression))
                {
                    // Expressions are only allowed on raw values, so any statistic other than None
                    // rejects the threshold.
                    if (AlarmDefinition.StatisticData != StatProps.None)
                    {
                        Logger.WriteToEventLog(Resources.LoggerSource, string.Format(Resources.AlarmThresholdExpressionNotSupportedOnStatistic, Threshold.Name),
                                                                                        EventLogEntryType.Error, LoggerDestination.EventLog);
                        return;
                    }

                    expressionEvaluator = new ExpressionValueConverter();
                    expressionEvaluator.Formula = Threshold.Expression;
                    // The formula is parsed once here; any parse problem is reported through
                    // GetParserError rather than an exception, so the string must be checked next.
                    expressionEvaluator.ParseFormula(expressionEvaluator.Formula);
                    string error = expressionEvaluator.GetParserError();
                    if (!string.IsNullOrEmpty(error))
                    {
                        // The converter has not been stored in any table yet, so it is disposed
                        // here before returning on a parse error.
                        expressionEvaluator.Dispose();
                        Logger.WriteToEventLog(Resources.LoggerSource, string.Format(Resources.AlarmThresholdExpressionError, error, Threshold.Name),
                                                                                    EventLogEntryType.Error, LoggerDestination.EventLog);
                        return;
                    }
                }

                // Builds the component's path from the alarm state up to the root tags node,
                // joined with '/', and it is used only to fill in the alarm message.
                string componentName = ModelUtils.ConstructNameForComponent(AlarmState, '/', nodeManager.FromGuidToNodeId(Guids.RootTagsGuid));

                // store new AlarmStatus reference
                AlarmStatus alarmStatus = new AlarmStatus()
                {
                    nodeId = ConditionId,
                    Name = MessageBuilder.ToString(),
                    Message = Threshold.GetAlarmMessage(componentName),
                    type = AlarmDefinition.AlarmType.Value,
                    TripCondition = AlarmDefinition.ConditionType.Value,
                    ActivationValue = AlarmDefinition.ActivationValue.Value,
                    ExceptionDeviationFormat = AlarmDefinition.DeviationType.Value,
                    Limits = new double?[4],
                    LimitsQuality = new uint?[4],
                    range = ((Binding.Item != null) && (Binding.Item.EURange != null)) ? Binding.Item.EURange.Value : null,
                    instrumentRange = ((Binding.Item != null) && (Binding.Item.InstrumentRange != null)) ? Binding.Item.InstrumentRange.Value : null,
                    Severity = (EventSeverity)AlarmDefinition.Severity.Value,
                    QualityGoodOnly = Threshold.IsQualityGoodEnabled,
                    BeepEnabled = Threshold.IsBeepEnabled,
                    SoundFile = AlarmDefinition.SoundFile,
                    RepeatSoundContinuously = AlarmDefinition.RepeatSoundContinuously,
                    UseTimeStamp = AlarmDefinition.UseTimeStamp,
                    SaveEventsLog = AlarmDefinition.SaveEventsLog.Value,
                    SaveBranches = AlarmDefinition.SaveBranches,
                    SupportAck = AlarmDefinition.SupportAck.Value,
                    SupportReset = AlarmDefinition.SupportReset.Value,
                    Expression = Threshold.Expression,
                    TimeUnit = AlarmDefinition.TimeUnit.TotalMilliseconds,
                    DelayTimeOn = AlarmDefinition.DelayTimeOn.TotalMilliseconds,
                    DelayTimeOff = AlarmDefinition.DelayTimeOff.TotalMilliseconds,
                    TagAliasLastValues = TagReferences.Count > 0 ? new DataValue[TagReferences.Count] : null,
                    isTotalTimeOn = (AlarmDefinition.StatisticData == StatProps.TotalTimeOn),
                    StatisticsData = (nodeManager.tagLogEntities.ContainsKey(Binding.Binding.variable.NodeId) && nodeManager.tagLogEntities[Binding.Binding.variable.NodeId].enableStatistics) ?
                                            nodeManager.tagLogEntities[Binding.Binding.variable.NodeId] : null,
                    CreateAlrMemberAckedState = AlarmDefinition.CreateAlrMemberAckedState.Value,
                    CreateAlrMemberConfirmedState = AlarmDefinition.CreateAlrMemberConfirmedState.Value,
                    CreateAlrMemberConfirm = AlarmDefinition.CreateAlrMemberConfirm.Value,
                    CreateAlrMemberSuppressedState = AlarmDefinition.CreateAlrMemberSuppressedState.Value,
                    CreateAlrMemberShelvingState = AlarmDefinition.CreateAlrMemberShelvingState.Value,
                    CreateAlrMemberEnabledState = AlarmDefinition.CreateAlrMemberEnabledState.Value,
                    CreateAlrMemberActiveState = AlarmDefinition.CreateAlrMemberActiveState.Value,
                    CreateAlrMemberQuality = AlarmDefinition.CreateAlrMemberQuality.Value,
                    CreateAlrMemberLocalTime = AlarmDefinition.CreateAlrMemberLocalTime.Value
                };

                // Limit slots follow a fixed order: 0 is HighHigh, 1 is High, 2 is Low, 3 is
                // LowLow. A disabled limit stays null, so with EnableHighLimit false, Limits[1] is
                // null whatever HighLimit holds. LimitsQuality uses the same indexes further down.
                alarmStatus.Limits[0] = AlarmDefinition.EnableHighHighLimit ? AlarmDefinition.HighHighLimit : (double?)null;
                alarmStatus.Limits[1] = AlarmDefinition.EnableHighLimit ? AlarmDefinition.HighLimit : (double?)null;
                alarmStatus.Limits[2] = AlarmDefinition.EnableLowLimit ? AlarmDefinition.LowLimit : (double?)null;
                alarmStatus.Limits[3] = AlarmDefinition.EnableLowLowLimit ? AlarmDefinition.LowLowLimit : (double?)null;

                // Everything up to the end of the alias loop reads and writes shared node-manager
                // dictionaries, so the duplicate check and the registration happen as one step
                // under this lock.
                lock (nodeManager.Lock)
                {
                    // If any alarm already in sourceStateByAlarm matches this one, the threshold
                    // is logged as a duplicate warning and nothing below runs, so none of the
                    // tables change.
                    if (nodeManager.sourceStateByAlarm.Keys.Where(MatchesNodeId).Select(t => t.nodeId).ToList().Count > 0)
                    {
                        Logger.WriteToEventLog(Resources.LoggerSource, string.Format(Resources.DuplicatedAlarmThreshold, MessageBuilder, Binding.Binding.tag.GetRelativeName(false)),
                                                                                        EventLogEntryType.Warning, LoggerDestination.EventLog);
                        return;
                    }

                    // The first threshold for this alarm state creates its list and registers the
                    // bound variable and its ancestors once; later thresholds on the same state
                    // only append.
                    if (nodeManager.alarmStatuses.ContainsKey(AlarmState.NodeId) == false)
                    {
                        nodeManager.alarmStatuses[AlarmState.NodeId] = new List<AlarmStatus>();
                        nodeManager.RegisterNodeWithAncestors(Binding.Binding.variable);
                    }

                    nodeManager.alarmStatuses[AlarmState.NodeId].Add(alarmStatus);

                    // Maps the condition id to the bound variable's node; if the id is already
                    // mapped, the first mapping is kept.
                    if (nodeManager.sourceNodeByNode.ContainsKey(alarmStatus.nodeId) == false)
                    {
                        nodeManager.sourceNodeByNode.Add(alarmStatus.nodeId, Binding.Binding.variable.NodeId);
                    }

                    // Keyed by the AlarmStatus instance itself, and this is the table the
                    // duplicate check above scans.
                    nodeManager.sourceStateByAlarm[alarmStatus] = Source;

                    if (expressionEvaluator != null)
                    {
                        // Only thresholds whose expression parsed without error have a converter
                        // entry.
                        nodeManager.expressionConverterByAlarm[alarmStatus] = expressionEvaluator;
                    }

                    // Only alarms with a non-blank sound file go into alarmStatusById, and for a
                    // repeated condition id the first status stays.
                    if (string.IsNullOrWhiteSpace(alarmStatus.SoundFile) == false)
                    {
                        if (nodeManager.alarmStatusById.ContainsKey(alarmStatus.nodeId) == false)
                        {
                            nodeManager.alarmStatusById.Add(alarmStatus.nodeId, alarmStatus);
                        }
                    }

                    // An optional enable tag is resolved in this manager's namespace. If it does
                    // not resolve to a known node, an error is logged but registration goes on,
                    // and the alarm simply has no enable-tag link.
                    if (Threshold.EnableTag.IsEmpty() == false)
                    {
                        NodeId tagEnableResolvedNodeId = Threshold.EnableTag.ResolveNodeId(nodeManager.NamespaceIndex);

                        if (nodeManager.mapNodeIdToNodeState.ContainsKey(tagEnableResolvedNodeId) == false)
                        {
                            Logger.WriteToEventLog(Resources.LoggerSource, string.Format(Resources.AlarmThresholdInvalidEnableTag, Threshold.Name, Threshold.EnableTag),
                                                                                                EventLogEntryType.Error, LoggerDestination.EventLog);
                        }
                        else
                        {
                            // The first alarm that uses a given enable tag creates its list and
                            // registers that node once; later alarms on the same tag only join the
                            // list.
                            if (nodeManager.alarmsByEnableTag.ContainsKey(tagEnableResolvedNodeId) == false)
                            {
                                nodeManager.alarmsByEnableTag[tagEnableResolvedNodeId] = new List<AlarmStatus>();
                                nodeManager.RegisterNodeById(tagEnableResolvedNodeId);
                            }

                            nodeManager.alarmsByEnableTag[tagEnableResolvedNodeId].Add(alarmStatus);
                        }
                    }

                    if (!Threshold.ActivationValueTag.IsEmpty())
                    {
                        // The activation quality is marked as an uncertain initial value as soon
                        // as a tag is configured, even if the tag then fails to resolve, until a
                        // value from the tag arrives.
                        alarmStatus.ActivationValueQuality = StatusCodes.UncertainInitialValue;

                        NodeId tagActivationValueResolvedNodeId = Threshold.ActivationValueTag.ResolveNodeId(nodeManager.NamespaceIndex);

                        if (nodeManager.mapNodeIdToNodeState.ContainsKey(tagActivationValueResolvedNodeId) == false)
                        {
                            Logger.WriteToEventLog(Resources.LoggerSource, string.Format(Resources.AlarmThresholdInvalidActivationTag, Threshold.Name, Threshold.ActivationValueTag),
                                                                                                EventLogEntryType.Error, LoggerDestination.EventLog);
                        }
                        else
                        {
                            // Same pattern as the enable tag: one list per activation tag node,
                            // with the node registered only when the list is created.
                            if (nodeManager.alarmsByActivationTag.ContainsKey(tagActivationValueResolvedNodeId) == false)
                            {
                                nodeManager.alarmsByActivationTag[tagActivationValueResolvedNodeId] = new List<AlarmStatus>();
                                nodeManager.RegisterNodeById(tagActivationValueResolvedNodeId);
                            }

                            nodeManager.alarmsByActivationTag[tagActivationValueResolvedNodeId].Add(alarmStatus);
                        }
                    }

                    if (Threshold.HighHighLimitTag.IsEmpty() == false)
                    {
                        // Slot 0 quality becomes uncertain until the HighHigh tag delivers a
                        // value, while Limits[0] keeps its configured value or null.
                        alarmStatus.LimitsQuality[0] = StatusCodes.UncertainInitialValue;

                        NodeId tagHighHighLimitResolvedNodeId = Threshold.HighHighLimitTag.ResolveNodeId(nodeManager.NamespaceIndex);

                        if (nodeManager.mapNodeIdToNodeState.ContainsKey(tagHighHighLimitResolvedNodeId) == false)
                        {
                            Logger.WriteToEventLog(Resources.LoggerSource, string.Format(Resources.AlarmThresholdInvalidLimitTag, Threshold.Name, Threshold.HighHighLimitTag),
                                                                                                EventLogEntryType.Error, LoggerDestination.EventLog);
                        }
                        else
                        {
                            // Alarms sharing a HighHigh limit tag share one list, and the tag node
                            // is registered once for it.
                            if (nodeManager.alarmsByHighHighLimitTag.ContainsKey(tagHighHighLimitResolvedNodeId) == false)
                            {
                                nodeManager.alarmsByHighHighLimitTag[tagHighHighLimitResolvedNodeId] = new List<AlarmStatus>();
                                nodeManager.RegisterNodeById(tagHighHighLimitResolvedNodeId);
                            }

                            nodeManager.alarmsByHighHighLimitTag[tagHighHighLimitResolvedNodeId].Add(alarmStatus);
                        }
                    }

                    if (Threshold.HighLimitTag.IsEmpty() == false)
                    {
                        // Slot 1 quality, matching Limits[1], starts as an uncertain initial
                        // value.
                        alarmStatus.LimitsQuality[1] = StatusCodes.UncertainInitialValue;

                        NodeId tagHighLimitResolvedNodeId = Threshold.HighLimitTag.ResolveNodeId(nodeManager.NamespaceIndex);

                        if (nodeManager.mapNodeIdToNodeState.ContainsKey(tagHighLimitResolvedNodeId) == false)
                        {
                            Logger.WriteToEventLog(Resources.LoggerSource, string.Format(Resources.AlarmThresholdInvalidLimitTag, Threshold.Name, Threshold.HighLimitTag),
                                                                                                EventLogEntryType.Error, LoggerDestination.EventLog);
                        }
                        else
                        {
                            // Alarms sharing a High limit tag share one list, and the tag node is
                            // registered once for it.
                            if (nodeManager.alarmsByHighLimitTag.ContainsKey(tagHighLimitResolvedNodeId) == false)
                            {
                                nodeManager.alarmsByHighLimitTag[tagHighLimitResolvedNodeId] = new List<AlarmStatus>();
                                nodeManager.RegisterNodeById(tagHighLimitResolvedNodeId);
                            }

                            nodeManager.alarmsByHighLimitTag[tagHighLimitResolvedNodeId].Add(alarmStatus);
                        }
                    }

                    if (Threshold.LowLimitTag.IsEmpty() == false)
                    {
                        // Slot 2 quality, matching Limits[2], starts as an uncertain initial
                        // value.
                        alarmStatus.LimitsQuality[2] = StatusCodes.UncertainInitialValue;

                        NodeId tagLowLimitResolvedNodeId = Threshold.LowLimitTag.ResolveNodeId(nodeManager.NamespaceIndex);

                        if (nodeManager.mapNodeIdToNodeState.ContainsKey(tagLowLimitResolvedNodeId) == false)
                        {
                            Logger.WriteToEventLog(Resources.LoggerSource, string.Format(Resources.AlarmThresholdInvalidLimitTag, Threshold.Name, Threshold.LowLimitTag),
                                                                                                EventLogEntryType.Error, LoggerDestination.EventLog);
                        }
                        else
                        {
                            // Alarms sharing a Low limit tag share one list, and the tag node is
                            // registered once for it.
                            if (nodeManager.alarmsByLowLimitTag.ContainsKey(tagLowLimitResolvedNodeId) == false)
                            {
                                nodeManager.alarmsByLowLimitTag[tagLowLimitResolvedNodeId] = new List<AlarmStatus>();
                                nodeManager.RegisterNodeById(tagLowLimitResolvedNodeId);
                            }

                            nodeManager.alarmsByLowLimitTag[tagLowLimitResolvedNodeId].Add(alarmStatus);
                        }
                    }

                    if (Threshold.LowLowLimitTag.IsEmpty() == false)
                    {
                        // Slot 3 quality, matching Limits[3], starts as an uncertain initial
                        // value.
                        alarmStatus.LimitsQuality[3] = StatusCodes.UncertainInitialValue;

                        NodeId tagLowLowLimitResolvedNodeId = Threshold.LowLowLimitTag.ResolveNodeId(nodeManager.NamespaceIndex);

                        if (nodeManager.mapNodeIdToNodeState.ContainsKey(tagLowLowLimitResolvedNodeId) == false)
                        {
                            Logger.WriteToEventLog(Resources.LoggerSource, string.Format(Resources.AlarmThresholdInvalidLimitTag, Threshold.Name, Threshold.LowLowLimitTag),
                                                                                                EventLogEntryType.Error, LoggerDestination.EventLog);
                        }
                        else
                        {
                            // Alarms sharing a LowLow limit tag share one list, and the tag node
                            // is registered once for it.
                            if (nodeManager.alarmsByLowLowLimitTag.ContainsKey(tagLowLowLimitResolvedNodeId) == false)
                            {
                                nodeManager.alarmsByLowLowLimitTag[tagLowLowLimitResolvedNodeId] = new List<AlarmStatus>();
                                nodeManager.RegisterNodeById(tagLowLowLimitResolvedNodeId);
                            }

                            nodeManager.alarmsByLowLowLimitTag[tagLowLowLimitResolvedNodeId].Add(alarmStatus);
                        }
                    }

                    // Store the aliases nodeids if used
                    for (int j = 0; j < TagReferences.Count; j++)
                    {
                        // Empty references are skipped, but j still advances, so each stored index
                        // matches that reference's slot in TagAliasLastValues. For references [A,
                        // empty, B], A maps to 0 and B to 2.
                        if (TagReferences[j].IsEmpty())
                        {
                            continue;
                        }

                        NodeId aliasNodeId = TagReferences[j].ResolveNodeId(nodeManager.NamespaceIndex);

                        // An alias that does not resolve to a known node is logged and left out,
                        // and its slot in TagAliasLastValues is never tied to a node.
                        if (nodeManager.mapNodeIdToNodeState.ContainsKey(aliasNodeId) == false)
                        {
                            Logger.WriteToEventLog(Resources.LoggerSource, string.Format(Resources.AlarmThresholdInvalidAliasTag, Threshold.Name, TagReferences[j]),
                                                                                            EventLogEntryType.Error, LoggerDestination.EventLog);
                            continue;
                        }

                        // The per-alarm alias map is created lazily, so an alarm with no
                        // resolvable aliases has no entry in aliasIndexesByAlarm.
                        if (!nodeManager.aliasIndexesByAlarm.ContainsKey(alarmStatus))
                        {
                            nodeManager.aliasIndexesByAlarm[alarmStatus] = new Dictionary<NodeId, int>();
                        }

                        // If the same node appears twice, the later index overwrites the earlier
                        // one. For [A, A], A maps to 1.
                        nodeManager.aliasIndexesByAlarm[alarmStatus][aliasNodeId] = j;

                        // Registration is repeated for every resolved alias, including nodes that
                        // appeared earlier in the list.
                        nodeManager.RegisterNodeById(aliasNodeId);
                    }
                }

                // Runs outside the lock and gets the condition state for this status, keyed by the
                // threshold's unique condition name.
                AlarmConditionState alarmState = Source.GetOrCreateAlarmConditionState(alarmStatus, null, Threshold.GetUniqueConditionName());

                lock (nodeManager.Lock)
                {
                    // The check keeps a single HasCondition reference to the bound variable when
                    // the returned state already has one.
                    if (alarmState.ReferenceExists(ReferenceTypeIds.HasCondition, true, Binding.Binding.variable.NodeId) == false)
                    {
                        alarmState.AddReference(ReferenceTypeIds.HasCondition, true, Binding.Binding.variable.NodeId);
                    }
                }

                // Loads the status into the source last, once every lookup table and the condition
                // reference are in place, using the threshold's settings time stamp.
                Source.LoadAlarmStatus(alarmStatus, Threshold.SettingsTimeStamp);
            }
        }
    }
}
