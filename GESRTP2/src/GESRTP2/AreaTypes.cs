/*
 * Byte codes for memory areas; most areas have both a byte code and a separate bit code, while R,
 * AI and AQ have word codes only.
 */
namespace GESRTP2
{
	public enum AreaTypes : byte
	{
		/// <summary>
		/// Values are sparse, so casting an arbitrary byte can yield an unnamed value.
		/// </summary>
		RegisterWords_R = 8,
		AnalogInputWords_AI = 0xA,
		AnalogOutputWords_AQ = 0xC,
		DiscreteInputBytes_I = 0x10,
		DiscreteInputBits_I = 0x46,
		DiscreteOutputBytes_Q = 0x12,
		DiscreteOutputBits_Q = 0x48,
		DiscreteTemporaryBytes_T = 0x14,
		DiscreteTemporaryBits_T = 0x4A,
		DiscreteInternalBytes_M = 0x16,
		DiscreteInternalBits_M = 0x4C,
		DiscreteBytes_SA = 0x18,
		DiscreteBits_SA = 0x4E,
		DiscreteBytes_SB = 0x1A,
		DiscreteBits_SB = 0x50,
		DiscreteBytes_SC = 0x1C,
		DiscreteBits_SC = 0x52,
		DiscreteBytes_S_readOnly = 0x1E,
		DiscreteBits_S_readOnly = 0x54,
		GeniusGlobalDataBytes_G = 0x38,
		GeniusGlobalDataBits_G = 0x56
	}
}
