/*
 * Exposes the connection's identity properties with change notification, and rebuilds or extends
 * the OPC UA monitoring state from pending maps shared with other code through lockObject.
 * ResetSessionState first resolves a publishing interval, then copies and clears the shared maps
 * under the lock and does the slower monitored-item work on those copies outside it.
 * ConfigureShutdownSubscription creates a separate subscription that watches the server state and
 * its seconds till shutdown. Both methods pick the publishing interval the same way: they use the
 * session's own app-name settings, or the parent session's settings when the session has none.
 */
using Opc.Ua;
using OPCUAViewModel.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using UFInterfaces;
using ViewModelLib;
using WPFUtilities;

namespace OPCUAViewModel
{
    public partial class RealTimeConnectionManagerViewModel : TreeViewItemViewModel ,IEntityReference
    {
        #region Properties
        /// <summary>
        /// Read-only view of the live session field; it is null until a session exists, which both
        /// methods below check before use.
        /// </summary>
        public SessionViewModel SessionViewModel { get => session; }
        public string HostName
        {
            get => _hostName;
            set
            {
                // Setting an equal value raises no PropertyChanged, so bindings are not refreshed
                // needlessly.
                if (value == _hostName)
                    return;
                _hostName = value;
                OnPropertyChanged("HostName");
            }
        }
        public string AppName
        {
            get => _appName;
            set
            {
                if (value == _appName)
                    return;
                _appName = value;
                OnPropertyChanged("AppName");
            }
        }
        public string EndpointUrl
        {
            get => _endpointUrl;
            set
            {
                if (value == _endpointUrl)
                    return;
                _endpointUrl = value;
                OnPropertyChanged("EndpointUrl");
            }
        }
        public NamespaceTable NamespacesUris
        {
            get => _namespacesUris;
            set
            {
                if (value == _namespacesUris)
                    return;
                _namespacesUris = value;
                OnPropertyChanged("NamespacesUris");
            }
        }

