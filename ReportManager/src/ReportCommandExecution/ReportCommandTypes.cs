namespace ReportCommandExecution
{
    /// <summary>What a report command does with its report.</summary>
    public enum ReportCommandType
    {
        Show,
        SaveToFile,
        SendByEmail
    }

    /// <summary>The file a report command exports.</summary>
    public enum ExportFileType
    {
        Pdf,
        Csv,
        Html,
        Xls
    }
}
