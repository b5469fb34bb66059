/*
 * Capability values are distinct powers of two, so they can be combined with OR.
 */
namespace GESRTP2
{
	public enum Capabiities : uint
	{
		SRTP_SRP_SERVER = 0x1u,
		SRTP_DESTINATION_SERVER = 0x2u,
		SRTP_PRIV_CONNECTION_SERVER = 0x4u
	}
}
