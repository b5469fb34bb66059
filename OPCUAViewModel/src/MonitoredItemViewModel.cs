using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Opc.Ua;
using Opc.Ua.Client;
using Opc.Ua.Helpers;
using UFInterfaces;
using ViewModelLib;

namespace OPCUAViewModel
{
    /// <summary>
    /// A monitored item of a subscription: the last value the server sent for its node (or the
    /// conditions its events report), and the entities that use it. When the last user lets it
    /// go, it stops being monitored if the session's settings say so; a new user starts it again.
    /// </summary>
    public class MonitoredItemViewModel : TreeViewItemViewModel
    {
        private readonly SubscriptionViewModel parent;
        private readonly List<IEntityReference> entityReferences = new List<IEntityReference>();
        private readonly Dictionary<NodeId, ConditionStateViewModel> conditions = new Dictionary<NodeId, ConditionStateViewModel>();
        private DataValue dataValue;

        /// <summary>The stack's monitored item.</summary>
        public MonitoredItem monitoredItem;

        public MonitoredItemViewModel(SubscriptionViewModel subscription, NodeIdViewModel node)
            : base(subscription, false)
        {
            parent = subscription;
            NodeIdModel = node;
            Title = node.Title;
            monitoredItem = new MonitoredItem
            {
                StartNodeId = (NodeId)node.nodeId,
                DisplayName = node.Title,
                AttributeId = node.IsVariable ? Attributes.Value : Attributes.EventNotifier,
                MonitoringMode = MonitoringMode.Reporting,
                QueueSize = node.IsVariable ? 1u : 1000u
            };
            if (!node.IsVariable)
                monitoredItem.Filter = ConditionStateViewModel.CreateEventFilter();
            monitoredItem.Notification += OnNotification;
        }

        public NodeIdViewModel NodeIdModel { get; }

        /// <summary>The last value the server sent; null until the first one.</summary>
        public DataValue DataValue
        {
            get => dataValue;
            private set
            {
                dataValue = value;
                OnPropertyChanged("DataValue");
                OnPropertyChanged("Value");
            }
        }

        /// <summary>The last value as text (invariant culture); null until the first one.</summary>
        public string Value => dataValue?.Value == null ? null : Convert.ToString(dataValue.Value, CultureInfo.InvariantCulture);

        /// <summary>True once a value that is not bad has arrived.</summary>
        public bool IsValid => dataValue != null && !StatusCode.IsBad(dataValue.StatusCode);

        public DataTypeViewModel DataType => DataTypeManager.GetDataType(NodeIdModel.DataType);

        public int SamplingInterval
        {
            get => monitoredItem.SamplingInterval;
            set => monitoredItem.SamplingInterval = value;
        }

        public bool IsEnabled => monitoredItem.MonitoringMode != MonitoringMode.Disabled;

        public List<IEntityReference> EntityReferences
        {
            get
            {
                lock (entityReferences)
                    return entityReferences.ToList();
            }
        }

        public SubscriptionViewModel GetSubscriptionViewModelParent()
        {
            return parent;
        }

        /// <summary>
        /// Adds users; a disabled item is monitored again (the change reaches the server with the
        /// subscription's next ApplyChanges).
        /// </summary>
        public void AddEntityReferences(List<IEntityReference> references)
        {
            lock (entityReferences)
                entityReferences.AddRange(references);
            monitoredItem.MonitoringMode = MonitoringMode.Reporting;
        }

        /// <summary>
        /// Removes one use of each user given. With no user left and DisableWhenNotUsed set for
        /// the session, the item is disabled.
        /// </summary>
        public void RemoveEntityReferences(List<IEntityReference> references)
        {
            int left;
            lock (entityReferences)
            {
                references.ForEach(r => entityReferences.Remove(r));
                left = entityReferences.Count;
            }
            SessionViewModel session = parent.GetSessionViewModelParent();
            if (left == 0 && RealTimeConnectionManagerViewModel.GetSession(session.SessionName).DisableWhenNotUsed)
                monitoredItem.MonitoringMode = MonitoringMode.Disabled;
        }

        /// <summary>
        /// Writes a value to the node, converted to the node's data type; a refused write throws.
        /// </summary>
        public void WriteValue(object value)
        {
            Session session = parent.GetSessionViewModelParent().Session;
            if (session == null)
                throw new ServiceResultException(StatusCodes.BadNotConnected);
            BuiltInType builtInType = TypeInfo.GetBuiltInType(NodeIdModel.DataType);
            if (value is Variant variant)
                value = variant.Value;
            object converted = builtInType == BuiltInType.Null || value == null ? value : ChangeTypeHelper.ChangeType(value, builtInType);
            WriteValueCollection nodesToWrite = new WriteValueCollection
            {
                new WriteValue { NodeId = monitoredItem.StartNodeId, AttributeId = Attributes.Value, Value = new DataValue(new Variant(converted)) }
            };
            session.Write(null, nodesToWrite, out StatusCodeCollection results, out DiagnosticInfoCollection diagnostics);
            if (results.Count > 0 && StatusCode.IsBad(results[0]))
                throw new ServiceResultException(results[0]);
        }

        /// <summary>
        /// The conditions the item's events reported and the server still retains, by time.
        /// </summary>
        public IList<ConditionStateViewModel> GetCurrentConditionStateList(bool sortByTimeDescending)
        {
            lock (conditions)
            {
                return sortByTimeDescending
                    ? conditions.Values.OrderByDescending(c => c.Time).ToList()
                    : conditions.Values.OrderBy(c => c.Time).ToList();
            }
        }

        private void OnNotification(MonitoredItem item, MonitoredItemNotificationEventArgs e)
        {
            if (e.NotificationValue is MonitoredItemNotification notification)
                DataValue = notification.Value;
            else if (e.NotificationValue is EventFieldList fields)
            {
                ConditionStateViewModel condition = ConditionStateViewModel.FromEvent(this, fields.EventFields);
                if (condition == null)
                    return;
                lock (conditions)
                {
                    if (condition.Retain)
                        conditions[condition.ConditionId] = condition;
                    else
                        conditions.Remove(condition.ConditionId);
                }
            }
        }

        protected override void OnDispose()
        {
            monitoredItem.Notification -= OnNotification;
            parent.RemoveMonitoredItem(this);
        }
    }
}
