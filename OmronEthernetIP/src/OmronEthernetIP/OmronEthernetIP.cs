/*
 * Declares the enumerations for this Omron EtherNet/IP namespace: command kinds, data and tag
 * formats, file types, sub-elements, PLC families, tag layouts and numeric error codes. The file
 * holds no logic; callers switch on or cast these values.
 */
namespace OmronEthernetIP
{
    /// <summary>
    /// Members take implicit values 0 through 7 in declaration order, so inserting a member shifts
    /// every later value, including Invalid.
    /// </summary>
    public enum CommandTypes
    {
        ReadCmd,
        WriteCmd,
        TestCmd,
        FwdOpen,
        FwdClose,
        ReadDataFormatCmd,
        LargeFwdOpen,
        Invalid
    }

    /// <summary>
    /// INVALID comes first, so it is 0 and is what an unset DataFormats field holds.
    /// </summary>
    public enum DataFormats
    {
        INVALID,
        BIT,
        BYTE,
        WORD,
        DWORD,
        SBYTE,
        SWORD,
        SDWORD,
        FLOAT,
        DOUBLE,
        LWORD,
        LINT,
        ULINT
    }

    /// <summary>
    /// Invalid is set to -1 explicitly, so default(FileTypes) is Output (0), not Invalid.
    /// </summary>
    public enum FileTypes
    {
        Invalid = -1,
        Output = 0,
        Input = 1,
        Status = 2,
        Binary = 3,
        Timer = 4,
        Counter = 5,
        Control = 6,
        Integer = 7,
        Float = 8
    }

    public enum OmronEthernetIPErrorCodes
    {
        ErrorWrongTransaction = 1000,
        ErrorRepTooShort = 1001,
        ErrorRepTooLong = 1002,
        ErrorRepTagSize = 1003,
        ErrorNoRep = 1004,
        ErrorRepDataType = 1005,
        ErrorWrongMRServiceReplyCode = 1006,
        ErrorMRStatus = 1007,
        ErrorWrongPCCCRespCode = 1008,
        ErrorRepSerNum = 1009,
        ErrorRepSerCode = 1010,
        ErrorRepStatus = 1011,
        ErrorStatusNotZero = 1012,
        ErrorEXTSTSCodeExt = 1013,
        ErrorUnknSTSEXTCode = 1014,
        ErrorUnknSTSCode = 1015,
        ErrorOutOfSync = 1016,
        ErrorEncapStatus1 = 1017,
        ErrorEncapStatus2 = 1018,
        ErrorEncapStatus3 = 1019,
        ErrorEncapStatus64 = 1020,
        ErrorEncapStatus65 = 1021,
        ErrorEncapStatus69 = 1022,
        ErrorUnknEncapStatus = 1023,
        ErrorPathSegmentError = 1024,
        /// <summary>
        /// Base value 0x10000; each following member adds its hex suffix, for example 8001 gives
        /// 0x18001 = 98305.
        /// </summary>
        ErrorCipAddStatus = 65536,
        ErrorCipAddStatus102 = 65794,
        ErrorCipAddStatus104 = 65796,
        ErrorCipAddStatus1103 = 69891,
        ErrorCipAddStatus2103 = 73987,
        ErrorCipAddStatus2104 = 73988,
        ErrorCipAddStatus8001 = 98305,
        ErrorCipAddStatus8007 = 98311,
        ErrorCipAddStatus8009 = 98313,
        ErrorCipAddStatus800F = 98319,
        ErrorCipAddStatus8010 = 98320,
        ErrorCipAddStatus8011 = 98321,
        ErrorCipAddStatus8017 = 98327,
        ErrorCipAddStatus8018 = 98328,
        ErrorCipAddStatus8021 = 98337,
        ErrorCipAddStatus8022 = 98338,
        ErrorCipAddStatus8023 = 98339,
        ErrorCipAddStatus8024 = 98340,
        ErrorCipAddStatus8025 = 98341,
        ErrorCipAddStatus8027 = 98343,
        ErrorCipAddStatus8028 = 98344,
        ErrorCipAddStatus8029 = 98345,
        ErrorCipAddStatus8031 = 98353,
        /// <summary>
        /// Base value 0x10000000 with the hex suffix shifted left 20 bits, for example 02 gives
        /// 0x10200000 = 270532608.
        /// </summary>
        ErrorCipStatus = 268435456,
        ErrorCipStatus02 = 270532608,
        ErrorCipStatus04 = 272629760,
        ErrorCipStatus05 = 273678336,
        ErrorCipStatus0C = 281018368,
        ErrorCipStatus11 = 286261248,
        ErrorCipStatus13 = 288358400,
        ErrorCipStatus15 = 290455552,
        ErrorCipStatus1F = 300941312,
        ErrorCipStatus20 = 301989888
    }

    public enum PlcTypes
    {
        NJ,
        NX,
        Other_PLC
    }

    /// <summary>
    /// As with FileTypes, the default value is ACC (0), not Invalid.
    /// </summary>
    public enum SubElements
    {
        Invalid = -1,
        ACC = 0,
        PRE = 1
    }

    /// <summary>
    /// Shares names such as BYTE and WORD with DataFormats but not their values: TagFormats.BYTE is
    /// 11 while DataFormats.BYTE is 2, so casting between the two enums by number mismatches.
    /// </summary>
    public enum TagFormats
    {
        BOOL,
        SINT,
        USINT,
        INT,
        UINT,
        DINT,
        UDINT,
        REAL,
        LREAL,
        STRING,
        STRUCTURE,
        BYTE,
        WORD,
        DWORD,
        LWORD,
        LINT,
        ULINT
    }

    public enum TagTypes
    {
        Atomic,
        ArrayStandard,
        Structure,
        ArrayOfStructures
    }

}
