namespace ReportManager.ReportService
{
    /// <summary>
    /// Document is 0, so an unset or default-initialized value means the report document's own
    /// source (the default source its data member names, if any).
    /// </summary>
    public enum DefaultSourceType { Document = 0, Historian = 1, Alarms = 2 }
}
