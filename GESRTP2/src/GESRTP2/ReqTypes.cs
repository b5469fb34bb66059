/*
 * Request type byte codes with fixed, non-consecutive explicit values.
 */
namespace GESRTP2
{
	public enum ReqTypes : byte
	{
		READ_SMEM = 4,
		WRITE_SMEM = 7,
		SESSION_CONTROL = 0x4F,
		READ_ADDR_VAR = 0x6B,
		WRITE_ADDR_VAR = 0x6F
	}
}
