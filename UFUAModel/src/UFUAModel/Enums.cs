namespace UFUAModel
{
    /// <summary>
    /// Data type of a tag or a driver variable. The upper-case names are the drivers' spellings of
    /// the same types and share their values; CHAR, OBJECT, Bit, Counter and IC are types of
    /// their own.
    /// </summary>
    public enum DataType
    {
        Undefined = 0,
        Boolean = 1,
        SByte = 2,
        Byte = 3,
        Int16 = 4,
        UInt16 = 5,
        Int32 = 6,
        UInt32 = 7,
        Int64 = 8,
        UInt64 = 9,
        Float = 10,
        Double = 11,
        String = 12,
        CHAR = 13,
        OBJECT = 14,
        Bit = 15,
        Counter = 16,
        IC = 17,

        Bool = Boolean,
        BOOLEAN = Boolean,
        SIGNED_BYTE = SByte,
        BYTE = Byte,
        SHORT = Int16,
        UNSIGNED_SHORT = UInt16,
        UINT16 = UInt16,
        Int = Int32,
        INT = Int32,
        Integer = Int32,
        UNSIGNED_INT = UInt32,
        UINT32 = UInt32,
        UINTEGER = UInt32,
        LONG = Int64,
        UNSIGNED_LONG = UInt64,
        UINT64 = UInt64,
        FLOAT = Float,
        DOUBLE = Double,
        STRING = String,
    }

    /// <summary>The OPC UA node a tag becomes.</summary>
    public enum ModelType
    {
        Item = 0,
        AnalogItem = 1,
        TwoStateDiscrete = 2,
        MultiStateDiscrete = 3,
        Method = 4,
        Object = 5,
        Instance = 6,
        ISSConnector = 7,
    }

    /// <summary>Access a tag grants (Read = 1, Write = 2, both = 3, as OPC UA access bits).</summary>
    public enum AccessLevels
    {
        None = 0,
        Read = 1,
        Write = 2,
        ReadWrite = 3,
    }

    /// <summary>Whether a dynamic tag is read from (Input) or written to (Output) its driver.</summary>
    public enum TagDataArea
    {
        Input = 0,
        Output = 1,
    }

    public enum AlarmType
    {
        NoType = 0,
        ExclusiveLevel,
        NonExclusiveLevel,
        ExclusiveDeviation,
        NonExclusiveDeviation,
        ExclusiveRateOfChange,
        NonExclusiveRateOfChange,
        Trip,
        OffNormal,
        Alarm,
        Alarm_Normal,
        Event,
        Event_Normal,
        Deviation,
        RateOfChange,
        HighLow,
        LowLow,
        FromClientAlarmWithRangedCartesianAndDeadBand,
        FromClientAlarmWithRangedLevelAndDeadBand,
        FromClientAlarmWithRetentiveCartesianAndDeadBand,
        FromClientAlarmWithRetentiveValueAndDeadBand,
    }
}
