/*
 * Keeps the name-to-node bookkeeping behind real-time monitoring and turns it into OPC UA
 * subscription changes. UpdateNodeMapRequest and SetInUse record, under lockObject, which node an
 * item instance maps to and how many subscribers use it, in shared dictionaries keyed by
 * GetItemInstanceString. DiscoverNodeIds resolves instance names to nodes through the session,
 * storing hits in NodeIdsByText and marking misses pending, then raises discovery and blacklist
 * events. UpdateMonitoredItems reads those maps and counts to add new monitored items, pick each
 * one's sampling interval, attach or detach subscriber references and apply the subscription. The
 * session and subscription calls and the events run outside the lock, while the shared maps are
 * read and written inside it.
 */
#region Using Directives

using Opc.Ua;
using Opc.Ua.Client;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using OPCUAUtilities;
using UFInterfaces;

#endregion

namespace OPCUAViewModel
{
    public partial class RealTimeConnectionManagerViewModel : ViewModelLib.TreeViewItemViewModel, IEntityReference
    {
        #region Public Methods

        /// <summary>
        /// Records which node an item instance resolves to. The key comes from
        /// GetItemInstanceString(item, startingAddress), so the same item under another starting
        /// address is a separate entry.
        /// </summary>
        public void UpdateNodeMapRequest(string startingAddress, string item, NodeId node)
        {
            string instanceStr = GetItemInstanceString(item, startingAddress);

            lock (lockObject)
            {
                // Only a new key or a changed node touches the map; sending the same pair again
                // changes nothing and skips the monitoring call below.
                if (!NodeIdsByName.ContainsKey(instanceStr) || NodeIdsByName[instanceStr] != node)
                {
                    // Dictionary.Add throws on an existing key, so the old mapping is removed
                    // first.
                    if (NodeIdsByName.ContainsKey(instanceStr))
                    {
                        NodeIdsByName.Remove(instanceStr);
                    }

                    NodeIdsByName.Add(instanceStr, node);

                    // Here PromoteIdleExecution(100, false) is called while still inside the lock,
                    // unlike in SetInUse.
                    if (IsMonitoring)
                    {
                        PromoteIdleExecution(100, false);
                    }
                }
            }
        }

