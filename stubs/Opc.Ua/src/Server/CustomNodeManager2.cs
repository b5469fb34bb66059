// Stand-in for the OPC UA .NET stack (server side): CustomNodeManager2, the base of a node
// manager that keeps its nodes in memory (PredefinedNodes). It finds a node through the
// overridable GetManagerHandle/ValidateNode pair and serves read, write, browse, call, history
// (dispatched to HistoryReadRawModified/Processed/AtTime/Events and HistoryUpdate*/Delete*) and
// monitored items: data items get a node's value whenever ClearChangeMasks reports a change
// (computed values are sampled), event items get the events reported on their notifier.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Opc.Ua.Server
{
    /// <summary>The monitored items of one node, hooked to the node's change and event reports.</summary>
    public class MonitoredNode2
    {
        private Timer samplingTimer;
        private double samplingInterval;

        public MonitoredNode2(CustomNodeManager2 nodeManager, NodeState node)
        {
            NodeManager = nodeManager;
            Node = node;
        }

        public CustomNodeManager2 NodeManager { get; }
        public NodeState Node { get; }
        public List<MonitoredItem> DataChangeMonitoredItems { get; } = new List<MonitoredItem>();
        public List<MonitoredItem> EventMonitoredItems { get; } = new List<MonitoredItem>();
        public bool IsMonitoringRequired => DataChangeMonitoredItems.Count > 0 || EventMonitoredItems.Count > 0;

        public void Add(MonitoredItem item)
        {
            lock (this)
                AddItem(item);
        }

        private void AddItem(MonitoredItem item)
        {
            if (item.IsEventItem)
            {
                if (EventMonitoredItems.Count == 0)
                    Node.OnReportEvent += OnReportEvent;
                EventMonitoredItems.Add(item);
                Node.SetAreEventsMonitored(NodeManager.SystemContext, true, true);
                return;
            }
            if (DataChangeMonitoredItems.Count == 0)
                Node.OnStateChanged += OnMonitoredNodeChanged;
            DataChangeMonitoredItems.Add(item);
            UpdateSampling();
        }

        public void Remove(MonitoredItem item)
        {
            lock (this)
                RemoveItem(item);
        }

        private void RemoveItem(MonitoredItem item)
        {
            if (EventMonitoredItems.Remove(item))
            {
                if (EventMonitoredItems.Count == 0)
                    Node.OnReportEvent -= OnReportEvent;
                Node.SetAreEventsMonitored(NodeManager.SystemContext, false, true);
            }
            if (DataChangeMonitoredItems.Remove(item) && DataChangeMonitoredItems.Count == 0)
                Node.OnStateChanged -= OnMonitoredNodeChanged;
            UpdateSampling();
        }

        /// <summary>Reads the item's attribute in its session's context and queues the value.</summary>
        public void QueueValue(ISystemContext context, MonitoredItem item)
        {
            var value = new DataValue();
            ServiceResult error = Node.ReadAttribute(item.GetContext(NodeManager.SystemContext), item.AttributeId, item.IndexRange, item.DataEncoding, value);
            item.QueueValue(value, error);
        }

        public void OnMonitoredNodeChanged(ISystemContext context, NodeState node, NodeStateChangeMasks changes)
        {
            List<MonitoredItem> items;
            lock (this)
                items = DataChangeMonitoredItems.ToList();
            foreach (MonitoredItem item in items)
            {
                if (item.AttributeId == Attributes.Value && (changes & (NodeStateChangeMasks.Value | NodeStateChangeMasks.StatusCode | NodeStateChangeMasks.NonValue)) == 0)
                    continue;
                QueueValue(context, item);
            }
        }

        public void OnReportEvent(ISystemContext context, NodeState node, IFilterTarget e)
        {
            List<MonitoredItem> items;
            lock (this)
                items = EventMonitoredItems.ToList();
            foreach (MonitoredItem item in items)
                item.QueueEvent(e);
        }

        /// <summary>A sampled node (see CustomNodeManager2.IsSampled) is read at the fastest item's interval.</summary>
        private void UpdateSampling()
        {
            bool sampled = NodeManager.IsSampled(Node);
            double interval = DataChangeMonitoredItems.Count == 0 || !sampled ? 0 : Math.Max(100, DataChangeMonitoredItems.Min(i => i.SamplingInterval));
            if (interval == samplingInterval)
                return;
            samplingInterval = interval;
            samplingTimer?.Dispose();
            samplingTimer = interval <= 0 ? null : new Timer(_ =>
            {
                try
                {
                    List<MonitoredItem> items;
                    lock (this)
                        items = DataChangeMonitoredItems.ToList();
                    lock (NodeManager.Lock)
                    {
                        foreach (MonitoredItem item in items)
                            QueueValue(NodeManager.SystemContext, item);
                    }
                }
                catch (Exception e)
                {
                    Utils.Trace(e, "Sampling failed.");
                }
            }, null, (int)interval, (int)interval);
        }
    }

    public class CustomNodeManager2 : INodeManager, INodeIdFactory, IDisposable
    {
        private readonly List<NodeState> rootNotifiers = new List<NodeState>();
        private ushort[] namespaceIndexes = new ushort[0];
        private string[] namespaceUris = new string[0];
        private long lastUsedId;

        protected CustomNodeManager2(IServerInternal server, params string[] namespaceUris) : this(server, null, namespaceUris) { }

        protected CustomNodeManager2(IServerInternal server, ApplicationConfiguration configuration, params string[] namespaceUris)
        {
            Server = server ?? throw new ArgumentNullException(nameof(server));
            SystemContext = server.DefaultSystemContext.Copy();
            SystemContext.NodeIdFactory = this;
            PredefinedNodes = new Dictionary<NodeId, NodeState>();
            MonitoredNodes = new Dictionary<NodeId, MonitoredNode2>();
            if (namespaceUris != null && namespaceUris.Length > 0)
                SetNamespaces(namespaceUris);
        }

        public IServerInternal Server { get; }
        public ServerSystemContext SystemContext { get; }
        public object Lock { get; } = new object();
        public string AliasRoot { get; set; }
        protected Dictionary<NodeId, NodeState> PredefinedNodes { get; }
        protected Dictionary<NodeId, MonitoredNode2> MonitoredNodes { get; }

        public ushort NamespaceIndex => namespaceIndexes.Length > 0 ? namespaceIndexes[0] : (ushort)0;

        public IEnumerable<string> NamespaceUris
        {
            get => namespaceUris;
            protected set => SetNamespaces(value?.ToArray());
        }

        /// <summary>Registers the namespaces with the server; the first is the manager's own.</summary>
        protected void SetNamespaces(params string[] namespaceUris)
        {
            this.namespaceUris = namespaceUris ?? new string[0];
            namespaceIndexes = this.namespaceUris.Select(uri => (ushort)Server.NamespaceUris.Append(uri)).ToArray();
        }

        public bool IsNodeIdInNamespace(NodeId nodeId) => !NodeId.IsNull(nodeId) && namespaceIndexes.Contains(nodeId.NamespaceIndex);

        /// <summary>A new numeric id in the manager's namespace.</summary>
        public virtual NodeId New(ISystemContext context, NodeState node)
        {
            return new NodeId((uint)Interlocked.Increment(ref lastUsedId), NamespaceIndex);
        }

        #region Address space
        public virtual void CreateAddressSpace(IDictionary<NodeId, IList<IReference>> externalReferences) { }

        public virtual void DeleteAddressSpace()
        {
            lock (Lock)
            {
                foreach (NodeState node in PredefinedNodes.Values.ToList())
                    node.Delete(SystemContext);
                PredefinedNodes.Clear();
                rootNotifiers.Clear();
            }
        }

        /// <summary>Registers the node and its children (those with ids); a type node joins the type tree.</summary>
        protected virtual void AddPredefinedNode(ISystemContext context, NodeState node)
        {
            lock (Lock)
            {
                AddNodeAndChildren(context, node);
            }
            JoinExternalReferences(node);
        }

        private void AddNodeAndChildren(ISystemContext context, NodeState node)
        {
            if (!NodeId.IsNull(node.NodeId))
                PredefinedNodes[node.NodeId] = node;
            if (node is BaseTypeState type && !NodeId.IsNull(type.SuperTypeId))
                Server.TypeTree.AddSubtype(type.NodeId, type.SuperTypeId);
            var children = new List<BaseInstanceState>();
            node.GetChildren(context, children);
            foreach (BaseInstanceState child in children)
                AddNodeAndChildren(context, child);
        }

        /// <summary>References to nodes of other managers get their reverse at once (the server's Objects folder...).</summary>
        private void JoinExternalReferences(NodeState node)
        {
            MasterNodeManager master = Server.NodeManager;
            if (master == null || NodeId.IsNull(node.NodeId))
                return;
            var references = new List<IReference>();
            node.GetReferences(SystemContext, references);
            foreach (IReference reference in references)
            {
                NodeId target = reference.TargetId?.ToNodeId();
                if (NodeId.IsNull(target) || IsNodeIdInNamespace(target))
                    continue;
                master.AddReference(target, reference.ReferenceTypeId, !reference.IsInverse, node.NodeId);
            }
        }

        public NodeState FindPredefinedNode(NodeId nodeId, Type expectedType)
        {
            if (NodeId.IsNull(nodeId))
                return null;
            NodeState node;
            lock (Lock)
            {
                if (!PredefinedNodes.TryGetValue(nodeId, out node))
                    return null;
            }
            return expectedType == null || expectedType.IsInstanceOfType(node) ? node : null;
        }

        public T FindPredefinedNode<T>(NodeId nodeId) where T : NodeState => FindPredefinedNode(nodeId, typeof(T)) as T;

        public virtual NodeState FindNodeInAddressSpace(NodeId nodeId)
        {
            if (NodeId.IsNull(nodeId))
                return null;
            lock (Lock)
            {
                var cache = new Dictionary<NodeId, NodeState>();
                NodeHandle handle = GetManagerHandle(SystemContext, nodeId, cache);
                return handle == null ? null : ValidateNode(SystemContext, handle, cache);
            }
        }

        /// <summary>For each reference of the predefined nodes, the reverse is added to its target (or passed on when the target is not here).</summary>
        protected virtual void AddReverseReferences(IDictionary<NodeId, IList<IReference>> externalReferences)
        {
            lock (Lock)
            {
                foreach (NodeState source in PredefinedNodes.Values.ToList())
                {
                    var references = new List<IReference>();
                    source.GetReferences(SystemContext, references);
                    foreach (IReference reference in references)
                    {
                        NodeId targetId = reference.TargetId?.ToNodeId();
                        if (NodeId.IsNull(targetId) || reference.TargetId.IsAbsolute)
                            continue;
                        NodeState target;
                        if (PredefinedNodes.TryGetValue(targetId, out target))
                        {
                            target.AddReference(reference.ReferenceTypeId, !reference.IsInverse, source.NodeId);
                            continue;
                        }
                        if (IsNodeIdInNamespace(targetId))
                            continue;
                        IList<IReference> list;
                        if (!externalReferences.TryGetValue(targetId, out list))
                            externalReferences[targetId] = list = new List<IReference>();
                        list.Add(new NodeStateReference(reference.ReferenceTypeId, !reference.IsInverse, source.NodeId));
                    }
                }
            }
        }

        public virtual void AddReferences(IDictionary<NodeId, IList<IReference>> references)
        {
            lock (Lock)
            {
                foreach (KeyValuePair<NodeId, IList<IReference>> entry in references)
                {
                    NodeState node;
                    if (!PredefinedNodes.TryGetValue(entry.Key, out node))
                        continue;
                    foreach (IReference reference in entry.Value)
                        node.AddReference(reference.ReferenceTypeId, reference.IsInverse, reference.TargetId);
                }
            }
        }

        /// <summary>
        /// Makes the node a root notifier: events reported on it go to the Server object (and so
        /// to every subscription that monitors the server's events).
        /// </summary>
        protected virtual void AddRootNotifier(NodeState notifier)
        {
            lock (Lock)
            {
                if (rootNotifiers.Contains(notifier))
                    return;
                rootNotifiers.Add(notifier);
                notifier.OnReportEvent += OnReportEventToServer;
                int serverItems = Server.NodeManager?.ServerEventItemCount ?? 0;
                for (int i = 0; i < serverItems; i++)
                    notifier.SetAreEventsMonitored(SystemContext, true, true);
            }
            if (!NodeId.IsNull(notifier.NodeId))
                Server.NodeManager?.AddReference(ObjectIds.Server, ReferenceTypeIds.HasNotifier, false, notifier.NodeId);
        }

        /// <summary>An event item on the Server object watches the events of every root notifier's tree.</summary>
        internal void OnServerEventsMonitored(bool monitored)
        {
            List<NodeState> roots;
            lock (Lock)
                roots = rootNotifiers.ToList();
            foreach (NodeState notifier in roots)
                notifier.SetAreEventsMonitored(SystemContext, monitored, true);
        }

        private void OnReportEventToServer(ISystemContext context, NodeState node, IFilterTarget e)
        {
            Server.ReportEvent(context, e);
        }
        #endregion

        #region Handles
        /// <summary>The handle of a node of this manager (a predefined node); null for other nodes.</summary>
        protected virtual NodeHandle GetManagerHandle(ServerSystemContext context, NodeId nodeId, IDictionary<NodeId, NodeState> cache)
        {
            if (!IsNodeIdInNamespace(nodeId))
                return null;
            lock (Lock)
            {
                NodeState node;
                if (PredefinedNodes.TryGetValue(nodeId, out node))
                    return new NodeHandle(nodeId, node);
            }
            return null;
        }

        /// <summary>The node of a handle that is not yet validated (looked up in the cache and the predefined nodes).</summary>
        protected virtual NodeState ValidateNode(ServerSystemContext context, NodeHandle handle, IDictionary<NodeId, NodeState> cache)
        {
            if (handle == null)
                return null;
            if (handle.Validated)
                return handle.Node;
            NodeState node;
            if (cache != null && cache.TryGetValue(handle.NodeId, out node) && node != null)
            {
                handle.Node = node;
                handle.Validated = true;
                return node;
            }
            lock (Lock)
            {
                if (!PredefinedNodes.TryGetValue(handle.NodeId, out node))
                {
                    NodeState root;
                    if (handle.RootId == null || !PredefinedNodes.TryGetValue(handle.RootId, out root))
                        return null;
                    node = string.IsNullOrEmpty(handle.ComponentPath) ? root : root.FindChildBySymbolicName(context, handle.ComponentPath);
                    if (node == null)
                        return null;
                }
            }
            handle.Node = node;
            handle.Validated = true;
            if (cache != null)
                cache[handle.NodeId] = node;
            return node;
        }

        /// <summary>The handles of the items (by index) not yet processed that are this manager's nodes; those get marked processed.</summary>
        private List<NodeHandle> GetHandles(ServerSystemContext context, int count, IDictionary<NodeId, NodeState> cache, Func<int, NodeId> nodeId, Func<int, bool> processed, Action<int> markProcessed)
        {
            var handles = new List<NodeHandle>();
            lock (Lock)
            {
                for (int i = 0; i < count; i++)
                {
                    if (processed(i))
                        continue;
                    NodeHandle handle = GetManagerHandle(context, nodeId(i), cache);
                    if (handle == null)
                        continue;
                    markProcessed(i);
                    handle.Index = i;
                    handles.Add(handle);
                }
            }
            return handles;
        }

        protected ServerSystemContext GetContext(OperationContext context) => SystemContext.Copy(context);
        #endregion

        #region Read, write, browse, call
        public virtual void Read(OperationContext context, double maxAge, IList<ReadValueId> nodesToRead, IList<DataValue> values, IList<ServiceResult> errors)
        {
            ServerSystemContext systemContext = GetContext(context);
            var cache = new Dictionary<NodeId, NodeState>();
            lock (Lock)
            {
                foreach (NodeHandle handle in GetHandles(systemContext, nodesToRead.Count, cache, i => nodesToRead[i].NodeId, i => nodesToRead[i].Processed, i => nodesToRead[i].Processed = true))
                {
                    int i = handle.Index;
                    ReadValueId nodeToRead = nodesToRead[i];
                    NodeState node = ValidateNode(systemContext, handle, cache);
                    if (node == null)
                    {
                        errors[i] = StatusCodes.BadNodeIdUnknown;
                        continue;
                    }
                    errors[i] = node.ReadAttribute(systemContext, nodeToRead.AttributeId, nodeToRead.ParsedIndexRange, nodeToRead.DataEncoding, values[i]);
                }
            }
        }

        public virtual void Write(OperationContext context, IList<WriteValue> nodesToWrite, IList<ServiceResult> errors)
        {
            ServerSystemContext systemContext = GetContext(context);
            var cache = new Dictionary<NodeId, NodeState>();
            lock (Lock)
            {
                foreach (NodeHandle handle in GetHandles(systemContext, nodesToWrite.Count, cache, i => nodesToWrite[i].NodeId, i => nodesToWrite[i].Processed, i => nodesToWrite[i].Processed = true))
                {
                    int i = handle.Index;
                    WriteValue nodeToWrite = nodesToWrite[i];
                    NodeState node = ValidateNode(systemContext, handle, cache);
                    if (node == null)
                    {
                        errors[i] = StatusCodes.BadNodeIdUnknown;
                        continue;
                    }
                    errors[i] = node.WriteAttribute(systemContext, nodeToWrite.AttributeId, nodeToWrite.ParsedIndexRange, nodeToWrite.Value ?? new DataValue());
                    if (ServiceResult.IsGood(errors[i]))
                        node.ClearChangeMasks(systemContext, false);
                }
            }
        }

        protected virtual bool IsNodeInView(ServerSystemContext context, ContinuationPoint continuationPoint, NodeState node) => true;

        protected virtual bool IsReferenceInView(ServerSystemContext context, ContinuationPoint continuationPoint, IReference reference) => true;

        /// <summary>The references of a node: its children, its parent, its own references and its type definition.</summary>
        public virtual bool Browse(OperationContext context, ViewDescription view, BrowseDescription nodeToBrowse, BrowseResult result)
        {
            ServerSystemContext systemContext = GetContext(context);
            var cache = new Dictionary<NodeId, NodeState>();
            lock (Lock)
            {
                NodeHandle handle = GetManagerHandle(systemContext, nodeToBrowse.NodeId, cache);
                if (handle == null)
                    return false;
                NodeState node = ValidateNode(systemContext, handle, cache);
                if (node == null)
                {
                    result.StatusCode = StatusCodes.BadNodeIdUnknown;
                    return true;
                }
                var continuationPoint = new ContinuationPoint
                {
                    Manager = this,
                    View = view == null || NodeId.IsNull(view.ViewId) ? null : view,
                    NodeToBrowse = handle,
                    BrowseDirection = nodeToBrowse.BrowseDirection,
                    ReferenceTypeId = nodeToBrowse.ReferenceTypeId,
                    IncludeSubtypes = nodeToBrowse.IncludeSubtypes,
                    NodeClassMask = nodeToBrowse.NodeClassMask,
                    ResultMask = (BrowseResultMask)nodeToBrowse.ResultMask
                };
                var candidates = new List<KeyValuePair<IReference, NodeState>>();
                var children = new List<BaseInstanceState>();
                node.GetChildren(systemContext, children);
                foreach (BaseInstanceState child in children)
                {
                    if (NodeId.IsNull(child.NodeId))
                        continue;
                    NodeId referenceType = child.ReferenceTypeId ?? (child is PropertyState ? ReferenceTypeIds.HasProperty : ReferenceTypeIds.HasComponent);
                    candidates.Add(new KeyValuePair<IReference, NodeState>(new NodeStateReference(referenceType, false, child.NodeId), child));
                }
                if (node is BaseInstanceState instance)
                {
                    if (instance.Parent != null && !NodeId.IsNull(instance.Parent.NodeId))
                    {
                        NodeId referenceType = instance.ReferenceTypeId ?? ReferenceTypeIds.HasComponent;
                        candidates.Add(new KeyValuePair<IReference, NodeState>(new NodeStateReference(referenceType, true, instance.Parent.NodeId), instance.Parent));
                    }
                    if (!NodeId.IsNull(instance.TypeDefinitionId))
                        candidates.Add(new KeyValuePair<IReference, NodeState>(new NodeStateReference(ReferenceTypeIds.HasTypeDefinition, false, instance.TypeDefinitionId), null));
                }
                var references = new List<IReference>();
                node.GetReferences(systemContext, references);
                foreach (IReference reference in references)
                {
                    if (candidates.Any(c => c.Key.Equals(reference)))
                        continue;
                    candidates.Add(new KeyValuePair<IReference, NodeState>(reference, null));
                }

                result.StatusCode = StatusCodes.Good;
                foreach (KeyValuePair<IReference, NodeState> candidate in candidates)
                {
                    IReference reference = candidate.Key;
                    if (nodeToBrowse.BrowseDirection == BrowseDirection.Forward && reference.IsInverse)
                        continue;
                    if (nodeToBrowse.BrowseDirection == BrowseDirection.Inverse && !reference.IsInverse)
                        continue;
                    if (!NodeId.IsNull(nodeToBrowse.ReferenceTypeId) && reference.ReferenceTypeId != nodeToBrowse.ReferenceTypeId
                        && !(nodeToBrowse.IncludeSubtypes && Server.TypeTree.IsTypeOf(reference.ReferenceTypeId, nodeToBrowse.ReferenceTypeId)))
                        continue;
                    if (!IsReferenceInView(systemContext, continuationPoint, reference))
                        continue;
                    NodeState target = candidate.Value ?? FindTarget(reference.TargetId?.ToNodeId());
                    if (nodeToBrowse.NodeClassMask != 0 && (target == null || ((uint)target.NodeClass & nodeToBrowse.NodeClassMask) == 0))
                        continue;
                    result.References.Add(new ReferenceDescription
                    {
                        ReferenceTypeId = reference.ReferenceTypeId,
                        IsForward = !reference.IsInverse,
                        NodeId = reference.TargetId,
                        BrowseName = target?.BrowseName,
                        DisplayName = target?.DisplayName,
                        NodeClass = target?.NodeClass ?? (reference.ReferenceTypeId == ReferenceTypeIds.HasTypeDefinition ? NodeClass.ObjectType : NodeClass.Unspecified),
                        TypeDefinition = (target as BaseInstanceState)?.TypeDefinitionId
                    });
                }
                return true;
            }
        }

        private NodeState FindTarget(NodeId targetId)
        {
            if (NodeId.IsNull(targetId))
                return null;
            NodeState node;
            if (PredefinedNodes.TryGetValue(targetId, out node))
                return node;
            return IsNodeIdInNamespace(targetId) ? FindNodeInAddressSpace(targetId) : Server.NodeManager?.FindNode(targetId);
        }

        private static readonly Dictionary<NodeId, string[]> StandardMethods = new Dictionary<NodeId, string[]>
        {
            { MethodIds.ConditionType_Enable, new[] { "Enable" } },
            { MethodIds.ConditionType_Disable, new[] { "Disable" } },
            { MethodIds.ConditionType_AddComment, new[] { "AddComment" } },
            { MethodIds.AcknowledgeableConditionType_Acknowledge, new[] { "Acknowledge" } },
            { MethodIds.AcknowledgeableConditionType_Confirm, new[] { "Confirm" } },
            { MethodIds.DialogConditionType_Respond, new[] { "Respond" } },
            { MethodIds.AlarmConditionType_ShelvingState_Unshelve, new[] { "ShelvingState", "Unshelve" } },
            { MethodIds.AlarmConditionType_ShelvingState_OneShotShelve, new[] { "ShelvingState", "OneShotShelve" } },
            { MethodIds.AlarmConditionType_ShelvingState_TimedShelve, new[] { "ShelvingState", "TimedShelve" } },
            { MethodIds.ShelvedStateMachineType_Unshelve, new[] { "ShelvingState", "Unshelve" } },
            { MethodIds.ShelvedStateMachineType_OneShotShelve, new[] { "ShelvingState", "OneShotShelve" } },
            { MethodIds.ShelvedStateMachineType_TimedShelve, new[] { "ShelvingState", "TimedShelve" } }
        };

        /// <summary>
        /// Calls the method on the object: the method is a component of the object, or the
        /// object's method of a standard method id (a condition's Acknowledge...).
        /// </summary>
        public virtual void Call(OperationContext context, IList<CallMethodRequest> methodsToCall, IList<CallMethodResult> results, IList<ServiceResult> errors)
        {
            ServerSystemContext systemContext = GetContext(context);
            var cache = new Dictionary<NodeId, NodeState>();
            for (int i = 0; i < methodsToCall.Count; i++)
            {
                CallMethodRequest request = methodsToCall[i];
                if (request.Processed)
                    continue;
                MethodState method;
                NodeState objectNode;
                lock (Lock)
                {
                    NodeHandle objectHandle = GetManagerHandle(systemContext, request.ObjectId, cache);
                    NodeHandle methodHandle = GetManagerHandle(systemContext, request.MethodId, cache);
                    if (objectHandle == null && methodHandle == null)
                        continue;
                    request.Processed = true;
                    objectNode = ValidateNode(systemContext, objectHandle, cache);
                    method = ValidateNode(systemContext, methodHandle, cache) as MethodState;
                    string[] path;
                    if (method == null && objectNode != null && StandardMethods.TryGetValue(request.MethodId, out path))
                    {
                        NodeState found = objectNode;
                        foreach (string name in path)
                            found = found?.FindChild(systemContext, new QualifiedName(name));
                        method = found as MethodState;
                    }
                }
                if (objectNode == null)
                {
                    errors[i] = StatusCodes.BadNodeIdUnknown;
                    continue;
                }
                if (method == null)
                {
                    errors[i] = StatusCodes.BadMethodInvalid;
                    continue;
                }
                var argumentErrors = new List<ServiceResult>();
                var outputs = new List<Variant>();
                try
                {
                    errors[i] = method.Call(systemContext, request.ObjectId, request.InputArguments, argumentErrors, outputs);
                }
                catch (ServiceResultException e)
                {
                    errors[i] = e.Result;
                }
                catch (Exception e)
                {
                    errors[i] = new ServiceResult(e, StatusCodes.BadInternalError, null, null, null);
                }
                results[i].InputArgumentResults = new StatusCodeCollection(argumentErrors.Select(a => a?.StatusCode ?? StatusCodes.Good));
                results[i].OutputArguments = new VariantCollection(outputs);
            }
        }
        #endregion

        #region History
        public virtual void HistoryRead(OperationContext context, HistoryReadDetails details, TimestampsToReturn timestampsToReturn, bool releaseContinuationPoints, IList<HistoryReadValueId> nodesToRead, IList<HistoryReadResult> results, IList<ServiceResult> errors)
        {
            ServerSystemContext systemContext = GetContext(context);
            var cache = new Dictionary<NodeId, NodeState>();
            List<NodeHandle> nodesToProcess = GetHandles(systemContext, nodesToRead.Count, cache, i => nodesToRead[i].NodeId, i => nodesToRead[i].Processed, i => nodesToRead[i].Processed = true);
            if (nodesToProcess.Count == 0)
                return;
            if (releaseContinuationPoints)
            {
                HistoryReleaseContinuationPoints(systemContext, nodesToRead, errors, nodesToProcess, cache);
                return;
            }
            switch (details)
            {
                case ReadRawModifiedDetails raw:
                    HistoryReadRawModified(systemContext, raw, timestampsToReturn, nodesToRead, results, errors, nodesToProcess, cache);
                    break;
                case ReadProcessedDetails processed:
                    HistoryReadProcessed(systemContext, processed, timestampsToReturn, nodesToRead, results, errors, nodesToProcess, cache);
                    break;
                case ReadAtTimeDetails atTime:
                    HistoryReadAtTime(systemContext, atTime, timestampsToReturn, nodesToRead, results, errors, nodesToProcess, cache);
                    break;
                case ReadEventDetails events:
                    HistoryReadEvents(systemContext, events, timestampsToReturn, nodesToRead, results, errors, nodesToProcess, cache);
                    break;
                default:
                    foreach (NodeHandle handle in nodesToProcess)
                        errors[handle.Index] = StatusCodes.BadHistoryOperationInvalid;
                    break;
            }
        }

        private static void Unsupported(IList<ServiceResult> errors, List<NodeHandle> nodesToProcess)
        {
            foreach (NodeHandle handle in nodesToProcess)
                errors[handle.Index] = StatusCodes.BadHistoryOperationUnsupported;
        }

        protected virtual void HistoryReleaseContinuationPoints(ServerSystemContext context, IList<HistoryReadValueId> nodesToRead, IList<ServiceResult> errors, List<NodeHandle> nodesToProcess, IDictionary<NodeId, NodeState> cache)
        {
            foreach (NodeHandle handle in nodesToProcess)
                errors[handle.Index] = ServiceResult.Good;
        }

        protected virtual void HistoryReadRawModified(ServerSystemContext context, ReadRawModifiedDetails details, TimestampsToReturn timestampsToReturn, IList<HistoryReadValueId> nodesToRead, IList<HistoryReadResult> results, IList<ServiceResult> errors, List<NodeHandle> nodesToProcess, IDictionary<NodeId, NodeState> cache)
            => Unsupported(errors, nodesToProcess);

        protected virtual void HistoryReadProcessed(ServerSystemContext context, ReadProcessedDetails details, TimestampsToReturn timestampsToReturn, IList<HistoryReadValueId> nodesToRead, IList<HistoryReadResult> results, IList<ServiceResult> errors, List<NodeHandle> nodesToProcess, IDictionary<NodeId, NodeState> cache)
            => Unsupported(errors, nodesToProcess);

        protected virtual void HistoryReadAtTime(ServerSystemContext context, ReadAtTimeDetails details, TimestampsToReturn timestampsToReturn, IList<HistoryReadValueId> nodesToRead, IList<HistoryReadResult> results, IList<ServiceResult> errors, List<NodeHandle> nodesToProcess, IDictionary<NodeId, NodeState> cache)
            => Unsupported(errors, nodesToProcess);

        protected virtual void HistoryReadEvents(ServerSystemContext context, ReadEventDetails details, TimestampsToReturn timestampsToReturn, IList<HistoryReadValueId> nodesToRead, IList<HistoryReadResult> results, IList<ServiceResult> errors, List<NodeHandle> nodesToProcess, IDictionary<NodeId, NodeState> cache)
            => Unsupported(errors, nodesToProcess);

        public virtual void HistoryUpdate(OperationContext context, Type detailsType, IList<HistoryUpdateDetails> nodesToUpdate, IList<HistoryUpdateResult> results, IList<ServiceResult> errors)
        {
            ServerSystemContext systemContext = GetContext(context);
            var cache = new Dictionary<NodeId, NodeState>();
            List<NodeHandle> nodesToProcess = GetHandles(systemContext, nodesToUpdate.Count, cache, i => nodesToUpdate[i].NodeId, i => errors[i] != null, i => { });
            if (nodesToProcess.Count == 0)
                return;
            foreach (NodeHandle handle in nodesToProcess)
                errors[handle.Index] = StatusCodes.BadHistoryOperationUnsupported;
            if (detailsType == typeof(UpdateDataDetails))
                HistoryUpdateData(systemContext, nodesToUpdate.Cast<UpdateDataDetails>().ToList(), results, errors, nodesToProcess, cache);
            else if (detailsType == typeof(UpdateStructureDataDetails))
                HistoryUpdateStructureData(systemContext, nodesToUpdate.Cast<UpdateStructureDataDetails>().ToList(), results, errors, nodesToProcess, cache);
            else if (detailsType == typeof(UpdateEventDetails))
                HistoryUpdateEvents(systemContext, nodesToUpdate.Cast<UpdateEventDetails>().ToList(), results, errors, nodesToProcess, cache);
            else if (detailsType == typeof(DeleteRawModifiedDetails))
                HistoryDeleteRawModified(systemContext, nodesToUpdate.Cast<DeleteRawModifiedDetails>().ToList(), results, errors, nodesToProcess, cache);
            else if (detailsType == typeof(DeleteAtTimeDetails))
                HistoryDeleteAtTime(systemContext, nodesToUpdate.Cast<DeleteAtTimeDetails>().ToList(), results, errors, nodesToProcess, cache);
            else if (detailsType == typeof(DeleteEventDetails))
                HistoryDeleteEvents(systemContext, nodesToUpdate.Cast<DeleteEventDetails>().ToList(), results, errors, nodesToProcess, cache);
            foreach (NodeHandle handle in nodesToProcess)
            {
                if (errors[handle.Index] == null)
                    errors[handle.Index] = ServiceResult.Good;
            }
        }

        protected virtual void HistoryUpdateData(ServerSystemContext context, IList<UpdateDataDetails> nodesToUpdate, IList<HistoryUpdateResult> results, IList<ServiceResult> errors, List<NodeHandle> nodesToProcess, IDictionary<NodeId, NodeState> cache)
            => Unsupported(errors, nodesToProcess);

        protected virtual void HistoryUpdateStructureData(ServerSystemContext context, IList<UpdateStructureDataDetails> nodesToUpdate, IList<HistoryUpdateResult> results, IList<ServiceResult> errors, List<NodeHandle> nodesToProcess, IDictionary<NodeId, NodeState> cache)
            => Unsupported(errors, nodesToProcess);

        protected virtual void HistoryUpdateEvents(ServerSystemContext context, IList<UpdateEventDetails> nodesToUpdate, IList<HistoryUpdateResult> results, IList<ServiceResult> errors, List<NodeHandle> nodesToProcess, IDictionary<NodeId, NodeState> cache)
            => Unsupported(errors, nodesToProcess);

        protected virtual void HistoryDeleteRawModified(ServerSystemContext context, IList<DeleteRawModifiedDetails> nodesToUpdate, IList<HistoryUpdateResult> results, IList<ServiceResult> errors, List<NodeHandle> nodesToProcess, IDictionary<NodeId, NodeState> cache)
            => Unsupported(errors, nodesToProcess);

        protected virtual void HistoryDeleteAtTime(ServerSystemContext context, IList<DeleteAtTimeDetails> nodesToUpdate, IList<HistoryUpdateResult> results, IList<ServiceResult> errors, List<NodeHandle> nodesToProcess, IDictionary<NodeId, NodeState> cache)
            => Unsupported(errors, nodesToProcess);

        protected virtual void HistoryDeleteEvents(ServerSystemContext context, IList<DeleteEventDetails> nodesToUpdate, IList<HistoryUpdateResult> results, IList<ServiceResult> errors, List<NodeHandle> nodesToProcess, IDictionary<NodeId, NodeState> cache)
            => Unsupported(errors, nodesToProcess);
        #endregion

        #region Monitored items
        public virtual void CreateMonitoredItems(OperationContext context, Subscription subscription, TimestampsToReturn timestampsToReturn, IList<MonitoredItemCreateRequest> itemsToCreate, IList<ServiceResult> errors, IList<MonitoredItem> monitoredItems)
        {
            ServerSystemContext systemContext = GetContext(context);
            var cache = new Dictionary<NodeId, NodeState>();
            for (int i = 0; i < itemsToCreate.Count; i++)
            {
                MonitoredItemCreateRequest request = itemsToCreate[i];
                if (request.Processed)
                    continue;
                MonitoredItem item = null;
                NodeHandle handle;
                lock (Lock)
                {
                    handle = GetManagerHandle(systemContext, request.ItemToMonitor.NodeId, cache);
                    if (handle == null)
                        continue;
                    request.Processed = true;
                    handle.Index = i;
                    NodeState node = ValidateNode(systemContext, handle, cache);
                    if (node == null)
                    {
                        errors[i] = StatusCodes.BadNodeIdUnknown;
                        continue;
                    }
                    ServiceResult error = CheckItem(systemContext, handle, node, request);
                    if (ServiceResult.IsBad(error))
                    {
                        errors[i] = error;
                        continue;
                    }
                    item = new MonitoredItem(Server, this, handle, subscription, Server.SubscriptionManager.NextMonitoredItemId(), request.ItemToMonitor, timestampsToReturn, request.MonitoringMode, request.RequestedParameters);
                    MonitoredNode2 monitoredNode;
                    if (!MonitoredNodes.TryGetValue(node.NodeId ?? request.ItemToMonitor.NodeId, out monitoredNode))
                        MonitoredNodes[node.NodeId ?? request.ItemToMonitor.NodeId] = monitoredNode = new MonitoredNode2(this, node);
                    monitoredNode.Add(item);
                    handle.MonitoredNode = monitoredNode;
                    if (!item.IsEventItem)
                        monitoredNode.QueueValue(systemContext, item);
                }
                errors[i] = ServiceResult.Good;
                monitoredItems[i] = item;
                // outside the lock: the other managers' root notifiers take their own locks
                if (item.IsEventItem && item.NodeId == ObjectIds.Server)
                    Server.NodeManager?.ServerEventsMonitored(true);
                OnMonitoredItemCreated(systemContext, handle, item);
            }
        }

        private ServiceResult CheckItem(ServerSystemContext context, NodeHandle handle, NodeState node, MonitoredItemCreateRequest request)
        {
            uint attributeId = request.ItemToMonitor.AttributeId;
            if (attributeId == Attributes.EventNotifier)
            {
                byte notifier = node is BaseObjectState objectNode ? objectNode.EventNotifier : node is ViewState view ? view.EventNotifier : (byte)0;
                return (notifier & EventNotifiers.SubscribeToEvents) != 0 ? ServiceResult.Good : new ServiceResult(StatusCodes.BadNotSupported);
            }
            if (request.RequestedParameters?.Filter is EventFilter)
                return StatusCodes.BadFilterNotAllowed;
            var value = new DataValue();
            ServiceResult read = node.ReadAttribute(context, attributeId, NumericRange.Empty, null, value);
            if (read != null && read.StatusCode == StatusCodes.BadAttributeIdInvalid)
                return read;
            if (request.RequestedParameters?.Filter is AggregateFilter aggregate)
            {
                var revised = new ServerAggregateFilter
                {
                    AggregateType = aggregate.AggregateType,
                    StartTime = aggregate.StartTime,
                    ProcessingInterval = aggregate.ProcessingInterval,
                    AggregateConfiguration = aggregate.AggregateConfiguration
                };
                StatusCode result = ReviseAggregateFilter(context, handle, request.RequestedParameters.SamplingInterval, request.RequestedParameters.QueueSize, revised);
                if (StatusCode.IsBad(result))
                    return result;
                request.RequestedParameters.Filter = revised;
            }
            return ServiceResult.Good;
        }

        protected virtual StatusCode ReviseAggregateFilter(ServerSystemContext context, NodeHandle handle, double samplingInterval, uint queueSize, ServerAggregateFilter filterToUse)
        {
            if (filterToUse.ProcessingInterval < samplingInterval)
                filterToUse.ProcessingInterval = samplingInterval;
            return Server.AggregateManager.IsSupported(filterToUse.AggregateType) ? StatusCodes.Good : StatusCodes.BadAggregateNotSupported;
        }

        public virtual void ModifyMonitoredItems(OperationContext context, IList<MonitoredItem> monitoredItems, IList<MonitoredItemModifyRequest> itemsToModify, IList<ServiceResult> errors)
        {
            ServerSystemContext systemContext = GetContext(context);
            for (int i = 0; i < monitoredItems.Count; i++)
            {
                MonitoredItem item = monitoredItems[i];
                if (item == null || item.NodeManager != this || itemsToModify[i].Processed)
                    continue;
                itemsToModify[i].Processed = true;
                lock (Lock)
                    item.SetParameters(itemsToModify[i].RequestedParameters);
                errors[i] = ServiceResult.Good;
                OnMonitoredItemModified(systemContext, (NodeHandle)item.ManagerHandle, item);
            }
        }

        public virtual void DeleteMonitoredItems(OperationContext context, IList<MonitoredItem> monitoredItems, IList<bool> processedItems)
        {
            ServerSystemContext systemContext = GetContext(context);
            for (int i = 0; i < monitoredItems.Count; i++)
            {
                MonitoredItem item = monitoredItems[i];
                if (item == null || item.NodeManager != this || processedItems[i])
                    continue;
                processedItems[i] = true;
                var handle = (NodeHandle)item.ManagerHandle;
                lock (Lock)
                {
                    MonitoredNode2 monitoredNode = handle.MonitoredNode;
                    if (monitoredNode != null)
                    {
                        monitoredNode.Remove(item);
                        if (!monitoredNode.IsMonitoringRequired && !NodeId.IsNull(monitoredNode.Node.NodeId))
                            MonitoredNodes.Remove(monitoredNode.Node.NodeId);
                    }
                }
                if (item.IsEventItem && item.NodeId == ObjectIds.Server)
                    Server.NodeManager?.ServerEventsMonitored(false);
                OnMonitoredItemDeleted(systemContext, handle, item);
            }
        }

        public virtual void SetMonitoringMode(OperationContext context, MonitoringMode monitoringMode, IList<MonitoredItem> monitoredItems, IList<bool> processedItems)
        {
            ServerSystemContext systemContext = GetContext(context);
            for (int i = 0; i < monitoredItems.Count; i++)
            {
                MonitoredItem item = monitoredItems[i];
                if (item == null || item.NodeManager != this || processedItems[i])
                    continue;
                processedItems[i] = true;
                MonitoringMode previous = item.MonitoringMode;
                item.MonitoringMode = monitoringMode;
                var handle = (NodeHandle)item.ManagerHandle;
                if (previous == MonitoringMode.Disabled && monitoringMode != MonitoringMode.Disabled && !item.IsEventItem)
                {
                    item.ResendData();
                    lock (Lock)
                        handle.MonitoredNode?.QueueValue(systemContext, item);
                }
                OnMonitoringModeChanged(systemContext, handle, item, previous, monitoringMode);
            }
        }

        public virtual void ConditionRefresh(OperationContext context, IList<MonitoredItem> monitoredItems)
        {
            ServerSystemContext systemContext = GetContext(context);
            foreach (MonitoredItem item in monitoredItems)
            {
                var events = new List<IFilterTarget>();
                lock (Lock)
                {
                    if (item.NodeManager == this)
                        ((NodeHandle)item.ManagerHandle).Node?.ConditionRefresh(systemContext, events, true);
                    if (item.NodeId == ObjectIds.Server)
                    {
                        foreach (NodeState notifier in rootNotifiers)
                            notifier.ConditionRefresh(systemContext, events, true);
                    }
                }
                foreach (IFilterTarget e in events)
                    item.QueueEvent(e);
            }
        }

        /// <summary>
        /// Whether a monitored node is read periodically rather than reported on change: true for
        /// a variable whose value comes from a read handler.
        /// </summary>
        protected internal virtual bool IsSampled(NodeState node)
        {
            var variable = node as BaseVariableState;
            return variable != null && (variable.OnReadValue != null || variable.OnSimpleReadValue != null);
        }

        protected virtual void OnMonitoredItemCreated(ServerSystemContext context, NodeHandle handle, MonitoredItem monitoredItem) { }
        protected virtual void OnMonitoredItemModified(ServerSystemContext context, NodeHandle handle, MonitoredItem monitoredItem) { }
        protected virtual void OnMonitoredItemDeleted(ServerSystemContext context, NodeHandle handle, MonitoredItem monitoredItem) { }
        protected virtual void OnMonitoringModeChanged(ServerSystemContext context, NodeHandle handle, MonitoredItem monitoredItem, MonitoringMode previousMode, MonitoringMode monitoringMode) { }
        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (Lock)
                    PredefinedNodes.Clear();
            }
        }
    }
}
