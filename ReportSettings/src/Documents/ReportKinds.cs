namespace ReportSettings.Documents
{
    /// <summary>
    /// The time span of an alarm report, as the web HMI numbers it; any other number means the
    /// start and end dates it gives.
    /// </summary>
    public enum ReportPeriodType
    {
        Yesterday,
        DayBeforeYesterday,
        Last7Days,
        PreviousMonth,
        PreviousYear
    }

    /// <summary>
    /// The alarm and event log reports.
    /// </summary>
    public enum AlarmReportType
    {
        Alarms
    }
}
