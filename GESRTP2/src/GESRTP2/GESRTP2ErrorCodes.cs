/*
 * Error codes start at 0x3E8 (1000) and count up by one, so ErrorUnexpectedCapabilities is 1012.
 */
namespace GESRTP2
{
	public enum GESRTP2ErrorCodes
	{
		ErrorTxWrite = 0x3E8,
		ErrorRxRead = 0x3E9,
		ErrorUnexpectedConnectionReply,
		ErrorUnexpectedPduType,
		ErrorUnexpectedInvokeId,
		ErrorUnexpectedSessionReply,
		ErrorNoRep,
		ErrorUnexpectedMailSeq,
		ErrorReceiveFewData,
		ErrorReceiveNack,
		ErrorUnexpectedReadReply,
		ErrorUnexpectedWriteReply,
		ErrorUnexpectedCapabilities
	}
}
