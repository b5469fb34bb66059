/*
 * Message type byte codes run implicitly from 0 to 8, then a second series starts at 0x80, ending
 * with SRTP_ROUTER at 0x84.
 */
namespace GESRTP2
{
	public enum MessageTypes : byte
	{
		SRTP_NO_MESSAGE,
		SRTP_MAIL_MESSAGE,
		SRTP_MAIL_MESSAGE_W_TEXT,
		SRTP_MAIL_MESSAGE_W_CONN,
		SRTP_MAIL_MESSAGE_W_BLOCK,
		SRTP_HP_MAIL_MESSAGE,
		SRTP_HP_MAIL_MESS_W_TEXT,
		SRTP_MSG_W_TEXT_AND_CONN,
		SRTP_MSG_W_TEXT_AND_BLOCK,
		SRTP_PACKED = 0x80,
		SRTP_TEXT = 0x81,
		SRTP_TEXT_CONN,
		SRTP_TEXT_BLOCK,
		SRTP_ROUTER
	}
}
