using System.Runtime.CompilerServices;

namespace SNMP
{
    /// <summary>
    /// Enum values are the adapter's own ordinals, stored in a byte; they are not assumed to match
    /// the version number carried on the wire.
    /// </summary>
    public enum SNMPVERSION : byte
    {
        SNMPv1 = 0,
        SNMPv2c = 1
    }

    /// <summary>
    /// Members are this adapter's own ordinal numbering in a byte, kept in declaration order; they
    /// do not reuse protocol type tags.
    /// </summary>
    public enum SNMPDATATYPE : byte
    {
        Integer = 0,
        /// <summary>
        /// Integer and Integer32 stay as separate members even though both describe a 32-bit signed
        /// value, so a caller can tell which name the MIB uses.
        /// </summary>
        Integer32 = 1,
        OctetString = 2,
        Counter32 = 3,
        Unsigned32 = 4,
        Gauge32 = 5,
        TimeTicks = 6,
        /// <summary>
        /// An IP address value is kept apart from OctetString so its four octets can be handled as
        /// an address rather than as text.
        /// </summary>
        IpAddress = 7,
    }
    /// <summary>Defines error codes that this adapter detects and sets</summary>
    public enum SNMPErrorCodes : int
    {
        /// <summary>The reply from the SNMP agent could not be decoded to a SNMPAgentResponse</summary>
        SNMPErrorMalformedReply = 1000,
        /// <summary>The device used or responded with an unsupported SNMP version</summary>
        SNMPErrorUnsupportedVersion = 1001,
        /// <summary>The community used in the access did not match the one provisioned in the device</summary>
        SNMPErrorWrongCommunity = 1002,
        /// <summary>A GetRequest was responded with something different from a GetRequestResponse</summary>
        SNMPErrorWrongReplyType = 1003,
        /// <summary>The requestID received in the response did not match the one sent in the request</summary>
        SNMPErrorWrongReplyID = 1004,
        /// <summary>The OID received in the response did not match the one requested</summary>
        SNMPErrorOidMismatch = 1005,
        /// <summary>The OID being accessed describes a data type that may not be accessed the way it was requested</summary>
        SNMPErrorUnsupportedDataType = 1006,
        /// <summary>The data returned by the agent mismatches the expected data type as defined in the MIB</summary>
        SNMPErrorDataTypeMismatch = 1007,
        /// <summary>The query is for an OID that doesn't exist in the device</summary>
        SNMPErrorNoSuchObject = 1008,
        /// <summary>The data received from the device is in a format that says it is a Null or EndOfMib or similar - data is not available to the driver</summary>
        SNMPErrorInvalidDataFormat = 1009,
        /// <summary>The agent received an authorized request to set a value in its MIB but was unable to set it for a reason the device doesn't clarify</summary>
        SNMPErrorWriteFail = 1010,

        /// <summary>The replies from the device report an ErrorStatus different from 0 (zero)</summary>
        SNMPErrorNonZeroErrorStatus = 1500,
    }
}
