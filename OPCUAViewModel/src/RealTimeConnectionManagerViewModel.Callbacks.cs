using System;
using System.Collections.Generic;
using System.Linq;
using Opc.Ua;
using UFInterfaces;
using ViewModelLib;

namespace OPCUAViewModel
{
    /// <summary>
    /// The pieces the other parts of this class call and none of them holds: the clean-up timer's
    /// work, the reaction to the session's Connected state, and the small helper objects the
    /// lookups and updates hand their per-item work to.
    /// </summary>
    public partial class RealTimeConnectionManagerViewModel : TreeViewItemViewModel, IEntityReference
    {
        /// <summary>
        /// The work of the 30-second timer: connections nobody uses any longer leave the registry.
        /// </summary>
        private static void RunCleanupLoop(object state)
        {
            CleanDeadConnections(false);
        }

        /// <summary>
        /// Disposes a connection, which releases its subscriptions and session and takes it off the
        /// registry; without force, only a connection nobody uses.
        /// </summary>
        private static void CleanSessionAndSubscriptions(RealTimeConnectionManagerViewModel item, bool bForce)
        {
            if (bForce || item.IsEmpty())
                item.Dispose();
        }

        /// <summary>
        /// Follows the session's Connected state. A session that comes up gets its identity and
        /// shutdown watch on the next idle pass. A session that is lost takes its subscriptions
        /// with it: monitoring starts over, and every item still in use is queued again with its
        /// users, so the next session (this server's or its backup's) monitors it anew.
        /// </summary>
        private void OnSessionConnectionChanged(SessionViewModel changed)
        {
            if (changed != session)
                return;
            if (changed.Connected)
            {
                IsSessionLoaded = true;
                PromoteIdleExecution(100, false);
                return;
            }

            ReleaseSessionSubscription();
            ReleaseSubscriptions();
            SubscriptionViewModel lost;
            List<MonitoredItemViewModel> lostItems;
            lock (lockObject)
            {
                foreach (KeyValuePair<NodeId, MonitoredItemViewModel> monitored in _monitoredNodeIdViewModels)
                {
                    List<IEntityReference> users = monitored.Value.EntityReferences;
                    if (CountsByNodeId.ContainsKey(monitored.Key))
                        Requeue(ReferencesByNodeId, monitored.Key, users);
                    foreach (string item in NodeIdsByText.Where(n => monitored.Key.Equals((NodeId)n.Value.nodeId) && CountsByName.ContainsKey(n.Key)).Select(n => n.Key))
                        Requeue(ReferencesByName, item, users);
                }
                // Names found on the lost session are looked up again on the next one.
                foreach (KeyValuePair<string, NodeIdViewModel> known in NodeIdsByText)
                    NodeIdsByName[known.Key] = (NodeId)known.Value.nodeId;
                NodeIdsByText.Clear();
                NodeIdViewModelsByNodeId.Clear();
                lostItems = _monitoredNodeIdViewModels.Values.ToList();
                _monitoredNodeIdViewModels.Clear();
                lost = subscription;
                subscription = null;
                IsMonitoring = IsBusy = false;
                AreOperationLimitsRead = IsRedundancyStateRead = false;
            }
            lostItems.ForEach(item => item.Dispose());
            if (lost != null)
            {
                changed.RemoveSubscription(lost);
                lost.Dispose();
            }
            PromoteIdleExecution(100, false);
        }

        private static void Requeue<TKey>(Dictionary<TKey, List<IEntityReference>> map, TKey key, List<IEntityReference> users)
        {
            if (map.TryGetValue(key, out List<IEntityReference> queued))
                queued.AddRange(users);
            else
                map.Add(key, new List<IEntityReference>(users));
        }

        /// <summary>
        /// Records one item's use for SetInUse(list): its users in the add or release map, and its
        /// use count up or down.
        /// </summary>
        private class EntityReferenceTracker
        {
            public IEntityReference EntityReference;
            public RealTimeConnectionManagerViewModel Owner;
            public bool IsAddOperation;
            public Dictionary<string, List<IEntityReference>> ReferencesByItem;

            public void TrackReference(string item)
            {
                if (!ReferencesByItem.TryGetValue(item, out List<IEntityReference> users))
                {
                    users = new List<IEntityReference>();
                    ReferencesByItem.Add(item, users);
                }
                if (EntityReference != null)
                    users.Add(EntityReference);
                if (!Owner.CountsByName.ContainsKey(item))
                    Owner.CountsByName.Add(item, 0);
                Owner.CountsByName[item] += IsAddOperation ? 1 : -1;
            }
        }

        /// <summary>Collects the node of each discovered item for GetNodeId(list).</summary>
        private class NodeIdCollector
        {
            public RealTimeConnectionManagerViewModel Owner;
            public List<NodeId> NodeIds;

            public void CollectNodeId(string item)
            {
                if (Owner.NodeIdsByText.TryGetValue(item, out NodeIdViewModel found))
                    NodeIds.Add((NodeId)found.nodeId);
            }
        }

        /// <summary>
        /// For ResetSessionState: the users an item gained in this batch, from which the ones that
        /// let it go in the same batch are taken out.
        /// </summary>
        private class EntityRemovalContext
        {
            public RealTimeConnectionManagerViewModel Owner;
            public List<IEntityReference> Entities;

            public bool IsAppNameMatch(KeyValuePair<string, AppNameSettings> entry)
            {
                return Owner.IsAppNameMatch(entry);
            }

            public void RemoveEntity(IEntityReference entity)
            {
                Entities.Remove(entity);
            }
        }

        /// <summary>
        /// For ConfigureShutdownSubscription: the server's shutdown countdown and state items, and
        /// the handler that reports an announced shutdown.
        /// </summary>
        private class ServerStateContext
        {
            public RealTimeConnectionManagerViewModel Owner;
            public Dictionary<NodeId, MonitoredItemViewModel> ItemsByNodeId;

            public bool IsAppNameMatch(KeyValuePair<string, AppNameSettings> entry)
            {
                return Owner.IsAppNameMatch(entry);
            }

            /// <summary>
            /// A countdown above zero means the server announced its shutdown; the countdown and the
            /// server's state are kept as the connection's last message.
            /// </summary>
            public void UpdateServerState(MonitoredItemViewModel item)
            {
                object seconds = item.DataValue?.Value;
                if (seconds == null || Convert.ToUInt32(seconds) == 0)
                    return;
                ItemsByNodeId.TryGetValue(VariableIds.Server_ServerStatus_State, out MonitoredItemViewModel state);
                Owner.LastMessage = string.Format("{0} {1}", seconds, state?.Value);
            }
        }
    }
}
