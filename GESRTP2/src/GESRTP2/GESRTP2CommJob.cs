using System.Collections.Generic;
using DriverCodeBase;

namespace GESRTP2
{
    /// <summary>
    /// One SRTP request for a tag: the PLC memory (AreaType) and 1-based reference (StartAddress)
    /// it starts at. Read replies gather in readData (GESRTP2Station.ProcessJobValues parses
    /// them); a write sends writeData, whose front EncapsPDUFactory.Write consumes while
    /// writeOffset counts the items sent. Bit items take one byte each here and go packed on the
    /// wire.
    /// </summary>
    public class GESRTP2CommJob : CommJob
    {
        public List<byte> readData = new List<byte>();
        public List<byte> writeData = new List<byte>();
        public ushort writeOffset;

        public GESRTP2CommJob(Station station, GESRTP2CommJobSettings settings) : base(station)
        {
            Type = settings.Type;
            AreaType = settings.AreaType;
            StartAddress = settings.StartAddress;
        }

        public GESRTP2CommJob(Station station, GESRTP2Tag tag) : base(station, tag)
        {
            var settings = new GESRTP2DynTagSettings();
            settings.TryParse(tag.TagNode.DynamicSettings);
            AreaType = settings.AreaType;
            StartAddress = settings.StartAddress;
        }

        public AreaTypes AreaType { get; set; }

        public ushort StartAddress { get; set; }

        /// <summary>Bytes of one protocol item, which is what a write's item count counts.</summary>
        public uint elementSize
        {
            get { return GetProtocolDataByteSize(); }
        }

        /// <summary>Bytes of one item of the area: 2 for a word area, else 1 (a byte, or a bit held in a byte).</summary>
        public uint GetProtocolDataByteSize()
        {
            return GESRTP2Protocol.DataType(AreaType) == UFUAModel.DataType.UInt16 ? 2u : 1u;
        }

        /// <summary>The tags' bytes, rounded up to whole items of the area.</summary>
        public override uint TotalJobSize
        {
            get
            {
                uint size = GetProtocolDataByteSize();
                return (base.TotalJobSize + size - 1) / size * size;
            }
        }
    }
}
