using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Opc.Ua;
using Opc.Ua.Server;
using UFUAModel;
using Utilities.Logger;

namespace JalvoVo
{
    /// <summary>
    /// Represents a NodeManager for the ClientRequest.
    /// </summary>
    /// <remarks>
    /// A NodeManager
    /// - Manages a set of Nodes of which it has exlusive control. Nodes are created through AddNode and AddAttribute. The NodeManager Framework tries to find a suitable node manager for every request that refers to these unique Nodes.
    /// - Is able to map global NodeIds to local Nodeids.
    /// </remarks>
    public partial class UANodeManager : CustomNodeManager2
    {
        /// <summary>
        /// Creates an instance of a View State and adds it as a root view node
        /// </summary>
        /// <param name="node"></param>
        private ViewState CreateViewNode(UFUAView node)
        {
            #region Build ViewNodeState
            NodeId viewNodeId = this.FromGuidToNodeId(node.NodeId);
            ViewState viewNodeState = null;
            // The duplicate check runs before anything is created, so a repeated view id leaves
            // the existing view untouched and the caller gets null.
            if (this.mapNodeIdToNodeState.ContainsKey(viewNodeId))
            {
                Logger.WriteToEventLog(Properties.Resources.LoggerSource, string.Format(Properties.Resources.DuplicatedViewNodeId, viewNodeId, node.Name), EventLogEntryType.Warning, LoggerDestination.Event);
                return null;
            }
            viewNodeState = new ViewState();
            #endregion
            #region Update NodeState properties 
            viewNodeState.NodeId = viewNodeId;
            viewNodeState.BrowseName = new QualifiedName(node.Name, this.NamespaceIndex);

            viewNodeState.DisplayName = viewNodeState.BrowseName.Name;
            viewNodeState.SymbolicName = viewNodeState.BrowseName.Name;
            viewNodeState.AddReference(ReferenceTypeIds.Organizes, true, ObjectIds.ViewsFolder);

            this.AddPredefinedNode(this.SystemContext, viewNodeState);

            // The componentsByNode entry is what lets AddTagToViews and AddChildNodesToView accept
            // this view; tags that name a view that was never created are skipped.
            this.mapNodeIdToNodeState.Add(viewNodeState.NodeId, viewNodeState);
            this.componentsByNode.Add(viewNodeState.NodeId, new List<NodeId>());
            #endregion
            return viewNodeState;
        }
        /// <summary>
        /// Adds the node of the tag to every view the tag belongs to
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="state"></param>
        private void AddTagToViews(UFUATag tag, BaseInstanceState state)
        {
            foreach (UFUAView item in tag.UFUAViews)
            {
                var viewId = this.FromGuidToNodeId(item.NodeId);
                if (!this.componentsByNode.ContainsKey(viewId))
                {
                    continue;
                }
                this.componentsByNode[viewId].Add(state.NodeId);
                this.AddChildNodesToView(viewId, state);
            }
        }

        /// <summary>
        /// Adds the child nodes of the given state to the specified view
        /// </summary>
        /// <param name="viewId"></param>
        /// <param name="state"></param>
        private void AddChildNodesToView(NodeId viewId, BaseInstanceState state)
        {
            var collector = new ChildNodeCollector();
            collector.manager = this;
            collector.parentNodeId = viewId;
            // Views without a componentsByNode entry are ignored, so the collector never gets an
            // unknown parent.
            if (!this.componentsByNode.ContainsKey(collector.parentNodeId))
            {
                return;
            }

            //Get to leaf nodes
            var children = new List<BaseInstanceState>();
            state.GetChildren(this.SystemContext, children);
            children.ForEach(collector.AddChildNode);
        }

        /// <summary>
        /// Remove the node child list from the specified view
        /// </summary>
        /// <param name="nodesToRemove"></param>
        private void RemoveNodes(List<NodeId> nodesToRemove)
        {
            // A null or empty list does nothing.
            if (nodesToRemove == null || nodesToRemove.Count == 0)
            {
                return;
            }
            nodesToRemove.ForEach(this.UnregisterNode);
        }

