// Stand-in for the OPC UA .NET stack: the built-in types, value ranks, and TypeInfo, which
// maps .NET values and data type ids to built-in types and builds typed arrays and defaults.
using System;
using System.Xml;

namespace Opc.Ua
{
    /// <summary>The built-in types; values 1..25 are also the numeric ids of their data types.</summary>
    public enum BuiltInType
    {
        Null = 0,
        Boolean = 1,
        SByte = 2,
        Byte = 3,
        Int16 = 4,
        UInt16 = 5,
        Int32 = 6,
        UInt32 = 7,
        Int64 = 8,
        UInt64 = 9,
        Float = 10,
        Double = 11,
        String = 12,
        DateTime = 13,
        Guid = 14,
        ByteString = 15,
        XmlElement = 16,
        NodeId = 17,
        ExpandedNodeId = 18,
        StatusCode = 19,
        QualifiedName = 20,
        LocalizedText = 21,
        ExtensionObject = 22,
        DataValue = 23,
        Variant = 24,
        DiagnosticInfo = 25,
        Number = 26,
        Integer = 27,
        UInteger = 28,
        Enumeration = 29
    }

    public static class ValueRanks
    {
        public const int ScalarOrOneDimension = -3;
        public const int Any = -2;
        public const int Scalar = -1;
        public const int OneOrMoreDimensions = 0;
        public const int OneDimension = 1;
        public const int TwoDimensions = 2;
    }

    /// <summary>Lets a caller walk a type hierarchy up to the built-in data types.</summary>
    public partial interface ITypeTable
    {
        /// <summary>The supertype of a type, or null at the root.</summary>
        NodeId FindSuperType(NodeId typeId);
    }

    /// <summary>The built-in type and value rank of a value.</summary>
    public class TypeInfo
    {
        public TypeInfo() : this(BuiltInType.Null, ValueRanks.Any) { }
        public TypeInfo(BuiltInType builtInType, int valueRank)
        {
            BuiltInType = builtInType;
            ValueRank = valueRank;
        }

        public static readonly TypeInfo Unknown = new TypeInfo();

        public BuiltInType BuiltInType { get; }
        public int ValueRank { get; }

        /// <summary>The type info of a value: its element type, and its rank when it is an array.</summary>
        public static TypeInfo Construct(object value)
        {
            if (value == null)
                return Unknown;
            if (value is Variant variant)
                return variant.TypeInfo ?? Construct(variant.Value);
            return Construct(value.GetType());
        }

        public static TypeInfo Construct(Type type)
        {
            if (type == null)
                return Unknown;
            if (type == typeof(byte[]))
                return new TypeInfo(BuiltInType.ByteString, ValueRanks.Scalar);
            if (type.IsArray)
            {
                BuiltInType element = GetBuiltInType(type.GetElementType());
                return element == BuiltInType.Null ? Unknown : new TypeInfo(element, type.GetArrayRank());
            }
            BuiltInType builtInType = GetBuiltInType(type);
            return builtInType == BuiltInType.Null ? Unknown : new TypeInfo(builtInType, ValueRanks.Scalar);
        }

        /// <summary>The built-in type that holds values of a .NET type (Null when none does).</summary>
        public static BuiltInType GetBuiltInType(Type type)
        {
            if (type == null)
                return BuiltInType.Null;
            if (type.IsEnum)
                return BuiltInType.Int32;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return BuiltInType.Boolean;
                case TypeCode.SByte: return BuiltInType.SByte;
                case TypeCode.Byte: return BuiltInType.Byte;
                case TypeCode.Int16: return BuiltInType.Int16;
                case TypeCode.UInt16: return BuiltInType.UInt16;
                case TypeCode.Int32: return BuiltInType.Int32;
                case TypeCode.UInt32: return BuiltInType.UInt32;
                case TypeCode.Int64: return BuiltInType.Int64;
                case TypeCode.UInt64: return BuiltInType.UInt64;
                case TypeCode.Single: return BuiltInType.Float;
                case TypeCode.Double: return BuiltInType.Double;
                case TypeCode.String: return BuiltInType.String;
                case TypeCode.DateTime: return BuiltInType.DateTime;
            }
            if (type == typeof(Guid) || type == typeof(Uuid)) return BuiltInType.Guid;
            if (type == typeof(byte[])) return BuiltInType.ByteString;
            if (typeof(XmlElement).IsAssignableFrom(type)) return BuiltInType.XmlElement;
            if (type == typeof(NodeId)) return BuiltInType.NodeId;
            if (type == typeof(ExpandedNodeId)) return BuiltInType.ExpandedNodeId;
            if (type == typeof(StatusCode)) return BuiltInType.StatusCode;
            if (type == typeof(QualifiedName)) return BuiltInType.QualifiedName;
            if (type == typeof(LocalizedText)) return BuiltInType.LocalizedText;
            if (type == typeof(ExtensionObject)) return BuiltInType.ExtensionObject;
            if (type == typeof(DataValue)) return BuiltInType.DataValue;
            if (type == typeof(Variant) || type == typeof(object)) return BuiltInType.Variant;
            return BuiltInType.Null;
        }

