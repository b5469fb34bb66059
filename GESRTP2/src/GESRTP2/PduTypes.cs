/*
 * PDU type byte codes, numbered 0 through 8 in declaration order.
 */
namespace GESRTP2
{
	public enum PduTypes : byte
	{
		ConnectRequest,
		ConnectResponse,
		DataRequest,
		DataResponse,
		UnconfirmedRequest,
		ErrorRequest,
		DestinationsRequest,
		DestinationsResponse,
		SessionRequest
	}
}
