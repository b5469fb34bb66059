// Stand-in for the OPC UA .NET stack: Uuid, the GUID value of the Guid built-in type.
using System;
using System.Runtime.Serialization;

namespace Opc.Ua
{
    [DataContract(Namespace = Namespaces.OpcUaXsd)]
    public struct Uuid : IComparable, IFormattable
    {
        [DataMember(Name = "String")]
        private string text;

        public Uuid(Guid guid) { text = guid.ToString(); }
        public Uuid(string text) { this.text = new Guid(text).ToString(); }

        public static readonly Uuid Empty = new Uuid(Guid.Empty);

        public Guid Guid => text == null ? Guid.Empty : new Guid(text);

        public override string ToString() => Guid.ToString();
        public string ToString(string format, IFormatProvider formatProvider) => Guid.ToString(format, formatProvider);
        public int CompareTo(object obj) => Guid.CompareTo(obj is Uuid u ? u.Guid : obj);
        public override bool Equals(object obj) => obj is Uuid u ? u.Guid == Guid : obj is Guid g && g == Guid;
        public override int GetHashCode() => Guid.GetHashCode();

        public static bool operator ==(Uuid a, Uuid b) => a.Guid == b.Guid;
        public static bool operator !=(Uuid a, Uuid b) => a.Guid != b.Guid;
        public static implicit operator Guid(Uuid value) => value.Guid;
        public static explicit operator Uuid(Guid value) => new Uuid(value);
    }
}
