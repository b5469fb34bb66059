namespace IEC61850
{
    /// <summary>
    /// Types of MMS data a tag's value has on the device (IEC 61850-8-1). Boolean is 0: the
    /// value decoder tests a boolean source against 0.
    /// </summary>
    public enum MMSDataTypes
    {
        Boolean = 0,
        BitString,
        Integer8Bits,
        Integer16Bits,
        Integer32Bits,
        UnsignedInteger8Bits,
        UnsignedInteger16Bits,
        UnsignedInteger32Bits,
        FloatingPoint32Bits,
        FloatingPoint64Bits,
        OctetString,
        VisibleString,
        MMSString,
        BinaryTime,
        UTCTime,
        Structure,
        Null
    }

    /// <summary>The MMS service a job's request asks for.</summary>
    public enum RequestTypes
    {
        ReadValue,
        WriteValue,
        ReadFloatValue,
        ReadDataSet,
        ReadDataSetDirectory,
        ReadVariableAccessAttributes,
        ReadIdentify
    }
}
