using System;
using DriverCodeBase;
using DriverCodeBase.Enumerators;
using IEC60870_5_104.Properties;

namespace IEC60870_5_104.Configuration
{
    /// <summary>
    /// The information object of a tag, from its dynamic settings, e.g.
    /// "iec104:Station=RTU1;LinkType=Input;Type=FloatingPointMeasurand;Address=1001". Type is an
    /// ASDUSelectableTypes name or number, Address the information object address in the monitor
    /// direction; CtrlAddress (the address commands go to, Address when left out), CQ, CA, PQ
    /// (command and parameter qualifiers, names or numbers) and TimeStamp (commands with time tag)
    /// are optional.
    /// </summary>
    public class IEC60870_5_104DynTagSettings : DynTagSettings
    {
        public ASDUSelectableTypes ASDUType { get; set; }

        public uint StartAddMon { get; set; }

        public uint StartAddCtrl { get; set; }

        public CommandQualifiers CmdQualifier { get; set; }

        public CommandActions CmdAction { get; set; }

        public ParamQualifiers ParamQualifier { get; set; }

        public bool WriteTimeStamp { get; set; }

        /// <summary>False when the base settings are invalid or a key of the object does not parse.</summary>
        public override bool TryParse(string dynamicSettings)
        {
            if (!base.TryParse(dynamicSettings))
                return false;
            ASDUSelectableTypes type;
            uint monitor, control = 0;
            CommandQualifiers cq = CommandQualifiers.NotUsedCQ;
            CommandActions ca = CommandActions.NotUsedCA;
            ParamQualifiers pq = ParamQualifiers.NotUsedPQ;
            bool timeStamp = false;
            string value;
            if (!Values.TryGetValue("Type", out value) || !TryEnum(value, out type)
                || !Values.TryGetValue("Address", out value) || !uint.TryParse(value, out monitor)
                || (Values.TryGetValue("CtrlAddress", out value) && !uint.TryParse(value, out control))
                || (Values.TryGetValue("CQ", out value) && !TryEnum(value, out cq))
                || (Values.TryGetValue("CA", out value) && !TryEnum(value, out ca))
                || (Values.TryGetValue("PQ", out value) && !TryEnum(value, out pq))
                || (Values.TryGetValue("TimeStamp", out value) && !bool.TryParse(value, out timeStamp)))
                return false;
            ASDUType = type;
            StartAddMon = monitor;
            StartAddCtrl = Values.ContainsKey("CtrlAddress") ? control : monitor;
            CmdQualifier = cq;
            CmdAction = ca;
            ParamQualifier = pq;
            WriteTimeStamp = timeStamp;
            return true;
        }

        /// <summary>The reason the parsed object cannot be linked as it is, or null.</summary>
        public string Validate()
        {
            if (StartAddMon > IEC60870_5_104Protocol.MAX_INFORMATION_OBJECT_ADDRESS || StartAddCtrl > IEC60870_5_104Protocol.MAX_INFORMATION_OBJECT_ADDRESS)
                return Resources.ObjectAddressOutOfRange;
            if (IEC60870_5_104Protocol.InvalidAreaTypeInput(ASDUType, TagLinkType))
                return Resources.AreaTypeRequireInput;
            // A command type (not readable) linked as Input is refused; linked for output it passes.
            if (TagLinkType == LinkType.Input && IEC60870_5_104Protocol.InvalidAreaTypeOutput(ASDUType, TagLinkType))
                return Resources.AreaTypeRequireOutput;
            return null;
        }

        private static bool TryEnum<T>(string text, out T value) where T : struct
        {
            return Enum.TryParse(text, true, out value) && Enum.IsDefined(typeof(T), value);
        }
    }
}
