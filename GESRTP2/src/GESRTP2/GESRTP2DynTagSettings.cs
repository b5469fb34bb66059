using System;
using System.Collections.Generic;
using DriverCodeBase;

namespace GESRTP2
{
    /// <summary>
    /// A tag's address in the PLC, from its dynamic settings, e.g.
    /// "gesrtp2:Station=PLC1;LinkType=ReadWrite;Area=%R;Address=1". Area is a PLC memory (%R %AI
    /// %AQ words; %I %Q %T %M %SA %SB %SC %S %G discrete), Address the 1-based reference in it.
    /// DeviceSize is how the area is accessed, in bits: 16 for the word areas, 1 (bit access, the
    /// default) or 8 (byte access) for the discrete ones. Method and Length (of a string) are
    /// optional numbers.
    /// </summary>
    public class GESRTP2DynTagSettings : DynTagSettings
    {
        private static readonly Dictionary<string, AreaTypes[]> Areas = new Dictionary<string, AreaTypes[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "%R", new[] { AreaTypes.RegisterWords_R } },
            { "%AI", new[] { AreaTypes.AnalogInputWords_AI } },
            { "%AQ", new[] { AreaTypes.AnalogOutputWords_AQ } },
            { "%I", new[] { AreaTypes.DiscreteInputBits_I, AreaTypes.DiscreteInputBytes_I } },
            { "%Q", new[] { AreaTypes.DiscreteOutputBits_Q, AreaTypes.DiscreteOutputBytes_Q } },
            { "%T", new[] { AreaTypes.DiscreteTemporaryBits_T, AreaTypes.DiscreteTemporaryBytes_T } },
            { "%M", new[] { AreaTypes.DiscreteInternalBits_M, AreaTypes.DiscreteInternalBytes_M } },
            { "%SA", new[] { AreaTypes.DiscreteBits_SA, AreaTypes.DiscreteBytes_SA } },
            { "%SB", new[] { AreaTypes.DiscreteBits_SB, AreaTypes.DiscreteBytes_SB } },
            { "%SC", new[] { AreaTypes.DiscreteBits_SC, AreaTypes.DiscreteBytes_SC } },
            { "%S", new[] { AreaTypes.DiscreteBits_S_readOnly, AreaTypes.DiscreteBytes_S_readOnly } },
            { "%G", new[] { AreaTypes.GeniusGlobalDataBits_G, AreaTypes.GeniusGlobalDataBytes_G } },
        };

        public AreaTypes AreaType { get; set; }

        public ushort StartAddress { get; set; }

        public uint DeviceSize { get; set; }

        public int MethodID { get; set; }

        public ushort StringLength { get; set; }

        /// <summary>False when the base settings are invalid or the area, size or address is not one of the PLC's.</summary>
        public override bool TryParse(string dynamicSettings)
        {
            bool valid = base.TryParse(dynamicSettings);
            AreaType = 0;
            StartAddress = 0;
            DeviceSize = 0;
            MethodID = 0;
            StringLength = 0;
            string value;
            AreaTypes[] area;
            if (!Values.TryGetValue("Area", out value) || !Areas.TryGetValue(value, out area))
                return false;
            uint size = area.Length == 1 ? 16u : 1u;
            ushort address = 0, length = 0;
            int method = 0;
            if (Values.TryGetValue("DeviceSize", out value) && !uint.TryParse(value, out size))
                return false;
            if (Values.TryGetValue("Method", out value) && !int.TryParse(value, out method))
                return false;
            if (Values.TryGetValue("Length", out value) && !ushort.TryParse(value, out length))
                return false;
            DeviceSize = size;
            MethodID = method;
            StringLength = length;
            if (area.Length == 1 ? size != 16 : size != 1 && size != 8)
                return false;
            AreaType = area[area.Length == 1 || size == 1 ? 0 : 1];
            if (!Values.TryGetValue("Address", out value) || !ushort.TryParse(value, out address) || address == 0)
                return false;
            StartAddress = address;
            return valid;
        }
    }
}
