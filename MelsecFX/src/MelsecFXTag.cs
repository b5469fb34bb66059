using System;
using System.Text.RegularExpressions;
using DriverBaseInterfaces;
using DriverCodeBase;
using Opc.Ua;

namespace MelsecFX
{
    /// <summary>
    /// A tag of an FX PLC. Its dynamic settings name the device ("Address=D100", "M13", "X17"; X and
    /// Y count in octal). Bit devices (S, X, Y, M) are read a byte at a time from the byte address
    /// of their bit, a Boolean taking its bit of it, and a Boolean is written by forcing the bit ON or
    /// OFF. A D register takes two bytes, low byte first.
    /// </summary>
    public class MelsecFXTag : Tag
    {
        private static readonly Regex AddressPattern = new Regex(@"^\s*([SXYMD])(\d+)\s*$", RegexOptions.IgnoreCase);

        public MelsecFXTag(TagDefinition tagNode)
            : this(tagNode, 0, 0)
        {
        }

        public MelsecFXTag(TagDefinition tagNode, uint byteOffset, uint bitOffset)
            : base(tagNode, byteOffset, bitOffset)
        {
            var settings = new DynTagSettings();
            settings.TryParse(DynTagSettings.SettingsOf(tagNode));
            string address;
            Match match = AddressPattern.Match(settings.Values.TryGetValue("Address", out address) ? address : string.Empty);
            if (!match.Success)
                return;
            char device = char.ToUpperInvariant(match.Groups[1].Value[0]);
            int number;
            try
            {
                number = Convert.ToInt32(match.Groups[2].Value, device == 'X' || device == 'Y' ? 8 : 10);
            }
            catch (FormatException)
            {
                return;
            }
            // Byte address of the read/write commands and bit address of the force commands.
            switch (device)
            {
                case 'S': SetBitDevice(0x0000, 0x0000, number); break;
                case 'X': SetBitDevice(0x0080, 0x0400, number); break;
                case 'Y': SetBitDevice(0x00A0, 0x0500, number); break;
                case 'M': SetBitDevice(0x0100, 0x0800, number); break;
                default: ByteAddress = (ushort)(0x1000 + 2 * number); break;
            }
            IsValid = true;
        }

        /// <summary>Whether the address names a device of the PLC.</summary>
        public bool IsValid { get; private set; }

        public bool IsBitDevice { get; private set; }

        /// <summary>Address of the first byte in the read/write byte commands.</summary>
        public ushort ByteAddress { get; private set; }

        /// <summary>Address of the bit in the force ON/OFF commands.</summary>
        public ushort ForceAddress { get; private set; }

        private void SetBitDevice(int byteBase, int forceBase, int number)
        {
            IsBitDevice = true;
            ByteAddress = (ushort)(byteBase + number / 8);
            ForceAddress = (ushort)(forceBase + number);
            if (BuiltInType == DataTypes.Boolean)
                BitOffset = (uint)(number % 8);
        }
    }
}
