using DriverBaseInterfaces;
using DriverCodeBase;

namespace IEC60870_5_104
{
    /// <summary>A tag of an outstation; its information object is read from its dynamic settings (IEC60870_5_104DynTagSettings).</summary>
    public class IEC60870_5_104Tag : Tag
    {
        public IEC60870_5_104Tag(TagDefinition tagNode) : base(tagNode)
        {
        }

        public IEC60870_5_104Tag(TagDefinition tagNode, uint byteOffset, uint bitOffset) : base(tagNode, byteOffset, bitOffset)
        {
        }
    }
}
