/*
 * Enumerations for the adapter code: adapter kinds, bit rates, error codes, response kinds, and
 * Step 7 area, format and word-translation values.
 */
namespace MpiPcAdapter
{
    public enum AdapterTypes
    {
        INAT_MPI_PPI_KABEL,
        SIEMENS_6ES7972_0CA21_0XA0,
        VIPA_GREEN_CABLE
    }

    public enum MpiNetworkBitRates
    {
        /// <summary>
        /// Numbering starts at 1, so BITRATE_187_5K is 2, BITRATE_1_5M is 3, and 0 names no member.
        /// </summary>
        BITRATE_19_2K = 1,
        BITRATE_187_5K,
        BITRATE_1_5M
    }

    public enum MpiPcAdapterErrorCodes
    {
        /// <summary>
        /// Later codes count up from 1000, so IDS_TOOMANYCONNECTION is 1015; inserting a member
        /// shifts every code after it.
        /// </summary>
        IDS_ERRDEVICEWRITE = 1000,
        IDS_SERIALREADFAILED,
        IDS_ETXNOTRECEIVED,
        IDS_PLCBCC,
        IDS_ANSWERTOOSHORT,
        IDS_UNRECOGNIZEDANSWER,
        IDS_RETURNEDERR,
        IDS_WRONGDESTINATION,
        IDS_CONNREFUSED,
        IDS_WRONGSOURCE,
        IDS_NAK,
        IDS_WRONGSEQUENCE,
        IDS_TOOFEWDATA,
        IDS_WRITEFAILED,
        IDS_UNEXPEXTEDCHARRECEIVED,
        IDS_TOOMANYCONNECTION
    }

    public enum MpiResponses
    {
        MPI_CREATELINE_RESP,
        MPI_CREATECONN1_RESP,
        MPI_CREATECONN2_RESP,
        MPI_CREATECONN3_RESP,
        MPI_ACKMSG_RESP,
        MPI_READ_RESP,
        MPI_WRITE_RESP,
        MPI_CLOSELINE_RESP,
        MPI_CLOSECONN_RESP
    }

    public enum Step7Area
    {
        /// <summary>
        /// Pinning Peripheral to 0 makes Input 1 and so on up.
        /// </summary>
        aInvalid = -1,
        Peripheral = 0,
        Input,
        Output,
        Memory,
        DataBlock,
        Timer,
        Counter,
        AnalogInput,
        AnalogOutput,
        aTIEC,
        aCIEC,
        SystemMemory,
        Hardware,
        PeripheralInput,
        PeripheralOutput
    }

    public enum Step7Format
    {
        /// <summary>
        /// -1 sits outside frmBit through frmDWord, which are 0 to 3.
        /// </summary>
        frmInvalid = -1,
        frmBit = 0,
        frmByte,
        frmWord,
        frmDWord
    }

    public enum Step7WordTrans
    {
        Word = 0,
        Character,
        Text
    }
}
