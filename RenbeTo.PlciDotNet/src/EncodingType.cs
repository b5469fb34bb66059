namespace RenbeTo.PlciDotNet
{
    /// <summary>String encoding used by PLC interface.</summary>
    public enum EncodingType
    {
        /// <summary>Ansi encoded data.</summary>
        Ansi = 0x01,

        /// <summary>Utf8 encoded data.</summary>
        Utf8 = 0x02,

        /// <summary>Utf16 encoded data.</summary>
        Utf16 = 0x03,
    }
}
