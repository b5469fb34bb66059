/*
 * These nested helper classes each hold, in public fields, the values that one query predicate,
 * callback or event handler needs, and expose a single method that uses them, typically as a LINQ
 * filter, a task continuation or a node event handler. The caller must set the fields before the
 * method is used, since the methods read them without null checks. One class refreshes a tag from
 * a copy, keeping the existing object. Others log to the event log, and one marks driver nodes
 * BadResourceUnavailable when settings are missing.
 */
using DataLoggerModel;
using DriverBaseInterfaces;
using Opc.Ua;
using Opc.Ua.Server;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UFUAModel;
using UFUAModel.Helpers;
using JalvoVo.Properties;
using Utilities.Logger;
using XpoHelpers;

namespace JalvoVo
{
    public partial class UANodeManager : CustomNodeManager2
    {
        private sealed partial class PrototypeCopyState
        {
            /// <summary>
            /// Replaces the contents of the tag in Tags that has the same NodeId as copytag while
            /// keeping that existing object; when no tag matches, it returns without changes and
            /// nothing is queued in pendingGuids.
            /// </summary>
            internal void CopyTagReferences(UFUATag copytag)
            {
                TagNodeIdFilter filter = new TagNodeIdFilter();
                filter.Tag = copytag;
                // Only one matching tag is taken, even if several tags in Tags share the NodeId.
                UFUATag tagToKeepHierarchy = Tags.AsParallel().Where(filter.MatchesNodeId).FirstOrDefault();
                if (tagToKeepHierarchy == null)
                {
                    return;
                }

                // The refreshed tag is removed from Tags and is not added back here.
                Tags.Remove(tagToKeepHierarchy);
                using (KeepReadOnlyProperties readOnlyProp = new KeepReadOnlyProperties(tagToKeepHierarchy))
                {
                    // Old associations are cleared first so that the copy below does not mix them
                    // with those of copytag.
                    AssociationHelper.ClearAssociationReferences(tagToKeepHierarchy);
                    // Copies copytag's values into the existing object rather than swapping
                    // objects, so other references to tagToKeepHierarchy stay valid.
                    CloneHelper.Clone<UFUATag>(filter.Tag, false, tagToKeepHierarchy);
                    AssociationHelper.CopyAssociationReferences(filter.Tag, tagToKeepHierarchy);
                }

                // The shared list is created on first use and is never reset here, so NodeIds pile
                // up across calls.
                if (NodeManager.NodeManager.pendingGuids == null)
                {
                    NodeManager.NodeManager.pendingGuids = new List<Guid>();
                }
                NodeManager.NodeManager.pendingGuids.Add(filter.Tag.NodeId);
            }
        }

        private sealed class TagNodeIdFilter
        {
            public UFUATag Tag;

            /// <summary>
            /// Compares NodeId values with ==, not object identity; Tag must be set first or this
            /// throws.
            /// </summary>
            internal bool MatchesNodeId(UFUATag c)
            {
                return c.NodeId == Tag.NodeId;
            }
        }

        private sealed class FolderNameFilter
        {
            public string FolderName;

            internal bool MatchesFolderName(UFUAFolder c)
            {
                // Ordinal, case-sensitive match; a null FolderName matches only folders whose Name
                // is null.
                return c.Name == FolderName;
            }
        }

        private sealed class TagNameFilter
        {
            public string TagName;

            internal bool MatchesTagName(UFUATag c)
            {
                return c.Name == TagName;
            }
        }

        private sealed class LoggerSettingsBatch
        {
            public List<DataLoggerSettings> ExcludedSettings;

            /// <summary>
            /// Each call scans ExcludedSettings with Contains, so filtering n settings against m
            /// exclusions costs about n times m checks.
            /// </summary>
            internal bool IsNotExcluded(DataLoggerSettings c)
            {
                return !ExcludedSettings.Contains(c);
            }
        }

        private sealed class InvalidColumnLogger
        {
            public DataLoggerSettings Settings;