        /// <summary>
        /// The key is built from item and instance in that order, the same order
        /// UpdateNodeMapRequest and DiscoverNodeIds use.
        /// </summary>
        public void SetInUse(string item, string instance, bool bInUse, IEntityReference subscriber = null)
        {
            // Adding a use records the subscriber under ReferencesByName, and releasing one
            // records it under ReleasedReferencesByName. The shared count goes up or down to
            // match.
            Dictionary<string, List<IEntityReference>> map = bInUse ? ReferencesByName : ReleasedReferencesByName;
            string instanceKey;
            List<IEntityReference> itemUse;

            // The timestamp is set before the lock on every call, whether adding or releasing.
            LastRegisteredTime = DateTime.Now;

            lock (lockObject)
            {
                instanceKey = GetItemInstanceString(item, instance);

                if (!map.TryGetValue(instanceKey, out itemUse))
                {
                    itemUse = new List<IEntityReference>();
                    map.Add(instanceKey, itemUse);
                }

                // A null subscriber still moves the count, so the count can differ from the number
                // of stored subscribers.
                if (subscriber != null)
                {
                    itemUse.Add(subscriber);
                }

                // Counts start at zero per key; a release with no prior use drives the count to
                // -1, and nothing here clamps it.
                if (!CountsByName.ContainsKey(instanceKey))
                {
                    CountsByName.Add(instanceKey, 0);
                }

                if (bInUse)
                {
                    CountsByName[instanceKey] = CountsByName[instanceKey] + 1;
                }
                else
                {
                    CountsByName[instanceKey] = CountsByName[instanceKey] - 1;
                }
            }

            // The monitoring check runs after the lock is released.
            if (IsMonitoring)
            {
                PromoteIdleExecution(100, false);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Resolves instance names into nodes in batches grouped by starting node. Names that do
        /// not match the pattern are skipped without any event.
        /// </summary>
        private void DiscoverNodeIds(List<string> instanceNames)
        {
            if (instanceNames == null || instanceNames.Count == 0 || isDisposed)
            {
                return;
            }

            Dictionary<string, string> mapInstanceKeys = new Dictionary<string, string>();
            Dictionary<NodeId, List<string>> mapNodesInstances = new Dictionary<NodeId, List<string>>();

            instanceNames.ForEach(instanceName => 
            {
                // The greedy (.*) lets the match run to the last ';ns=' plus digits, and
                // match.Value keeps that ';ns=N' part in the item string. For
                // 'A;ns=2;s=T>ns=3;s=N' the item is 'A;ns=2', the remainder ';s=T>ns=3;s=N' splits
                // on '>' and its second piece 'ns=3;s=N' becomes the NodeId.
                Regex regex = new Regex(@"^(.*);ns=\d+");
                Match match = regex.Match(instanceName);

                if (match.Success)
                {
                    string itemStr = match.Value;
                    string[] nodeStr = instanceName.Remove(0, itemStr.Length).Split('>');

                    NodeId nodeId = new NodeId(nodeStr[1]);

                    // The composed key maps back to the full instance name so lookup results,
                    // keyed by item string, can be traced to it; a repeated item and node pair
                    // keeps the last name.
                    mapInstanceKeys[GetItemInstanceString(itemStr, nodeId.ToString())] = instanceName;

                    // Grouping item strings by node lets a single GetNodeIds call per node cover
                    // all of its items.
                    if (mapNodesInstances.TryGetValue(nodeId, out List<string> items))
                    {
                        items.Add(itemStr);
                    }
                    else
                    {
                        mapNodesInstances.Add(nodeId, new List<string> { itemStr });
                    }
                }
            });

            List<string> blackListed = new List<string>();
            Dictionary<string, NodeId> discovered = new Dictionary<string, NodeId>();
            Dictionary<string, NodeIdViewModel> instVM = new Dictionary<string, NodeIdViewModel>();
            foreach (NodeId nodeId in mapNodesInstances.Keys)
            {
                string[] names = mapNodesInstances[nodeId].ToArray();
                // The session lookup runs before the lock is taken, so other callers are not held
                // while it runs.
                Dictionary<string, ExpandedNodeId> nodes = session.GetNodeIds(nodeId, NamespacesUris, names);
                lock (lockObject)
                {
                    foreach (string name in names)
                    {
                        string instanceName = mapInstanceKeys[GetItemInstanceString(name, nodeId.ToString())];

                        // Resolved items are stored once; an instance already in NodeIdsByText is
                        // neither replaced nor reported again.
                        if (nodes.ContainsKey(name))
                        {
                            if (!NodeIdsByText.ContainsKey(instanceName))
                            {
                                NodeIdViewModel nodeIdViewModel = new NodeIdViewModel(nodes[name], session);

                                NodeIdsByText.Add(instanceName, nodeIdViewModel);
                                discovered.Add(instanceName, (NodeId)nodeIdViewModel.nodeId);
                                instVM.Add(instanceName, nodeIdViewModel);

                                if (PendingNodeIds.Contains(instanceName))
                                {
                                    PendingNodeIds.Remove(instanceName);
                                }
                            }
                        }
                        else
                        {
                            // Unresolved instances are blacklisted only when they first become
                            // pending, so repeated discovery does not report them again.
                            if (!PendingNodeIds.Contains(instanceName))
                            {
                                PendingNodeIds.Add(instanceName);
                                blackListed.Add(instanceName);
                            }
                        }
                    }
                }
            }

            // Both events are raised after the loop and outside the lock, each carrying the whole
            // batch.
            if (discovered.Count > 0)
            {
                OnNodeIdDiscoveredEvent(new NodeIdDiscoveredEventArgs(discovered, instVM, false));
            }

            if (blackListed.Count > 0)
            {
                OnBlackListChanged(new BlackListChangedEventArgs(blackListed, false));
            }
        }

        /// <summary>
        /// Prefers CountsByNodeId, then the CountsByName entry of the first NodeIdsByText instance
        /// mapped to this node, and returns 1 when neither exists, so a node with no count gets the
        /// fast interval. The caller holds lockObject already; C# lock is re-entrant, so the nested
        /// lock does not block.
        /// </summary>
        private Int32 GetUseCount(NodeId node)
        {
            lock (lockObject)
            {
                if (CountsByNodeId.ContainsKey(node))
                {
                    return CountsByNodeId[node];
                }

                var monInstances = NodeIdsByText.Where((KeyValuePair<string, NodeIdViewModel> entry) => ((NodeId)entry.Value.nodeId).Equals(node)).Select(entry => entry.Key).ToList();

                if (monInstances.Count > 0 && CountsByName.ContainsKey(monInstances[0]))
                {
                    return CountsByName[monInstances[0]];
                }
            }

            return 1;
        }

        /// <summary>
        /// Turns a batch of subscriber references, keyed by instance name, into subscription
        /// changes, attaching them when isAdding is true and detaching them otherwise. SetInUse
        /// must already have updated CountsByName, since the count decides whether a node is
        /// queued.
        /// </summary>
        void UpdateMonitoredItems(Dictionary<string, List<IEntityReference>> entityReferences, bool isAdding)
        {
            if (isDisposed || entityReferences.Count == 0)
            {
                return;
            }

            SessionSettings sessionSettings = GetSession(this.sessionName);

            int iFastSamplingInterval = sessionSettings.FastSamplingInterval;
            int iSlowSamplingInterval = sessionSettings.SlowSamplingInterval;

            Dictionary<string, AppNameSettings> oAppNameSettings = sessionSettings.MapAppNameSettings;

            // When this session has no app settings of its own but names a parent, the parent's
            // map is used instead.
            if (oAppNameSettings.Count == 0 && !string.IsNullOrEmpty(sessionSettings.ParentTitle))
            {
                SessionSettings parentSettings = GetSession(sessionSettings.ParentTitle);
                if (parentSettings != null)
                {
                    oAppNameSettings = parentSettings.MapAppNameSettings;
                }
            }

            // Only the entry keyed by this session name overrides the session's intervals;
            // dictionary keys are unique, so there is at most one.
            var oAppSettings = oAppNameSettings.Where(entry => (entry.Key == this.sessionName));
            var appNameValues = oAppSettings.Select(entry => entry.Value);

            List<AppNameSettings> appNameSettings = appNameValues.ToList();

            if (appNameSettings.Count > 0)
            {
                iFastSamplingInterval = appNameSettings[0].FastSamplingInterval;
                iSlowSamplingInterval = appNameSettings[0].SlowSamplingInterval;
            }

            // The two intervals are kept distinct: fast 1000 and slow 1000 become 1000 and 1001.
            if (iFastSamplingInterval == iSlowSamplingInterval)
            {
                iSlowSamplingInterval++;
            }

            var monItemNodeIds = new NodeIdCollection();
            var monitoredUsage = new Dictionary<NodeId, List<IEntityReference>>();
            var newMonItemsVisual = new Dictionary<NodeId, MonitoredItemViewModel>();

            List<MonitoredItem> addedMonItems = new List<MonitoredItem>();

            lock (lockObject)
            {
                if (session == null)
                {
                    return;
                }

                foreach (string instanceName in entityReferences.Keys)
                {
                    if (!NodeIdsByText.ContainsKey(instanceName))
                    {
                        // An instance not yet resolved is treated as a node id string itself, via
                        // the ExpandedNodeId conversion, and cached.
                        NodeIdViewModel mappedNode = new NodeIdViewModel((ExpandedNodeId)instanceName, session);
                        NodeIdsByText.Add(instanceName, mappedNode);
                    }

                    if (NodeIdsByText.ContainsKey(instanceName))
                    {
                        // Only variables and event notifiers are monitored; other nodes are passed
                        // over.
                        if (NodeIdsByText[instanceName].IsVariable || NodeIdsByText[instanceName].IsEventNotifier)
                        {
                            // A node is queued when adding with a positive count, or when
                            // releasing with a count at or below zero; otherwise its references
                            // are gathered but the node is not queued. Instances sharing a NodeId
                            // share one reference list and one queue entry.
                            if ((isAdding && CountsByName[instanceName] > 0) || (!isAdding && CountsByName[instanceName] <= 0))
                            {
                                if (monitoredUsage.ContainsKey((NodeId)NodeIdsByText[instanceName].nodeId))
                                {
                                    monitoredUsage[(NodeId)NodeIdsByText[instanceName].nodeId].AddRange(entityReferences[instanceName]);
                                }
                                else
                                {
                                    monitoredUsage.Add((NodeId)NodeIdsByText[instanceName].nodeId, entityReferences[instanceName]);
                                    monItemNodeIds.Add((NodeId)NodeIdsByText[instanceName].nodeId);
                                }
                            }
                            else
                            {
                                if (monitoredUsage.ContainsKey((NodeId)NodeIdsByText[instanceName].nodeId))
                                {
                                    monitoredUsage[(NodeId)NodeIdsByText[instanceName].nodeId].AddRange(entityReferences[instanceName]);
                                }
                                else
                                {
                                    monitoredUsage.Add((NodeId)NodeIdsByText[instanceName].nodeId, entityReferences[instanceName]);
                                }

                            }
                        }
                    }
                }
            }

            if (monItemNodeIds.Count > 0)
            {
                // Check to see if there are any new monitor items in the group
                var newMonitoredItemNodeIds = new NodeIdCollection();
                lock (lockObject)
                {
                    monItemNodeIds.ForEach(monItemNodeId =>
                    {
                        // Nodes already in _monitoredNodeIdViewModels keep their existing item and
                        // interval; only unseen nodes are created.
                        bool alreadyMonitored = _monitoredNodeIdViewModels.ContainsKey(monItemNodeId);

                        if (!alreadyMonitored)
                        {
                            newMonitoredItemNodeIds.Add(monItemNodeId);
                        }
                    });
                }


                if (newMonitoredItemNodeIds.Count > 0)
                {
                    // Add the new nodes prior to setting the sampling interval
                    Dictionary<NodeId, MonitoredItemViewModel> newMonItems = subscription.AddMonitoredItem(newMonitoredItemNodeIds);

                    // The session is checked again after the subscription call, before any shared
                    // map is touched.
                    lock (lockObject)
                    {
                        if (session == null)
                        {
                            return;
                        }

                        foreach (NodeId nodeObj in newMonItems.Keys)
                        {
                            newMonItemsVisual.Add(nodeObj, newMonItems[nodeObj]);
                            // Nodes already monitored were left out above, so each NodeId is
                            // added once.
                            _monitoredNodeIdViewModels.Add(nodeObj, newMonItems[nodeObj]);

                            // A positive use count, or no count recorded, selects the fast
                            // interval; zero or negative selects the slow one.
                            Int32 useCount = GetUseCount(nodeObj);

                            addedMonItems.Add(_monitoredNodeIdViewModels[nodeObj].monitoredItem);
                            _monitoredNodeIdViewModels[nodeObj].SamplingInterval = useCount > 0 ? iFastSamplingInterval : iSlowSamplingInterval;
                        }
                    }
                }
            }

            // The monitored map is copied under the lock so the reference updates below run
            // without holding it.
            Dictionary<NodeId, MonitoredItemViewModel> map = new Dictionary<NodeId, MonitoredItemViewModel>();
            lock (lockObject)
            {
                if (session == null)
                {
                    return;
                }

                foreach (NodeId nodeId in _monitoredNodeIdViewModels.Keys)
                {
                    map.Add(nodeId, _monitoredNodeIdViewModels[nodeId]);
                }
            }

            foreach (NodeId nodeId in monitoredUsage.Keys)
            {
                // References for nodes without a monitored item are not applied.
                if (map.ContainsKey(nodeId))
                {
                    if (isAdding)
                    {
                        map[nodeId].AddEntityReferences(monitoredUsage[nodeId]);
                    }
                    else
                    {
                        map[nodeId].RemoveEntityReferences(monitoredUsage[nodeId]);
                    }
                }
            }

            // ReloadItemSettings(false) runs before ApplyChanges on every call that gets this far.
            ReloadItemSettings(false);

            // ApplyChanges runs whenever any node was queued, even if every queued node was
            // already monitored.
            if (monItemNodeIds.Count > 0 || addedMonItems.Count > 0)
            {
                subscription.ApplyChanges();
            }

            // The list-changed event carries only the items created in this call.
            if (newMonItemsVisual.Count > 0)
            {
                OnMonitoredItemListChanged(new MonitoreItemListChangedEventArgs(newMonItemsVisual));
            }
        }
#endregion
    }
}
