using DriverCodeBase;
using IEC60870_5_104.Configuration;

namespace IEC60870_5_104
{
    /// <summary>
    /// The job of one tag: the information object it reads (type and monitor address) or the
    /// command it sends (control address, qualifiers, time tag). The value the outstation last
    /// reported for the object waits in ReceivedData until a read takes it.
    /// </summary>
    public class IEC60870_5_104CommJob : CommJob
    {
        public IEC60870_5_104CommJob(Station station, Tag tag, IEC60870_5_104DynTagSettings settings) : base(station, tag)
        {
            ASDUType = settings.ASDUType;
            StartAddMon = settings.StartAddMon;
            StartAddCtrl = settings.StartAddCtrl;
            CmdQualifier = settings.CmdQualifier;
            CmdAction = settings.CmdAction;
            ParamQualifier = settings.ParamQualifier;
            WriteTimeStamp = settings.WriteTimeStamp;
            ElementNumber = tag.TagNode.ArrayDimension;
        }

        public ASDUSelectableTypes ASDUType { get; set; }

        /// <summary>Information object address in the monitor direction.</summary>
        public uint StartAddMon { get; set; }

        /// <summary>Information object address commands are sent to.</summary>
        public uint StartAddCtrl { get; set; }

        public CommandQualifiers CmdQualifier { get; set; }

        public CommandActions CmdAction { get; set; }

        public ParamQualifiers ParamQualifier { get; set; }

        /// <summary>Whether a command carries a time tag (CP56Time2a).</summary>
        public bool WriteTimeStamp { get; set; }

        /// <summary>Number of array elements of the tag (0 for a scalar).</summary>
        public uint ElementNumber { get; set; }

        /// <summary>The value bytes of the object as last received, until a read takes them.</summary>
        public byte[] ReceivedData { get; set; }

        /// <summary>Whether the object's value is a boolean (IEC60870_5_104Protocol.DataType).</summary>
        public bool isProtocolBool()
        {
            return IEC60870_5_104Protocol.DataType(ASDUType) == UFUAModel.DataType.Bool;
        }
    }
}
