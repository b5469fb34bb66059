// Stand-in for the OPC UA .NET stack: browse names (QualifiedName), display texts
// (LocalizedText) and the translation keys (TranslationInfo) they are built from.
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Opc.Ua
{
    /// <summary>A name qualified by a namespace index; written as "2:Name" (namespace 0 omitted).</summary>
    [DataContract(Namespace = Namespaces.OpcUaXsd)]
    public class QualifiedName : IComparable, IFormattable
    {
        public QualifiedName() { }
        public QualifiedName(string name) : this(name, 0) { }
        public QualifiedName(string name, ushort namespaceIndex)
        {
            Name = name;
            NamespaceIndex = namespaceIndex;
        }

        public static readonly QualifiedName Null = new QualifiedName();

        [DataMember(Order = 1)]
        public ushort NamespaceIndex { get; private set; }
        [DataMember(Order = 2)]
        public string Name { get; private set; }

        public static bool IsNull(QualifiedName value) => value is null || (value.NamespaceIndex == 0 && string.IsNullOrEmpty(value.Name));

        /// <summary>Parses "2:Name"; text without a numeric prefix is a name in namespace 0.</summary>
        public static QualifiedName Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
                return Null;
            int colon = text.IndexOf(':');
            ushort ns;
            if (colon > 0 && ushort.TryParse(text.Substring(0, colon), NumberStyles.None, CultureInfo.InvariantCulture, out ns))
                return new QualifiedName(text.Substring(colon + 1), ns);
            return new QualifiedName(text);
        }

        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider) =>
            NamespaceIndex == 0 ? Name ?? string.Empty : NamespaceIndex.ToString(CultureInfo.InvariantCulture) + ":" + Name;

        public int CompareTo(object obj)
        {
            QualifiedName other = obj as QualifiedName;
            if (other is null)
                return IsNull(this) ? 0 : 1;
            return NamespaceIndex != other.NamespaceIndex ? NamespaceIndex.CompareTo(other.NamespaceIndex) : string.CompareOrdinal(Name, other.Name);
        }

        public override bool Equals(object obj) => obj is null ? IsNull(this) : obj is QualifiedName && CompareTo(obj) == 0;
        public override int GetHashCode() => ToString().GetHashCode();
        public static bool operator ==(QualifiedName a, QualifiedName b) => a is null ? IsNull(b) : a.Equals(b);
        public static bool operator !=(QualifiedName a, QualifiedName b) => !(a == b);
        public static implicit operator QualifiedName(string name) => new QualifiedName(name);
    }

    /// <summary>A text with its locale, and the resource key it was translated from.</summary>
    [DataContract(Namespace = Namespaces.OpcUaXsd)]
    public class LocalizedText : IFormattable
    {
        public LocalizedText() { }
        public LocalizedText(string text) : this(null, null, text) { }

        /// <summary>With arguments, the text is a format string filled in with them.</summary>
        public LocalizedText(string key, string locale, string text, params object[] args)
        {
            Key = key;
            Locale = locale;
            Text = args != null && args.Length > 0 && text != null ? string.Format(CultureInfo.InvariantCulture, text, args) : text;
            TranslationInfo = new TranslationInfo(key, locale, text, args);
        }

        public LocalizedText(TranslationInfo translationInfo)
            : this(translationInfo?.Key, translationInfo?.Locale, translationInfo?.Text, translationInfo?.Args) { }

        public static readonly LocalizedText Null = new LocalizedText();

        [DataMember(Order = 1)]
        public string Locale { get; private set; }
        [DataMember(Order = 2)]
        public string Text { get; private set; }
        public string Key { get; private set; }
        public TranslationInfo TranslationInfo { get; private set; }

        public static bool IsNullOrEmpty(LocalizedText value) => value is null || string.IsNullOrEmpty(value.Text);

        public override string ToString() => Text ?? string.Empty;
        public string ToString(string format, IFormatProvider formatProvider) => ToString();

        public override bool Equals(object obj)
        {
            LocalizedText other = obj as LocalizedText;
            if (other is null)
                return obj is null && IsNullOrEmpty(this);
            return string.Equals(Text ?? string.Empty, other.Text ?? string.Empty) && string.Equals(Locale ?? string.Empty, other.Locale ?? string.Empty);
        }

        public override int GetHashCode() => (Text ?? string.Empty).GetHashCode();
        public static bool operator ==(LocalizedText a, LocalizedText b) => a is null ? IsNullOrEmpty(b) : a.Equals(b);
        public static bool operator !=(LocalizedText a, LocalizedText b) => !(a == b);
        public static implicit operator LocalizedText(string text) => new LocalizedText(text);
    }

    /// <summary>A resource key with its locale, default text and format arguments.</summary>
    public class TranslationInfo
    {
        public TranslationInfo() { }
        public TranslationInfo(string key, string locale, string text, params object[] args)
        {
            Key = key;
            Locale = locale;
            Text = text;
            Args = args;
        }

        public string Key { get; set; }
        public string Locale { get; set; }
        public string Text { get; set; }
        public object[] Args { get; set; }
    }
}