        /// <summary>
        /// Queues the node state with the given identifier
        /// </summary>
        /// <param name="id"></param>
        private void QueueNodeChangeById(NodeId id)
        {
            // The id must already be in mapNodeIdToNodeState; unlike RegisterNodeById there is no
            // check, so an unknown id throws KeyNotFoundException.
            var state = this.mapNodeIdToNodeState[id];
            this.QueueNodeChange(state);

        }

        /// <summary>
        /// Queues the node state for deferred processing and creates the timer if it does not exist yet.
        /// </summary>
        /// <param name="state"></param>
        private void QueueNodeChange(NodeState state)
        {
            // The lock is taken on the pending list itself, so any other code that touches
            // pendingNodeStates must lock the same list object.
            lock (this.pendingNodeStates)
            {
                // A state already waiting is not added again, so repeated changes before the timer
                // fires are processed once.
                if (!this.pendingNodeStates.Contains(state))
                {
                    this.pendingNodeStates.Add(state);
                }
                // Only one timer exists at a time; later calls just add to the pending list until
                // the timer is cleared.
                if (this.nodeChangeTimer == null)
                {
                    // A due time of -1 ms creates the timer disabled, so ClearPendingChanges does
                    // not run while isNodeChangeTimerEnabled is false.
                    TimeSpan dueTime = this.isNodeChangeTimerEnabled ? TimeSpan.FromMilliseconds(500d) : TimeSpan.FromMilliseconds(-1d);
                    // A period of -1 ms makes the timer fire at most once per start.
                    this.nodeChangeTimer = new Timer(this.ClearPendingChanges, this, dueTime, TimeSpan.FromMilliseconds(-1d));
                }
            }
        }

        /// <summary>
        /// Registers the node with the given identifier under its nearest registered ancestor
        /// </summary>
        /// <param name="id"></param>
        private void RegisterNodeById(NodeId id)
        {
            if (!this.mapNodeIdToNodeState.ContainsKey(id))
            {
                return;
            }
            var state = this.mapNodeIdToNodeState[id];
            this.RegisterNodeWithAncestors(state);
        }

        /// <summary>
        /// Adds the node to the child list of the nearest node, itself included, that has dynamic settings
        /// </summary>
        /// <param name="state"></param>
        private void RegisterNodeWithAncestors(NodeState state)
        {
            // A node that already owns a child list is not registered under an ancestor.
            if (this.parentChildIds.ContainsKey(state.NodeId))
            {
                return;
            }
            //Check for parent state
            BaseInstanceState baseInstanceState = state as BaseInstanceState;
            // The walk starts with the node itself and stops at the first node with dynamic
            // settings. If no such node is found, or the state is not a BaseInstanceState, nothing
            // is recorded.
            while (baseInstanceState != null)
            {
                if (this.dynamicSettingsByNodeId.ContainsKey(baseInstanceState.NodeId))
                {
                    if (!this.parentChildIds.ContainsKey(baseInstanceState.NodeId))
                    {
                        this.parentChildIds.Add(baseInstanceState.NodeId, new List<NodeId>());
                    }
                    this.parentChildIds[baseInstanceState.NodeId].Add(state.NodeId);
                    return;
                }
                baseInstanceState = baseInstanceState.Parent as BaseInstanceState;
            }
        }

        /// <summary>
        /// Transform the specified [ufuaTag, folderPath relativeNameId] to a node identifier
        /// </summary>
        private NodeId BuildTagNodeId(UFUATag tag, NodeId parentId, bool asRootParent = false)
        {
            // Root-parent ids use the tag name; all other ids use the tag's NodeId.
            if (asRootParent)
            {
                if (string.IsNullOrEmpty(tag.FolderPath))
                {
                    return new NodeId(string.Format(@"{0}/{1}", parentId.Identifier, tag.Name), this.NamespaceIndex);
                }
                return new NodeId(string.Format(@"{0}/{1}/{2}", parentId.Identifier, tag.FolderPath, tag.Name), this.NamespaceIndex);
            }
            if (string.IsNullOrEmpty(tag.FolderPath))
            {
                return new NodeId(string.Format(@"{0}/{1}", parentId.Identifier, tag.NodeId), this.NamespaceIndex);
            }
            // Backslashes in the folder path become '/', so a parent "Tags", folder "A\B" and
            // NodeId X give the string id "Tags/A/B/X".
            return new NodeId(string.Format(@"{0}/{1}/{2}", parentId.Identifier, tag.FolderPath.Replace('\\', '/'), tag.NodeId), this.NamespaceIndex);
        }

