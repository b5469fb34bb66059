// Stand-in for the OPC UA .NET stack: Variant (a value with its built-in type), DataValue
// (a value with status and timestamps), ExtensionObject, and their collections. A Variant is
// written by DataContract serialization as its built-in type plus invariant texts of its values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace Opc.Ua
{
    [DataContract(Namespace = Namespaces.OpcUaXsd)]
    public struct Variant : IFormattable
    {
        private object value;
        private TypeInfo typeInfo;

        public Variant(object value) : this(value, null) { }

        public Variant(object value, TypeInfo typeInfo)
        {
            if (value is Variant inner)
            {
                value = inner.Value;
                typeInfo = typeInfo ?? inner.TypeInfo;
            }
            if (value is Guid guid)
                value = new Uuid(guid);
            this.value = value;
            this.typeInfo = value == null ? null : typeInfo ?? TypeInfo.Construct(value);
        }

        public static readonly Variant Null = new Variant();

        public object Value
        {
            get => value;
            set { this.value = value; typeInfo = value == null ? null : TypeInfo.Construct(value); }
        }

        public TypeInfo TypeInfo => typeInfo;

        [DataMember(Name = "Type", Order = 1)]
        private BuiltInType SerializedType
        {
            get => typeInfo?.BuiltInType ?? BuiltInType.Null;
            set => typeInfo = value == BuiltInType.Null ? null : new TypeInfo(value, ValueRanks.Scalar);
        }

        [DataMember(Name = "IsArray", Order = 2)]
        private bool SerializedIsArray
        {
            get => value is Array && !(value is byte[]);
            set { if (value && typeInfo != null) typeInfo = new TypeInfo(typeInfo.BuiltInType, ValueRanks.OneDimension); }
        }

        /// <summary>The value as invariant texts: one for a scalar, one per element for an array.</summary>
        [DataMember(Name = "Body", Order = 3)]
        private string[] SerializedBody
        {
            get
            {
                if (value == null)
                    return null;
                if (!(value is Array array) || value is byte[])
                    return new[] { ValueText.Format(value) };
                var texts = new string[array.Length];
                int i = 0;
                foreach (object element in array)
                    texts[i++] = ValueText.Format(element);
                return texts;
            }
            set
            {
                if (value == null || typeInfo == null)
                {
                    this.value = null;
                    return;
                }
                if (typeInfo.ValueRank == ValueRanks.Scalar)
                {
                    this.value = ValueText.Parse(value[0], typeInfo.BuiltInType);
                    return;
                }
                Array array = TypeInfo.CreateArray(typeInfo.BuiltInType, new[] { value.Length });
                for (int i = 0; i < value.Length; i++)
                    array.SetValue(ValueText.Parse(value[i], typeInfo.BuiltInType), i);
                this.value = array;
            }
        }

        public override string ToString() => ToString(null, null);

        /// <summary>A scalar in the given format; an array as "{a|b|c}".</summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (value == null)
                return string.Empty;
            if (value is Array array && !(value is byte[]))
            {
                var buffer = new StringBuilder("{");
                foreach (object element in array)
                {
                    if (buffer.Length > 1)
                        buffer.Append('|');
                    buffer.Append(new Variant(element).ToString(format, formatProvider));
                }
                return buffer.Append('}').ToString();
            }
            if (value is byte[] bytes)
                return Utils.ToHexString(bytes);
            return value is IFormattable formattable ? formattable.ToString(format, formatProvider) : value.ToString();
        }

        public override bool Equals(object obj)
        {
            object other = obj is Variant variant ? variant.Value : obj;
            return Utils.IsEqual(value, other);
        }

        public override int GetHashCode() => value == null ? 0 : value.GetHashCode();
        public static bool operator ==(Variant a, Variant b) => a.Equals(b);
        public static bool operator !=(Variant a, Variant b) => !a.Equals(b);

        public static implicit operator Variant(bool value) => new Variant(value);
        public static implicit operator Variant(int value) => new Variant(value);
        public static implicit operator Variant(uint value) => new Variant(value);
        public static implicit operator Variant(long value) => new Variant(value);
        public static implicit operator Variant(double value) => new Variant(value);
        public static implicit operator Variant(string value) => new Variant(value);
        public static implicit operator Variant(DateTime value) => new Variant(value);
    }

    /// <summary>Writes built-in values as invariant text and reads them back.</summary>
    internal static class ValueText
    {
        public static string Format(object value)
        {
            switch (value)
            {
                case null: return null;
                case DateTime d: return d.ToString("o", CultureInfo.InvariantCulture);
                case float f: return f.ToString("R", CultureInfo.InvariantCulture);
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case byte[] b: return Convert.ToBase64String(b);
                case StatusCode s: return s.Code.ToString(CultureInfo.InvariantCulture);
                case LocalizedText t: return t.Text;
                case XmlElement x: return x.OuterXml;
                case Enum e: return Convert.ToInt32(e, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
            }
            return value.ToString();
        }

        public static object Parse(string text, BuiltInType type)
        {
            if (text == null)
                return null;
            CultureInfo c = CultureInfo.InvariantCulture;
            switch (type)
            {
                case BuiltInType.Boolean: return bool.Parse(text);
                case BuiltInType.SByte: return sbyte.Parse(text, c);
                case BuiltInType.Byte: return byte.Parse(text, c);
                case BuiltInType.Int16: return short.Parse(text, c);
                case BuiltInType.UInt16: return ushort.Parse(text, c);
                case BuiltInType.Int32: return int.Parse(text, c);
                case BuiltInType.UInt32: return uint.Parse(text, c);
                case BuiltInType.Int64: return long.Parse(text, c);
                case BuiltInType.UInt64: return ulong.Parse(text, c);
                case BuiltInType.Float: return float.Parse(text, c);
                case BuiltInType.Double: return double.Parse(text, c);
                case BuiltInType.DateTime: return DateTime.Parse(text, c, DateTimeStyles.RoundtripKind);
                case BuiltInType.Guid: return new Uuid(text);
                case BuiltInType.ByteString: return Convert.FromBase64String(text);
                case BuiltInType.XmlElement:
                    var document = new XmlDocument();
                    document.LoadXml(text);
                    return document.DocumentElement;
                case BuiltInType.NodeId: return NodeId.Parse(text);
                case BuiltInType.ExpandedNodeId: return new ExpandedNodeId(NodeId.Parse(text));
                case BuiltInType.StatusCode: return new StatusCode(uint.Parse(text, c));
                case BuiltInType.QualifiedName: return QualifiedName.Parse(text);
                case BuiltInType.LocalizedText: return new LocalizedText(text);
            }
            return text;
        }
    }

    /// <summary>A value with its status code and source/server timestamps.</summary>
    [DataContract(Namespace = Namespaces.OpcUaXsd)]
    public class DataValue
    {
        public DataValue() { }
        public DataValue(Variant value) { WrappedValue = value; }
        public DataValue(StatusCode statusCode) { StatusCode = statusCode; }
        public DataValue(Variant value, StatusCode statusCode) : this(value) { StatusCode = statusCode; }
        public DataValue(Variant value, StatusCode statusCode, DateTime sourceTimestamp) : this(value, statusCode) { SourceTimestamp = sourceTimestamp; }
        public DataValue(Variant value, StatusCode statusCode, DateTime sourceTimestamp, DateTime serverTimestamp)
            : this(value, statusCode, sourceTimestamp) { ServerTimestamp = serverTimestamp; }

        public DataValue(DataValue value)
        {
            if (value == null)
                return;
            WrappedValue = new Variant(Utils.Clone(value.Value), value.WrappedValue.TypeInfo);
            StatusCode = value.StatusCode;
            SourceTimestamp = value.SourceTimestamp;
            SourcePicoseconds = value.SourcePicoseconds;
            ServerTimestamp = value.ServerTimestamp;
            ServerPicoseconds = value.ServerPicoseconds;
        }

        [DataMember(Name = "Value", Order = 1)]
        public Variant WrappedValue { get; set; }

        public object Value
        {
            get => WrappedValue.Value;
            set => WrappedValue = new Variant(value);
        }

        [DataMember(Order = 2)]
        public StatusCode StatusCode { get; set; }
        [DataMember(Order = 3)]
        public DateTime SourceTimestamp { get; set; }
        [DataMember(Order = 4)]
        public ushort SourcePicoseconds { get; set; }
        [DataMember(Order = 5)]
        public DateTime ServerTimestamp { get; set; }
        [DataMember(Order = 6)]
        public ushort ServerPicoseconds { get; set; }

        public override string ToString() => WrappedValue.ToString(null, CultureInfo.InvariantCulture);

        public override bool Equals(object obj)
        {
            DataValue other = obj as DataValue;
            return other != null && other.StatusCode == StatusCode && other.SourceTimestamp == SourceTimestamp
                && other.ServerTimestamp == ServerTimestamp && other.WrappedValue.Equals(WrappedValue);
        }

        public override int GetHashCode() => WrappedValue.GetHashCode() ^ StatusCode.GetHashCode();
    }

    /// <summary>An encoded structure; here it carries its body as an object.</summary>
    public class ExtensionObject
    {
        public ExtensionObject() { }
        public ExtensionObject(object body) { Body = body; }

        public object Body { get; set; }
    }

    [CollectionDataContract(Name = "ListOfVariant", Namespace = Namespaces.OpcUaXsd, ItemName = "Variant")]
    public class VariantCollection : List<Variant>
    {
        public VariantCollection() { }
        public VariantCollection(IEnumerable<Variant> collection) : base(collection) { }
        public VariantCollection(int capacity) : base(capacity) { }

        public static explicit operator VariantCollection(Variant[] values) => values == null ? null : new VariantCollection(values);
    }

    [CollectionDataContract(Name = "ListOfString", Namespace = Namespaces.OpcUaXsd, ItemName = "String")]
    public class StringCollection : List<string>
    {
        public StringCollection() { }
        public StringCollection(IEnumerable<string> collection) : base(collection) { }
    }
}