        /// <summary>The built-in type of a data type id of namespace 0 (Null for any other id).</summary>
        public static BuiltInType GetBuiltInType(NodeId datatypeId)
        {
            if (NodeId.IsNull(datatypeId) || datatypeId.NamespaceIndex != 0 || datatypeId.IdType != IdType.Numeric)
                return BuiltInType.Null;
            uint id = (uint)datatypeId.Identifier;
            if (id <= (uint)BuiltInType.Enumeration)
                return (BuiltInType)id;
            if (id == DataTypes.UtcTime) return BuiltInType.DateTime;
            return BuiltInType.Null;
        }

        /// <summary>Walks the supertypes of a data type until one is built in.</summary>
        public static BuiltInType GetBuiltInType(NodeId datatypeId, ITypeTable typeTree)
        {
            NodeId typeId = datatypeId;
            for (int depth = 0; !NodeId.IsNull(typeId) && depth < 64; depth++)
            {
                BuiltInType builtInType = GetBuiltInType(typeId);
                if (builtInType != BuiltInType.Null)
                    return builtInType;
                if (typeTree == null)
                    break;
                typeId = typeTree.FindSuperType(typeId);
            }
            return BuiltInType.Null;
        }

        /// <summary>The .NET element type used for a built-in type.</summary>
        private static Type GetSystemType(BuiltInType builtInType)
        {
            switch (builtInType)
            {
                case BuiltInType.Boolean: return typeof(bool);
                case BuiltInType.SByte: return typeof(sbyte);
                case BuiltInType.Byte: return typeof(byte);
                case BuiltInType.Int16: return typeof(short);
                case BuiltInType.UInt16: return typeof(ushort);
                case BuiltInType.Int32:
                case BuiltInType.Enumeration: return typeof(int);
                case BuiltInType.UInt32: return typeof(uint);
                case BuiltInType.Int64: return typeof(long);
                case BuiltInType.UInt64: return typeof(ulong);
                case BuiltInType.Float: return typeof(float);
                case BuiltInType.Double: return typeof(double);
                case BuiltInType.String: return typeof(string);
                case BuiltInType.DateTime: return typeof(DateTime);
                case BuiltInType.Guid: return typeof(Uuid);
                case BuiltInType.ByteString: return typeof(byte[]);
                case BuiltInType.XmlElement: return typeof(XmlElement);
                case BuiltInType.NodeId: return typeof(NodeId);
                case BuiltInType.ExpandedNodeId: return typeof(ExpandedNodeId);
                case BuiltInType.StatusCode: return typeof(StatusCode);
                case BuiltInType.QualifiedName: return typeof(QualifiedName);
                case BuiltInType.LocalizedText: return typeof(LocalizedText);
                case BuiltInType.ExtensionObject: return typeof(ExtensionObject);
                case BuiltInType.DataValue: return typeof(DataValue);
                case BuiltInType.Variant: return typeof(Variant);
            }
            return typeof(object);
        }

        /// <summary>An array of the built-in type's element type with the given dimensions.</summary>
        public static Array CreateArray(BuiltInType builtInType, int[] dimensions)
        {
            return Array.CreateInstance(GetSystemType(builtInType), dimensions);
        }

        public static bool IsNumericType(BuiltInType builtInType)
        {
            return (builtInType >= BuiltInType.SByte && builtInType <= BuiltInType.Double)
                || (builtInType >= BuiltInType.Number && builtInType <= BuiltInType.Enumeration);
        }

