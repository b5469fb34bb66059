using System;
using System.Collections.Generic;
using Opc.Ua;
using Opc.Ua.Client;
using ViewModelLib;

namespace OPCUAViewModel
{
    /// <summary>
    /// A subscription of a session. Items are added here and reach the server with ApplyChanges.
    /// </summary>
    public class SubscriptionViewModel : TreeViewItemViewModel
    {
        private readonly SessionViewModel parent;
        private bool eventItemsAdded;

        /// <summary>The stack's subscription.</summary>
        public Subscription subscription;

        public SubscriptionViewModel(SessionViewModel session, Subscription subscription)
            : base(session, false)
        {
            parent = session;
            this.subscription = subscription;
            Title = subscription.DisplayName;
        }

        public int PublishingInterval
        {
            get => subscription.PublishingInterval;
            set => subscription.PublishingInterval = value;
        }

        public bool PublishingEnabled
        {
            get => subscription.PublishingEnabled;
            set => subscription.PublishingEnabled = value;
        }

        /// <summary>Told the server's operation limits once it is connected; nothing here is
        /// bounded by them, so they are not kept.</summary>
        public void SetMaxNodesPerBrowse(uint value)
        {
        }

        public void SetMaxMonitoredItemsPerCall(uint value)
        {
        }

        public void SetMaxNodesPerTranslateBrowsePaths(uint value)
        {
        }

        public SessionViewModel GetSessionViewModelParent()
        {
            return parent;
        }

        /// <summary>
        /// An item for each node (its value, or its events for an event notifier), keyed by node;
        /// a node that does not exist on the server gets none. The items reach the server with
        /// the next ApplyChanges.
        /// </summary>
        public Dictionary<NodeId, MonitoredItemViewModel> AddMonitoredItem(NodeIdCollection nodeIds)
        {
            Dictionary<NodeId, MonitoredItemViewModel> added = new Dictionary<NodeId, MonitoredItemViewModel>();
            foreach (NodeId nodeId in nodeIds)
            {
                if (added.ContainsKey(nodeId))
                    continue;
                NodeIdViewModel node = new NodeIdViewModel(nodeId, parent);
                if (!node.Exist)
                    continue;
                MonitoredItemViewModel item = new MonitoredItemViewModel(this, node);
                eventItemsAdded |= !node.IsVariable;
                subscription.AddItem(item.monitoredItem);
                added.Add(nodeId, item);
            }
            return added;
        }

        internal void RemoveMonitoredItem(MonitoredItemViewModel item)
        {
            subscription.RemoveItem(item.monitoredItem);
        }

        /// <summary>
        /// Sends the items' changes to the server. New event items then ask the server to report
        /// again the conditions it holds (ConditionRefresh), which they would otherwise only see
        /// at their next change.
        /// </summary>
        public void ApplyChanges()
        {
            try
            {
                subscription.ApplyChanges();
                if (eventItemsAdded)
                {
                    eventItemsAdded = false;
                    subscription.Session.Call(ObjectTypeIds.ConditionType, MethodIds.ConditionType_ConditionRefresh, subscription.Id);
                }
            }
            catch (Exception ex)
            {
                LastMessage = ex.Message;
            }
        }
    }
}
