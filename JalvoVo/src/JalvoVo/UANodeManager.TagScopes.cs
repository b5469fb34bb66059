/*
 * Nested helper classes for the node manager that capture one value or one tag so their methods
 * can serve as LINQ predicates, child callbacks or OPC UA read handlers. Alarm refresh runs in two
 * phases: RegisterAlarm resolves each entry and groups the matched alarms by source state under
 * the Errors lock, then UpdateSourceAlarms hands one group to its source. TagVariableScope keeps
 * one tag, its variable and its access settings for matching configuration objects and answering
 * reads. TagLoggerStatisticsNodes exposes a log entity's statistics as properties whose values are
 * read on demand. Each read handler first checks readability against the tag's variable.
 */
#region Using Directives

using Opc.Ua;
using Opc.Ua.Server;
using System;
using System.Collections.Generic;
using System.Linq;
using Licensing.Payloads;
using DrariNex;
using DorsaNex;
using UFUAModel;
#endregion

namespace JalvoVo
{
    public partial class UANodeManager : CustomNodeManager2
    {
        #region Alarm Refresh
        private sealed partial class AlarmUpdateScope
        {
            /// <summary>
            /// An entry resolves in three steps: node to source node, source node to its alarm
            /// list, list to the alarm with the same NodeId. When a step fails, one formatted error
            /// naming the entry's NodeId goes into Errors and the entry is dropped.
            /// </summary>
            internal void RegisterAlarm(AlarmEntry entry)
            {
                // The matcher holds the entry so that its MatchesNodeId method can be passed to
                // Where as a predicate.
                AlarmNodeMatcher matcher = new AlarmNodeMatcher();
                matcher.target = entry;
                NodeId nodeId = null;
                AlarmStatus alarm;

                // A missing key leaves nodeId null, and the entry then gets the
                // RuntimeAlarmErrorNodeId message.
                if (Owner.sourceNodeByNode.ContainsKey(matcher.target.NodeId))
                {
                    nodeId = Owner.sourceNodeByNode[matcher.target.NodeId];
                }

                if (nodeId != null)
                {
                    if (Owner.alarmStatuses.ContainsKey(nodeId))
                    {
                        // FirstOrDefault takes the first alarm in the list with this NodeId, so
                        // when several alarms share it, only that one is updated; it gives null
                        // when none match.
                        alarm = Owner.alarmStatuses[nodeId].Where(matcher.MatchesNodeId).FirstOrDefault();
                        if (alarm != null)
                        {
                            // The text is stored before the source-state lookup, so an alarm
                            // without a source state still gets its message but is not queued for
                            // an update.
                            alarm.Message = matcher.target.Text;
                            if (Owner.sourceStateByAlarm.ContainsKey(alarm))
                            {
                                DorsaNex.SourceState source = Owner.sourceStateByAlarm[alarm];
                                // Errors is the lock object for both Errors and
                                // SourcesByState. RegisterAlarm can run for several entries at
                                // once, so any new access to either collection has to take this
                                // same lock.
                                lock (Errors)
                                {
                                    // The first alarm for a source creates its list and later
                                    // alarms append to it. Two entries with the same NodeId add
                                    // the same alarm to the list twice.
                                    if (!SourcesByState.ContainsKey(source))
                                    {
                                        SourcesByState[source] = new List<AlarmStatus>();
                                    }
                                    SourcesByState[source].Add(alarm);
                                }
                            }
                        }
                        else
                        {
                            lock (Errors)
                            {
                                Errors.Add(string.Format(Properties.Resources.RuntimeAlarmErrorAlarmNotFound, matcher.target.NodeId.ToString()));
                            }
                        }
                    }
                    else
                    {
                        lock (Errors)
                        {
                            Errors.Add(string.Format(Properties.Resources.RuntimeAlarmErrorTagNotFound, matcher.target.NodeId.ToString()));
                        }
                    }
                }
                else
                {
                    lock (Errors)
                    {
                        Errors.Add(string.Format(Properties.Resources.RuntimeAlarmErrorNodeId, matcher.target.NodeId.ToString()));
                    }
                }
            }

            /// <summary>
            /// Precondition: RegisterAlarm must have queued at least one alarm for this source;
            /// otherwise the indexer throws KeyNotFoundException. The whole collected list is
            /// passed in one call.
            /// </summary>
            internal void UpdateSourceAlarms(DorsaNex.SourceState source)
            {
                source.UpdateAlarmStatus(SourcesByState[source], false);
            }
        }

        private sealed class AlarmNodeMatcher
        {
            public AlarmEntry target;

            internal bool MatchesNodeId(AlarmStatus a)
            {
                // The entry is read through the captured field at each call, so the predicate
                // always follows the entry currently assigned to target.
                return a.nodeId == target.NodeId;
            }
        }
        #endregion

