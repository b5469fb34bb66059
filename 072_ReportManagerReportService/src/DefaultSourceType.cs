namespace ReportManager.ReportService
{
    /// <summary>
    /// Undefined is 0, so an unset or default-initialized value means no source.
    /// </summary>
    public enum DefaultSourceType { Undefined = 0, Historian = 1, EventLog = 2 }
}
