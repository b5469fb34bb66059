// Stand-in for the OPC UA .NET stack: the in-memory node model. NodeState holds a node's
// attributes, its children (typed children kept by browse name, others added with AddChild), its
// references and event notifiers; it reads and writes attributes, and tells its StateChanged
// subscribers (the server's monitored items among them) what changed when ClearChangeMasks runs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Opc.Ua
{
    public enum NodeClass
    {
        Unspecified = 0,
        Object = 1,
        Variable = 2,
        Method = 4,
        ObjectType = 8,
        VariableType = 16,
        ReferenceType = 32,
        DataType = 64,
        View = 128
    }

    [Flags]
    public enum NodeStateChangeMasks
    {
        None = 0,
        Children = 1,
        References = 2,
        Value = 4,
        StatusCode = 8,
        NonValue = 16,
        Deleted = 32
    }

    public interface IReference
    {
        NodeId ReferenceTypeId { get; }
        bool IsInverse { get; }
        ExpandedNodeId TargetId { get; }
    }

    public class NodeStateReference : IReference
    {
        public NodeStateReference(NodeId referenceTypeId, bool isInverse, ExpandedNodeId targetId)
        {
            ReferenceTypeId = referenceTypeId;
            IsInverse = isInverse;
            TargetId = targetId;
        }

        public NodeStateReference(NodeId referenceTypeId, bool isInverse, NodeState target)
            : this(referenceTypeId, isInverse, target?.NodeId) { Target = target; }

        public NodeId ReferenceTypeId { get; }
        public bool IsInverse { get; }
        public ExpandedNodeId TargetId { get; }
        public NodeState Target { get; }

        public override bool Equals(object obj) => obj is IReference r && r.IsInverse == IsInverse && r.ReferenceTypeId == ReferenceTypeId && r.TargetId == TargetId;
        public override int GetHashCode() => (TargetId?.GetHashCode() ?? 0) ^ (ReferenceTypeId?.GetHashCode() ?? 0) ^ (IsInverse ? 1 : 0);
    }

    /// <summary>An event notifier link: events reported on the source pass to the target.</summary>
    public class Notifier
    {
        public Notifier(NodeId referenceTypeId, bool isInverse, NodeState node)
        {
            ReferenceTypeId = referenceTypeId;
            IsInverse = isInverse;
            Node = node;
        }

        public NodeId ReferenceTypeId { get; }
        public bool IsInverse { get; }
        public NodeState Node { get; }
    }

    /// <summary>Makes node ids for new nodes (the node manager).</summary>
    public interface INodeIdFactory
    {
        NodeId New(ISystemContext context, NodeState node);
    }

    public delegate void NodeStateChangedHandler(ISystemContext context, NodeState node, NodeStateChangeMasks changes);
    public delegate void NodeStateReportEventHandler(ISystemContext context, NodeState node, IFilterTarget e);
    public delegate ServiceResult NodeValueEventHandler(ISystemContext context, NodeState node, NumericRange indexRange, QualifiedName dataEncoding, ref object value, ref StatusCode statusCode, ref DateTime timestamp);
    public delegate ServiceResult NodeValueSimpleEventHandler(ISystemContext context, NodeState node, ref object value);

    public abstract class NodeState : IFormattable, IDisposable
    {
        private readonly List<BaseInstanceState> children = new List<BaseInstanceState>();
        private readonly List<KeyValuePair<string, BaseInstanceState>> slots = new List<KeyValuePair<string, BaseInstanceState>>();
        private readonly List<IReference> references = new List<IReference>();
        private readonly List<Notifier> notifiers = new List<Notifier>();
        private NodeStateChangeMasks changeMasks;

        protected NodeState(NodeClass nodeClass) { NodeClass = nodeClass; }

        public NodeClass NodeClass { get; }
        public NodeId NodeId { get; set; }
        public QualifiedName BrowseName { get; set; }
        public LocalizedText DisplayName { get; set; }
        public LocalizedText Description { get; set; }
        public string SymbolicName { get; set; }
        public AttributeWriteMask WriteMask { get; set; }
        public AttributeWriteMask UserWriteMask { get; set; }
        /// <summary>Any object the owner hangs on the node.</summary>
        public object Handle { get; set; }

        /// <summary>Called when ClearChangeMasks finds changes (the server's monitored nodes use it).</summary>
        public NodeStateChangedHandler OnStateChanged;
        public event NodeStateChangedHandler StateChanged;
        /// <summary>Called for each event reported on the node.</summary>
        public NodeStateReportEventHandler OnReportEvent;
        private int eventsMonitored;

        /// <summary>True while an event monitored item watches the node or a notifier above it.</summary>
        public bool AreEventsMonitored
        {
            get => eventsMonitored > 0;
            set => eventsMonitored = value ? Math.Max(1, eventsMonitored) : 0;
        }

        /// <summary>
        /// Counts an event subscription in (or out) on this node and, with includeChildren, on its
        /// children and on the nodes it notifies for (HasNotifier/HasEventSource), so a source
        /// below a monitored area knows its events are wanted.
        /// </summary>
        public void SetAreEventsMonitored(ISystemContext context, bool areEventsMonitored, bool includeChildren)
        {
            SetAreEventsMonitored(context, areEventsMonitored, includeChildren, new HashSet<NodeState>());
        }

        private void SetAreEventsMonitored(ISystemContext context, bool areEventsMonitored, bool includeChildren, HashSet<NodeState> visited)
        {
            if (!visited.Add(this))
                return;
            eventsMonitored = Math.Max(0, eventsMonitored + (areEventsMonitored ? 1 : -1));
            if (!includeChildren)
                return;
            foreach (BaseInstanceState child in Children())
                child.SetAreEventsMonitored(context, areEventsMonitored, true, visited);
            List<Notifier> targets;
            lock (notifiers)
                targets = notifiers.Where(n => !n.IsInverse).ToList();
            foreach (Notifier notifier in targets)
                notifier.Node.SetAreEventsMonitored(context, areEventsMonitored, true, visited);
        }

        #region Children
        /// <summary>A typed child kept under its browse name (e.g. "EnabledState").</summary>
        protected T GetSlot<T>(string name) where T : BaseInstanceState
        {
            lock (slots)
            {
                foreach (var pair in slots)
                    if (pair.Key == name)
                        return pair.Value as T;
            }
            return null;
        }

        protected void SetSlot(string name, BaseInstanceState value)
        {
            lock (slots)
            {
                slots.RemoveAll(p => p.Key == name);
                if (value == null)
                    return;
                slots.Add(new KeyValuePair<string, BaseInstanceState>(name, value));
            }
            if (value.Parent == null)
                value.Parent = this;
            if (value.SlotName == null)
                value.SlotName = name;
            changeMasks |= NodeStateChangeMasks.Children;
        }

        public virtual void AddChild(BaseInstanceState child)
        {
            if (child == null)
                return;
            lock (children)
            {
                if (!children.Contains(child))
                    children.Add(child);
            }
            if (child.Parent == null || child.Parent != this)
                child.Parent = this;
            if (NodeId.IsNull(child.ReferenceTypeId))
                child.ReferenceTypeId = child.NodeClass == NodeClass.Variable && child is PropertyState ? ReferenceTypeIds.HasProperty : ReferenceTypeIds.HasComponent;
            changeMasks |= NodeStateChangeMasks.Children;
        }

        /// <summary>The typed children (in declaration order) followed by the added ones.</summary>
        public virtual void GetChildren(ISystemContext context, IList<BaseInstanceState> children)
        {
            List<BaseInstanceState> typed;
            lock (slots)
                typed = slots.Select(p => p.Value).ToList();
            foreach (BaseInstanceState child in typed)
                children.Add(child);
            lock (this.children)
            {
                foreach (BaseInstanceState child in this.children)
                    if (!typed.Contains(child))
                        children.Add(child);
            }
        }

        internal List<BaseInstanceState> Children()
        {
            var list = new List<BaseInstanceState>();
            GetChildren(null, list);
            return list;
        }

        public BaseInstanceState FindChild(ISystemContext context, QualifiedName browseName)
        {
            if (QualifiedName.IsNull(browseName))
                return null;
            foreach (BaseInstanceState child in Children())
            {
                QualifiedName name = child.BrowseName ?? new QualifiedName(child.SlotName);
                if (name.Name == browseName.Name && (browseName.NamespaceIndex == 0 || name.NamespaceIndex == browseName.NamespaceIndex))
                    return child;
            }
            return null;
        }

        /// <summary>Follows a path of browse names down the children.</summary>
        public BaseInstanceState FindChild(ISystemContext context, IList<QualifiedName> browsePath, int index = 0)
        {
            if (browsePath == null || index >= browsePath.Count)
                return null;
            BaseInstanceState child = FindChild(context, browsePath[index]);
            if (child == null || index == browsePath.Count - 1)
                return child;
            return child.FindChild(context, browsePath, index + 1);
        }

        /// <summary>Follows a path of symbolic names separated by '/'.</summary>
        public NodeState FindChildBySymbolicName(ISystemContext context, string symbolicPath)
        {
            if (string.IsNullOrEmpty(symbolicPath))
                return this;
            int slash = symbolicPath.IndexOf('/');
            string name = slash < 0 ? symbolicPath : symbolicPath.Substring(0, slash);
            foreach (BaseInstanceState child in Children())
            {
                if (child.SymbolicName == name || (child.SymbolicName == null && child.BrowseName?.Name == name))
                    return slash < 0 ? child : child.FindChildBySymbolicName(context, symbolicPath.Substring(slash + 1));
            }
            return null;
        }

        /// <summary>Sets the value of a child variable found by browse name.</summary>
        public bool SetChildValue(ISystemContext context, QualifiedName browseName, object value, bool copy)
        {
            BaseVariableState child = FindChild(context, browseName) as BaseVariableState;
            if (child == null)
                return false;
            child.Value = copy ? Utils.Clone(value) : value;
            return true;
        }
        #endregion

        #region References and notifiers
        public void AddReference(NodeId referenceTypeId, bool isInverse, ExpandedNodeId targetId)
        {
            var reference = new NodeStateReference(referenceTypeId, isInverse, targetId);
            lock (references)
            {
                if (references.Contains(reference))
                    return;
                references.Add(reference);
            }
            changeMasks |= NodeStateChangeMasks.References;
        }

        public void AddReferences(IList<IReference> references)
        {
            foreach (IReference reference in references)
                AddReference(reference.ReferenceTypeId, reference.IsInverse, reference.TargetId);
        }

        public bool ReferenceExists(NodeId referenceTypeId, bool isInverse, ExpandedNodeId targetId)
        {
            lock (references)
                return references.Any(r => r.ReferenceTypeId == referenceTypeId && r.IsInverse == isInverse && r.TargetId == targetId);
        }

        /// <summary>The node's own references (children and type definition are added by the browse).</summary>
        public virtual void GetReferences(ISystemContext context, IList<IReference> references)
        {
            lock (this.references)
            {
                foreach (IReference reference in this.references)
                    references.Add(reference);
            }
        }

        public void AddNotifier(ISystemContext context, NodeId referenceTypeId, bool isInverse, NodeState target)
        {
            if (target == null)
                return;
            lock (notifiers)
            {
                if (notifiers.Any(n => n.Node == target && n.IsInverse == isInverse))
                    return;
                notifiers.Add(new Notifier(referenceTypeId, isInverse, target));
            }
            if (!NodeId.IsNull(target.NodeId))
                AddReference(referenceTypeId ?? ReferenceTypeIds.HasNotifier, isInverse, target.NodeId);
        }

        /// <summary>
        /// Reports an event on this node: its own handler sees it, then every notifier that the
        /// node reports to (inverse notifier links and the parent) passes it on up to the roots.
        /// </summary>
        public virtual void ReportEvent(ISystemContext context, IFilterTarget e)
        {
            ReportEvent(context, e, new HashSet<NodeState>());
        }

        private void ReportEvent(ISystemContext context, IFilterTarget e, HashSet<NodeState> visited)
        {
            if (!visited.Add(this))
                return;
            OnReportEvent?.Invoke(context, this, e);
            List<Notifier> targets;
            lock (notifiers)
                targets = notifiers.Where(n => n.IsInverse).ToList();
            foreach (Notifier notifier in targets)
                notifier.Node.ReportEvent(context, e, visited);
            if (this is BaseInstanceState instance && instance.Parent != null)
                instance.Parent.ReportEvent(context, e, visited);
        }

        /// <summary>Collects the conditions of this node (and of its children) for a refresh.</summary>
        public virtual void ConditionRefresh(ISystemContext context, List<IFilterTarget> events, bool includeChildren)
        {
            if (!includeChildren)
                return;
            foreach (BaseInstanceState child in Children())
                child.ConditionRefresh(context, events, true);
        }
        #endregion

        #region Change masks
        public void UpdateChangeMasks(NodeStateChangeMasks changesToMake)
        {
            changeMasks |= changesToMake;
        }

        /// <summary>
        /// Tells the change handlers about the changes made since the last call and clears them;
        /// with includeChildren the children do the same first.
        /// </summary>
        public virtual void ClearChangeMasks(ISystemContext context, bool includeChildren)
        {
            if (includeChildren)
            {
                foreach (BaseInstanceState child in Children())
                    child.ClearChangeMasks(context, true);
            }
            NodeStateChangeMasks changes = changeMasks;
            if (changes == NodeStateChangeMasks.None)
                return;
            changeMasks = NodeStateChangeMasks.None;
            OnStateChanged?.Invoke(context, this, changes);
            StateChanged?.Invoke(context, this, changes);
        }
        #endregion

        #region Creation
        /// <summary>
        /// Names the node and builds its mandatory children; with assignNodeIds the node (when it
        /// has no id) and its children get ids from the context's node id factory.
        /// </summary>
        public virtual void Create(ISystemContext context, NodeId nodeId, QualifiedName browseName, LocalizedText displayName, bool assignNodeIds)
        {
            if (!QualifiedName.IsNull(browseName))
                BrowseName = browseName;
            if (BrowseName == null && this is BaseInstanceState self && self.SlotName != null)
                BrowseName = new QualifiedName(self.SlotName);
            if (SymbolicName == null && BrowseName != null)
                SymbolicName = BrowseName.Name;
            if (!LocalizedText.IsNullOrEmpty(displayName))
                DisplayName = displayName;
            else if (LocalizedText.IsNullOrEmpty(DisplayName) && BrowseName != null)
                DisplayName = new LocalizedText(BrowseName.Name);
            if (!NodeId.IsNull(nodeId))
                NodeId = nodeId;
            else if (assignNodeIds && NodeId.IsNull(NodeId) && context?.NodeIdFactory != null)
                NodeId = context.NodeIdFactory.New(context, this);
            OnCreateChildren(context);
            foreach (BaseInstanceState child in Children())
            {
                if (child.BrowseName == null && child.SlotName != null)
                    child.BrowseName = new QualifiedName(child.SlotName);
                child.Create(context, null, child.BrowseName, null, assignNodeIds);
            }
            changeMasks = NodeStateChangeMasks.None;
        }

        /// <summary>Gives the node the mandatory children of its type (those not yet set).</summary>
        public virtual void Initialize(ISystemContext context)
        {
            OnCreateChildren(context);
            foreach (BaseInstanceState child in Children())
            {
                if (child.BrowseName == null && child.SlotName != null)
                    child.BrowseName = new QualifiedName(child.SlotName);
                child.Initialize(context);
            }
        }

        /// <summary>Builds the mandatory children a node type always has (when not yet set).</summary>
        protected virtual void OnCreateChildren(ISystemContext context) { }

        /// <summary>Removes the node: its change handlers see the Deleted mask.</summary>
        public virtual void Delete(ISystemContext context)
        {
            changeMasks |= NodeStateChangeMasks.Deleted;
            ClearChangeMasks(context, false);
        }
        #endregion

        #region Attributes
        public ServiceResult ReadAttribute(ISystemContext context, uint attributeId, NumericRange indexRange, QualifiedName dataEncoding, DataValue value)
        {
            if (value == null)
                return StatusCodes.BadInvalidArgument;
            object result = null;
            StatusCode statusCode = StatusCodes.Good;
            DateTime sourceTimestamp = DateTime.MinValue;
            ServiceResult error = ReadAttributeValue(context, attributeId, indexRange, ref result, ref statusCode, ref sourceTimestamp);
            value.ServerTimestamp = DateTime.UtcNow;
            if (ServiceResult.IsBad(error))
            {
                value.Value = null;
                value.StatusCode = error.StatusCode;
                return error;
            }
            value.Value = result;
            value.StatusCode = statusCode;
            value.SourceTimestamp = attributeId == Attributes.Value ? sourceTimestamp : DateTime.MinValue;
            return ServiceResult.Good;
        }

        protected virtual ServiceResult ReadAttributeValue(ISystemContext context, uint attributeId, NumericRange indexRange, ref object value, ref StatusCode statusCode, ref DateTime timestamp)
        {
            switch (attributeId)
            {
                case Attributes.NodeId: value = NodeId; return ServiceResult.Good;
                case Attributes.NodeClass: value = (int)NodeClass; return ServiceResult.Good;
                case Attributes.BrowseName: value = BrowseName; return ServiceResult.Good;
                case Attributes.DisplayName: value = Translate(context, DisplayName); return ServiceResult.Good;
                case Attributes.Description:
                    if (Description == null) return StatusCodes.BadAttributeIdInvalid;
                    value = Translate(context, Description); return ServiceResult.Good;
                case Attributes.WriteMask: value = (uint)WriteMask; return ServiceResult.Good;
                case Attributes.UserWriteMask: value = (uint)UserWriteMask; return ServiceResult.Good;
            }
            return StatusCodes.BadAttributeIdInvalid;
        }

        private static LocalizedText Translate(ISystemContext context, LocalizedText text) => text;

        public ServiceResult WriteAttribute(ISystemContext context, uint attributeId, NumericRange indexRange, DataValue value)
        {
            if (value == null)
                return StatusCodes.BadInvalidArgument;
            if (attributeId != Attributes.Value && indexRange != NumericRange.Empty)
                return StatusCodes.BadIndexRangeInvalid;
            return WriteAttributeValue(context, attributeId, indexRange, value);
        }

        protected virtual ServiceResult WriteAttributeValue(ISystemContext context, uint attributeId, NumericRange indexRange, DataValue value)
        {
            switch (attributeId)
            {
                case Attributes.DisplayName:
                    DisplayName = value.Value as LocalizedText ?? (value.Value is string s ? new LocalizedText(s) : null);
                    changeMasks |= NodeStateChangeMasks.NonValue;
                    return DisplayName == null ? StatusCodes.BadTypeMismatch : ServiceResult.Good;
                case Attributes.Description:
                    Description = value.Value as LocalizedText ?? (value.Value is string d ? new LocalizedText(d) : null);
                    changeMasks |= NodeStateChangeMasks.NonValue;
                    return ServiceResult.Good;
                case Attributes.NodeId:
                case Attributes.NodeClass:
                case Attributes.BrowseName:
                    return StatusCodes.BadNotWritable;
            }
            return StatusCodes.BadAttributeIdInvalid;
        }
        #endregion

        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider) =>
            DisplayName?.Text ?? BrowseName?.Name ?? NodeId?.ToString() ?? GetType().Name;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Releases what the node holds; the children are disposed with it.</summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            foreach (BaseInstanceState child in Children())
                child.Dispose();
        }
    }

    /// <summary>A node that is an instance of a type: an object, variable or method below a parent.</summary>
    public abstract partial class BaseInstanceState : NodeState
    {
        protected BaseInstanceState(NodeClass nodeClass, NodeState parent) : base(nodeClass) { Parent = parent; }

        public NodeState Parent { get; set; }
        public NodeId ReferenceTypeId { get; set; }
        public NodeId TypeDefinitionId { get; set; }
        public NodeId ModellingRuleId { get; set; }
        /// <summary>The browse name a typed child is kept under in its parent.</summary>
        internal string SlotName { get; set; }

        /// <summary>The path of display names from the top parent down to this node.</summary>
        public string GetDisplayPath() => GetDisplayPath(int.MaxValue, '.');

        public string GetDisplayPath(int maxLength, char separator)
        {
            string path = DisplayName?.Text ?? BrowseName?.Name;
            NodeState parent = Parent;
            for (int depth = 0; parent != null && depth < maxLength; depth++)
            {
                path = (parent.DisplayName?.Text ?? parent.BrowseName?.Name) + separator + path;
                parent = (parent as BaseInstanceState)?.Parent;
            }
            return path;
        }
    }

    /// <summary>A type node (object type, variable type, data type, reference type).</summary>
    public abstract class BaseTypeState : NodeState
    {
        protected BaseTypeState(NodeClass nodeClass) : base(nodeClass) { }

        public NodeId SuperTypeId { get; set; }
        public bool IsAbstract { get; set; }

        protected override ServiceResult ReadAttributeValue(ISystemContext context, uint attributeId, NumericRange indexRange, ref object value, ref StatusCode statusCode, ref DateTime timestamp)
        {
            if (attributeId == Attributes.IsAbstract)
            {
                value = IsAbstract;
                return ServiceResult.Good;
            }
            return base.ReadAttributeValue(context, attributeId, indexRange, ref value, ref statusCode, ref timestamp);
        }
    }

    public class BaseObjectTypeState : BaseTypeState
    {
        public BaseObjectTypeState() : base(NodeClass.ObjectType) { }
    }

    public class BaseVariableTypeState : BaseTypeState
    {
        public BaseVariableTypeState() : base(NodeClass.VariableType) { }

        public NodeId DataType { get; set; }
        public int ValueRank { get; set; } = ValueRanks.Any;
    }

    public class DataTypeState : BaseTypeState
    {
        public DataTypeState() : base(NodeClass.DataType) { }
    }

    public class ReferenceTypeState : BaseTypeState
    {
        public ReferenceTypeState() : base(NodeClass.ReferenceType) { }

        public LocalizedText InverseName { get; set; }
        public bool Symmetric { get; set; }
    }

    public class BaseObjectState : BaseInstanceState
    {
        public BaseObjectState(NodeState parent) : base(NodeClass.Object, parent) { TypeDefinitionId = ObjectTypeIds.BaseObjectType; }

        public byte EventNotifier { get; set; }

        protected override ServiceResult ReadAttributeValue(ISystemContext context, uint attributeId, NumericRange indexRange, ref object value, ref StatusCode statusCode, ref DateTime timestamp)
        {
            if (attributeId == Attributes.EventNotifier)
            {
                value = EventNotifier;
                return ServiceResult.Good;
            }
            return base.ReadAttributeValue(context, attributeId, indexRange, ref value, ref statusCode, ref timestamp);
        }
    }

    public class FolderState : BaseObjectState
    {
        public FolderState(NodeState parent) : base(parent) { TypeDefinitionId = ObjectTypeIds.FolderType; }
    }

    public class ViewState : NodeState
    {
        public ViewState() : base(NodeClass.View) { }

        public byte EventNotifier { get; set; }
        public bool ContainsNoLoops { get; set; }

        protected override ServiceResult ReadAttributeValue(ISystemContext context, uint attributeId, NumericRange indexRange, ref object value, ref StatusCode statusCode, ref DateTime timestamp)
        {
            switch (attributeId)
            {
                case Attributes.EventNotifier: value = EventNotifier; return ServiceResult.Good;
                case Attributes.ContainsNoLoops: value = ContainsNoLoops; return ServiceResult.Good;
            }
            return base.ReadAttributeValue(context, attributeId, indexRange, ref value, ref statusCode, ref timestamp);
        }
    }
}
