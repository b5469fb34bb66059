// Stand-in for the OPC UA .NET stack (server side): the master node manager, which holds the
// diagnostics (core) node manager and the application's node managers and routes each
// operation to the manager that owns the node; plus the handles a node manager works with.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Opc.Ua.Server
{
    public interface INodeManager
    {
        IEnumerable<string> NamespaceUris { get; }
        void CreateAddressSpace(IDictionary<NodeId, IList<IReference>> externalReferences);
        void DeleteAddressSpace();
        /// <summary>Adds references (from other managers) to the nodes this manager owns.</summary>
        void AddReferences(IDictionary<NodeId, IList<IReference>> references);
        NodeState FindNodeInAddressSpace(NodeId nodeId);
        void Read(OperationContext context, double maxAge, IList<ReadValueId> nodesToRead, IList<DataValue> values, IList<ServiceResult> errors);
        void Write(OperationContext context, IList<WriteValue> nodesToWrite, IList<ServiceResult> errors);
        bool Browse(OperationContext context, ViewDescription view, BrowseDescription nodeToBrowse, BrowseResult result);
        void Call(OperationContext context, IList<CallMethodRequest> methodsToCall, IList<CallMethodResult> results, IList<ServiceResult> errors);
        void HistoryRead(OperationContext context, HistoryReadDetails details, TimestampsToReturn timestampsToReturn, bool releaseContinuationPoints, IList<HistoryReadValueId> nodesToRead, IList<HistoryReadResult> results, IList<ServiceResult> errors);
        void HistoryUpdate(OperationContext context, Type detailsType, IList<HistoryUpdateDetails> nodesToUpdate, IList<HistoryUpdateResult> results, IList<ServiceResult> errors);
        void CreateMonitoredItems(OperationContext context, Subscription subscription, TimestampsToReturn timestampsToReturn, IList<MonitoredItemCreateRequest> itemsToCreate, IList<ServiceResult> errors, IList<MonitoredItem> monitoredItems);
        void ModifyMonitoredItems(OperationContext context, IList<MonitoredItem> monitoredItems, IList<MonitoredItemModifyRequest> itemsToModify, IList<ServiceResult> errors);
        void DeleteMonitoredItems(OperationContext context, IList<MonitoredItem> monitoredItems, IList<bool> processedItems);
        void SetMonitoringMode(OperationContext context, MonitoringMode monitoringMode, IList<MonitoredItem> monitoredItems, IList<bool> processedItems);
        /// <summary>Queues the retained conditions of the manager's notifiers to the event items.</summary>
        void ConditionRefresh(OperationContext context, IList<MonitoredItem> monitoredItems);
    }

    /// <summary>A node manager's handle on a node of its own.</summary>
    public class NodeHandle
    {
        public NodeHandle() { }

        public NodeHandle(NodeId nodeId, NodeState node)
        {
            NodeId = nodeId;
            Node = node;
            Validated = true;
        }

        public NodeId NodeId { get; set; }
        public NodeState Node { get; set; }
        public bool Validated { get; set; }
        /// <summary>The position of the operation in the request.</summary>
        public int Index { get; set; }
        public object ParsedNodeId { get; set; }
        public NodeId RootId { get; set; }
        public string ComponentPath { get; set; }
        public MonitoredNode2 MonitoredNode { get; set; }
    }

    /// <summary>The state of a browse (its view and what to return).</summary>
    public class ContinuationPoint
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public INodeManager Manager { get; set; }
        public ViewDescription View { get; set; }
        public object NodeToBrowse { get; set; }
        public uint MaxResultsToReturn { get; set; }
        public BrowseDirection BrowseDirection { get; set; }
        public NodeId ReferenceTypeId { get; set; }
        public bool IncludeSubtypes { get; set; }
        public uint NodeClassMask { get; set; }
        public BrowseResultMask ResultMask { get; set; }
        public int Index { get; set; }
        public object Data { get; set; }
    }

    public class MasterNodeManager : IDisposable
    {
        private readonly List<INodeManager> nodeManagers = new List<INodeManager>();

        public MasterNodeManager(IServerInternal server, ApplicationConfiguration configuration, string dynamicNamespaceUri, params INodeManager[] additionalManagers)
        {
            Server = server;
            DiagnosticsNodeManager = new DiagnosticsNodeManager(server, configuration);
            nodeManagers.Add(DiagnosticsNodeManager);
            if (!string.IsNullOrEmpty(dynamicNamespaceUri))
                server.NamespaceUris.Append(dynamicNamespaceUri);
            if (additionalManagers != null)
                nodeManagers.AddRange(additionalManagers.Where(m => m != null));
        }

        private int serverEventItems;

        public IServerInternal Server { get; }
        public DiagnosticsNodeManager DiagnosticsNodeManager { get; }

        /// <summary>How many event items watch the Server object.</summary>
        internal int ServerEventItemCount => serverEventItems;

        internal void ServerEventsMonitored(bool monitored)
        {
            System.Threading.Interlocked.Add(ref serverEventItems, monitored ? 1 : -1);
            foreach (CustomNodeManager2 manager in nodeManagers.OfType<CustomNodeManager2>())
                manager.OnServerEventsMonitored(monitored);
        }

        /// <summary>Builds every address space, then joins the references they made to each other's nodes.</summary>
        public virtual void Startup()
        {
            var externalReferences = new Dictionary<NodeId, IList<IReference>>();
            foreach (INodeManager manager in nodeManagers)
                manager.CreateAddressSpace(externalReferences);
            foreach (INodeManager manager in nodeManagers)
                manager.AddReferences(externalReferences);
        }

        public virtual void Shutdown()
        {
            foreach (INodeManager manager in nodeManagers.AsEnumerable().Reverse())
            {
                try
                {
                    manager.DeleteAddressSpace();
                }
                catch (Exception e)
                {
                    Utils.Trace(e, "DeleteAddressSpace failed.");
                }
            }
        }

        public NodeState FindNode(NodeId nodeId)
        {
            if (NodeId.IsNull(nodeId))
                return null;
            foreach (INodeManager manager in nodeManagers)
            {
                NodeState node = manager.FindNodeInAddressSpace(nodeId);
                if (node != null)
                    return node;
            }
            return null;
        }

        /// <summary>Adds a reference to a node of any manager (both ends when the target is known).</summary>
        public void AddReference(NodeId sourceId, NodeId referenceTypeId, bool isInverse, NodeId targetId)
        {
            var references = new Dictionary<NodeId, IList<IReference>>
            {
                [sourceId] = new List<IReference> { new NodeStateReference(referenceTypeId, isInverse, targetId) }
            };
            foreach (INodeManager manager in nodeManagers)
                manager.AddReferences(references);
        }

        private static T[] Fill<T>(int count, Func<T> create)
        {
            var items = new T[count];
            for (int i = 0; i < count; i++)
                items[i] = create();
            return items;
        }

        public virtual void Read(OperationContext context, double maxAge, TimestampsToReturn timestampsToReturn, IList<ReadValueId> nodesToRead, out DataValueCollection values)
        {
            foreach (ReadValueId item in nodesToRead)
            {
                item.Processed = false;
                item.ParsedIndexRange = NumericRange.Parse(item.IndexRange);
            }
            var results = Fill(nodesToRead.Count, () => new DataValue());
            var errors = new ServiceResult[nodesToRead.Count];
            foreach (INodeManager manager in nodeManagers)
                manager.Read(context, maxAge, nodesToRead, results, errors);
            values = new DataValueCollection();
            for (int i = 0; i < nodesToRead.Count; i++)
            {
                DataValue value = results[i];
                if (!nodesToRead[i].Processed)
                    value = new DataValue(new StatusCode(StatusCodes.BadNodeIdUnknown));
                else if (ServiceResult.IsBad(errors[i]))
                    value = new DataValue(errors[i].StatusCode) { ServerTimestamp = DateTime.UtcNow };
                StripTimestamps(value, timestampsToReturn);
                values.Add(value);
            }
        }

        /// <summary>Clears the timestamps the client did not ask for; true when the server timestamp is kept.</summary>
        internal static bool StripTimestamps(DataValue value, TimestampsToReturn timestampsToReturn)
        {
            if (timestampsToReturn == TimestampsToReturn.Server || timestampsToReturn == TimestampsToReturn.Neither)
                value.SourceTimestamp = DateTime.MinValue;
            if (timestampsToReturn == TimestampsToReturn.Source || timestampsToReturn == TimestampsToReturn.Neither)
            {
                value.ServerTimestamp = DateTime.MinValue;
                return false;
            }
            return true;
        }

        public virtual void Write(OperationContext context, IList<WriteValue> nodesToWrite, out StatusCodeCollection results)
        {
            foreach (WriteValue item in nodesToWrite)
            {
                item.Processed = false;
                item.ParsedIndexRange = NumericRange.Parse(item.IndexRange);
            }
            var errors = new ServiceResult[nodesToWrite.Count];
            foreach (INodeManager manager in nodeManagers)
                manager.Write(context, nodesToWrite, errors);
            results = new StatusCodeCollection();
            for (int i = 0; i < nodesToWrite.Count; i++)
                results.Add(!nodesToWrite[i].Processed && errors[i] == null ? StatusCodes.BadNodeIdUnknown : errors[i]?.StatusCode ?? StatusCodes.Good);
        }

        public virtual void Browse(OperationContext context, ViewDescription view, IList<BrowseDescription> nodesToBrowse, out BrowseResultCollection results)
        {
            results = new BrowseResultCollection();
            foreach (BrowseDescription nodeToBrowse in nodesToBrowse)
            {
                var result = new BrowseResult { StatusCode = StatusCodes.BadNodeIdUnknown };
                foreach (INodeManager manager in nodeManagers)
                {
                    if (manager.Browse(context, view, nodeToBrowse, result))
                        break;
                }
                results.Add(result);
            }
        }

        /// <summary>Follows each path by browse names along hierarchical references.</summary>
        public virtual void TranslateBrowsePathsToNodeIds(OperationContext context, IList<BrowsePath> browsePaths, out BrowsePathResultCollection results)
        {
            results = new BrowsePathResultCollection();
            foreach (BrowsePath path in browsePaths)
            {
                var current = new List<NodeId> { path.StartingNode };
                foreach (RelativePathElement element in path.RelativePath)
                {
                    var next = new List<NodeId>();
                    foreach (NodeId nodeId in current)
                    {
                        var browse = new BrowseDescription
                        {
                            NodeId = nodeId,
                            BrowseDirection = element.IsInverse ? BrowseDirection.Inverse : BrowseDirection.Forward,
                            ReferenceTypeId = element.ReferenceTypeId ?? ReferenceTypeIds.HierarchicalReferences,
                            IncludeSubtypes = element.IncludeSubtypes
                        };
                        BrowseResultCollection found;
                        Browse(context, null, new[] { browse }, out found);
                        next.AddRange(found[0].References.Where(r => r.BrowseName == element.TargetName).Select(r => r.NodeId.ToNodeId()));
                    }
                    current = next;
                }
                var result = new BrowsePathResult { StatusCode = current.Count > 0 ? StatusCodes.Good : StatusCodes.BadNoMatch };
                result.Targets.AddRange(current.Select(n => new BrowsePathTarget { TargetId = n }));
                results.Add(result);
            }
        }

        public virtual void Call(OperationContext context, IList<CallMethodRequest> methodsToCall, out CallMethodResultCollection results)
        {
            var resultArray = Fill(methodsToCall.Count, () => new CallMethodResult());
            var errors = new ServiceResult[methodsToCall.Count];
            for (int i = 0; i < methodsToCall.Count; i++)
            {
                CallMethodRequest request = methodsToCall[i];
                request.Processed = false;
                if (request.MethodId == MethodIds.ConditionType_ConditionRefresh)
                {
                    request.Processed = true;
                    errors[i] = ConditionRefresh(context, request.InputArguments.Count > 0 ? Convert.ToUInt32(request.InputArguments[0].Value) : 0);
                }
            }
            foreach (INodeManager manager in nodeManagers)
                manager.Call(context, methodsToCall, resultArray, errors);
            results = new CallMethodResultCollection();
            for (int i = 0; i < methodsToCall.Count; i++)
            {
                if (!methodsToCall[i].Processed)
                    resultArray[i].StatusCode = StatusCodes.BadNodeIdUnknown;
                else if (errors[i] != null)
                    resultArray[i].StatusCode = errors[i].StatusCode;
                results.Add(resultArray[i]);
            }
        }

        /// <summary>
        /// Resends the retained conditions to the event items of a subscription, between a
        /// RefreshStart and a RefreshEnd event.
        /// </summary>
        public virtual ServiceResult ConditionRefresh(OperationContext context, uint subscriptionId)
        {
            Subscription subscription;
            try
            {
                subscription = Server.SubscriptionManager.GetSubscription(context.Session, subscriptionId);
            }
            catch (ServiceResultException e)
            {
                return e.Result;
            }
            IList<MonitoredItem> items = subscription.GetItems().Where(i => i.IsEventItem).ToList();
            QueueRefreshEvent(items, new RefreshStartEventState(null));
            foreach (INodeManager manager in nodeManagers)
                manager.ConditionRefresh(context, items);
            QueueRefreshEvent(items, new RefreshEndEventState(null));
            return ServiceResult.Good;
        }

        private void QueueRefreshEvent(IEnumerable<MonitoredItem> items, BaseEventState e)
        {
            e.Initialize(Server.DefaultSystemContext, null, EventSeverity.Low, new LocalizedText(e.GetType().Name.Replace("State", string.Empty)));
            e.SourceNode.Value = ObjectIds.Server;
            e.SourceName.Value = "Server";
            foreach (MonitoredItem item in items)
                item.QueueEvent(e);
        }

        public virtual void HistoryRead(OperationContext context, HistoryReadDetails details, TimestampsToReturn timestampsToReturn, bool releaseContinuationPoints, IList<HistoryReadValueId> nodesToRead, out HistoryReadResultCollection results)
        {
            if (details == null)
                throw new ServiceResultException(StatusCodes.BadHistoryOperationInvalid, "No history read details.");
            foreach (HistoryReadValueId item in nodesToRead)
            {
                item.Processed = false;
                item.ParsedIndexRange = NumericRange.Parse(item.IndexRange);
            }
            var resultArray = Fill(nodesToRead.Count, () => new HistoryReadResult());
            var errors = new ServiceResult[nodesToRead.Count];
            foreach (INodeManager manager in nodeManagers)
                manager.HistoryRead(context, details, timestampsToReturn, releaseContinuationPoints, nodesToRead, resultArray, errors);
            results = new HistoryReadResultCollection();
            for (int i = 0; i < nodesToRead.Count; i++)
            {
                if (!nodesToRead[i].Processed)
                    resultArray[i].StatusCode = StatusCodes.BadNodeIdUnknown;
                else if (errors[i] != null)
                    resultArray[i].StatusCode = errors[i].StatusCode;
                results.Add(resultArray[i]);
            }
        }

        public virtual void HistoryUpdate(OperationContext context, IList<HistoryUpdateDetails> historyUpdateDetails, out HistoryUpdateResultCollection results)
        {
            var resultArray = Fill(historyUpdateDetails.Count, () => new HistoryUpdateResult { StatusCode = StatusCodes.BadNodeIdUnknown });
            var errors = new ServiceResult[historyUpdateDetails.Count];
            foreach (Type detailsType in historyUpdateDetails.Where(d => d != null).Select(d => d.GetType()).Distinct().ToList())
            {
                var indexes = Enumerable.Range(0, historyUpdateDetails.Count).Where(i => historyUpdateDetails[i]?.GetType() == detailsType).ToList();
                var group = indexes.Select(i => historyUpdateDetails[i]).ToList();
                var groupResults = indexes.Select(i => resultArray[i]).ToList();
                var groupErrors = new ServiceResult[group.Count];
                foreach (INodeManager manager in nodeManagers)
                    manager.HistoryUpdate(context, detailsType, group, groupResults, groupErrors);
                for (int j = 0; j < indexes.Count; j++)
                    errors[indexes[j]] = groupErrors[j];
            }
            results = new HistoryUpdateResultCollection();
            for (int i = 0; i < historyUpdateDetails.Count; i++)
            {
                if (errors[i] != null)
                    resultArray[i].StatusCode = errors[i].StatusCode;
                results.Add(resultArray[i]);
            }
        }

        public virtual void CreateMonitoredItems(OperationContext context, Subscription subscription, TimestampsToReturn timestampsToReturn, IList<MonitoredItemCreateRequest> itemsToCreate, out List<MonitoredItemCreateResult> results)
        {
            foreach (MonitoredItemCreateRequest item in itemsToCreate)
            {
                item.Processed = false;
                item.ItemToMonitor.ParsedIndexRange = NumericRange.Parse(item.ItemToMonitor.IndexRange);
            }
            var errors = new ServiceResult[itemsToCreate.Count];
            var items = new MonitoredItem[itemsToCreate.Count];
            foreach (INodeManager manager in nodeManagers)
                manager.CreateMonitoredItems(context, subscription, timestampsToReturn, itemsToCreate, errors, items);
            results = new List<MonitoredItemCreateResult>();
            for (int i = 0; i < itemsToCreate.Count; i++)
            {
                var result = new MonitoredItemCreateResult();
                if (!itemsToCreate[i].Processed)
                    result.StatusCode = StatusCodes.BadNodeIdUnknown;
                else if (ServiceResult.IsBad(errors[i]) || items[i] == null)
                    result.StatusCode = errors[i]?.StatusCode ?? StatusCodes.BadInternalError;
                else
                {
                    subscription.Add(items[i]);
                    result.MonitoredItemId = items[i].Id;
                    result.RevisedSamplingInterval = items[i].SamplingInterval;
                    result.RevisedQueueSize = items[i].QueueSize;
                }
                results.Add(result);
            }
            lock (context.Session.DiagnosticsLock)
                context.Session.SessionDiagnostics.CurrentMonitoredItemsCount += (uint)results.Count(r => StatusCode.IsGood(r.StatusCode));
        }

        public virtual void ModifyMonitoredItems(OperationContext context, IList<MonitoredItem> monitoredItems, IList<MonitoredItemModifyRequest> itemsToModify, IList<ServiceResult> errors)
        {
            foreach (INodeManager manager in nodeManagers)
                manager.ModifyMonitoredItems(context, monitoredItems, itemsToModify, errors);
        }

        public virtual void DeleteMonitoredItems(OperationContext context, IList<MonitoredItem> monitoredItems, IList<bool> processedItems)
        {
            var processed = processedItems ?? new bool[monitoredItems.Count];
            foreach (INodeManager manager in nodeManagers)
                manager.DeleteMonitoredItems(context, monitoredItems, processed);
            if (context.Session != null)
            {
                lock (context.Session.DiagnosticsLock)
                {
                    uint count = context.Session.SessionDiagnostics.CurrentMonitoredItemsCount;
                    context.Session.SessionDiagnostics.CurrentMonitoredItemsCount = (uint)Math.Max(0, (long)count - monitoredItems.Count);
                }
            }
        }

        public virtual void SetMonitoringMode(OperationContext context, MonitoringMode monitoringMode, IList<MonitoredItem> monitoredItems, IList<bool> processedItems)
        {
            foreach (INodeManager manager in nodeManagers)
                manager.SetMonitoringMode(context, monitoringMode, monitoredItems, processedItems);
        }

        public void Dispose()
        {
            foreach (INodeManager manager in nodeManagers)
                (manager as IDisposable)?.Dispose();
        }
    }
}
