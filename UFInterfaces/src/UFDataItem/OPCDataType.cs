namespace UFInterfaces.UFDataItem
{
    /// <summary>
    /// The kind of a configured tag, as stored (as int) in the server configuration.
    /// </summary>
    public enum OPCDataType
    {
        UADataItem
    }
}