        /// <summary>
        /// Holds the manager and a parent NodeId so that AddChildNode can be called once per child
        /// with only the child as its argument.
        /// </summary>
        private sealed class ChildNodeCollector
        {
            public UANodeManager manager;
            public NodeId parentNodeId;

            internal void AddChildNode(BaseInstanceState child)
            {
                // Precondition: componentsByNode must already have a list for parentNodeId. The
                // child is recorded first, and then RegisterChildNodes is called with the same
                // parentNodeId, not the child's.
                manager.componentsByNode[parentNodeId].Add(child.NodeId);
                manager.RegisterChildNodes(parentNodeId, child);
            }
        }

        /// <summary>
        /// One instance per tag: its methods compare configuration objects with this tag's name or
        /// Oid and answer reads for the tag's properties through variable and accessSettings.
        /// </summary>
        internal sealed class TagVariableScope
        {
            public UFUATag tag;
            public UANodeManager manager;
            public BaseDataVariableState variable;
            public AccessSettings accessSettings;
            public bool creatingType;

            /// <summary>
            /// Only prototypes without an owner match, and only if their name is the tag name
            /// followed by a suffix taken from the resource strings.
            /// </summary>
            internal bool MatchesTagPrototypeByName(UFUATagPrototype types)
            {
                return types.Name == tag.Name + ResourceDecryptor.GetResourceString(22642) && types.UFUATagOwner == null;
            }

            internal bool MatchesTagPrototypeOwner(UFUATagPrototype types)
            {
                return types.Name == tag.Name + ResourceDecryptor.GetResourceString(22656) && types.UFUATagOwner == null;
            }

            /// <summary>
            /// The null check on UFUATag comes before Oid is read, so enum strings with no tag are
            /// skipped instead of throwing.
            /// </summary>
            internal bool MatchesEnumTag(UFUAEnumString c)
            {
                return c.UFUATag != null && c.UFUATag.Oid == tag.Oid;
            }

            internal bool MatchesEnumTagOid(UFUAEnumString c)
            {
                return c.UFUATag != null && c.UFUATag.Oid == tag.Oid;
            }

            internal bool MatchesEngineeringUnit(UFUAEngineeringUnit engunit)
            {
                return engunit.Name == tag.UFUAEngineeringUnit;
            }

            /// <summary>
            /// Access is checked against the tag's variable, not the node being read, so this
            /// property grants read access exactly when the parent variable does.
            /// </summary>
            internal ServiceResult ReadAuditEnabled(ISystemContext context, NodeState node, NumericRange indexRange, QualifiedName dataEncoding, ref object value, ref StatusCode statusCode, ref DateTime timestamp)
            {
                if (!manager.IsReadable(context, variable))
                {
                    return StatusCodes.BadUserAccessDenied;
                }
                // Once access is granted, the reported value is always false.
                value = false;
                return ServiceResult.Good;
            }

            /// <summary>
            /// During shutdown this does not register an audit trace; it only removes the
            /// OnNodeStateChangedAudit handler from the variable.
            /// </summary>
            internal void ApplyAuditMaxAge()
            {
                if (!manager.isShutdownRequested)
                {
                    manager.RegisterAuditTrace(variable, tag.MaxAuditAge);
                }
                else
                {
                    variable.StateChanged -= manager.OnNodeStateChangedAudit;
                }
            }

            internal ServiceResult ReadLastUserNameOnAudit(ISystemContext context, NodeState node, NumericRange indexRange, QualifiedName dataEncoding, ref object value, ref StatusCode statusCode, ref DateTime timestamp)
            {
                if (!manager.IsReadable(context, variable))
                {
                    return StatusCodes.BadUserAccessDenied;
                }
                // The value is fetched from accessSettings on each read, so a later change there
                // shows up without rewriting the node.
                value = accessSettings.LastUserNameOnAudit;
                return ServiceResult.Good;
            }

            internal ServiceResult ReadLastCommentOnAudit(ISystemContext context, NodeState node, NumericRange indexRange, QualifiedName dataEncoding, ref object value, ref StatusCode statusCode, ref DateTime timestamp)
            {
                if (!manager.IsReadable(context, variable))
                {
                    return StatusCodes.BadUserAccessDenied;
                }
                value = accessSettings.LastCommentOnAudit;
                return ServiceResult.Good;
            }

            internal bool MatchesHistorianSettings(UFUAHistorianSettings hissett)
            {
                // The name must equal the tag's HistorianSettings, and disabled settings are
                // skipped even when the name matches.
                return hissett.Name == tag.HistorianSettings && hissett.Enabled == true;
            }

