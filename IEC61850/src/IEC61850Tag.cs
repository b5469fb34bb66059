using DriverBaseInterfaces;
using DriverCodeBase;

namespace IEC61850
{
    /// <summary>A tag of an IED; its data attribute is read from its dynamic settings (IEC61850DynTagSettings).</summary>
    public class IEC61850Tag : Tag
    {
        public IEC61850Tag(TagDefinition tagNode) : base(tagNode)
        {
        }

        public IEC61850Tag(TagDefinition tagNode, uint byteOffset, uint bitOffset) : base(tagNode, byteOffset, bitOffset)
        {
        }
    }
}