        /// <summary>
        /// Assigns an order to the members and folders of the given prototype, recursively.
        /// </summary>

        private void AssignMemberOrder(UFUATagPrototype prototype, Dictionary<string, int> hierarchy)
        {
            prototype.EnsureUniqueMembersOrderId();
            int order = 0;
            // Numbering continues after the highest value already in the dictionary; with an empty
            // dictionary, tags A and B get 0 and 1, and folder F gets 2.
            if (hierarchy.Values.Count > 0)
            {
                order = hierarchy.Values.Max() + 1;
            }
            // Tags are numbered before folders, each group in OrderId order. A name already
            // present keeps its first number.
            foreach (UFUATag tag in prototype.Members.OrderBy(x => x.OrderId))
            {
                string nodeName = tag.GetRelativeName(false);
                if (!hierarchy.ContainsKey(nodeName))
                {
                    hierarchy.Add(nodeName, order++);
                }
            }
            foreach (UFUAFolder folder in prototype.Folders.OrderBy(x => x.OrderId))
            {
                string folderName = folder.GetRelativeName(false);
                if (!hierarchy.ContainsKey(folderName))
                {
                    hierarchy.Add(folderName, order++);
                    // The folder's contents are numbered right after the folder, starting from the
                    // new maximum. A folder whose name is already present is not descended into.
                    this.AssignFolderOrder(folder, hierarchy);
                }
            }
        }

        /// <summary>
        /// Assigns an order to the tags and subfolders of the given folder, recursively.
        /// </summary>

        private void AssignFolderOrder(UFUAFolder folder, Dictionary<string, int> hierarchy)
        {
            int order = 0;
            if (hierarchy.Values.Count > 0)
            {
                order = hierarchy.Values.Max() + 1;
            }
            foreach (UFUATag tag in folder.UFUATags.OrderBy(x => x.OrderId))
            {
                string nodeName = tag.GetRelativeName(false);
                if (!hierarchy.ContainsKey(nodeName))
                {
                    hierarchy.Add(nodeName, order++);
                }
            }
            foreach (UFUAFolder subFolder in folder.UFUAFolders.OrderBy(x => x.OrderId))
            {
                string folderName = subFolder.GetRelativeName(false);
                if (!hierarchy.ContainsKey(folderName))
                {
                    hierarchy.Add(folderName, order++);
                    this.AssignFolderOrder(subFolder, hierarchy);
                }
            }
        }

        /// <summary>
        /// Registers the node under its hierarchical name
        /// </summary>
        private void RegisterNodeName(BaseInstanceState state)
        {
            NodeId rootTagsNodeId = this.FromGuidToNodeId(UFUAServerInfo.Guids.RootTagsGuid);
            string relativeName = state.DisplayName.ToString();
            NodeState parent = state.Parent;

            //Gets folder name from this folder recursively, till UA Objects folder
            while (parent != null
                && parent.NodeId != ObjectIds.ObjectsFolder && parent.NodeId != rootTagsNodeId)
            {
                //Update the up folder name
                relativeName = parent.DisplayName + "," + relativeName;
                // A parent that is not a BaseInstanceState ends the walk here.
                parent = (parent as BaseInstanceState)?.Parent;
            }

            // The first state registered under a name keeps it; later ones with the same name are
            // not indexed.
            if (!this.mapNameToNodeState.ContainsKey(relativeName))
            {
                this.mapNameToNodeState.Add(relativeName, state);
            }
        }
    }
}
