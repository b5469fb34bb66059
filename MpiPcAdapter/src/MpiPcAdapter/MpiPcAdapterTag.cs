using System.Text.RegularExpressions;
using DriverBaseInterfaces;
using DriverCodeBase;

namespace MpiPcAdapter
{
    /// <summary>
    /// A tag of an S7 PLC. Its dynamic settings name the address in STEP 7 notation: "I0.1"/"E0.1",
    /// "Q4.0"/"A4.0", "M3.7" for a bit, "MB3", "MW4", "MD8" (and IB/QB/EB/AB...) for a byte, word or
    /// double word, "DB1.DBX2.3", "DB1.DBB2", "DB1.DBW2", "DB1.DBD2" in a data block. A tag of more
    /// bytes than its format (an array, a Double) reads on from its start.
    /// </summary>
    public class MpiPcAdapterTag : Tag
    {
        private static readonly Regex AddressPattern = new Regex(
            @"^\s*(?:DB(?<db>\d+)\.DB(?<size>[XBWD])|(?<area>[IEQAM])(?<size>[BWD]?))(?<start>\d+)(?:\.(?<bit>[0-7]))?\s*$", RegexOptions.IgnoreCase);

        public MpiPcAdapterTag(TagDefinition tagNode)
            : this(tagNode, 0, 0)
        {
        }

        public MpiPcAdapterTag(TagDefinition tagNode, uint byteOffset, uint bitOffset)
            : base(tagNode, byteOffset, bitOffset)
        {
            Format = Step7Format.frmInvalid;
            Area = Step7Area.aInvalid;
            var settings = new DynTagSettings();
            settings.TryParse(DynTagSettings.SettingsOf(tagNode));
            string address;
            Match match = AddressPattern.Match(settings.Values.TryGetValue("Address", out address) ? address : string.Empty);
            if (!match.Success)
                return;
            string size = match.Groups["size"].Value.ToUpperInvariant();
            bool hasBit = match.Groups["bit"].Success;
            // A bit names its bit number; a byte, word or double word names none.
            if (hasBit != (size == "X" || size == string.Empty))
                return;
            Format = hasBit ? Step7Format.frmBit : size == "B" ? Step7Format.frmByte : size == "W" ? Step7Format.frmWord : Step7Format.frmDWord;
            switch (match.Groups["area"].Success ? char.ToUpperInvariant(match.Groups["area"].Value[0]) : 'D')
            {
                case 'I': case 'E': Area = Step7Area.Input; break;
                case 'Q': case 'A': Area = Step7Area.Output; break;
                case 'M': Area = Step7Area.Memory; break;
                default:
                    Area = Step7Area.DataBlock;
                    DBNumber = ushort.Parse(match.Groups["db"].Value);
                    break;
            }
            StartByte = int.Parse(match.Groups["start"].Value);
            BitNumber = hasBit ? int.Parse(match.Groups["bit"].Value) : 0;
        }

        public Step7Area Area { get; private set; }

        public ushort DBNumber { get; private set; }

        public int StartByte { get; private set; }

        public int BitNumber { get; private set; }

        /// <summary>frmInvalid when the address is not understood.</summary>
        public Step7Format Format { get; private set; }

        /// <summary>The area's code in S7 read/write requests.</summary>
        public byte AreaCode
        {
            get
            {
                switch (Area)
                {
                    case Step7Area.Input: return 0x81;
                    case Step7Area.Output: return 0x82;
                    case Step7Area.Memory: return 0x83;
                    default: return 0x84;
                }
            }
        }
    }
}
