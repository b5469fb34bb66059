namespace DriverCodeBase.Enumerators
{
    /// <summary>
    /// Result of a communication job, shared by every driver. The drivers' own codes start at
    /// 1000 (GESRTP2ErrorCodes, SNMPErrorCodes, ...) and 61850 adds MMS errors from 10000, so the
    /// shared codes stay below 1000. CommunicationDriver.GetDriverErrorInfo maps them to a quality.
    /// </summary>
    public enum DriverErrorCodes
    {
        NoError = 0,
        Good = NoError,
        GeneneralError = 1,
        Bad_DriverError = 2,
        CommunicationError = 3,
        CommunicationTimeout = 4,
        NetworkNotConnectedOrTimeout = 5,
        WriteError = 6,
        WriteFailed = 7,
        InvalidFrameFormat = 8,
        InvalidProtocolVersion = 9,
        InvalidTelegram = 10,
        IncompleteTelegram = 11,
        TelegramTooShort = 12,
        InvalidDataLength = 13,
        ChecksumError = 14,
        InvalidConnection = 15,
        WrongConnectionHandle = 16,
        NegativeResponse = 17,
        UnexpectedResponse = 18,
        SequenceMismatch = 19,
        MissingPDUType = 20,
        AdapterIdentified = 21,
        NotSupported = 22
    }
}