            internal void LogInvalidColumn(DataLoggerColumn col)
            {
                // A null ColumnTag is replaced by TagEntityReference.Empty before formatting the
                // message.
                TagEntityReference columnTag = col.ColumnTag ?? TagEntityReference.Empty;
                Logger.WriteToEventLog(Resources.LoggerSource,
                    string.Format(Resources.DataLoggerInvalidColumnTag, Settings.Name, columnTag, col.Name),
                    EventLogEntryType.Error, LoggerDestination.EventLog);
            }
        }

        private sealed class ColumnInclusionFilter
        {
            public List<DataLoggerColumn> IncludedColumns;

            /// <summary>
            /// Returns false for columns already in IncludedColumns, so repeats are skipped;
            /// otherwise true, except when the column's tag points to the Reserved Guid. A column
            /// with no tag that is not yet in the list gives true.
            /// </summary>
            internal bool IsColumnIncluded(DataLoggerColumn c)
            {
                if (IncludedColumns.Contains(c))
                {
                    return false;
                }
                if (c.ColumnTag != null)
                {
                    return c.ColumnTag.Guid != TagEntityReference.Reserved.Guid;
                }
                return true;
            }
        }

        private sealed class ColumnTagMap
        {
            public Dictionary<Guid, string> TagNamesByNodeId;
            public Dictionary<Guid, UFUATag> TagsByGuid;

            /// <summary>
            /// True only when the tag's NodeId is a key in TagNamesByNodeId and the tag is not a
            /// sub-prototype member; an unknown NodeId gives false.
            /// </summary>
            internal bool IsNotSubPrototypeMember(UFUATag tag)
            {
                if (TagNamesByNodeId.ContainsKey(tag.NodeId))
                {
                    return !tag.IsSubPrototypeMember;
                }
                return false;
            }

            /// <summary>
            /// ColumnTag must be non-null; when its Guid is not in TagsByGuid, UFUATagReference
            /// keeps its old value.
            /// </summary>
            internal void BindColumnTagReference(DataLoggerColumn col)
            {
                if (TagsByGuid.ContainsKey(col.ColumnTag.Guid))
                {
                    col.UFUATagReference = TagsByGuid[col.ColumnTag.Guid];
                }
            }
        }

        private sealed class ColumnNameCapture
        {
            public string ColumnName;

            internal bool MatchesColumnName(DataLoggerColumn c)
            {
                return c.Name == ColumnName;
            }
        }

        private sealed class LoggerNameCapture
        {
            public string SettingsName;

            internal bool MatchesSettingsName(DataLoggerSettings c)
            {
                return c.Name == SettingsName;
            }
        }

        private sealed class PrototypeNameFilter
        {
            public string PrototypeName;

            /// <summary>
            /// Matches only top-level prototypes: same Name and no owning tag.
            /// </summary>
            internal bool MatchesPrototypeName(UFUATagPrototype p)
            {
                if (p.Name == PrototypeName)
                {
                    return p.UFUATagOwner == null;
                }
                return false;
            }
        }

        private sealed class TaskBatch
        {
            public List<Task> PendingTasks;
            public long CompletedCount;
            public Action<Task> CompletionCallback;

            /// <summary>
            /// Each started task is added to PendingTasks, and a continuation bumps CompletedCount,
            /// so the count reaches PendingTasks.Count once all have finished. A continuation runs
            /// whether the task succeeds, faults or is cancelled, so failures are counted too.
            /// </summary>
            internal void StartTask(Action action)
            {
                Task task = Task.Factory.StartNew(action);
                PendingTasks.Add(task);
                // The callback delegate is created on first use and reused for later tasks.
                task.ContinueWith(CompletionCallback ?? (CompletionCallback = OnTaskCompleted));
            }

            internal void OnTaskCompleted(Task o)
            {
                // Interlocked keeps the count correct when several continuations finish at the
                // same time.
                Interlocked.Increment(ref CompletedCount);
            }
        }