            internal bool MatchesAlarmThreshold(DorsaNexThreshold c)
            {
                // The conditions short-circuit in order, so each reference is null-checked before
                // its member is read; disabled thresholds never match.
                return c.Enabled == true
                    && c.UFUATagAss != null
                    && c.UFUATagAss.Oid == tag.Oid
                    && c.DorsaNexDefinitionRef != null
                    && c.DorsaNexDefinitionRef.DorsaNexDefinitions != null;
            }
        }

        /// <summary>
        /// Same rule as the tag prototype matchers, but for an exact name with no suffix; only
        /// unowned prototypes match.
        /// </summary>
        private sealed class PrototypeNameMatcher
        {
            public string prototypeName;

            internal bool MatchesPrototypeName(UFUATagPrototype p)
            {
                return p.Name == prototypeName && p.UFUATagOwner == null;
            }
        }

        private sealed partial class TagLoggerStatisticsNodes
        {
            /// <summary>
            /// Properties under the tag's variable; their values come from LogEntry through the
            /// read handlers and are not stored in the nodes.
            /// </summary>
            public PropertyState minState;
            public PropertyState maxState;
            public PropertyState countUpdatesState;
            public PropertyState averageState;
            public PropertyState totalTimeOnState;
            public UFUATagLogEntity LogEntry;
            public TagVariableScope Binding;

            /// <summary>
            /// Runs when the log entity changes: each statistics property is flagged as changed and
            /// then published.
            /// </summary>
            internal void OnLogEntityChanged(object o, EventArgs e)
            {
                // NonValue is flagged because the values themselves are produced by read handlers,
                // not by writes to the nodes.
                minState.UpdateChangeMasks(NodeStateChangeMasks.NonValue);
                maxState.UpdateChangeMasks(NodeStateChangeMasks.NonValue);
                countUpdatesState.UpdateChangeMasks(NodeStateChangeMasks.NonValue);
                averageState.UpdateChangeMasks(NodeStateChangeMasks.NonValue);
                totalTimeOnState.UpdateChangeMasks(NodeStateChangeMasks.NonValue);

                // Clearing must come after flagging: ClearChangeMasks reports the flagged change
                // to the node's subscribers and then resets the mask, so clearing without flagging
                // would report nothing. Passing true includes child nodes.
                minState.ClearChangeMasks(Binding.manager.SystemContext, true);
                maxState.ClearChangeMasks(Binding.manager.SystemContext, true);
                countUpdatesState.ClearChangeMasks(Binding.manager.SystemContext, true);
                averageState.ClearChangeMasks(Binding.manager.SystemContext, true);
                totalTimeOnState.ClearChangeMasks(Binding.manager.SystemContext, true);
            }

            internal ServiceResult ReadMinValue(ISystemContext context, NodeState node, NumericRange indexRange, QualifiedName dataEncoding, ref object value, ref StatusCode statusCode, ref DateTime timestamp)
            {
                if (!Binding.manager.IsReadable(context, Binding.variable))
                {
                    return StatusCodes.BadUserAccessDenied;
                }
                // The current Min is read from LogEntry at read time; the node's stored value is
                // not used.
                value = LogEntry.Min;
                return ServiceResult.Good;
            }

            internal ServiceResult ReadMaxValue(ISystemContext context, NodeState node, NumericRange indexRange, QualifiedName dataEncoding, ref object value, ref StatusCode statusCode, ref DateTime timestamp)
            {
                if (!Binding.manager.IsReadable(context, Binding.variable))
                {
                    return StatusCodes.BadUserAccessDenied;
                }
                value = LogEntry.Max;
                return ServiceResult.Good;
            }

            internal ServiceResult ReadCountUpdates(ISystemContext context, NodeState node, NumericRange indexRange, QualifiedName dataEncoding, ref object value, ref StatusCode statusCode, ref DateTime timestamp)
            {
                if (!Binding.manager.IsReadable(context, Binding.variable))
                {
                    return StatusCodes.BadUserAccessDenied;
                }
                // CountUpdates is read live in the same way, so a subscriber sees a new count
                // after OnLogEntityChanged has published the change.
                value = LogEntry.CountUpdates;
                return ServiceResult.Good;
            }

            internal ServiceResult ReadAverageValue(ISystemContext context, NodeState node, NumericRange indexRange, QualifiedName dataEncoding, ref object value, ref StatusCode statusCode, ref DateTime timestamp)
            {
                if (!Binding.manager.IsReadable(context, Binding.variable))
                {
                    return StatusCodes.BadUserAccessDenied;
                }
                // Average is taken as computed by LogEntry; no calculation is done here.
                value = LogEntry.Average;
                return ServiceResult.Good;
            }
        }
    }
}
