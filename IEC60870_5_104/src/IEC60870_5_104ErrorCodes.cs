namespace IEC60870_5_104
{
  /// <summary>
  /// iec60870_5_104 error codes.
  /// </summary>
  public enum  IEC60870_5_104ErrorCodes : int{

    /// <summary>
    /// no error.
    /// </summary>
    NO_ERROR = 0,
    /// <summary>
    /// error unable to write to existing connection.
    /// </summary>
    ErrorTxWrite = 1000
    /// <summary>
    /// unknown type identification.
    /// </summary>
    ,unknown_type_identification
    /// <summary>
    /// unknown cause of transmission
    /// </summary>
    ,unknown_cause_of_transmission
    /// <summary>
    /// unknown common address of ASDU.
    /// </summary>
    ,unknown_common_address_of_ASDU
    /// <summary>
    /// unknown object address .
    /// </summary>
    ,unknown_information_object_address
    /// <summary>
    /// generic receive error
    /// </summary>
    ,ErrorRxRead
    /// <summary>
    /// connection broken.
    /// </summary>
    ,ErrorConnectionBroken
    /// <summary>
    /// write exception.
    /// </summary>
    ,ErrorWriteException
    /// <summary>
    /// protocol negative.
    /// </summary>
    ,cause_of_transmission_pn
  };

}
