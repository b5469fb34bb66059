// Stand-in for the OPC UA .NET stack: node identifiers (NodeId, ExpandedNodeId and their
// collections), parsed from and written to the standard text form "ns=2;s=Name".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace Opc.Ua
{
    /// <summary>The kind of value that identifies a node.</summary>
    public enum IdType
    {
        Numeric = 0,
        String = 1,
        Guid = 2,
        Opaque = 3
    }

    /// <summary>A node identifier: a namespace index and a numeric, string, Guid or opaque value.</summary>
    [DataContract(Namespace = Namespaces.OpcUaXsd)]
    public class NodeId : IComparable, IFormattable
    {
        private ushort namespaceIndex;
        private IdType idType;
        private object identifier;

        public NodeId() { identifier = 0u; }
        public NodeId(uint value) : this(value, 0) { }
        public NodeId(uint value, ushort namespaceIndex) { Set(IdType.Numeric, value, namespaceIndex); }
        public NodeId(string value, ushort namespaceIndex) { Set(IdType.String, value, namespaceIndex); }
        public NodeId(Guid value) : this(value, 0) { }
        public NodeId(Guid value, ushort namespaceIndex) { Set(IdType.Guid, value, namespaceIndex); }
        public NodeId(byte[] value, ushort namespaceIndex) { Set(IdType.Opaque, value, namespaceIndex); }

        /// <summary>Takes an identifier of any supported kind (uint, string, Guid, Uuid, byte[]).</summary>
        public NodeId(object value, ushort namespaceIndex)
        {
            switch (value)
            {
                case null: Set(IdType.Numeric, 0u, namespaceIndex); break;
                case string s: Set(IdType.String, s, namespaceIndex); break;
                case Guid g: Set(IdType.Guid, g, namespaceIndex); break;
                case Uuid u: Set(IdType.Guid, (Guid)u, namespaceIndex); break;
                case byte[] b: Set(IdType.Opaque, b, namespaceIndex); break;
                case NodeId n: Set(n.idType, n.identifier, namespaceIndex); break;
                default: Set(IdType.Numeric, Convert.ToUInt32(value, CultureInfo.InvariantCulture), namespaceIndex); break;
            }
        }

        /// <summary>
        /// Parses text in the "ns=2;s=Name" form; text without an identifier prefix becomes a
        /// string identifier in namespace 0.
        /// </summary>
        public NodeId(string text)
        {
            NodeId parsed = TryParse(text);
            if (parsed is object)
                Set(parsed.idType, parsed.identifier, parsed.namespaceIndex);
            else
                Set(IdType.String, text, 0);
        }

        public NodeId(NodeId value)
        {
            if (value is null) { identifier = 0u; return; }
            Set(value.idType, value.identifier, value.namespaceIndex);
        }

        private void Set(IdType type, object value, ushort ns)
        {
            idType = type;
            identifier = value;
            namespaceIndex = ns;
        }

        public static readonly NodeId Null = new NodeId();

        public ushort NamespaceIndex => namespaceIndex;
        public IdType IdType => idType;
        public object Identifier => identifier;

        [DataMember(Name = "Identifier")]
        private string IdentifierText
        {
            get => ToString();
            set { NodeId n = Parse(value); Set(n.idType, n.identifier, n.namespaceIndex); }
        }

        /// <summary>True when the identifier is the empty value of its kind.</summary>
        public bool IsNullNodeId
        {
            get
            {
                switch (identifier)
                {
                    case null: return true;
                    case uint u: return u == 0 && namespaceIndex == 0;
                    case string s: return string.IsNullOrEmpty(s);
                    case Guid g: return g == Guid.Empty;
                    case byte[] b: return b.Length == 0;
                }
                return false;
            }
        }

        public static bool IsNull(NodeId nodeId) => nodeId is null || nodeId.IsNullNodeId;
        public static bool IsNull(ExpandedNodeId nodeId) => nodeId is null || nodeId.IsNull;

        /// <summary>A node id whose namespace is given by URI, resolved in the table.</summary>
        public static NodeId Create(object identifier, string namespaceUri, NamespaceTable namespaceTable)
        {
            int index = namespaceTable == null ? -1 : namespaceTable.GetIndex(namespaceUri);
            if (index < 0)
                throw new ServiceResultException(StatusCodes.BadNodeIdInvalid, "Namespace not in table: " + namespaceUri);
            return new NodeId(identifier, (ushort)index);
        }

        /// <summary>Parses the "ns=N;i=|s=|g=|b=value" form; throws on any other text.</summary>
        public static NodeId Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
                return Null;
            NodeId parsed = TryParse(text);
            if (parsed is null)
                throw new ServiceResultException(StatusCodes.BadNodeIdInvalid, "Invalid NodeId text: " + text);
            return parsed;
        }

        private static NodeId TryParse(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            ushort ns = 0;
            string rest = text;
            if (rest.StartsWith("ns=", StringComparison.Ordinal))
            {
                int semicolon = rest.IndexOf(';');
                if (semicolon < 0 || !ushort.TryParse(rest.Substring(3, semicolon - 3), NumberStyles.None, CultureInfo.InvariantCulture, out ns))
                    return null;
                rest = rest.Substring(semicolon + 1).TrimStart();
            }
            if (rest.Length < 2 || rest[1] != '=')
                return null;
            string value = rest.Substring(2);
            switch (rest[0])
            {
                case 'i':
                    uint number;
                    return uint.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out number) ? new NodeId(number, ns) : null;
                case 's':
                    return new NodeId(value, ns);
                case 'g':
                    Guid guid;
                    return Guid.TryParse(value, out guid) ? new NodeId(guid, ns) : null;
                case 'b':
                    try { return new NodeId(Convert.FromBase64String(value), ns); }
                    catch (FormatException) { return null; }
            }
            return null;
        }

        public override string ToString() => ToString(null, null);

        public string ToString(string format, IFormatProvider formatProvider)
        {
            string prefix = namespaceIndex == 0 ? string.Empty : "ns=" + namespaceIndex.ToString(CultureInfo.InvariantCulture) + ";";
            switch (idType)
            {
                case IdType.String: return prefix + "s=" + identifier;
                case IdType.Guid: return prefix + "g=" + identifier;
                case IdType.Opaque: return prefix + "b=" + Convert.ToBase64String((byte[])identifier ?? new byte[0]);
                default: return prefix + "i=" + Convert.ToString(identifier ?? 0u, CultureInfo.InvariantCulture);
            }
        }

        public int CompareTo(object obj)
        {
            NodeId other = obj as NodeId;
            if (obj is ExpandedNodeId expanded)
                other = expanded.ToNodeId();
            if (obj is uint number)
                other = new NodeId(number);
            if (other is null)
                return IsNull(this) ? 0 : 1;
            if (namespaceIndex != other.namespaceIndex)
                return namespaceIndex.CompareTo(other.namespaceIndex);
            if (idType != other.idType)
                return idType.CompareTo(other.idType);
            switch (identifier)
            {
                case uint u: return u.CompareTo(other.identifier);
                case string s: return string.CompareOrdinal(s, (string)other.identifier);
                case Guid g: return g.CompareTo(other.identifier);
                case byte[] b:
                    return string.CompareOrdinal(Convert.ToBase64String(b), Convert.ToBase64String((byte[])other.identifier));
            }
            return other.identifier == null ? 0 : -1;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return IsNull(this);
            if (!(obj is NodeId) && !(obj is ExpandedNodeId) && !(obj is uint))
                return false;
            return CompareTo(obj) == 0;
        }

        public override int GetHashCode() => ToString().GetHashCode();

        public static bool operator ==(NodeId a, NodeId b) => a is null ? b is null || b.IsNullNodeId : a.Equals(b);
        public static bool operator !=(NodeId a, NodeId b) => !(a == b);

        public static implicit operator NodeId(uint value) => new NodeId(value);
        public static implicit operator NodeId(Guid value) => new NodeId(value);
        public static implicit operator NodeId(byte[] value) => new NodeId(value, 0);
        public static implicit operator NodeId(string text) => text == null ? null : new NodeId(text);
    }

    /// <summary>A node id that may also name its namespace by URI and its server by index.</summary>
    [DataContract(Namespace = Namespaces.OpcUaXsd)]
    public class ExpandedNodeId : IComparable, IFormattable
    {
        [DataMember(Name = "Identifier")]
        private NodeId nodeId;

        public ExpandedNodeId() { nodeId = new NodeId(); }
        public ExpandedNodeId(uint value) { nodeId = new NodeId(value); }
        public ExpandedNodeId(NodeId value) { nodeId = new NodeId(value); }
        public ExpandedNodeId(object identifier, ushort namespaceIndex, string namespaceUri, uint serverIndex)
        {
            nodeId = new NodeId(identifier, namespaceIndex);
            NamespaceUri = namespaceUri;
            ServerIndex = serverIndex;
        }

        public static readonly ExpandedNodeId Null = new ExpandedNodeId();

        public string NamespaceUri { get; private set; }
        public uint ServerIndex { get; private set; }
        public ushort NamespaceIndex => nodeId.NamespaceIndex;
        public IdType IdType => nodeId.IdType;
        public object Identifier => nodeId.Identifier;
        public bool IsNull => NodeId.IsNull(nodeId) && string.IsNullOrEmpty(NamespaceUri);
        public bool IsAbsolute => !string.IsNullOrEmpty(NamespaceUri) || ServerIndex > 0;

        public NodeId ToNodeId() => nodeId;

        public override string ToString() => ToString(null, null);

        public string ToString(string format, IFormatProvider formatProvider)
        {
            string text = nodeId.ToString();
            if (!string.IsNullOrEmpty(NamespaceUri))
            {
                string idPart = text.StartsWith("ns=", StringComparison.Ordinal) ? text.Substring(text.IndexOf(';') + 1) : text;
                text = "nsu=" + NamespaceUri + ";" + idPart;
            }
            return ServerIndex > 0 ? "svr=" + ServerIndex + ";" + text : text;
        }

        public int CompareTo(object obj)
        {
            ExpandedNodeId other = obj as ExpandedNodeId;
            if (other is null)
                return nodeId.CompareTo(obj);
            int result = string.CompareOrdinal(NamespaceUri, other.NamespaceUri);
            if (result == 0)
                result = ServerIndex.CompareTo(other.ServerIndex);
            return result != 0 ? result : nodeId.CompareTo(other.nodeId);
        }

        public override bool Equals(object obj) => obj is null ? IsNull : CompareTo(obj) == 0;
        public override int GetHashCode() => ToString().GetHashCode();

        public static bool operator ==(ExpandedNodeId a, ExpandedNodeId b) => a is null ? b is null || b.IsNull : a.Equals(b);
        public static bool operator !=(ExpandedNodeId a, ExpandedNodeId b) => !(a == b);

        public static implicit operator ExpandedNodeId(NodeId value) => value is null ? null : new ExpandedNodeId(value);
        public static implicit operator ExpandedNodeId(uint value) => new ExpandedNodeId(value);
        public static implicit operator ExpandedNodeId(string text) => text == null ? null : new ExpandedNodeId(new NodeId(text));
        public static explicit operator NodeId(ExpandedNodeId value) => value?.ToNodeId();
    }

    [CollectionDataContract(Name = "ListOfNodeId", Namespace = Namespaces.OpcUaXsd, ItemName = "NodeId")]
    public class NodeIdCollection : List<NodeId>
    {
        public NodeIdCollection() { }
        public NodeIdCollection(IEnumerable<NodeId> collection) : base(collection) { }
        public NodeIdCollection(int capacity) : base(capacity) { }
    }

    /// <summary>The namespace URIs of a server; a URI's position is its namespace index.</summary>
    public class NamespaceTable : StringTable
    {
        public NamespaceTable() : base(new[] { Namespaces.OpcUa }) { }
        public NamespaceTable(IEnumerable<string> namespaceUris) : base(namespaceUris) { }
    }
}
