// Stand-in for the OPC UA .NET stack (client side): subscriptions and monitored items. A
// subscription is created on the server with its items; ApplyChanges creates the items added,
// deletes the ones removed and modifies the ones changed since the last call. The values and
// events the server publishes are raised as each item's Notification.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Opc.Ua.Client
{
    public class MonitoredItemStatus
    {
        public bool Created => Id != 0;
        public uint Id { get; internal set; }
        public ServiceResult Error { get; internal set; }
        public double SamplingInterval { get; internal set; }
        public uint QueueSize { get; internal set; }
        public MonitoringMode MonitoringMode { get; internal set; }
    }

    public class MonitoredItemNotificationEventArgs : EventArgs
    {
        public MonitoredItemNotificationEventArgs(object notificationValue) { NotificationValue = notificationValue; }

        /// <summary>A MonitoredItemNotification (data change) or an EventFieldList (event).</summary>
        public object NotificationValue { get; }
    }

    public delegate void MonitoredItemNotificationEventHandler(MonitoredItem monitoredItem, MonitoredItemNotificationEventArgs e);

    public class MonitoredItem
    {
        private static long lastClientHandle;

        public MonitoredItem() : this((uint)System.Threading.Interlocked.Increment(ref lastClientHandle)) { }

        public MonitoredItem(uint clientHandle)
        {
            ClientHandle = clientHandle;
            Status = new MonitoredItemStatus();
        }

        public MonitoredItem(MonitoredItem template) : this()
        {
            if (template == null)
                return;
            StartNodeId = template.StartNodeId;
            AttributeId = template.AttributeId;
            DisplayName = template.DisplayName;
            IndexRange = template.IndexRange;
            MonitoringMode = template.MonitoringMode;
            SamplingInterval = template.SamplingInterval;
            QueueSize = template.QueueSize;
            DiscardOldest = template.DiscardOldest;
            Filter = template.Filter;
            Handle = template.Handle;
        }

        public uint ClientHandle { get; }
        public string DisplayName { get; set; }
        public NodeId StartNodeId { get; set; }
        public string RelativePath { get; set; }
        public NodeClass NodeClass { get; set; } = NodeClass.Variable;
        public uint AttributeId { get; set; } = Attributes.Value;
        public string IndexRange { get; set; }
        public QualifiedName Encoding { get; set; }
        public MonitoringMode MonitoringMode { get; set; } = MonitoringMode.Reporting;
        public int SamplingInterval { get; set; } = -1;
        public MonitoringFilter Filter { get; set; }
        public uint QueueSize { get; set; } = 1;
        public bool DiscardOldest { get; set; } = true;
        public object Handle { get; set; }
        public Subscription Subscription { get; internal set; }
        public MonitoredItemStatus Status { get; private set; }
        public bool Created => Status.Created;
        public NodeId ResolvedNodeId => StartNodeId;
        internal MonitoringMode CreatedMode { get; set; }

        public event MonitoredItemNotificationEventHandler Notification;

        internal void SetCreated(MonitoredItemCreateResult result)
        {
            Status = new MonitoredItemStatus
            {
                Id = StatusCode.IsGood(result.StatusCode) ? result.MonitoredItemId : 0,
                Error = StatusCode.IsGood(result.StatusCode) ? null : new ServiceResult(result.StatusCode),
                SamplingInterval = result.RevisedSamplingInterval,
                QueueSize = result.RevisedQueueSize,
                MonitoringMode = MonitoringMode
            };
            CreatedMode = MonitoringMode;
            SentParameters = Parameters();
        }

        /// <summary>The parameters last sent to the server.</summary>
        internal MonitoringParameters SentParameters { get; set; }

        internal bool ParametersChanged
        {
            get
            {
                MonitoringParameters sent = SentParameters;
                return sent == null || sent.SamplingInterval != SamplingInterval || sent.QueueSize != QueueSize
                    || sent.DiscardOldest != DiscardOldest || !ReferenceEquals(sent.Filter, Filter);
            }
        }

        internal void SetDeleted()
        {
            Status = new MonitoredItemStatus();
        }

        internal void OnNotification(object value)
        {
            Notification?.Invoke(this, new MonitoredItemNotificationEventArgs(value));
        }

        internal MonitoringParameters Parameters() => new MonitoringParameters
        {
            ClientHandle = ClientHandle,
            SamplingInterval = SamplingInterval,
            Filter = Filter,
            QueueSize = QueueSize,
            DiscardOldest = DiscardOldest
        };

        public override string ToString() => DisplayName ?? StartNodeId?.ToString();
    }

    public class Subscription : IDisposable
    {
        private readonly List<MonitoredItem> items = new List<MonitoredItem>();
        private readonly List<MonitoredItem> deleted = new List<MonitoredItem>();
        private bool currentPublishingEnabled;

        public Subscription() { }

        public Subscription(Subscription template) : this()
        {
            if (template == null)
                return;
            DisplayName = template.DisplayName;
            PublishingInterval = template.PublishingInterval;
            KeepAliveCount = template.KeepAliveCount;
            LifetimeCount = template.LifetimeCount;
            MaxNotificationsPerPublish = template.MaxNotificationsPerPublish;
            PublishingEnabled = template.PublishingEnabled;
            Priority = template.Priority;
            TimestampsToReturn = template.TimestampsToReturn;
            foreach (MonitoredItem item in template.MonitoredItems)
                AddItem(new MonitoredItem(item));
        }

        public string DisplayName { get; set; } = "Subscription";
        public int PublishingInterval { get; set; } = 1000;
        public uint KeepAliveCount { get; set; } = 10;
        public uint LifetimeCount { get; set; } = 1000;
        public uint MaxNotificationsPerPublish { get; set; }
        public bool PublishingEnabled { get; set; } = true;
        public byte Priority { get; set; }
        public TimestampsToReturn TimestampsToReturn { get; set; } = TimestampsToReturn.Both;
        public object Handle { get; set; }
        public Session Session { get; internal set; }
        public uint Id { get; private set; }
        public bool Created => Id != 0;
        public double CurrentPublishingInterval { get; private set; }
        public uint CurrentKeepAliveCount { get; private set; }
        public uint CurrentLifetimeCount { get; private set; }

        public IEnumerable<MonitoredItem> MonitoredItems
        {
            get
            {
                lock (items)
                    return items.ToList();
            }
        }

        public uint MonitoredItemCount
        {
            get
            {
                lock (items)
                    return (uint)items.Count;
            }
        }

        private Session CheckSession()
        {
            if (Session == null)
                throw new ServiceResultException(StatusCodes.BadNotConnected, "The subscription has no session.");
            return Session;
        }

        /// <summary>Creates the subscription on the server, then its items.</summary>
        public void Create()
        {
            if (Created)
                throw new ServiceResultException(StatusCodes.BadInvalidState, "The subscription is already created.");
            object[] result = CheckSession().CallService("CreateSubscription", (double)PublishingInterval, LifetimeCount, KeepAliveCount, MaxNotificationsPerPublish, PublishingEnabled, Priority);
            CurrentPublishingInterval = (double)result[1];
            CurrentLifetimeCount = (uint)result[2];
            CurrentKeepAliveCount = (uint)result[3];
            currentPublishingEnabled = PublishingEnabled;
            Id = (uint)result[0];
            CreateItems();
        }

        /// <summary>Sends the changed publishing interval, counts, priority and publishing mode.</summary>
        public void Modify()
        {
            if (!Created)
                throw new ServiceResultException(StatusCodes.BadInvalidState, "The subscription is not created.");
            object[] result = CheckSession().CallService("ModifySubscription", Id, (double)PublishingInterval, LifetimeCount, KeepAliveCount, MaxNotificationsPerPublish, Priority);
            CurrentPublishingInterval = (double)result[0];
            CurrentLifetimeCount = (uint)result[1];
            CurrentKeepAliveCount = (uint)result[2];
            if (currentPublishingEnabled != PublishingEnabled)
                SetPublishingMode(PublishingEnabled);
        }

        public void SetPublishingMode(bool enabled)
        {
            CheckSession().CallService("SetPublishingMode", enabled, new UInt32Collection { Id });
            PublishingEnabled = enabled;
            currentPublishingEnabled = enabled;
        }

        /// <summary>Deletes the subscription on the server; silent keeps errors to itself.</summary>
        public void Delete(bool silent)
        {
            if (!Created)
                return;
            try
            {
                CheckSession().CallService("DeleteSubscriptions", new UInt32Collection { Id });
            }
            catch (Exception)
            {
                if (!silent)
                    throw;
            }
            finally
            {
                Id = 0;
                foreach (MonitoredItem item in MonitoredItems)
                    item.SetDeleted();
            }
        }

        public void AddItem(MonitoredItem monitoredItem)
        {
            lock (items)
            {
                if (items.Contains(monitoredItem))
                    return;
                items.Add(monitoredItem);
                deleted.Remove(monitoredItem);
            }
            monitoredItem.Subscription = this;
        }

        public void RemoveItem(MonitoredItem monitoredItem)
        {
            lock (items)
            {
                if (!items.Remove(monitoredItem))
                    return;
                if (monitoredItem.Created)
                    deleted.Add(monitoredItem);
            }
            monitoredItem.Subscription = null;
        }

        public MonitoredItem FindItemByClientHandle(uint clientHandle)
        {
            lock (items)
                return items.FirstOrDefault(i => i.ClientHandle == clientHandle);
        }

        /// <summary>Deletes the removed items, creates the new ones, and modifies those whose mode or parameters changed.</summary>
        public void ApplyChanges()
        {
            DeleteItems();
            ModifyItems();
            CreateItems();
        }

        public IList<MonitoredItem> CreateItems()
        {
            List<MonitoredItem> pending;
            lock (items)
                pending = items.Where(i => !i.Created).ToList();
            if (pending.Count == 0 || !Created)
                return pending;
            var requests = new MonitoredItemCreateRequestCollection();
            foreach (MonitoredItem item in pending)
            {
                requests.Add(new MonitoredItemCreateRequest
                {
                    ItemToMonitor = new ReadValueId { NodeId = item.StartNodeId, AttributeId = item.AttributeId, IndexRange = item.IndexRange, DataEncoding = item.Encoding },
                    MonitoringMode = item.MonitoringMode,
                    RequestedParameters = item.Parameters()
                });
            }
            var results = (MonitoredItemCreateResultCollection)CheckSession().CallService("CreateMonitoredItems", Id, TimestampsToReturn, requests)[0];
            for (int i = 0; i < pending.Count; i++)
                pending[i].SetCreated(results[i]);
            return pending;
        }

        public IList<MonitoredItem> ModifyItems()
        {
            List<MonitoredItem> changed;
            lock (items)
                changed = items.Where(i => i.Created && (i.ParametersChanged || i.MonitoringMode != i.CreatedMode)).ToList();
            if (changed.Count == 0 || !Created)
                return changed;
            List<MonitoredItem> modified = changed.Where(i => i.ParametersChanged).ToList();
            if (modified.Count > 0)
            {
                var modify = new MonitoredItemModifyRequestCollection();
                foreach (MonitoredItem item in modified)
                    modify.Add(new MonitoredItemModifyRequest { MonitoredItemId = item.Status.Id, RequestedParameters = item.Parameters() });
                var results = (MonitoredItemModifyResultCollection)CheckSession().CallService("ModifyMonitoredItems", Id, TimestampsToReturn, modify)[0];
                for (int i = 0; i < modified.Count; i++)
                {
                    modified[i].Status.SamplingInterval = results[i].RevisedSamplingInterval;
                    modified[i].Status.QueueSize = results[i].RevisedQueueSize;
                    modified[i].SentParameters = modified[i].Parameters();
                }
            }
            foreach (IGrouping<MonitoringMode, MonitoredItem> group in changed.Where(i => i.MonitoringMode != i.CreatedMode).GroupBy(i => i.MonitoringMode))
            {
                CheckSession().CallService("SetMonitoringMode", Id, group.Key, new UInt32Collection(group.Select(i => i.Status.Id)));
                foreach (MonitoredItem item in group)
                {
                    item.CreatedMode = group.Key;
                    item.Status.MonitoringMode = group.Key;
                }
            }
            return changed;
        }

        public IList<MonitoredItem> DeleteItems()
        {
            List<MonitoredItem> removed;
            lock (items)
            {
                removed = deleted.ToList();
                deleted.Clear();
            }
            if (removed.Count > 0 && Created)
                CheckSession().CallService("DeleteMonitoredItems", Id, new UInt32Collection(removed.Select(i => i.Status.Id)));
            foreach (MonitoredItem item in removed)
                item.SetDeleted();
            return removed;
        }

        internal void OnNotification(NotificationMessage message)
        {
            foreach (ExtensionObject data in message.NotificationData)
            {
                if (data.Body is DataChangeNotification dataChange)
                {
                    foreach (MonitoredItemNotification notification in dataChange.MonitoredItems)
                        FindItemByClientHandle(notification.ClientHandle)?.OnNotification(notification);
                }
                else if (data.Body is EventNotificationList events)
                {
                    foreach (EventFieldList fields in events.Events)
                        FindItemByClientHandle(fields.ClientHandle)?.OnNotification(fields);
                }
            }
        }

        public void Dispose()
        {
            lock (items)
            {
                items.Clear();
                deleted.Clear();
            }
        }
    }
}
