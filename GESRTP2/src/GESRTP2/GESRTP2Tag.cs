using DriverBaseInterfaces;
using DriverCodeBase;

namespace GESRTP2
{
    /// <summary>A tag of a GE PLC; where it sits is read from its dynamic settings (GESRTP2DynTagSettings).</summary>
    public class GESRTP2Tag : Tag
    {
        public GESRTP2Tag(TagDefinition tagNode) : base(tagNode)
        {
        }

        public GESRTP2Tag(TagDefinition tagNode, uint byteOffset, uint bitOffset) : base(tagNode, byteOffset, bitOffset)
        {
        }
    }
}
