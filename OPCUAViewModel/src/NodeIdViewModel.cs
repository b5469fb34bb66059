using System;
using System.Collections.Generic;
using System.Linq;
using Opc.Ua;
using Opc.Ua.Client;
using ViewModelLib;

namespace OPCUAViewModel
{
    /// <summary>
    /// A node of the server as the client sees it: read once when made (Exist is false when the
    /// server does not know it), with its class, access and, on demand, its path, range,
    /// engineering units and method call.
    /// </summary>
    public class NodeIdViewModel : TreeViewItemViewModel
    {
        private const string EURangeName = "EURange";
        private const string EngineeringUnitsName = "EngineeringUnits";

        private readonly SessionViewModel session;
        private NodeId parentNodeId;
        private string completePath;
        private string relativePath;

        /// <summary>The node this view model stands for.</summary>
        public ExpandedNodeId nodeId;

        public NodeIdViewModel(ExpandedNodeId nodeId, SessionViewModel session)
            : base(null, false)
        {
            this.nodeId = nodeId;
            this.session = session;
            Title = nodeId?.ToString();
            Session current = session?.Session;
            if (current == null || NodeId.IsNull(nodeId))
                return;
            try
            {
                Node node = current.ReadNode((NodeId)nodeId);
                NodeClass = node.NodeClass;
                BrowseName = node.BrowseName;
                Title = node.DisplayName?.ToString() ?? Title;
                if (node is VariableNode variable)
                {
                    DataType = variable.DataType;
                    AccessLevel = variable.AccessLevel;
                    UserAccessLevel = variable.UserAccessLevel;
                }
                else if (node is ObjectNode obj)
                    EventNotifier = obj.EventNotifier;
                else if (node is MethodNode method)
                    IsMethodExecutable = method.Executable && method.UserExecutable;
                Exist = true;
            }
            catch (Exception ex)
            {
                LastMessage = ex.Message;
            }
        }

        public bool Exist { get; }

        public NodeClass NodeClass { get; }

        public QualifiedName BrowseName { get; }

        public NodeId DataType { get; }

        public byte AccessLevel { get; }

        public byte UserAccessLevel { get; }

        public byte EventNotifier { get; }

        public bool IsVariable => NodeClass == NodeClass.Variable;

        public bool IsEventNotifier => (EventNotifier & EventNotifiers.SubscribeToEvents) != 0;

        public bool IsMethodExecutable { get; }

        public bool IsReadable => (AccessLevel & AccessLevels.CurrentRead) != 0;

        public bool IsWritable => (AccessLevel & AccessLevels.CurrentWrite) != 0;

        public bool IsUserReadable => (UserAccessLevel & AccessLevels.CurrentRead) != 0;

        public bool IsUserWritable => (UserAccessLevel & AccessLevels.CurrentWrite) != 0;

        /// <summary>The browse names from the root to the node, joined by '/'.</summary>
        public string CompletePath
        {
            get
            {
                if (completePath == null)
                    BuildPaths();
                return completePath;
            }
        }

        /// <summary>The browse path below the Objects folder, as GetNodeIds takes it.</summary>
        public string RelativePath
        {
            get
            {
                if (relativePath == null)
                    BuildPaths();
                return relativePath;
            }
        }

        public Opc.Ua.Range Range => ReadProperty(EURangeName) as Opc.Ua.Range;

        public EUInformation EUInformation => ReadProperty(EngineeringUnitsName) as EUInformation;

        /// <summary>
        /// Calls the method on its parent object and gives back its output arguments.
        /// </summary>
        public VariantCollection CallMethod(params Variant[] inputArguments)
        {
            Session current = session?.Session;
            if (current == null)
                throw new ServiceResultException(StatusCodes.BadNotConnected);
            if (parentNodeId == null)
                parentNodeId = GetParent(current, (NodeId)nodeId);
            IList<object> outputs = current.Call(parentNodeId, (NodeId)nodeId, inputArguments.Select(v => v.Value).ToArray());
            return new VariantCollection(outputs.Select(o => new Variant(o)));
        }

        /// <summary>
        /// Calls the method with the start address as its first argument, before the values.
        /// </summary>
        public VariantCollection CallMethod(string startAddress, Variant[] values)
        {
            return CallMethod(new[] { new Variant(startAddress) }.Concat(values ?? new Variant[0]).ToArray());
        }

        private static NodeId GetParent(Session current, NodeId node)
        {
            ReferenceDescription parent = current.FetchReferences(node).FirstOrDefault(r => !r.IsForward);
            return parent == null ? null : (NodeId)parent.NodeId;
        }

        private void BuildPaths()
        {
            List<string> names = new List<string>();
            Session current = session?.Session;
            NodeId node = (NodeId)nodeId;
            try
            {
                // Walks up the first parent of each node; a node found again ends the walk.
                HashSet<NodeId> seen = new HashSet<NodeId>();
                while (current != null && !NodeId.IsNull(node) && seen.Add(node))
                {
                    if (node == ObjectIds.ObjectsFolder)
                        relativePath = string.Join("/", names);
                    ReferenceDescription parent = current.FetchReferences(node).FirstOrDefault(r => !r.IsForward);
                    names.Insert(0, node == (NodeId)nodeId ? BrowseName?.Name : current.ReadNode(node).BrowseName?.Name);
                    node = parent == null ? null : (NodeId)parent.NodeId;
                }
            }
            catch (ServiceResultException ex)
            {
                LastMessage = ex.Message;
            }
            completePath = string.Join("/", names);
            if (relativePath == null)
                relativePath = BrowseName?.Name ?? string.Empty;
        }

        private object ReadProperty(string browseName)
        {
            Session current = session?.Session;
            if (current == null || !IsVariable)
                return null;
            try
            {
                ReferenceDescription property = current.FetchReferences((NodeId)nodeId)
                    .FirstOrDefault(r => r.IsForward && r.BrowseName != null && r.BrowseName.Name == browseName);
                if (property == null)
                    return null;
                object value = current.ReadValue((NodeId)property.NodeId).Value;
                return value is ExtensionObject extension ? extension.Body : value;
            }
            catch (ServiceResultException)
            {
                return null;
            }
        }
    }
}