        public string SessionName { get => sessionName; }
        /// <summary>
        /// These members fill IEntityReference with no image, tooltip, menu, contained object or
        /// type definition; EntityParent forwards to the tree parent.
        /// </summary>
        public ImageSource CollapsedImageSource => null;
        public object Tooltip => null;
        public ImageSource ExpandedImageSource => null;
        public ContextMenu contextMenu => null;
        public object ContainedObject => null;
        public object EntityParent => Parent;
        public string TypeDefinitionString => null;
        #endregion
        /// <summary>
        /// Rebuilds the monitored state from the pending maps. With initAll false, only the released
        /// entries are consumed; ReferencesByName and ReferencesByNodeId are read but left in
        /// place.
        /// </summary>
        void ResetSessionState(bool initAll = true)
        {
            var context = new EntityRemovalContext();
            // The context's Owner lets IsAppNameMatch and RemoveEntity reach this connection.
            context.Owner = this;
            var sess = GetSession(sessionName);
            var publishingInterval = sess.PublishingInterval;
            var mapAppNameSettings = sess.MapAppNameSettings;
            // The parent's map is used only when this session's own map is empty, not merged with
            // it.
            if (mapAppNameSettings.Count == 0 && !string.IsNullOrEmpty(sess.ParentTitle))
            {
                var parentSess = GetSession(sess.ParentTitle);
                if (parentSess != null)
                {
                    mapAppNameSettings = parentSess.MapAppNameSettings;
                }
            }
            // The first matching setting overrides the session's interval: a session set to 1000
            // with a matching app setting of 500 ends up at 500.
            var appNameSettings = mapAppNameSettings.Where(context.IsAppNameMatch).Select(item => item.Value).ToList();
            if (appNameSettings.Count > 0)
            {
                publishingInterval = appNameSettings[0].PublishingInterval;
            }
            if (initAll)
            {
                try
                {
                    // The live subscription is changed only while connected and only when the
                    // interval differs; any failure is swallowed so the rest of the reset still
                    // runs.
                    if (session != null && subscription != null && session.Connected && subscription.subscription != null)
                    {
                        if (subscription.PublishingInterval != publishingInterval)
                        {
                            subscription.PublishingInterval = publishingInterval;
                            subscription.subscription.Modify();
                            subscription.subscription.ApplyChanges();
                        }
                    }
                }
                catch (Exception)
                {
                }
                // The map is copied and cleared inside the lock, so AddDiscoveredNodeIds runs
                // without holding the lock and other threads can keep adding names.
                var localNodeIdsByName = new Dictionary<string, NodeId>();
                lock (lockObject)
                {
                    foreach (var item in NodeIdsByName.Keys)
                        localNodeIdsByName.Add(item, NodeIdsByName[item]);
                    NodeIdsByName.Clear();
                }
                if (localNodeIdsByName.Count > 0)
                {
                    AddDiscoveredNodeIds(localNodeIdsByName);
                }
            }

            Dictionary<string, List<IEntityReference>> localReferencesByName = null;
            Dictionary<string, List<IEntityReference>> localReleasedReferencesByName = null;
            lock (lockObject)
            {
                // The copied dictionary still holds the same List instances as the shared map.
                localReferencesByName = new Dictionary<string, List<IEntityReference>>(ReferencesByName);
                if (initAll)
                {
                    ReferencesByName.Clear();
                }
                localReleasedReferencesByName = new Dictionary<string, List<IEntityReference>>(ReleasedReferencesByName);
                ReleasedReferencesByName.Clear();
            }
            // A released name that also exists among the added references has those entities
            // removed through the context before the monitored items are rebuilt.
            foreach (var name in localReleasedReferencesByName.Keys)
            {
                // When the name is missing, TryGetValue sets context.Entities to null and nothing
                // is removed for that name.
                if (localReferencesByName.TryGetValue(name, out context.Entities))
                {
                    localReleasedReferencesByName[name].ForEach(context.RemoveEntity);
                }
            }

            if (initAll)
            {
                // blackList stays null when nothing is blacklisted, so DiscoverNodeIds receives
                // null rather than an empty list.
                List<string> blackList = null;
                lock (lockObject)
                {
                    if (BlackList.Count > 0)
                    {
                        blackList = new List<string>();
                        blackList.AddRange(BlackList);
                        BlackList.Clear();
                    }
                }
                DiscoverNodeIds(blackList);
                // Added references are applied before released ones, so releases from the same
                // pass are handled last.
                UpdateMonitoredItems(localReferencesByName, true);
            }
            // Released references are consumed on every call, including when initAll is false.
            UpdateMonitoredItems(localReleasedReferencesByName, false);

            Dictionary<NodeId, List<IEntityReference>> localReferencesByNodeId = null;
            Dictionary<NodeId, List<IEntityReference>> localReleasedReferencesByNodeId = null;
            lock (lockObject)
            {
                localReferencesByNodeId = new Dictionary<NodeId, List<IEntityReference>>(ReferencesByNodeId);
                if (initAll)
                {
                    ReferencesByNodeId.Clear();
                }
                localReleasedReferencesByNodeId = new Dictionary<NodeId, List<IEntityReference>>(ReleasedReferencesByNodeId);
                ReleasedReferencesByNodeId.Clear();
            }
            if (initAll)
            {
                AddNodeIdsIntoMonitoredItems(localReferencesByNodeId, true);
            }
            // Released node ids are applied only when there are any, while added ones are applied
            // on every full reset.
            if (localReleasedReferencesByNodeId.Count > 0)
            {
                AddNodeIdsIntoMonitoredItems(localReleasedReferencesByNodeId, false);
            }
        }
        void ConfigureShutdownSubscription()
        {
            var context = new ServerStateContext();
            context.Owner = this;
            // IsShutdownSubscribed guards against creating the shutdown subscription twice. It is set
            // before creation, so a null result is not retried on later calls.
            if (IsShutdownSubscribed)
                return;
            if (session == null)
                return;
            // The flag is set before creation, so a failed creation is not retried on later calls.
            IsShutdownSubscribed = true;
            // The subscription name is built from HostName and AppName through the resource
            // format.
            ShutdownSubscription = session.CreateSubscription(string.Format(Resource.ShutdownSubscriptionName, HostName, AppName), createdFromServer: false);
            if (ShutdownSubscription == null)
                return;
            var sess = GetSession(sessionName);
            var mapAppNameSettings = sess.MapAppNameSettings;
            if (mapAppNameSettings.Count == 0 && !string.IsNullOrEmpty(sess.ParentTitle))
            {
                var parentSess = GetSession(sess.ParentTitle);
                if (parentSess != null)
                {
                    mapAppNameSettings = parentSess.MapAppNameSettings;
                }
            }
            // The same lookup as the reset sets the interval, falling back to the session's
            // interval when no app setting matches.
            var appNameSettings = mapAppNameSettings.Where(context.IsAppNameMatch).Select(item => item.Value).ToList();
            if (appNameSettings.Count > 0)
                ShutdownSubscription.PublishingInterval = appNameSettings[0].PublishingInterval;
            else
                ShutdownSubscription.PublishingInterval = sess.PublishingInterval;
            ShutdownSubscription.PublishingEnabled = true;
            try
            {
                // A failed Modify is reported through LastMessage, and the monitored items are
                // still added afterwards.
                ShutdownSubscription.subscription.Modify();
            }
            catch (Exception ex)
            {
                LastMessage = ex.Message;
            }
            var nodeCollection = new NodeIdCollection();
            nodeCollection.Add(Opc.Ua.VariableIds.Server_ServerStatus_SecondsTillShutdown);
            nodeCollection.Add(Opc.Ua.VariableIds.Server_ServerStatus_State);
            // AddMonitoredItem returns the created items keyed by node id; ApplyChanges then sends
            // them to the server.
            context.ItemsByNodeId = ShutdownSubscription.AddMonitoredItem(nodeCollection);
            ShutdownSubscription.ApplyChanges();
            // Without the seconds-till-shutdown item, no observer is registered, though the state
            // item may still be monitored.
            if (!context.ItemsByNodeId.ContainsKey(Opc.Ua.VariableIds.Server_ServerStatus_SecondsTillShutdown))
                return;
            // Each change to that item's Value calls UpdateServerState, which is how a pending
            // shutdown reaches this connection.
            ShutdownObserver = new PropertyObserver<MonitoredItemViewModel>(context.ItemsByNodeId[Opc.Ua.VariableIds.Server_ServerStatus_SecondsTillShutdown])
                .RegisterHandler(item => item.Value, context.UpdateServerState);
        }
    }
}
