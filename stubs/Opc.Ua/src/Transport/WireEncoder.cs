// Stand-in for the OPC UA .NET stack: the binary encoding of the stand-in's own loopback
// protocol (not OPC UA Binary). Each value is written with a one-byte tag; structures of the
// Opc.Ua assembly are written as their type name and their public read/write properties, so a
// service request or result crosses the wire without a hand-written codec per type.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace Opc.Ua
{
    internal static class WireEncoder
    {
        private enum Tag : byte
        {
            Null = 0, Boolean, SByte, Byte, Int16, UInt16, Int32, UInt32, Int64, UInt64, Float, Double, String, DateTime,
            Uuid, ByteString, XmlElement, NodeId, ExpandedNodeId, StatusCode, QualifiedName, LocalizedText, ExtensionObject,
            DataValue, Variant, Guid, Enum, Array, List, Object, NumericRange, Text
        }

        private static readonly Assembly Stack = typeof(WireEncoder).Assembly;
        private static readonly ConcurrentDictionary<Type, PropertyInfo[]> Properties = new ConcurrentDictionary<Type, PropertyInfo[]>();
        private static readonly ConcurrentDictionary<string, Type> Types = new ConcurrentDictionary<string, Type>();

        public static byte[] Encode(params object[] values)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                writer.Write(values.Length);
                foreach (object value in values)
                    Write(writer, value);
                writer.Flush();
                return stream.ToArray();
            }
        }

        public static object[] Decode(byte[] buffer)
        {
            using (var reader = new BinaryReader(new MemoryStream(buffer), Encoding.UTF8))
            {
                int count = reader.ReadInt32();
                var values = new object[count];
                for (int i = 0; i < count; i++)
                    values[i] = Read(reader);
                return values;
            }
        }

        #region Writing
        private static void Write(BinaryWriter w, object value)
        {
            switch (value)
            {
                case null: w.Write((byte)Tag.Null); return;
                case bool v: w.Write((byte)Tag.Boolean); w.Write(v); return;
                case sbyte v: w.Write((byte)Tag.SByte); w.Write(v); return;
                case byte v: w.Write((byte)Tag.Byte); w.Write(v); return;
                case short v: w.Write((byte)Tag.Int16); w.Write(v); return;
                case ushort v: w.Write((byte)Tag.UInt16); w.Write(v); return;
                case int v: w.Write((byte)Tag.Int32); w.Write(v); return;
                case uint v: w.Write((byte)Tag.UInt32); w.Write(v); return;
                case long v: w.Write((byte)Tag.Int64); w.Write(v); return;
                case ulong v: w.Write((byte)Tag.UInt64); w.Write(v); return;
                case float v: w.Write((byte)Tag.Float); w.Write(v); return;
                case double v: w.Write((byte)Tag.Double); w.Write(v); return;
                case string v: w.Write((byte)Tag.String); w.Write(v); return;
                case DateTime v: w.Write((byte)Tag.DateTime); w.Write(v.Ticks); w.Write((byte)v.Kind); return;
                case Uuid v: w.Write((byte)Tag.Uuid); w.Write(v.Guid.ToByteArray()); return;
                case Guid v: w.Write((byte)Tag.Guid); w.Write(v.ToByteArray()); return;
                case byte[] v: w.Write((byte)Tag.ByteString); w.Write(v.Length); w.Write(v); return;
                case XmlElement v: w.Write((byte)Tag.XmlElement); w.Write(v.OuterXml); return;
                case NodeId v: w.Write((byte)Tag.NodeId); WriteNodeId(w, v); return;
                case ExpandedNodeId v:
                    w.Write((byte)Tag.ExpandedNodeId);
                    WriteNodeId(w, v.ToNodeId());
                    WriteString(w, v.NamespaceUri);
                    w.Write(v.ServerIndex);
                    return;
                case StatusCode v: w.Write((byte)Tag.StatusCode); w.Write(v.Code); return;
                case QualifiedName v: w.Write((byte)Tag.QualifiedName); w.Write(v.NamespaceIndex); WriteString(w, v.Name); return;
                case LocalizedText v: w.Write((byte)Tag.LocalizedText); WriteString(w, v.Locale); WriteString(w, v.Text); return;
                case ExtensionObject v: w.Write((byte)Tag.ExtensionObject); Write(w, v.Body); return;
                case DataValue v:
                    w.Write((byte)Tag.DataValue);
                    Write(w, v.WrappedValue);
                    w.Write(v.StatusCode.Code);
                    w.Write(v.SourceTimestamp.Ticks);
                    w.Write(v.ServerTimestamp.Ticks);
                    return;
                case Variant v:
                    w.Write((byte)Tag.Variant);
                    // an enumeration travels in a Variant as its Int32 value, as on OPC UA wires
                    if (v.Value is Enum e)
                        Write(w, Convert.ToInt32(e));
                    else if (v.Value is Array a && a.GetType().GetElementType().IsEnum)
                        Write(w, a.Cast<object>().Select(Convert.ToInt32).ToArray());
                    else
                        Write(w, v.Value);
                    w.Write((byte)(v.TypeInfo?.BuiltInType ?? BuiltInType.Null));
                    w.Write(v.TypeInfo?.ValueRank ?? ValueRanks.Any);
                    return;
                case NumericRange v: w.Write((byte)Tag.NumericRange); w.Write(v.ToString()); return;
                case Enum v when !IsKnown(v.GetType()):
                    w.Write((byte)Tag.Int32);
                    w.Write(Convert.ToInt32(v));
                    return;
                case Enum v:
                    w.Write((byte)Tag.Enum);
                    w.Write(TypeName(v.GetType()));
                    w.Write(Convert.ToInt64(v));
                    return;
                case Array v:
                    w.Write((byte)Tag.Array);
                    w.Write(TypeName(v.GetType().GetElementType()));
                    w.Write(v.Length);
                    foreach (object element in v)
                        Write(w, element);
                    return;
            }
            Type type = value.GetType();
            if (type.Assembly == Stack && value is IList list)
            {
                w.Write((byte)Tag.List);
                w.Write(TypeName(type));
                w.Write(list.Count);
                foreach (object item in list)
                    Write(w, item);
                return;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && IsKnown(type.GetGenericArguments()[0]))
            {
                var items = (IList)value;
                w.Write((byte)Tag.List);
                w.Write("List:" + TypeName(type.GetGenericArguments()[0]));
                w.Write(items.Count);
                foreach (object item in items)
                    Write(w, item);
                return;
            }
            if (type.Assembly == Stack && type.IsClass && type.GetConstructor(Type.EmptyTypes) != null)
            {
                w.Write((byte)Tag.Object);
                w.Write(TypeName(type));
                PropertyInfo[] properties = GetProperties(type);
                w.Write(properties.Length);
                foreach (PropertyInfo property in properties)
                {
                    w.Write(property.Name);
                    Write(w, property.GetValue(value, null));
                }
                return;
            }
            // A value of a type the protocol does not know travels as its text.
            w.Write((byte)Tag.Text);
            w.Write(value.ToString());
        }

        private static void WriteString(BinaryWriter w, string value)
        {
            w.Write(value != null);
            if (value != null)
                w.Write(value);
        }

        private static void WriteNodeId(BinaryWriter w, NodeId id)
        {
            w.Write(id.NamespaceIndex);
            w.Write((byte)id.IdType);
            switch (id.Identifier)
            {
                case uint n: w.Write(n); break;
                case string s: w.Write(s); break;
                case Guid g: w.Write(g.ToByteArray()); break;
                case byte[] b: w.Write(b.Length); w.Write(b); break;
                default: w.Write(0u); break;
            }
        }

        private static PropertyInfo[] GetProperties(Type type)
        {
            return Properties.GetOrAdd(type, t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0 && p.Name != "Handle")
                .OrderBy(p => p.Name, StringComparer.Ordinal).ToArray());
        }

        private static bool IsKnown(Type type) => type.Assembly == Stack || type.IsPrimitive || type == typeof(string) || type == typeof(DateTime)
            || type == typeof(Guid) || type == typeof(object) || type == typeof(byte[]);

        private static string TypeName(Type type)
        {
            if (type.IsArray)
                return TypeName(type.GetElementType()) + "[]";
            if (IsKnown(type))
                return type.FullName;
            throw new ServiceResultException(StatusCodes.BadEncodingError, "Type not supported by the protocol: " + type.FullName);
        }
        #endregion

        #region Reading
        private static Type ResolveType(string name)
        {
            return Types.GetOrAdd(name, n =>
            {
                if (n.EndsWith("[]", StringComparison.Ordinal))
                    return ResolveType(n.Substring(0, n.Length - 2)).MakeArrayType();
                Type type = Stack.GetType(n) ?? typeof(object).Assembly.GetType(n);
                if (type == null || !IsKnown(type))
                    throw new ServiceResultException(StatusCodes.BadDecodingError, "Unknown type on the wire: " + n);
                return type;
            });
        }

        private static object Read(BinaryReader r)
        {
            var tag = (Tag)r.ReadByte();
            switch (tag)
            {
                case Tag.Null: return null;
                case Tag.Boolean: return r.ReadBoolean();
                case Tag.SByte: return r.ReadSByte();
                case Tag.Byte: return r.ReadByte();
                case Tag.Int16: return r.ReadInt16();
                case Tag.UInt16: return r.ReadUInt16();
                case Tag.Int32: return r.ReadInt32();
                case Tag.UInt32: return r.ReadUInt32();
                case Tag.Int64: return r.ReadInt64();
                case Tag.UInt64: return r.ReadUInt64();
                case Tag.Float: return r.ReadSingle();
                case Tag.Double: return r.ReadDouble();
                case Tag.String: return r.ReadString();
                case Tag.Text: return r.ReadString();
                case Tag.DateTime: return new DateTime(r.ReadInt64(), (DateTimeKind)r.ReadByte());
                case Tag.Uuid: return new Uuid(new Guid(r.ReadBytes(16)));
                case Tag.Guid: return new Guid(r.ReadBytes(16));
                case Tag.ByteString: return r.ReadBytes(r.ReadInt32());
                case Tag.XmlElement:
                    var document = new XmlDocument();
                    document.LoadXml(r.ReadString());
                    return document.DocumentElement;
                case Tag.NodeId: return ReadNodeId(r);
                case Tag.ExpandedNodeId:
                    NodeId inner = ReadNodeId(r);
                    string uri = ReadString(r);
                    uint serverIndex = r.ReadUInt32();
                    return new ExpandedNodeId(inner.Identifier, inner.NamespaceIndex, uri, serverIndex);
                case Tag.StatusCode: return new StatusCode(r.ReadUInt32());
                case Tag.QualifiedName:
                    ushort ns = r.ReadUInt16();
                    return new QualifiedName(ReadString(r), ns);
                case Tag.LocalizedText:
                    string locale = ReadString(r);
                    return new LocalizedText(null, locale, ReadString(r));
                case Tag.ExtensionObject: return new ExtensionObject(Read(r));
                case Tag.DataValue:
                    var dataValue = new DataValue((Variant)Read(r));
                    dataValue.StatusCode = r.ReadUInt32();
                    dataValue.SourceTimestamp = new DateTime(r.ReadInt64(), DateTimeKind.Utc);
                    dataValue.ServerTimestamp = new DateTime(r.ReadInt64(), DateTimeKind.Utc);
                    return dataValue;
                case Tag.Variant:
                    object value = Read(r);
                    var builtInType = (BuiltInType)r.ReadByte();
                    int valueRank = r.ReadInt32();
                    return value == null ? Variant.Null : new Variant(value, builtInType == BuiltInType.Null ? null : new TypeInfo(builtInType, valueRank));
                case Tag.NumericRange: return NumericRange.Parse(r.ReadString());
                case Tag.Enum:
                    Type enumType = ResolveType(r.ReadString());
                    return Enum.ToObject(enumType, r.ReadInt64());
                case Tag.Array:
                    Type elementType = ResolveType(r.ReadString());
                    Array array = Array.CreateInstance(elementType, r.ReadInt32());
                    for (int i = 0; i < array.Length; i++)
                        array.SetValue(Read(r), i);
                    return array;
                case Tag.List:
                    string listName = r.ReadString();
                    Type listType = listName.StartsWith("List:", StringComparison.Ordinal)
                        ? typeof(List<>).MakeGenericType(ResolveType(listName.Substring(5)))
                        : ResolveType(listName);
                    var items = (IList)Activator.CreateInstance(listType);
                    int count = r.ReadInt32();
                    for (int i = 0; i < count; i++)
                        items.Add(Read(r));
                    return items;
                case Tag.Object:
                    Type objectType = ResolveType(r.ReadString());
                    object instance = Activator.CreateInstance(objectType);
                    int propertyCount = r.ReadInt32();
                    PropertyInfo[] properties = GetProperties(objectType);
                    for (int i = 0; i < propertyCount; i++)
                    {
                        string name = r.ReadString();
                        object propertyValue = Read(r);
                        PropertyInfo property = properties.FirstOrDefault(p => p.Name == name);
                        if (property != null && (propertyValue != null || !property.PropertyType.IsValueType))
                            property.SetValue(instance, propertyValue, null);
                    }
                    return instance;
            }
            throw new ServiceResultException(StatusCodes.BadDecodingError, "Unknown tag on the wire: " + tag);
        }

        private static string ReadString(BinaryReader r) => r.ReadBoolean() ? r.ReadString() : null;

        private static NodeId ReadNodeId(BinaryReader r)
        {
            ushort ns = r.ReadUInt16();
            switch ((IdType)r.ReadByte())
            {
                case IdType.String: return new NodeId(r.ReadString(), ns);
                case IdType.Guid: return new NodeId(new Guid(r.ReadBytes(16)), ns);
                case IdType.Opaque: return new NodeId(r.ReadBytes(r.ReadInt32()), ns);
                default: return new NodeId(r.ReadUInt32(), ns);
            }
        }
        #endregion
    }
}
