/*
 * Keeps the OPC UA subscription's monitored items in step with the entity references that use each
 * node, and prunes items that are no longer needed. AddNodeIdsIntoMonitoredItems resolves node
 * view models, creates monitored items for nodes not yet monitored, gives each new item the fast
 * or slow sampling interval, attaches or detaches entity references, then runs ReloadItemSettings
 * and ApplyChanges. ReloadItemSettings removes disabled items and unreferenced slow-interval items
 * from _monitoredNodeIdViewModels, disposes them and applies the change. Both methods guard the
 * shared dictionaries with lockObject, and subscribers learn of newly created items through
 * MonitoringItemListChangedHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Opc.Ua;
using Opc.Ua.Client;

using ViewModelLib;
using UFInterfaces;
using Utilities;

namespace OPCUAViewModel
{
    public partial class RealTimeConnectionManagerViewModel : TreeViewItemViewModel, IEntityReference
    {
        /// <summary>
        /// Prunes monitored items in two passes, disabled items first and then slow-interval items
        /// with no entity references, and pushes the removals to the server with a single
        /// ApplyChanges; forceReload skips the five-second throttle and lifts the cap on the first
        /// pass.
        /// </summary>
        private void ReloadItemSettings(bool forceReload = false)
        {
            SessionSettings sessionSettings = GetSession(sessionName);

            int fastSamplingInterval = sessionSettings.FastSamplingInterval;
            int slowSamplingInterval = sessionSettings.SlowSamplingInterval;
            int removeDisabledItemAfterSecs = sessionSettings.RemoveDisabledItemAfterSecs;
            int maxCleanCount = sessionSettings.MaxCleanCount;

            Dictionary<string, AppNameSettings> mapAppNameSettings = sessionSettings.MapAppNameSettings;
            // A session with no per-application settings of its own borrows its parent's map,
            // found through ParentTitle; a missing parent leaves the empty map, so the
            // session-level values stand.
            if (mapAppNameSettings.Count == 0 && !string.IsNullOrEmpty(sessionSettings.ParentTitle))
            {
                SessionSettings parentSessionSettings = GetSession(sessionSettings.ParentTitle);
                if (parentSessionSettings != null)
                {
                    mapAppNameSettings = parentSessionSettings.MapAppNameSettings;
                }
            }

            // When several entries match the session's AppName and AddressSpaceName, only the
            // first one found overrides the session-level values.
            List<AppNameSettings> appNameSettings = mapAppNameSettings
                .Where(p => p.Value.AppName == sessionSettings.AppName && p.Value.AddressSpaceName == sessionSettings.AddressSpaceName)
                .Select(p => p.Value).ToList();

            if (appNameSettings.Count>0)
            {
                fastSamplingInterval = appNameSettings[0].FastSamplingInterval;
                slowSamplingInterval = appNameSettings[0].SlowSamplingInterval;
                removeDisabledItemAfterSecs = appNameSettings[0].RemoveDisabledItemAfterSecs;
                maxCleanCount = appNameSettings[0].MaxCleanCount;
            }

            // A non-positive RemoveDisabledItemAfterSecs turns pruning off entirely, and so does
            // connecting items at startup; the value is used only as this switch.
            if (removeDisabledItemAfterSecs <= 0) return;
            if (sessionSettings.ConnectItemsAtStartup) return;

            if (fastSamplingInterval == slowSamplingInterval)
            {
                slowSamplingInterval += 1;
            }

            DateTime now = DateTime.UtcNow;
            // Throttles pruning: if the last run was at 12:00:03, a non-forced call at 12:00:06
            // returns because 12:00:08 is still ahead, while one at 12:00:09 proceeds.
            if (!forceReload && LastUpdatedTime.AddSeconds(5) > now) return;
            LastUpdatedTime = now;

            if (forceReload)
            {
                // A forced reload removes every disabled item rather than at most MaxCleanCount of
                // them.
                maxCleanCount = int.MaxValue;
            }

            List<MonitoredItemViewModel> removedMonitoredItemViewModel = new List<MonitoredItemViewModel>();
            lock (lockObject)
            {
                // Take bounds the work done in one non-forced pass; any disabled items left over
                // are picked up by later runs.
                List<MonitoredItemViewModel> lstMonItem = _monitoredNodeIdViewModels.Values.Where(p => !p.IsEnabled).Take(maxCleanCount).ToList();
                foreach (var monItem in lstMonItem)
                {
                    // The key is found by searching for the value, so each removal scans the whole
                    // dictionary.
                    NodeId removedNodeId = _monitoredNodeIdViewModels.SingleOrDefault(p => p.Value == monItem).Key;
                    _monitoredNodeIdViewModels.Remove(removedNodeId);
                    removedMonitoredItemViewModel.Add(monItem);
                }
            }

            lock (lockObject)
            {
                // This pass has no count limit: every item sampled at the slow interval that no
                // entity references any longer is dropped.
                List<MonitoredItemViewModel> lstMonItem = _monitoredNodeIdViewModels.Values.Where(p => p.SamplingInterval == slowSamplingInterval && p.EntityReferences.Count == 0).ToList();
                foreach (var monItem in lstMonItem)
                {
                    NodeId removedNodeId = _monitoredNodeIdViewModels.SingleOrDefault(p => p.Value == monItem).Key;
                    _monitoredNodeIdViewModels.Remove(removedNodeId);
                    removedMonitoredItemViewModel.Add(monItem);
                }
            }

            if (removedMonitoredItemViewModel.Count > 0)
            {
                // Disposal and ApplyChanges run after both locks are released, and only when
                // something was actually removed.
                removedMonitoredItemViewModel.ForEach(p => p.Dispose());
                subscription.ApplyChanges();
            }
        }

        /// <summary>
        /// Given each node's entity references, creates monitored items for nodes that need one and
        /// adds or removes the references on the matching items; isAdding picks between attaching
        /// and detaching.
        /// </summary>
        private void AddNodeIdsIntoMonitoredItems(Dictionary<NodeId, List<IEntityReference>> dictNodeId_EntityReferences, bool isAdding)
        {
            if (isDisposed||dictNodeId_EntityReferences.Count == 0) return;
            SessionSettings sessionSettings = GetSession(sessionName);
            int fastSampleInterval = sessionSettings.FastSamplingInterval;
            int slowSampleInterval = sessionSettings.SlowSamplingInterval;

            Dictionary<string, AppNameSettings> mapAppNameSettings = sessionSettings.MapAppNameSettings;
            if (mapAppNameSettings.Count == 0)
            {
                if (!string.IsNullOrEmpty(sessionSettings.ParentTitle))
                {
                    SessionSettings parentSessionSettings = GetSession(sessionSettings.ParentTitle);
                    if (parentSessionSettings != null)
                    {
                        mapAppNameSettings = parentSessionSettings.MapAppNameSettings;
                    }
                }
            }

            List<AppNameSettings> appNameSettings = mapAppNameSettings
                .Where(p => p.Value.AppName == sessionSettings.AppName && p.Value.AddressSpaceName == sessionSettings.AddressSpaceName)
                .Select(p => p.Value).ToList();

            if (appNameSettings.Count > 0)
            {
                fastSampleInterval = appNameSettings[0].FastSamplingInterval;
                slowSampleInterval = appNameSettings[0].SlowSamplingInterval;
            }

            // Same adjustment as in ReloadItemSettings, so new slow items get exactly the interval
            // that the pruning pass matches on.
            if (fastSampleInterval == slowSampleInterval)
            {
                slowSampleInterval += 1;
            }

            NodeIdCollection lstNodeIds = new NodeIdCollection();

            Dictionary<NodeId, List<IEntityReference>> dictNodeId_EntityReferences_Part = new Dictionary<NodeId, List<IEntityReference>>();

            Dictionary<NodeId, MonitoredItemViewModel> dictFilter = new Dictionary<NodeId, MonitoredItemViewModel>();
            List<MonitoredItem> monitoredItems = new List<MonitoredItem>();

            lock (lockObject)
            {
                // A missing session ends the call before anything is built, because
                // NodeIdViewModel is constructed from it.
                if (session == null) return;
                foreach (var key in dictNodeId_EntityReferences.Keys)
                {
                    // Every requested node gets a view model the first time it is seen, so the
                    // check that follows always finds one.
                    if (!NodeIdViewModelsByNodeId.ContainsKey(key))
                    {
                        NodeIdViewModel nodeIdVM = new NodeIdViewModel(key, session);
                        NodeIdViewModelsByNodeId.Add(key, nodeIdVM);
                    }

                    if (NodeIdViewModelsByNodeId.ContainsKey(key))
                    {
                        if (NodeIdViewModelsByNodeId[key].IsVariable || NodeIdViewModelsByNodeId[key].IsEventNotifier)
                        {
                            // The test passes when isAdding agrees with whether the node has a
                            // positive count: adding with a count of 3 passes, adding with a count
                            // of 0 fails, and removing with a count of 0 passes.
                            if (!(isAdding^(CountsByNodeId[key]>0)))
                            {
                                // Entries are keyed by the view model's own nodeId, and a node is
                                // queued in lstNodeIds only when its key is first inserted, so it
                                // is never queued twice.
                                if (dictNodeId_EntityReferences_Part.ContainsKey((NodeId)NodeIdViewModelsByNodeId[key].nodeId))
                                {
                                    dictNodeId_EntityReferences_Part[(NodeId)NodeIdViewModelsByNodeId[key].nodeId].AddRange(dictNodeId_EntityReferences[key]);
                                }
                                else
                                {
                                    dictNodeId_EntityReferences_Part.Add((NodeId)NodeIdViewModelsByNodeId[key].nodeId, dictNodeId_EntityReferences[key]);
                                    lstNodeIds.Add((NodeId)NodeIdViewModelsByNodeId[key].nodeId);
                                }
                            }
                            else
                            {
                                // Nodes failing the test still have their references carried
                                // forward for the attach or detach step, but no new monitored item
                                // is requested for them.
                                if (dictNodeId_EntityReferences_Part.ContainsKey((NodeId)NodeIdViewModelsByNodeId[key].nodeId))
                                {
                                    dictNodeId_EntityReferences_Part[(NodeId)NodeIdViewModelsByNodeId[key].nodeId].AddRange(dictNodeId_EntityReferences[key]);
                                }
                                else
                                {
                                    dictNodeId_EntityReferences_Part.Add((NodeId)NodeIdViewModelsByNodeId[key].nodeId, dictNodeId_EntityReferences[key]);
                                }
                            }
                        }
                    }
                }
            }

            if (lstNodeIds.Count > 0)
            {
                NodeIdCollection nodeIdsToMonitor = new NodeIdCollection();
                lock (lockObject)
                {
                    lstNodeIds.ForEach(p =>
                    {
                        // Only nodes without an existing monitored item go to the subscription, so
                        // an item is never created twice.
                        if (!_monitoredNodeIdViewModels.ContainsKey(p))
                        {
                            nodeIdsToMonitor.Add(p);
                        }
                    });
                }

                if (nodeIdsToMonitor.Count > 0)
                {
                    Dictionary<NodeId, MonitoredItemViewModel> dictNewMonItemsVM;

                    // The subscription call runs outside the lock, so other threads can use the
                    // dictionaries while items are created.
                    dictNewMonItemsVM = subscription.AddMonitoredItem(nodeIdsToMonitor);

                    lock (lockObject)
                    {
                        // The session can be cleared while items are being created; this check
                        // stops the new items from being registered against a session that is
                        // gone.
                        if (session == null) return;

                        foreach (var key in dictNewMonItemsVM.Keys)
                        {
                            dictFilter.Add(key, dictNewMonItemsVM[key]);
                            _monitoredNodeIdViewModels.Add(key, dictNewMonItemsVM[key]);
                            // A node already in use starts on the fast interval, and any other
                            // starts on the slow one, which makes it a pruning candidate once it
                            // has no references.
                            bool inUse = GetUseCount(key) > 0;
                            monitoredItems.Add(_monitoredNodeIdViewModels[key].monitoredItem);
                            _monitoredNodeIdViewModels[key].SamplingInterval = inUse ? fastSampleInterval : slowSampleInterval;
                        }
                    }
                }
            }

            // Copying the dictionary under the lock lets the reference updates below run without
            // holding it.
            Dictionary<NodeId, MonitoredItemViewModel> dictAll = new Dictionary<NodeId, MonitoredItemViewModel>();
            lock (lockObject)
            {
                if (session == null) return;
                foreach (var key in _monitoredNodeIdViewModels.Keys)
                {
                    dictAll.Add(key, _monitoredNodeIdViewModels[key]);
                }
            }

            foreach (var key in dictNodeId_EntityReferences_Part.Keys)
            {
                // Nodes that still have no monitored item, such as those whose creation was
                // skipped, are ignored here.
                if (dictAll.ContainsKey(key))
                {
                    if (isAdding)
                    {
                        dictAll[key].AddEntityReferences(dictNodeId_EntityReferences_Part[key]);
                    }
                    else
                    {
                        dictAll[key].RemoveEntityReferences(dictNodeId_EntityReferences_Part[key]);
                    }
                }
            }

            // Pruning is throttled, so this call often returns early; only a call made five or
            // more seconds after the last run removes anything.
            ReloadItemSettings(false);
            // ApplyChanges runs when nodes were queued for monitoring, even if the subscription
            // created none of them.
            if (lstNodeIds.Count>0||monitoredItems.Count > 0)
            {
                subscription.ApplyChanges();
            }

            if (dictFilter.Count > 0)
            {
                // Only the items created in this call are reported, not the ones that already
                // existed.
                OnMonitoredItemListChanged(new MonitoreItemListChangedEventArgs(dictFilter));
            }
        }

        private void OnMonitoredItemListChanged(MonitoreItemListChangedEventArgs e)
        {
            // Copying the delegate to a local first means an unsubscribe on another thread between
            // the null check and the call cannot cause a null invocation.
            EventHandler<MonitoreItemListChangedEventArgs> handle = MonitoringItemListChangedHandler;
            if (handle == null) return;
            handle(this, e);
        }

        private void OnNodeIdDiscoveredEvent(NodeIdDiscoveredEventArgs e)
        {
            EventHandler<NodeIdDiscoveredEventArgs> handle = NodeIdDiscoveredHandler;
            if (handle != null)
            {
                handle(this, e);
            }
        }

        private void OnBlackListChanged(BlackListChangedEventArgs e)
        {
            EventHandler<BlackListChangedEventArgs> handle = BlackListChangedHandler;
            if (handle == null) return;
            handle(this, e);
        }
    }
}
