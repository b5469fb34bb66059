// Stand-in for DevExpress XtraPrinting's printing system and print tool. The document a report
// creates is kept as text: its title, the visible parameters ("Name: value") and the table of
// the data member (column names and rows, values as the current culture writes them).
// Printing has no printer device here: the print tool writes the document as a PDF file into the
// folder that the PLATFORM_PRINT_FOLDER environment variable names (the temp folder's
// "printed" subfolder when unset).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using DevExpress.XtraReports.UI;

namespace DevExpress.XtraPrinting
{
    public class PrintingSystem
    {
        internal CreatedDocument Document { get; set; }
    }

    internal sealed class CreatedDocument
    {
        public string Title;
        public List<string> ParameterLines = new List<string>();
        public List<string> Columns = new List<string>();
        public List<string[]> Rows = new List<string[]>();
    }

    internal static class ReportDocumentBuilder
    {
        public static CreatedDocument Build(XtraReport report)
        {
            CreatedDocument document = new CreatedDocument { Title = report.DisplayName ?? report.Name ?? string.Empty };
            foreach (var parameter in report.Parameters.Where(p => p.Visible))
                document.ParameterLines.Add(string.Format("{0}: {1}", parameter.Description ?? parameter.Name, Format(parameter.Value)));
            DataTable table = report.DataSource as DataTable;
            if (report.DataSource is DataSet set && set.Tables.Count > 0)
                table = string.IsNullOrEmpty(report.DataMember) ? set.Tables[0] : set.Tables[report.DataMember];
            if (table == null)
                return document;
            document.Columns.AddRange(table.Columns.Cast<DataColumn>().Select(c => c.Caption));
            foreach (DataRow row in table.Rows)
                document.Rows.Add(row.ItemArray.Select(Format).ToArray());
            return document;
        }

        private static string Format(object value)
        {
            if (value == null || value is DBNull)
                return string.Empty;
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }

    public class PrintToolBase
    {
        private readonly PrintingSystem printingSystem;

        public PrintToolBase(PrintingSystem printingSystem)
        {
            this.printingSystem = printingSystem;
        }

        /// <summary>Prints the created document (see the file's note: a PDF into the print folder).</summary>
        public void Print()
        {
            if (printingSystem.Document == null)
                throw new InvalidOperationException("The report has no created document to print.");
            string folder = Environment.GetEnvironmentVariable("PLATFORM_PRINT_FOLDER");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Path.GetTempPath(), "printed");
            Directory.CreateDirectory(folder);
            string name = string.Join("_", (printingSystem.Document.Title.Length > 0 ? printingSystem.Document.Title : "Report").Split(Path.GetInvalidFileNameChars()));
            using (FileStream stream = File.Create(Path.Combine(folder, name + "-" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".pdf")))
                Exporters.WritePdf(printingSystem, stream);
        }
    }
}
