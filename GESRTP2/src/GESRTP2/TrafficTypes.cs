/*
 * Traffic type byte codes, each set explicitly, all at or above 128.
 */
namespace GESRTP2
{
	public enum TrafficTypes : byte
	{
		InitialRequestTB = 128,
		StartResponse = 146,
		Continue = 147,
		CompletionAckTB = 148,
		InitialRequest = 192,
		InvalidRequestNack = 209,
		CompletionAck = 212,
		AbortSequence = 215
	}
}
