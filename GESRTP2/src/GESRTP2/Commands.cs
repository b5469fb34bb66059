/*
 * Command codes are numbered implicitly from zero, so SRTP_BLOCK_TRANS_REQUEST_CMD is 8, and
 * reordering members changes their values.
 */
namespace GESRTP2
{
	public enum Commands : byte
	{
		SRTP_NO_CMD,
		SRTP_ESTABLISH_SESSION_CMD,
		SRTP_TERMINATE_SESSION_CMD,
		SRTP_ALLOCATE_CONN_AREA_CMD,
		SRTP_DEALLOC_CONN_AREA_CMD,
		SRTP_ALLOCATE_BLOCK_TRANS_CMD,
		SRTP_DEALLOC_BLOCK_TRANS_CMD,
		SRTP_CONN_DATA_REQUEST_CMD,
		SRTP_BLOCK_TRANS_REQUEST_CMD
	}
}
