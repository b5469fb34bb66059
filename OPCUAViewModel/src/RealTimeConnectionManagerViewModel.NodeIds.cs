/*
 * Handles tear-down of a connection manager and keeps its node-id bookkeeping: which nodes and
 * items are in use, which item strings map to which node ids, and which items could not be found.
 * OnDispose empties the cached collections under lockObject, then removes this instance from the
 * name-keyed connection tables under the ActiveConnectionsByName lock. The SetInUse overloads and
 * the lookups take lockObject too. ResolveNodeId checks the NodeIdsByText cache, otherwise asks
 * the session, then raises either a blacklist-changed or a node-discovered event.
 * AddDiscoveredNodeIds caches node ids found elsewhere and sends any that do not exist to
 * DiscoverNodeId, which blacklists them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OPCUAUtilities;
using OPCUAViewModel;
using Utilities;
using ViewModelLib;

namespace OPCUAViewModel
{
    /// <summary>
    /// This class is the central class that connects to the OPC-UA server
    /// and stores all the information pertaining to the current active connection.
    /// </summary>
    public partial class RealTimeConnectionManagerViewModel : TreeViewItemViewModel, UFInterfaces.IEntityReference
    {
        #region Protected methods

        /// <summary>
        /// Called when [dispose].
        /// </summary>
        protected override void OnDispose()
        {
            // The flag is set first so that ResolveNodeId and AddDiscoveredNodeIds, which check
            // it, return early while the rest of tear-down runs.
            isDisposed = true;

            base.OnDispose();

            // Subscriptions are released outside lockObject, before the cached collections are
            // emptied.
            ReleaseSessionSubscription();
            ReleaseSubscriptions();

            // Collections are emptied under the same lock that SetInUse, ResolveNodeId and
            // GetNodeId take, so none of them sees a partly cleared collection.
            lock (this.lockObject)
            {
                // dispose monitored items
                foreach (var monitoredItemViewModel in _monitoredNodeIdViewModels.Values)
                {
                    monitoredItemViewModel.Dispose();
                }

                // Clearing after disposing leaves no disposed view model reachable through the
                // dictionary.
                _monitoredNodeIdViewModels.Clear();

                // dispose of all node ids
                foreach (var node in NodeIdsByText.Values)
                {
                    node.Dispose();
                }

                NodeIdsByText.Clear();

                // dispose of node id view model objects
                foreach (var node in NodeIdViewModelsByNodeId.Values)
                {
                    node.Dispose();
                }

                NodeIdViewModelsByNodeId.Clear();

                // dispose session and subscription
                if (session != null)
                {
                    // The subscription is detached from the session before either is disposed, and
                    // both fields are nulled so later null checks see no live session.
                    if (subscription != null)
                    {
                        session.RemoveSubscription(subscription);
                        subscription.Dispose();
                        subscription = null;
                    }

                    session.Dispose();
                    session = null;
                }
            }

            // This lock also guards the active-manager list and the alias, identity and locale
            // tables that are cleaned up here.
            lock (ActiveConnectionsByName)
            {
                if (listActiveRealTimeConnectionManagers.Contains(this))
                {
                    listActiveRealTimeConnectionManagers.Remove(this);
                }

                // get the key
                string connectionKey = FormatSessionName(sessionName, InitialHostName, InitialAppName);

                // now remove this key
                if (ActiveConnectionsByName.ContainsKey(connectionKey))
                {
                    ActiveConnectionsByName.Remove(connectionKey);
                }

                // These three tables are keyed by sessionName alone, not by the composite
                // connection key.
                if (AliasesByName.ContainsKey(sessionName))
                {
                    AliasesByName.Remove(sessionName);
                }

                if (userIdentities.ContainsKey(sessionName))
                {
                    userIdentities.Remove(sessionName);
                }

                if (PreferredLocalesByName.ContainsKey(sessionName))
                {
                    PreferredLocalesByName.Remove(sessionName);
                }

                // With this instance removed, the server-connection error is set only when no
                // active connections remain.
                SetServerConnectionError(!HasActiveConnections());
            }

            // The session observer is disposed last, outside both locks.
            if (SessionObserver != null)
            {
                SessionObserver.Dispose();
                SessionObserver = null;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Sets a node id as in use.
        /// </summary>
        /// <param name="nodeId">The node id</param>
        /// <param name="bInUse">if set to <c>true</c> [b in use].</param>
        /// <param name="subscriber">The subscriber.</param>
        public void SetInUse(Opc.Ua.NodeId nodeId, bool bInUse, UFInterfaces.IEntityReference subscriber = null)
        {
            Dictionary<Opc.Ua.NodeId, List<UFInterfaces.IEntityReference>> referencesByNodeId = null ;

            // When adding, ReferencesByNodeId gets a list for the node if it has none. When
            // removing, ReleasedReferencesByNodeId does. The subscriber is recorded in it.
            referencesByNodeId = bInUse ? ReferencesByNodeId : ReleasedReferencesByNodeId;

            // The timestamp is updated before the lock is taken, for adds and removals alike.
            LastRegisteredTime = DateTime.Now;

            lock (this.lockObject)
            {
                List<UFInterfaces.IEntityReference> references;

                // A list is created for the node even when no subscriber is given, so an empty
                // list still marks the node as touched.
                if (!referencesByNodeId.TryGetValue(nodeId, out references))
                {
                    references = new List<UFInterfaces.IEntityReference>();
                    referencesByNodeId.Add(nodeId, references);
                }

                if (subscriber != null)
                {
                    references.Add(subscriber);
                }

                // The count rises by one per add and falls by one per removal, with no lower bound
                // checked here: one add then two removals gives 1, 0, then -1.
                if (!CountsByNodeId.ContainsKey(nodeId))
                {
                    CountsByNodeId.Add(nodeId, 0);
                }

                if (bInUse)
                {
                    CountsByNodeId[nodeId] = CountsByNodeId[nodeId] + 1;
                }
                else
                {
                    CountsByNodeId[nodeId] = CountsByNodeId[nodeId] - 1; 
                }
            }

            // Idle execution is promoted only while monitoring; otherwise the change is just
            // recorded.
            if (IsMonitoring)
            {
                this.PromoteIdleExecution(100, false);
            }
        }

        /// <summary>
        /// Sets a list of items as in use.
        /// </summary>
        /// <param name="listItems">The variable names</param>
        /// <param name="bInUse">if set to <c>true</c> [b in use].</param>
        /// <param name="subscriber">The subscriber.</param>
        public void SetInUse(List<string> listItems, bool bInUse, UFInterfaces.IEntityReference subscriber=null)
        {
            // The tracker carries the subscriber, this owner and the direction; its TrackReference
            // runs once per item.
            var tracker = new EntityReferenceTracker();
            tracker.EntityReference = subscriber;
            tracker.Owner = this;
            tracker.IsAddOperation = bInUse;

            // An empty list returns before LastRegisteredTime is updated, unlike the node-id
            // overload.
            if (listItems.Count == 0)
                return;
            LastRegisteredTime = DateTime.Now;

            // Adds are tracked in ReferencesByName and removals in ReleasedReferencesByName.
            tracker.ReferencesByItem = tracker.IsAddOperation ? ReferencesByName : ReleasedReferencesByName;

            lock (lockObject)
            {
                // All items are tracked under a single acquisition of lockObject.
                listItems.ForEach(tracker.TrackReference);
            }

            if (IsMonitoring)
            {
                this.PromoteIdleExecution(100, false);
            }

        }

        /// <summary>
        /// With a non-empty instance the result is built from the instance, the separator and the
        /// item through the format constant; with a null or empty instance the item comes back
        /// unchanged.
        /// </summary>
        public static string GetItemInstanceString(string item, string instance)
        {
            if (!string.IsNullOrEmpty(instance))
                return string.Format(OPCUAServerData.DemoProperties.DEMO_INSTANCE_TAG_FORMAT, instance, SessionNameSeparator, item);

            return item;
        }

        private static bool ContainsSeparator(string text)
        {
            return text.IndexOf(SessionNameSeparator)>=0;
        }
        /// <summary>
        /// Returns the second separated part, trimmed: for text made of A, separator, B, separator,
        /// C it gives B. Text without a separator comes back as is.
        /// </summary>
        private static string GetItemPart(string text)
        {
            if (!ContainsSeparator(text))
                return text;

            string[] split = text.Split(new char[] { SessionNameSeparator });

            if(split.Length>=2)
            {
                return split[1].Trim();
            }

            return text;
        }

        /// <summary>
        ///Discovers the nodeid for on a given item string
        /// </summary>
        /// <param name="text">Item string</param>
        private Opc.Ua.NodeId ResolveNodeId(string text)
        {
            // After disposal nothing is resolved and callers get null.
            if (isDisposed)
                return null;

            // Text without a separator resolves to the Objects folder rather than to a named item.
            if (!ContainsSeparator(text))
                return Opc.Ua.Objects.ObjectsFolder;

            string[] split = text.Split(new char[] { SessionNameSeparator });

            if (split.Length == 0)
                return Opc.Ua.Objects.ObjectsFolder;

            // The item is the part before the first separator, trimmed, which differs from
            // GetItemPart's choice of the second part.
            string item = split[0].Trim();

            if (string.IsNullOrEmpty(item))
                return Opc.Ua.Objects.ObjectsFolder;

            Dictionary<string, Opc.Ua.NodeId> itemsDictFinal = new Dictionary<string, Opc.Ua.NodeId>();
            var nodeIdDictionary = new Dictionary<string, NodeIdViewModel>();

            lock (this.lockObject)
            {
                // An item already pending returns null without querying the server again.
                if (PendingNodeIds.Contains(item))
                    return null;

                if (NodeIdsByText.ContainsKey(item))
                {
                    itemsDictFinal.Add(item, (Opc.Ua.NodeId)NodeIdsByText[item].nodeId);
                    nodeIdDictionary.Add(item, NodeIdsByText[item]);
                }
                else
                {
                    // On a cache miss the server is asked for the item relative to the Objects
                    // folder while lockObject is still held, so other callers wait for this call.
                    var itemsDictionary = session.GetNodeIds(new Opc.Ua.ExpandedNodeId(Opc.Ua.Objects.ObjectsFolder), NamespacesUris, new string[] { item });

                    if (itemsDictionary.ContainsKey(item))
                    {
                        NodeIdViewModel found = new NodeIdViewModel(itemsDictionary[item], session);
                        NodeIdsByText.Add(item, found);
                        itemsDictFinal.Add(item, (Opc.Ua.NodeId)found.nodeId);
                        nodeIdDictionary.Add(item, found);
                    }
                }
            }

            // An unresolved item is marked pending and a blacklist-changed event is raised for
            // that single item, outside the lock.
            if (!nodeIdDictionary.ContainsKey(item))
            {
                lock (this.lockObject)
                {
                    PendingNodeIds.Add(item);
                }

                List<string> addedItems = new List<string>();
                addedItems.Add(item);

                OnBlackListChanged(new BlackListChangedEventArgs(addedItems, true));

                return null;
            }

            // A successful lookup clears any pending mark for the item.
            lock (this.lockObject)
            {
                if (PendingNodeIds.Contains(item))
                {
                    PendingNodeIds.Remove(item);
                }
            }

            // The event passes true, while AddDiscoveredNodeIds passes false for the same event.
            OnNodeIdDiscoveredEvent(new NodeIdDiscoveredEventArgs(itemsDictFinal, nodeIdDictionary, true));

            return (Opc.Ua.NodeId)nodeIdDictionary[item].nodeId;
        }

        /// <summary>
        /// Gets the node id of a discovered item.
        /// </summary>
        /// <param name="item">The item.</param>
        public Opc.Ua.NodeId GetNodeId(string item)
        {
            // Only cached node ids are returned; an item not yet resolved gives null and the
            // server is not asked.
            lock (this.lockObject)
            {
                if (NodeIdsByText.ContainsKey(item))
                {
                    return (Opc.Ua.NodeId)NodeIdsByText[item].nodeId;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the node ids of a list of discovered items.
        /// </summary>
        /// <param name="listItem">The items.</param>
        public List<Opc.Ua.NodeId> GetNodeId(List<string> listItem)
        {
            // The collector's CollectNodeId runs once per item under one lock, appending to
            // NodeIds.
            var collector = new NodeIdCollector();
            collector.Owner = this;
            collector.NodeIds = new List<Opc.Ua.NodeId>();

            lock (lockObject)
            {
                listItem.ForEach(collector.CollectNodeId);
            }

            return collector.NodeIds;
        }

        private void AddDiscoveredNodeIds(Dictionary<string, Opc.Ua.NodeId> itemsDict)
        {
            // Returns early while disconnected as well as after disposal.
            if (session == null || !session.Connected || isDisposed)
                return;

            var nodeIdDictionary = new Dictionary<string, NodeIdViewModel>();

            lock (lockObject)
            {
                foreach (string itemStr in itemsDict.Keys)
                {
                    // Items already cached are skipped, so an earlier NodeIdViewModel is never
                    // replaced.
                    if (!NodeIdsByText.ContainsKey(itemStr))
                    {
                        NodeIdViewModel found = new NodeIdViewModel(itemsDict[itemStr], session);

                        // A node id that does not exist is passed to DiscoverNodeId with a null
                        // instance, so the plain item name is blacklisted. That call takes
                        // lockObject again, which the re-entrant C# lock permits.
                        if (found.Exist)
                        {
                            NodeIdsByText.Add(itemStr, found);
                            nodeIdDictionary.Add(itemStr, found);
                        }
                        else
                        {
                            DiscoverNodeId(null, itemStr);
                        }
                    }
                }
            }

            if (nodeIdDictionary.Count > 0)
            {
                // The event carries the full input dictionary, but only the newly cached view
                // models.
                OnNodeIdDiscoveredEvent(new NodeIdDiscoveredEventArgs(itemsDict, nodeIdDictionary, false));
            }
        }

        /// <summary>
        /// Marks an item that could not be discovered.
        /// </summary>
        /// <param name="startingAddress">The instance the item belongs to.</param>
        /// <param name="item">The item.</param>
        public void DiscoverNodeId(string startingAddress, string item)
        {
            // With a null or empty starting address the name is just the item.
            string itemName = GetItemInstanceString(item, startingAddress);

            lock (lockObject)
            {
                // The name is added only when it is in neither set; a name already in just one of
                // them changes nothing.
                if (!BlackList.Contains(itemName) && !ExcludedNodeIds.Contains(itemName))
                {
                    BlackList.Add(itemName);
                    ExcludedNodeIds.Add(itemName);

                    if (IsMonitoring)
                    {
                        this.PromoteIdleExecution(100, false);
                    }
                }
            }
        }
        #endregion

    }
}