        private sealed class AlarmAreaValidator
        {
            public DriverModel.AlarmNodeIds Area;
            public UANodeManager Owner;

            /// <summary>
            /// Only logs; an unknown NodeId in the area is not removed or changed.
            /// </summary>
            internal void ValidateAlarmAreaTag(NodeId nodeId)
            {
                if (!Owner.mapNodeIdToNodeState.ContainsKey(nodeId))
                {
                    Logger.WriteToEventLog(Resources.LoggerSource,
                        string.Format(Resources.AlarmAreaInvalidTag, Area.AreaName, nodeId),
                        EventLogEntryType.Error, LoggerDestination.EventLog);
                }
            }
        }

        private sealed class DriverSettingsValidator
        {
            public Dictionary<UFUATag, List<string>> DynamicSettingsByTag;
            public UANodeManager NodeManager;

            /// <summary>
            /// Sub-prototype members resolve their NodeId through the namespace index, other tags
            /// convert their Guid; either way the node gets BadResourceUnavailable before the error
            /// is logged.
            /// </summary>
            internal void LogMissingDriverSettings(UFUATag drivertag)
            {
                NodeId nodeId;
                if (drivertag.IsSubPrototypeMember)
                {
                    nodeId = drivertag.GetResolvedNodeId(NodeManager.NamespaceIndex);
                }
                else
                {
                    nodeId = NodeManager.FromGuidToNodeId(drivertag.NodeId);
                }

                NodeManager.SetNodeStatusRecursive(nodeId, StatusCodes.BadResourceUnavailable, true);
                Logger.WriteToEventLog(Resources.LoggerSource,
                    string.Format(Resources.ErrorMissingDriverDynamicSettings, drivertag.Name,
                        string.Join(global::Licensing.Payloads.ResourceDecryptor.GetResourceString(22672), DynamicSettingsByTag[drivertag]),
                        nodeId),
                    EventLogEntryType.Error, LoggerDestination.EventLog);
            }
        }

        private sealed class DriverBinding
        {
            public string DriverName;
            public DriverSettingsValidator Validator;

            /// <summary>
            /// Subscribes a new handler to the node only when it exists and is a
            /// BaseDataVariableState; otherwise the problem is logged and the handler is dropped.
            /// </summary>
            internal void ObserveDriverNode(NodeId nodeidToObserve)
            {
                ObservedValueHandler handler = new ObservedValueHandler();
                handler.Binding = this;
                handler.TagNodeId = nodeidToObserve;

                UANodeManager manager = Validator.NodeManager;
                if (manager.mapNodeIdToNodeState.ContainsKey(handler.TagNodeId)
                    && manager.mapNodeIdToNodeState[handler.TagNodeId] is BaseDataVariableState)
                {
                    NodeState node = manager.mapNodeIdToNodeState[handler.TagNodeId];
                    node.StateChanged += handler.OnNodeStateChanged;
                    // Setting a NonValue change mask and then clearing it raises StateChanged, so
                    // the new handler runs once right away with the node's current state.
                    node.UpdateChangeMasks(NodeStateChangeMasks.NonValue);
                    node.ClearChangeMasks(manager.SystemContext, true);
                    return;
                }

                Logger.WriteToEventLog(Resources.LoggerSource,
                    string.Format(Resources.ErrorMissingDriverNodeIdForDrivers, handler.TagNodeId, DriverName),
                    EventLogEntryType.Error, LoggerDestination.EventLog);
            }
        }

        private sealed partial class DriverTagContext
        {
            /// <summary>
            /// Groups the per-driver values (name, settings per tag, two lists of tag definitions,
            /// the binding and a NodeId callback) into one object that can be passed between steps.
            /// </summary>
            public string DriverTagName;
            public Dictionary<UFUATag, string> DynamicSettingsByTag;
            public List<TagDefinition> AddedDefinitions;
            public List<TagDefinition> ExtraTagDefinitions;
            public DriverBinding Binding;
            public Action<NodeId> OnNodeChanged;
        }
    }
}