        /// <summary>The value a variable of the type holds before anything is written.</summary>
        public static object GetDefaultValue(BuiltInType type)
        {
            switch (type)
            {
                case BuiltInType.Boolean: return false;
                case BuiltInType.SByte: return (sbyte)0;
                case BuiltInType.Byte: return (byte)0;
                case BuiltInType.Int16: return (short)0;
                case BuiltInType.UInt16: return (ushort)0;
                case BuiltInType.Int32:
                case BuiltInType.Integer:
                case BuiltInType.Enumeration: return 0;
                case BuiltInType.UInt32:
                case BuiltInType.UInteger: return 0u;
                case BuiltInType.Int64: return 0L;
                case BuiltInType.UInt64: return 0UL;
                case BuiltInType.Float: return 0f;
                case BuiltInType.Double:
                case BuiltInType.Number: return 0d;
                case BuiltInType.DateTime: return DateTime.MinValue;
                case BuiltInType.Guid: return Uuid.Empty;
                case BuiltInType.NodeId: return NodeId.Null;
                case BuiltInType.ExpandedNodeId: return ExpandedNodeId.Null;
                case BuiltInType.StatusCode: return new StatusCode(StatusCodes.Good);
                case BuiltInType.QualifiedName: return QualifiedName.Null;
                case BuiltInType.LocalizedText: return LocalizedText.Null;
                case BuiltInType.Variant: return Variant.Null;
            }
            return null;
        }

        public static NodeId GetDataTypeId(TypeInfo typeInfo)
        {
            return typeInfo == null || typeInfo.BuiltInType == BuiltInType.Null ? NodeId.Null : new NodeId((uint)typeInfo.BuiltInType);
        }

        public static NodeId GetDataTypeId(object value) => GetDataTypeId(Construct(value));
        public static NodeId GetDataTypeId(Type type) => GetDataTypeId(Construct(type));

        public static int GetValueRank(object value) => value == null ? ValueRanks.Any : Construct(value).ValueRank;

        /// <summary>
        /// The value's type info when it fits the data type (or one of its subtypes) and the
        /// value rank; null when it does not.
        /// </summary>
        public static TypeInfo IsInstanceOfDataType(object value, NodeId expectedDataTypeId, int expectedValueRank, NamespaceTable namespaceUris, ITypeTable typeTree)
        {
            TypeInfo typeInfo = Construct(value);
            if (value == null || typeInfo.BuiltInType == BuiltInType.Null)
                return null;
            if (!ValueRankFits(typeInfo.ValueRank, expectedValueRank))
                return null;
            BuiltInType expected = GetBuiltInType(expectedDataTypeId, typeTree);
            if (expected == BuiltInType.Null || expected == BuiltInType.Variant || expected == typeInfo.BuiltInType)
                return typeInfo;
            switch (expected)
            {
                case BuiltInType.Number: return IsNumericType(typeInfo.BuiltInType) ? typeInfo : null;
                case BuiltInType.Integer:
                    return typeInfo.BuiltInType == BuiltInType.SByte || typeInfo.BuiltInType == BuiltInType.Int16
                        || typeInfo.BuiltInType == BuiltInType.Int32 || typeInfo.BuiltInType == BuiltInType.Int64 ? typeInfo : null;
                case BuiltInType.UInteger:
                    return typeInfo.BuiltInType == BuiltInType.Byte || typeInfo.BuiltInType == BuiltInType.UInt16
                        || typeInfo.BuiltInType == BuiltInType.UInt32 || typeInfo.BuiltInType == BuiltInType.UInt64 ? typeInfo : null;
                case BuiltInType.Enumeration: return typeInfo.BuiltInType == BuiltInType.Int32 ? typeInfo : null;
            }
            return null;
        }

        private static bool ValueRankFits(int actual, int expected)
        {
            switch (expected)
            {
                case ValueRanks.Any: return true;
                case ValueRanks.ScalarOrOneDimension: return actual == ValueRanks.Scalar || actual == ValueRanks.OneDimension;
                case ValueRanks.OneOrMoreDimensions: return actual >= ValueRanks.OneDimension;
            }
            return actual == expected;
        }

        public override string ToString() => ValueRank >= 0 ? BuiltInType + "[]" : BuiltInType.ToString();

        public override bool Equals(object obj) => obj is TypeInfo other && other.BuiltInType == BuiltInType && other.ValueRank == ValueRank;
        public override int GetHashCode() => ((int)BuiltInType << 8) ^ ValueRank;
    }
}
