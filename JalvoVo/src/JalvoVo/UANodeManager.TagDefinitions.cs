/*
 * Handles three jobs for the node manager. It tracks data logger error states: it keeps a shared
 * set of active error keys, raises a system event, updates the alarm panel's recording-in-error
 * flag and logs the first occurrence of each error. It answers tag prototype requests by walking a
 * node's children and returning a flat, ordered list of TagDefinition entries for one driver. It
 * hands changed tags to a worker thread through a queue and a signal. It writes a DataValue into a
 * variable found anywhere below an object node. Tag building and the queue share `Lock`, and the
 * error set is locked on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DataLoggerManager;
using DorsaNex;
using AlriRex;
using UFUAModel;
using UFUAServerInfo;
using Utilities.Logger;
using DriverBaseInterfaces;
using Opc.Ua;
using Opc.Ua.Server;

namespace JalvoVo
{
    /// <summary>
    /// A node manager for a server that exposes several variables.
    /// </summary>
    public partial class UANodeManager : CustomNodeManager2
    {
        #region Event Handling
        /// <summary>
        /// Runs on every error-state change reported by a data logger. The shared error set decides
        /// whether recording as a whole is in error and whether this report is new, and these two
        /// answers gate the alarm flag and the logging.
        /// </summary>
        private void OnDataLoggerErrorStateChanged(object sender, ErrorStateChangedEventArgs e)
        {
            bool bRecordingInError = false;
            bool bNewError = false;

            // The set is shared between loggers, so the add or remove and the count that follows
            // are done under one lock, keeping `bRecordingInError` consistent with the set.
            lock (activeErrors)
            {
                // One key per logger name, so repeated error reports from the same logger count
                // once and a single clear removes it.
                string sErrorKey = string.Format("{0}_{1}", ResourceTextThree, e.DataLoggerName);
                if (e.bErrorState)
                {
                    if (!activeErrors.Contains(sErrorKey))
                    {
                        activeErrors.Add(sErrorKey);
                        // True only when this logger moves from clear to error. A second error
                        // report while the key is present leaves it false, so the logging below is
                        // not repeated.
                        bNewError = true;
                    }
                }
                else if (activeErrors.Contains(sErrorKey))
                {
                    activeErrors.Remove(sErrorKey);
                }

                // True while any key remains in the set, including keys added by other loggers, so
                // one logger clearing does not clear the flag while another is still in error.
                bRecordingInError = activeErrors.Count > 0;
            }

            // update alarm on message tags
            string sSourceName = string.Format(Properties.Resources.SourceNameLog, e.DataLoggerName);

            // send alarms
            RaiseSystemEvents(
                null,
                sSourceName,
                e.ErrorMessage,
                e.bErrorState ? EventSeverity.High : EventSeverity.Low,
                DateTime.UtcNow,
                null,
                bNewError);

            // update recording error flag
            if (alarmPanel != null && alarmPanel.RecordingInError.Value != bRecordingInError)
            {
                // Written and queued only when the value actually changes, so unchanged reports
                // queue no node change.
                alarmPanel.RecordingInError.Value = bRecordingInError;
                QueueNodeChange(alarmPanel.RecordingInError);

                // The alert fires only on the false-to-true transition of the flag, not on every
                // new error.
                if (bRecordingInError)
                {
                    // create recording error message
                    string sRecordingDataError = Properties.Resources.RecordingDataInError.Replace("|", Environment.NewLine);
                    server.OnAlertEvent(sRecordingDataError);
                }
            }

            // A repeated error with the same key is still sent as an event above but is not logged
            // again here.
            if (bNewError)
            {
                // send Log message
                Logger.WriteToEventLog(
                    Properties.Resources.LoggerSource,
                    e.ErrorMessage,
                    System.Diagnostics.EventLogEntryType.Error,
                    LoggerDestination.FileAndEventLog);

                server.OnBalloonEvent(Properties.Resources.DataLoggerErrorOccured, System.Windows.Forms.ToolTipIcon.Error);
            }
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Fills `e.listTags` with the flattened tag definitions for the children of
        /// `e.sourceNode`. The driver name is passed as the prefix, which later selects that
        /// driver's dynamic settings.
        /// </summary>
        private void OnTagPrototypeRequested(object sender, TagPrototypeArgs e)
        {
            lock (Lock)
            {
                e.listTags = new List<TagDefinition>();

                NodeId sourceNode = e.sourceNode;
                // The source node must already be present in `mapNodeIdToNodeState`, because the
                // indexer is used without a presence check.
                NodeState state = mapNodeIdToNodeState[sourceNode];

                NodeId typeId = NodeId.Null;
                // Only object nodes supply a type. For other nodes `NodeId.Null` is used, so
                // member orders are looked up under the null type.
                if (state is BaseObjectState)
                {
                    typeId = (state as BaseObjectState).TypeDefinitionId;
                }
                List<BaseInstanceState> children = new List<BaseInstanceState>();
                state.GetChildren(SystemContext, children);
                List<TagDefinition> lsVars = FlattenTagDefinitions(e.driverName, children, typeId);

                for (int x = 0; x < lsVars.Count; x++)
                {
                    e.listTags.Add(lsVars[x]);
                }
            }
        }
        /// <summary>
        /// Expands entries whose DataType has a Guid identifier into the members of the matching
        /// child, recursively. For example, with orders 0,1,2 where entry 1 expands to nested
        /// orders 0,1,2, the results are 0, then 1,2,3 for the nested members, then 4 for entry 2.
        /// The expanded entry itself is not added.
        /// </summary>
        private List<TagDefinition> FlattenTagDefinitions(string prefix, List<BaseInstanceState> children, NodeId typeId, string folderName = null)
        {
            List<TagDefinition> tags = new List<TagDefinition>();
            List<TagDefinition> tagDefinitions = BuildTagDefinitions(prefix, children, typeId);

            int nextIndex = 0;
            for (int x = 0; x < tagDefinitions.Count; x++)
            {
                if (tagDefinitions[x].DataType.IdType == IdType.Guid)
                {
                    // If no child has this NodeId, the entry and its members are dropped.
                    BaseInstanceState child = children.Find(p => p.NodeId == tagDefinitions[x].NodeId);
                    if (child != null)
                    {
                        List<BaseInstanceState> gChildren = new List<BaseInstanceState>();
                        child.GetChildren(SystemContext, gChildren);
                        List<TagDefinition> vars = FlattenTagDefinitions(prefix, gChildren, child.TypeDefinitionId, child.BrowseName.Name);
                        // The last nested order is taken before the orders are shifted below, so
                        // it is the nested list's own last order.
                        int lastNestedOrder = vars.Count > 0 ? vars[vars.Count - 1].MemberOrder : 0;

                        for (int y = 0; y < vars.Count; y++)
                        {
                            TagDefinition variable = vars[y];
                            if (folderName != null)
                            {
                                // Only members returned from a recursive call carry a non-null
                                // `folderName`. Their name becomes "namespaceIndex_folder.name",
                                // and deeper levels gain one prefix per level.
                                variable.Name = $"{variable.NodeId.NamespaceIndex}_{folderName}.{variable.Name}";
                            }

                            // Shifts nested orders to start at the expanded entry's own order plus
                            // the space already used by earlier expansions.
                            variable.MemberOrder += tagDefinitions[x].MemberOrder + nextIndex;
                            tags.Add(variable);
                        }
                        if (vars.Count > 0)
                        {
                            // Later entries are pushed back by the extra slots this expansion
                            // used, which keeps the final orders contiguous.
                            nextIndex += lastNestedOrder;
                        }
                    }
                }
                else
                {
                    TagDefinition variable = tagDefinitions[x];
                    if (folderName != null)
                    {
                        variable.Name = $"{variable.NodeId.NamespaceIndex}_{folderName}.{variable.Name}";
                    }

                    variable.MemberOrder += nextIndex;
                    tags.Add(variable);
                }
            }
            return tags;
        }

        /// <summary>
        /// Ascending comparison on MemberOrder, used as the `Comparison` for `List.Sort`.
        /// </summary>
        private static int CompareMemberOrder(TagDefinition x, TagDefinition y)
        {
            if (x.MemberOrder == y.MemberOrder)
            {
                return 0;
            }
            if (x.MemberOrder > y.MemberOrder)
            {
                return 1;
            }
            return -1;
        }
        /// <summary>
        /// Builds one level of tag definitions, in the order given by memberOrderByType for
        /// typeId. Children with no configured order are dropped, and so is any child whose order
        /// is already taken by an earlier child. The result is sorted by MemberOrder.
        /// </summary>
        private List<TagDefinition> BuildTagDefinitions(string prefix, List<BaseInstanceState> children, NodeId typeId, int startIndex = 0, string AddOrderFolderName = null, string AddDisplayFolderName = null)
        {
            List<TagDefinition> tags = new List<TagDefinition>();

            if (children.Count == 0)
            {
                return tags;
            }

            // Maps the configured order to the child that holds it, and `pos` is the sorted list
            // of those orders. For example, children A, B and C with configured orders 5, 2 and
            // none give `pos` [2,5]: B is emitted first, A second, and C is dropped.
            Dictionary<int, BaseInstanceState> tpos = new Dictionary<int, BaseInstanceState>();
            List<int> pos = new List<int>();
            for (int x = 0; x < children.Count; x++)
            {
                BaseInstanceState child = children[x];
                string key = child.BrowseName.Name;
                if (AddDisplayFolderName != null)
                {
                    // Inside folders the lookup key is the dotted display path, for example
                    // "Folder.Sub.Name", resolved against the same type's order table.
                    key = $"{AddDisplayFolderName}.{key}";
                }
                int order = -1;
                if (memberOrderByType.ContainsKey(typeId) && memberOrderByType[typeId].ContainsKey(key))
                {
                    order = memberOrderByType[typeId][key];
                }
                // When two children claim the same order, the first one found keeps it.
                if (order > -1 && !tpos.ContainsKey(order))
                {
                    tpos.Add(order, child);
                }

                // Rebuilt and re-sorted on each pass, so after the loop `pos` holds every
                // collected order in ascending order.
                pos = tpos.Keys.ToList();
                pos.Sort();
            }

            for (int x = 0; x < pos.Count; x++)
            {
                BaseInstanceState child = tpos[pos[x]];
                string dynamicSettings = string.Empty;
                if (dynamicSettingsByNodeId.ContainsKey(child.NodeId))
                {
                    List<string> lsTemp = new List<string>();
                    // Keeps only the separator-split settings that start with "prefix:", compared
                    // in lower case, then joins them back. If none match, the settings stay empty.
                    string CheckStr = $"{prefix.ToLower()}:";
                    foreach (var val in dynamicSettingsByNodeId[child.NodeId].Split(UFUAServerInfo.UFUAServerInfo.GetDynSettingsSeparator()))
                    {
                        if (val.ToLower().StartsWith(CheckStr))
                        {
                            lsTemp.Add(val);
                        }
                    }

                    if (lsTemp.Count > 0)
                    {
                        dynamicSettings = string.Join(UFUAServerInfo.UFUAServerInfo.GetDynSettingsSeparator().ToString(), lsTemp);
                    }
                }

                if (child is BaseVariableState)
                {
                    // MemberOrder is the running position plus `startIndex`, not the configured
                    // order value. The configured value only decides the sequence.
                    TagDefinition variable = new TagDefinition
                    {
                        NodeId = child.NodeId,
                        DynamicSettings = dynamicSettings,
                        DataType = (child as BaseVariableState).DataType,
                        ArrayDimension = (child as BaseVariableState).ArrayDimensions != null && (child as BaseVariableState).ArrayDimensions.Count > 0 ? (child as BaseVariableState).ArrayDimensions[0] : 0,
                        MemberOrder = tags.Count + startIndex,
                        InitialValue = (child as BaseVariableState).Value,
                        Name = $"{child.BrowseName.NamespaceIndex}_{child.BrowseName.Name}"
                    };
                    if (AddOrderFolderName != null)
                    {
                        variable.Name = $"{AddOrderFolderName}.{variable.Name}";
                    }
                    tags.Add(variable);
                }
                else if (child is BaseObjectState)
                {
                    // Folder members take the folder's place in the sequence. The folder adds no
                    // entry of its own.
                    if ((child as BaseObjectState).TypeDefinitionId.IdType == IdType.Numeric && (uint)(child as BaseObjectState).TypeDefinitionId.Identifier == 61)
                    {
                        // folder type => its children are added in its place
                        List<BaseInstanceState> gChildren = new List<BaseInstanceState>();
                        child.GetChildren(SystemContext, gChildren);
                        if (gChildren.Count > 0)
                        {
                            string NewOrderFolderName = $"{child.BrowseName.NamespaceIndex}_{child.BrowseName.Name}";
                            string NewDisplayFolderName = child.BrowseName.Name;
                            if (AddDisplayFolderName != null)
                            {
                                NewDisplayFolderName = $"{AddDisplayFolderName}.{NewDisplayFolderName}";
                            }
                            if (AddOrderFolderName != null)
                            {
                                NewOrderFolderName = $"{AddOrderFolderName}.{NewOrderFolderName}";
                            }
                            List<TagDefinition> lsTagsTmp = new List<TagDefinition>();
                            // Recurses with the same `typeId`, a start index that continues the
                            // numbering, and the extended name and display paths.
                            lsTagsTmp = BuildTagDefinitions(prefix, gChildren, typeId, tags.Count + startIndex, NewOrderFolderName, NewDisplayFolderName);
                            tags.AddRange(lsTagsTmp);
                        }
                    }
                    else if (string.IsNullOrEmpty(dynamicSettings))
                    {
                        // Any other object is flattened into its members only when it has no
                        // dynamic settings for this prefix. An object with such settings adds
                        // nothing here.
                        List<BaseInstanceState> gChildren = new List<BaseInstanceState>();
                        child.GetChildren(SystemContext, gChildren);
                        if (gChildren.Count > 0)
                        {
                            string NewOrderFolderName = $"{child.BrowseName.NamespaceIndex}_{child.BrowseName.Name}";
                            if (AddOrderFolderName != null)
                            {
                                NewOrderFolderName = $"{AddOrderFolderName}.{NewOrderFolderName}";
                            }
                            List<TagDefinition> lsTagsTmp = new List<TagDefinition>();
                            // This recursion uses the child's own type and no folder paths, so its
                            // member order keys are plain browse names.
                            lsTagsTmp = BuildTagDefinitions(prefix, gChildren, child.TypeDefinitionId, tags.Count + startIndex);

                            for (int y = 0; y < lsTagsTmp.Count; y++)
                            {
                                // Each member is renumbered to continue this level's sequence and
                                // renamed under the object's "namespaceIndex_name" path.
                                TagDefinition variable = new TagDefinition
                                {
                                    NodeId = lsTagsTmp[y].NodeId,
                                    DynamicSettings = lsTagsTmp[y].DynamicSettings,
                                    DataType = lsTagsTmp[y].DataType,
                                    ArrayDimension = lsTagsTmp[y].ArrayDimension,
                                    MemberOrder = tags.Count + startIndex,
                                    InitialValue = lsTagsTmp[y].InitialValue,
                                    Name = lsTagsTmp[y].Name
                                };

                                if (!string.IsNullOrEmpty(NewOrderFolderName))
                                {
                                    variable.Name = $"{NewOrderFolderName}.{variable.Name}";
                                }

                                tags.Add(variable);
                            }
                        }
                    }
                }
                else if (child is MethodState)
                {
                    MethodState method = child as MethodState;
                    // For method nodes the DataType field holds the method's ReferenceTypeId, and
                    // no value or array dimension is set.
                    TagDefinition variable = new TagDefinition
                    {
                        NodeId = child.NodeId,
                        DynamicSettings = dynamicSettings,
                        DataType = method.ReferenceTypeId,
                        MemberOrder = tags.Count + startIndex,
                        Name = $"{child.BrowseName.NamespaceIndex}_{child.BrowseName.Name}"
                    };
                    if (AddOrderFolderName != null)
                    {
                        variable.Name = $"{AddOrderFolderName}.{variable.Name}";
                    }
                    tags.Add(variable);

                }
            }
            // Orders were assigned consecutively from `startIndex`, so sorting keeps the emitted
            // sequence.
            tags.Sort(CompareMemberOrder);

            return tags;
        }

        /// <summary>
        /// On the first call this creates the queue and the signal before starting the worker
        /// thread, all under `Lock`, so the worker starts with both objects in place.
        /// </summary>
        private void EnqueueChangedTag(object sender, ChangedTagArgs e)
        {
            lock (Lock)
            {
                if (workerThread == null)
                {
                    changedTagQueue = new Queue<ChangedTagArgs>();
                    changesSignal = new ManualResetEvent(false);
                    workerThread = new Thread(NotifyChangedTags);
                    workerThread.Start();
                }

                // A new ChangedTagArgs built from `e` is queued rather than `e` itself.
                changedTagQueue.Enqueue(new ChangedTagArgs(e));
                // A ManualResetEvent stays set after this call until it is reset.
                changesSignal.Set();
            }
        }
        /// <summary>
        /// Searches depth-first for a direct child with the NodeId `nodeToSet`, then for one under
        /// object children. The result is true only when the matching variable was updated through
        /// `SetChildValue`.
        /// </summary>
        private bool PropagateValue(BaseObjectState parentState, NodeId nodeToSet, DataValue value)
        {
            List<BaseInstanceState> children = new List<BaseInstanceState>();
            parentState.GetChildren(SystemContext, children);
            List<BaseInstanceState> childrenToOperateOn = children.Where(p => p.NodeId == nodeToSet).ToList();
            if (childrenToOperateOn != null && childrenToOperateOn.Count > 0)
            {
                // A match that is not a variable ends the search at this level with false. Deeper
                // children are not tried.
                if (!(childrenToOperateOn[0] is BaseVariableState))
                {
                    return false;
                }

                BaseVariableState childState = childrenToOperateOn[0] as BaseVariableState;
                // A null value keeps the current value and `DateTime.MinValue` keeps the current
                // timestamp, but the status code is always overwritten.
                if (value.Value != null)
                {
                    childState.Value = value.Value;
                }
                if (value.SourceTimestamp != DateTime.MinValue)
                {
                    childState.Timestamp = value.SourceTimestamp;
                }
                childState.StatusCode = value.StatusCode;

                // The child's current value, which is either new or kept, is written back by
                // browse name.
                return parentState.SetChildValue(SystemContext, childrenToOperateOn[0].BrowseName, childState.Value, false);
            }

            if (children.Count > 0)
            {
                // Returns at the first subtree that reports success, so later siblings are not
                // visited.
                foreach (var child in children)
                {
                    if (child is BaseObjectState)
                    {
                        if (PropagateValue(child as BaseObjectState, nodeToSet, value))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        #endregion
    }
}
