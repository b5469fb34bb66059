using System.IO;

namespace WebNExTHMI.PlatformComponents
{
    /// <summary>What SavePrintSendReport does with a report: print it, export it to a file, or mail it.</summary>
    public enum ReportCommandType
    {
        Print,
        Export,
        Send
    }

    /// <summary>The file a report is exported or mailed as.</summary>
    public enum ExportFileType
    {
        Csv,
        Xlsx,
        Excel,
        Pdf
    }

    /// <summary>
    /// The keys of a report command's JSON options and the file names and MIME types of its exports.
    /// </summary>
    public static class Tags_XtraReport
    {
        public const string ReportCommand = "ReportCommand";
        public const string ExportFileType = "ExportFileType";
        public const string ExportLocation = "ExportLocation";
        public const string FileName = "FileName";
        public const string Data = "Data";
        public const string From = "From";
        public const string FromAlias = "FromAlias";
        public const string Subject = "Subject";
        public const string AddlContent = "AddlContent";

        public const string FileType_CSV = "{0}.csv";
        public const string FileType_XLSX = "{0}.xlsx";
        public const string FileType_XLS = "{0}.xls";
        public const string FileType_PDF = "{0}.pdf";

        public const string MimeType_csv = "text/csv";
        public const string MimeType_xlsx = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        public const string MimeType_xls = "application/vnd.ms-excel";
        public const string MimeType_pdf = "application/pdf";

        public const string EmailRegEx = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";

        /// <summary>The export's full path: the file name in the export folder.</summary>
        public static string GetFilterFileNameWithExportLocation(string exportLocation, string fileName)
        {
            return Path.Combine(exportLocation, fileName);
        }
    }
}
