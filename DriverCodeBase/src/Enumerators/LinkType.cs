namespace DriverCodeBase.Enumerators
{
    /// <summary>
    /// How a tag or job is linked to the device. Input is 0: IEC60870_5_104 treats any non-zero link type as
    /// one that sends commands. Input, ReadOnly, ReadWrite and Cyclic jobs are polled; Output,
    /// ReadWrite and TimeSync tags are written.
    /// </summary>
    public enum LinkType
    {
        Input = 0,
        Output = 1,
        ReadOnly = 2,
        ReadWrite = 3,
        Cyclic = 4,
        TimeSync = 5
    }
}
