// Stand-in for the OPC UA .NET stack (server side): subscriptions and monitored items. A data
// item keeps the values its node manager queues when they pass its data change filter; an event
// item keeps the field lists (select clauses) of the events that pass its where clause. Each
// subscription publishes on its own timer: queued notifications, or a keep-alive after
// KeepAliveCount empty intervals, pushed to the session's connection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Opc.Ua.Server
{
    /// <summary>An aggregate filter as revised by the node manager (processing interval, stepped, configuration).</summary>
    public class ServerAggregateFilter : AggregateFilter
    {
        public bool Stepped { get; set; }
    }

    public class MonitoredItem
    {
        private readonly Queue<object> queue = new Queue<object>();
        private DataValue lastValue;

        internal MonitoredItem(IServerInternal server, INodeManager nodeManager, object managerHandle, Subscription subscription, uint id,
            ReadValueId itemToMonitor, TimestampsToReturn timestampsToReturn, MonitoringMode monitoringMode, MonitoringParameters parameters)
        {
            Server = server;
            NodeManager = nodeManager;
            ManagerHandle = managerHandle;
            Subscription = subscription;
            Id = id;
            NodeId = itemToMonitor.NodeId;
            AttributeId = itemToMonitor.AttributeId;
            IndexRange = itemToMonitor.ParsedIndexRange;
            DataEncoding = itemToMonitor.DataEncoding;
            TimestampsToReturn = timestampsToReturn;
            MonitoringMode = monitoringMode;
            SetParameters(parameters);
        }

        public IServerInternal Server { get; }
        public INodeManager NodeManager { get; }
        public object ManagerHandle { get; }
        public Subscription Subscription { get; }
        public uint SubscriptionId => Subscription.Id;
        public uint Id { get; }
        public NodeId NodeId { get; }
        public uint AttributeId { get; }
        public NumericRange IndexRange { get; }
        public QualifiedName DataEncoding { get; }
        public TimestampsToReturn TimestampsToReturn { get; }
        public MonitoringMode MonitoringMode { get; internal set; }
        public uint ClientHandle { get; private set; }
        public double SamplingInterval { get; private set; }
        public uint QueueSize { get; private set; }
        public bool DiscardOldest { get; private set; }
        public MonitoringFilter Filter { get; private set; }
        public bool IsEventItem => AttributeId == Attributes.EventNotifier;
        public Session Session => Subscription.Session;
        public IUserIdentity EffectiveIdentity => Session?.EffectiveIdentity;

        internal void SetParameters(MonitoringParameters parameters)
        {
            parameters = parameters ?? new MonitoringParameters();
            ClientHandle = parameters.ClientHandle;
            SamplingInterval = parameters.SamplingInterval < 0 ? Subscription.PublishingInterval : parameters.SamplingInterval;
            QueueSize = parameters.QueueSize == 0 ? 1 : Math.Min(parameters.QueueSize, 10000u);
            DiscardOldest = parameters.DiscardOldest;
            Filter = parameters.Filter;
        }

        /// <summary>The context of the item's session (its user and locales).</summary>
        public ServerSystemContext GetContext(ServerSystemContext systemContext) => systemContext.Copy(new OperationContext(Session));

        /// <summary>Queues a value when it passes the data change filter (and the item is reporting or sampling).</summary>
        public virtual void QueueValue(DataValue value, ServiceResult error)
        {
            if (MonitoringMode == MonitoringMode.Disabled)
                return;
            value = value == null ? new DataValue() : new DataValue(value);
            if (ServiceResult.IsBad(error))
            {
                value.Value = null;
                value.StatusCode = error.StatusCode;
            }
            lock (queue)
            {
                if (!PassesFilter(value))
                    return;
                lastValue = value;
                Enqueue(ApplyTimestamps(value));
            }
        }

        private bool PassesFilter(DataValue value)
        {
            if (lastValue == null)
                return true;
            DataChangeFilter filter = Filter as DataChangeFilter ?? new DataChangeFilter();
            if (value.StatusCode != lastValue.StatusCode)
                return true;
            if (filter.Trigger == DataChangeTrigger.Status)
                return false;
            if (filter.Trigger == DataChangeTrigger.StatusValueTimestamp && value.SourceTimestamp != lastValue.SourceTimestamp)
                return true;
            if (filter.DeadbandType == (uint)DeadbandType.Absolute && IsNumber(value.Value) && IsNumber(lastValue.Value))
                return Math.Abs(Convert.ToDouble(value.Value) - Convert.ToDouble(lastValue.Value)) > filter.DeadbandValue;
            return !Utils.IsEqual(value.Value, lastValue.Value);
        }

        private static bool IsNumber(object value) => value != null && TypeInfo.IsNumericType(TypeInfo.Construct(value).BuiltInType) && !(value is Array);

        private DataValue ApplyTimestamps(DataValue value)
        {
            if (MasterNodeManager.StripTimestamps(value, TimestampsToReturn) && value.ServerTimestamp == DateTime.MinValue)
                value.ServerTimestamp = DateTime.UtcNow;
            return value;
        }

        /// <summary>Queues the selected fields of an event that passes the where clause.</summary>
        public virtual void QueueEvent(IFilterTarget e)
        {
            if (MonitoringMode == MonitoringMode.Disabled || e == null)
                return;
            EventFilter filter = Filter as EventFilter ?? new EventFilter();
            var context = new FilterContext(Server.NamespaceUris, Server.TypeTree, Session?.PreferredLocales);
            if (filter.WhereClause != null && !filter.WhereClause.Evaluate(context, e))
                return;
            var fields = new EventFieldList { ClientHandle = ClientHandle };
            foreach (SimpleAttributeOperand clause in filter.SelectClauses)
            {
                object value = e.GetAttributeValue(context, clause.TypeDefinitionId, clause.BrowsePath, clause.AttributeId, clause.ParsedIndexRange);
                if (value is LocalizedText text && Server.ResourceManager != null)
                    value = Server.ResourceManager.Translate(Session?.PreferredLocales, text);
                fields.EventFields.Add(new Variant(value));
            }
            lock (queue)
                Enqueue(fields);
        }

        private void Enqueue(object notification)
        {
            if (queue.Count >= QueueSize && !IsEventItem)
            {
                if (DiscardOldest)
                    queue.Dequeue();
                else
                    return;
            }
            queue.Enqueue(notification);
        }

        internal void Drain(List<MonitoredItemNotification> values, List<EventFieldList> events)
        {
            lock (queue)
            {
                if (MonitoringMode != MonitoringMode.Reporting)
                    return;
                while (queue.Count > 0)
                {
                    object item = queue.Dequeue();
                    if (item is DataValue value)
                        values.Add(new MonitoredItemNotification { ClientHandle = ClientHandle, Value = value });
                    else if (item is EventFieldList fields)
                        events.Add(fields);
                }
            }
        }

        /// <summary>Makes the next value be reported whatever it is (after a mode change).</summary>
        internal void ResendData()
        {
            lock (queue)
                lastValue = null;
        }
    }

    public class Subscription : IDisposable
    {
        private readonly Dictionary<uint, MonitoredItem> items = new Dictionary<uint, MonitoredItem>();
        private readonly object lockObject = new object();
        private Timer timer;
        private uint sequenceNumber;
        private uint emptyIntervals;

        internal Subscription(IServerInternal server, Session session, uint id, double publishingInterval, uint keepAliveCount, uint lifetimeCount, byte priority, bool publishingEnabled)
        {
            Server = server;
            Session = session;
            Id = id;
            Priority = priority;
            PublishingEnabled = publishingEnabled;
            Modify(publishingInterval, keepAliveCount, lifetimeCount, priority);
        }

        public IServerInternal Server { get; }
        public Session Session { get; }
        public uint Id { get; }
        public double PublishingInterval { get; private set; }
        public uint KeepAliveCount { get; private set; }
        public uint LifetimeCount { get; private set; }
        public byte Priority { get; private set; }
        public bool PublishingEnabled { get; internal set; }
        public int MonitoredItemCount { get { lock (lockObject) return items.Count; } }

        internal void Modify(double publishingInterval, uint keepAliveCount, uint lifetimeCount, byte priority)
        {
            PublishingInterval = publishingInterval < 50 ? 50 : publishingInterval;
            KeepAliveCount = keepAliveCount == 0 ? 10 : keepAliveCount;
            LifetimeCount = Math.Max(lifetimeCount, KeepAliveCount * 3);
            Priority = priority;
            lock (lockObject)
            {
                timer?.Dispose();
                int period = (int)PublishingInterval;
                timer = new Timer(_ => Publish(), null, period, period);
            }
        }

        internal IList<MonitoredItem> GetItems()
        {
            lock (lockObject)
                return items.Values.ToList();
        }

        internal void Add(MonitoredItem item)
        {
            lock (lockObject)
                items[item.Id] = item;
        }

        internal MonitoredItem Find(uint id)
        {
            MonitoredItem item;
            lock (lockObject)
                return items.TryGetValue(id, out item) ? item : null;
        }

        internal bool Remove(uint id)
        {
            lock (lockObject)
                return items.Remove(id);
        }

        /// <summary>Sends what the items queued, or a keep-alive when nothing came for KeepAliveCount intervals.</summary>
        private void Publish()
        {
            try
            {
                var values = new List<MonitoredItemNotification>();
                var events = new List<EventFieldList>();
                if (PublishingEnabled)
                {
                    foreach (MonitoredItem item in GetItems())
                        item.Drain(values, events);
                }
                var message = new NotificationMessage { PublishTime = DateTime.UtcNow };
                if (values.Count > 0)
                    message.NotificationData.Add(new ExtensionObject(new DataChangeNotification { MonitoredItems = values }));
                if (events.Count > 0)
                    message.NotificationData.Add(new ExtensionObject(new EventNotificationList { Events = events }));
                lock (lockObject)
                {
                    if (message.IsEmpty && ++emptyIntervals < KeepAliveCount)
                        return;
                    emptyIntervals = 0;
                    message.SequenceNumber = message.IsEmpty ? sequenceNumber + 1 : ++sequenceNumber;
                }
                Session.Push("Publish", Id, message);
            }
            catch (Exception e)
            {
                Utils.Trace(e, "Publish failed for subscription {0}.", Id);
            }
        }

        public void Dispose()
        {
            lock (lockObject)
            {
                timer?.Dispose();
                timer = null;
            }
        }
    }

    /// <summary>The subscriptions of all sessions.</summary>
    public class SubscriptionManager : IDisposable
    {
        private readonly IServerInternal server;
        private readonly Dictionary<uint, Subscription> subscriptions = new Dictionary<uint, Subscription>();
        private uint lastSubscriptionId;
        private uint lastMonitoredItemId;

        public SubscriptionManager(IServerInternal server, ApplicationConfiguration configuration)
        {
            this.server = server;
        }

        public Subscription CreateSubscription(Session session, double publishingInterval, uint lifetimeCount, uint keepAliveCount, byte priority, bool publishingEnabled)
        {
            Subscription subscription;
            lock (subscriptions)
            {
                subscription = new Subscription(server, session, ++lastSubscriptionId, publishingInterval, keepAliveCount, lifetimeCount, priority, publishingEnabled);
                subscriptions.Add(subscription.Id, subscription);
            }
            lock (server.ServerDiagnostics)
            {
                server.ServerDiagnostics.CurrentSubscriptionCount++;
                server.ServerDiagnostics.CumulatedSubscriptionCount++;
            }
            lock (session.DiagnosticsLock)
                session.SessionDiagnostics.CurrentSubscriptionsCount++;
            return subscription;
        }

        /// <summary>The session's subscription with the id; BadSubscriptionIdInvalid otherwise.</summary>
        public Subscription GetSubscription(Session session, uint id)
        {
            Subscription subscription;
            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue(id, out subscription) || subscription.Session != session)
                    throw new ServiceResultException(StatusCodes.BadSubscriptionIdInvalid, "No such subscription: " + id);
            }
            return subscription;
        }

        public IList<Subscription> GetSubscriptions()
        {
            lock (subscriptions)
                return subscriptions.Values.ToList();
        }

        internal uint NextMonitoredItemId()
        {
            lock (subscriptions)
                return ++lastMonitoredItemId;
        }

        public StatusCode DeleteSubscription(Session session, uint id)
        {
            Subscription subscription;
            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue(id, out subscription) || subscription.Session != session)
                    return StatusCodes.BadSubscriptionIdInvalid;
                subscriptions.Remove(id);
            }
            subscription.Dispose();
            server.NodeManager.DeleteMonitoredItems(new OperationContext(session), subscription.GetItems(), null);
            lock (server.ServerDiagnostics)
                server.ServerDiagnostics.CurrentSubscriptionCount--;
            lock (session.DiagnosticsLock)
                session.SessionDiagnostics.CurrentSubscriptionsCount--;
            return StatusCodes.Good;
        }

        internal void SessionClosing(Session session)
        {
            foreach (Subscription subscription in GetSubscriptions().Where(s => s.Session == session))
                DeleteSubscription(session, subscription.Id);
        }

        public void Dispose()
        {
            foreach (Subscription subscription in GetSubscriptions())
                DeleteSubscription(subscription.Session, subscription.Id);
        }
    }
}
