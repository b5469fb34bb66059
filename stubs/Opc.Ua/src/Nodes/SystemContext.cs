// Stand-in for the OPC UA .NET stack: the context node operations run in (namespaces, type
// table, node id factory, and the session's user and locales) and the type table, which knows
// the supertypes of the standard types of namespace 0 and of the types a server adds.
using System.Collections.Generic;

namespace Opc.Ua
{
    public interface ISystemContext
    {
        object SystemHandle { get; }
        NodeId SessionId { get; }
        IUserIdentity UserIdentity { get; }
        IList<string> PreferredLocales { get; }
        string AuditEntryId { get; }
        NamespaceTable NamespaceUris { get; }
        StringTable ServerUris { get; }
        ITypeTable TypeTable { get; }
        INodeIdFactory NodeIdFactory { get; }
    }

    public class SystemContext : ISystemContext
    {
        public SystemContext() { }

        public object SystemHandle { get; set; }
        public NodeId SessionId { get; set; }
        public IUserIdentity UserIdentity { get; set; }
        public IList<string> PreferredLocales { get; set; }
        public string AuditEntryId { get; set; }
        public NamespaceTable NamespaceUris { get; set; }
        public StringTable ServerUris { get; set; }
        public ITypeTable TypeTable { get; set; }
        public INodeIdFactory NodeIdFactory { get; set; }
    }

    /// <summary>A list of strings where the position is the index (server URIs; NamespaceTable for namespace URIs).</summary>
    public class StringTable
    {
        private readonly List<string> strings = new List<string>();

        public StringTable() { }
        public StringTable(IEnumerable<string> strings) { this.strings.AddRange(strings); }

        public int Count => strings.Count;
        public string GetString(uint index) => index < strings.Count ? strings[(int)index] : null;
        public int GetIndex(string value) => strings.IndexOf(value);

        /// <summary>Adds the string unless it is there; returns its index.</summary>
        public int Append(string value)
        {
            if (!strings.Contains(value))
                strings.Add(value);
            return strings.IndexOf(value);
        }
    }

    public partial interface ITypeTable
    {
        /// <summary>True when the subtype is the supertype or derives from it.</summary>
        bool IsTypeOf(NodeId subTypeId, NodeId superTypeId);
    }

    /// <summary>The supertype of each known type.</summary>
    public class TypeTable : ITypeTable
    {
        private readonly Dictionary<NodeId, NodeId> superTypes = new Dictionary<NodeId, NodeId>();
        private readonly object lockObject = new object();

        public TypeTable(NamespaceTable namespaceUris)
        {
            NamespaceUris = namespaceUris;
            foreach (uint[] pair in StandardTypes)
                superTypes[new NodeId(pair[0])] = new NodeId(pair[1]);
        }

        public NamespaceTable NamespaceUris { get; }

        public void AddSubtype(NodeId subTypeId, NodeId superTypeId)
        {
            if (NodeId.IsNull(subTypeId))
                return;
            lock (lockObject)
                superTypes[subTypeId] = superTypeId;
        }

        public NodeId FindSuperType(NodeId typeId)
        {
            if (NodeId.IsNull(typeId))
                return null;
            lock (lockObject)
            {
                NodeId superType;
                return superTypes.TryGetValue(typeId, out superType) ? superType : null;
            }
        }

        public bool IsTypeOf(NodeId subTypeId, NodeId superTypeId)
        {
            if (NodeId.IsNull(superTypeId))
                return true;
            NodeId typeId = subTypeId;
            for (int depth = 0; !NodeId.IsNull(typeId) && depth < 64; depth++)
            {
                if (typeId == superTypeId)
                    return true;
                typeId = FindSuperType(typeId);
            }
            return false;
        }

