/*
 * Lists the type codes for PLCinterface values; the byte base type limits every code to the range
 * 0x00 to 0xFF.
 */
namespace RenbeTo.PlciDotNet
{
    /// <summary>PLCinterface internal type representation.</summary>
    public enum MetaElementType : byte
    {
        TypeUnknown = 0x00,
        /// <summary>
        /// Shares 0x00 with TypeUnknown, so a zero byte cannot tell these two names apart.
        /// </summary>
        TypeNull = 0x00,
        TypeVoid = 0x01,
        TypeBool = 0x02,
        TypeChar = 0x03,
        TypeInt8 = 0x04,
        TypeUint8 = 0x05,
        TypeInt16 = 0x06,
        TypeUint16 = 0x07,
        TypeInt32 = 0x08,
        TypeUint32 = 0x09,
        TypeInt64 = 0x0A,
        TypeUint64 = 0x0B,
        TypeReal32 = 0x0C,
        TypeReal64 = 0x0D,
        TypeString = 0x0E,
        TypePtr = 0x0F,
        TypeStruct = 0x11,
        TypeArray = 0x14,
        TypeObject = 0x1C,
        TypeMaxRange = 0xFF,
    }
}
