using System;
using DriverBaseInterfaces;
using DriverCodeBase;
using Opc.Ua;

namespace OmronEthernetIP
{
    /// <summary>
    /// A variable of the PLC, named in the tag's dynamic settings, e.g.
    /// "omron:Station=PLC1;LinkType=ReadWrite;Address=Line1.Speed;Format=INT". Address is the
    /// variable's name (members of a structure after '.'); Format its CIP type, by default the
    /// one of the tag's data type.
    /// </summary>
    public class OmronEthernetIPTag : Tag
    {
        public OmronEthernetIPTag(TagDefinition tagNode) : this(tagNode, 0, 0)
        {
        }

        public OmronEthernetIPTag(TagDefinition tagNode, uint byteOffset, uint bitOffset) : base(tagNode, byteOffset, bitOffset)
        {
            var settings = new DynTagSettings();
            settings.TryParse(tagNode.DynamicSettings);
            string value;
            Address = settings.Values.TryGetValue("Address", out value) ? value : string.Empty;
            TagFormats format;
            if (settings.Values.TryGetValue("Format", out value) && Enum.TryParse(value, true, out format))
                Format = format;
            else
                Format = DefaultFormat(BuiltInType);
        }

        public string Address { get; private set; }

        public TagFormats Format { get; private set; }

        private static TagFormats DefaultFormat(uint builtInType)
        {
            switch (builtInType)
            {
                case DataTypes.Boolean: return TagFormats.BOOL;
                case DataTypes.SByte: return TagFormats.SINT;
                case DataTypes.Int16: return TagFormats.INT;
                case DataTypes.UInt16: return TagFormats.UINT;
                case DataTypes.Int32: return TagFormats.DINT;
                case DataTypes.UInt32: return TagFormats.UDINT;
                case DataTypes.Int64: return TagFormats.LINT;
                case DataTypes.UInt64: return TagFormats.ULINT;
                case DataTypes.Float: return TagFormats.REAL;
                case DataTypes.Double: return TagFormats.LREAL;
                case DataTypes.String: return TagFormats.STRING;
                default: return TagFormats.USINT;
            }
        }
    }
}