        /// <summary>Subtype/supertype pairs of the standard types (numeric ids of namespace 0).</summary>
        private static readonly uint[][] StandardTypes =
        {
            // data types
            new uint[] { 26, 24 }, new uint[] { 27, 26 }, new uint[] { 28, 26 }, new uint[] { 10, 26 }, new uint[] { 11, 26 },
            new uint[] { 2, 27 }, new uint[] { 4, 27 }, new uint[] { 6, 27 }, new uint[] { 8, 27 },
            new uint[] { 3, 28 }, new uint[] { 5, 28 }, new uint[] { 7, 28 }, new uint[] { 9, 28 },
            new uint[] { 29, 24 }, new uint[] { 22, 24 }, new uint[] { 1, 24 }, new uint[] { 12, 24 }, new uint[] { 13, 24 },
            new uint[] { 294, 13 }, new uint[] { 290, 11 }, new uint[] { 295, 12 }, new uint[] { 296, 22 }, new uint[] { 884, 22 },
            new uint[] { 887, 22 }, new uint[] { 8912, 22 }, new uint[] { 851, 29 }, new uint[] { 852, 29 }, new uint[] { 862, 22 }, new uint[] { 338, 22 },
            // reference types
            new uint[] { 33, 31 }, new uint[] { 32, 31 }, new uint[] { 34, 33 }, new uint[] { 35, 33 }, new uint[] { 36, 33 },
            new uint[] { 37, 32 }, new uint[] { 38, 32 }, new uint[] { 39, 32 }, new uint[] { 40, 32 }, new uint[] { 41, 32 },
            new uint[] { 44, 34 }, new uint[] { 45, 34 }, new uint[] { 46, 44 }, new uint[] { 47, 44 }, new uint[] { 48, 36 },
            new uint[] { 49, 47 }, new uint[] { 56, 44 }, new uint[] { 9006, 32 },
            // variable types
            new uint[] { 63, 62 }, new uint[] { 68, 62 }, new uint[] { 2365, 63 }, new uint[] { 2368, 2365 }, new uint[] { 2372, 2365 },
            new uint[] { 2373, 2372 }, new uint[] { 2376, 2372 }, new uint[] { 2755, 63 }, new uint[] { 8995, 2755 },
            new uint[] { 2760, 2755 }, new uint[] { 2762, 63 }, new uint[] { 2767, 2762 }, new uint[] { 9002, 63 },
            new uint[] { 2138, 63 }, new uint[] { 3051, 63 },
            // object types
            new uint[] { 61, 58 }, new uint[] { 2004, 58 }, new uint[] { 2013, 58 }, new uint[] { 2020, 58 }, new uint[] { 2034, 58 },
            new uint[] { 2299, 58 }, new uint[] { 2771, 2299 }, new uint[] { 2929, 2771 }, new uint[] { 9318, 2771 },
            new uint[] { 2391, 2771 }, new uint[] { 2330, 58 }, new uint[] { 2318, 58 }, new uint[] { 11187, 58 },
            new uint[] { 2041, 58 },
            // event types
            new uint[] { 2052, 2041 }, new uint[] { 2058, 2052 }, new uint[] { 2059, 2058 }, new uint[] { 2060, 2059 },
            new uint[] { 2069, 2058 }, new uint[] { 2071, 2069 }, new uint[] { 2075, 2069 }, new uint[] { 2078, 2069 },
            new uint[] { 2748, 2071 }, new uint[] { 2080, 2058 }, new uint[] { 2082, 2080 }, new uint[] { 2085, 2080 },
            new uint[] { 2086, 2080 }, new uint[] { 2087, 2080 }, new uint[] { 2088, 2080 }, new uint[] { 2089, 2080 },
            new uint[] { 2090, 2052 }, new uint[] { 2091, 2090 }, new uint[] { 2093, 2090 }, new uint[] { 2095, 2090 },
            new uint[] { 2097, 2090 }, new uint[] { 2099, 2052 }, new uint[] { 2100, 2099 }, new uint[] { 2104, 2099 },
            new uint[] { 2999, 2104 }, new uint[] { 3006, 2104 }, new uint[] { 3012, 2104 }, new uint[] { 3014, 3012 },
            new uint[] { 3019, 3012 }, new uint[] { 3022, 3012 }, new uint[] { 2127, 2052 }, new uint[] { 2315, 2127 },
            new uint[] { 11856, 2315 }, new uint[] { 3806, 2315 }, new uint[] { 2790, 2127 }, new uint[] { 2803, 2790 },
            new uint[] { 2829, 2790 }, new uint[] { 8927, 2790 }, new uint[] { 8944, 2790 }, new uint[] { 8961, 2790 },
            new uint[] { 11093, 2790 }, new uint[] { 2130, 2041 }, new uint[] { 2131, 2130 }, new uint[] { 11446, 2130 },
            new uint[] { 2787, 2130 }, new uint[] { 2788, 2130 }, new uint[] { 2789, 2130 }, new uint[] { 2132, 2041 },
            new uint[] { 2133, 2132 }, new uint[] { 2738, 2132 }, new uint[] { 3035, 2041 }, new uint[] { 11436, 2041 },
            new uint[] { 2311, 2041 }, new uint[] { 2378, 2311 },
            // condition and alarm types
            new uint[] { 2782, 2041 }, new uint[] { 2830, 2782 }, new uint[] { 2881, 2782 }, new uint[] { 2915, 2881 },
            new uint[] { 2955, 2915 }, new uint[] { 9341, 2955 }, new uint[] { 9906, 2955 }, new uint[] { 9482, 9341 },
            new uint[] { 9764, 9341 }, new uint[] { 9623, 9341 }, new uint[] { 10060, 9906 }, new uint[] { 10368, 9906 },
            new uint[] { 10214, 9906 }, new uint[] { 10523, 2915 }, new uint[] { 10637, 10523 }, new uint[] { 11753, 10637 },
            new uint[] { 10751, 10637 },
            // condition classes
            new uint[] { 11163, 58 }, new uint[] { 11164, 11163 }, new uint[] { 11165, 11163 }, new uint[] { 11166, 11163 }
        };

        /// <summary>The standard types alone (used where no server type table is at hand); after the table it is built from.</summary>
        public static readonly TypeTable Standard = new TypeTable(new NamespaceTable());
    }
}
