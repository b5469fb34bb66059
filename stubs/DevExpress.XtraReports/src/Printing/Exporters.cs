// Stand-in for DevExpress XtraPrinting's export engines: each writes a created report document
// (title, parameter lines, data table) in its format. The PDF is a minimal valid PDF 1.4 with
// the text in Courier; the spreadsheets are SpreadsheetML 2003 (XLS) and Office Open XML (XLSX).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace DevExpress.XtraPrinting
{
    internal static class Exporters
    {
        private const int LinesPerPage = 70;
        private const int LineWidth = 95;

        private static CreatedDocument Doc(PrintingSystem system) => system.Document;

        private static IEnumerable<string[]> Table(CreatedDocument document)
        {
            if (document.Columns.Count > 0)
                yield return document.Columns.ToArray();
            foreach (string[] row in document.Rows)
                yield return row;
        }

        #region PDF

        /// <summary>The document's text lines, cut into pages.</summary>
        private static List<List<string>> Pages(CreatedDocument document)
        {
            List<string> lines = new List<string> { document.Title, string.Empty };
            lines.AddRange(document.ParameterLines);
            if (document.Columns.Count > 0)
            {
                int[] widths = document.Columns.Select((c, i) => Math.Min(30, Table(document).Max(r => i < r.Length ? r[i].Length : 0))).ToArray();
                Func<string[], string> line = r => string.Join(" ", r.Select((v, i) => (v.Length > widths[i] ? v.Substring(0, widths[i]) : v).PadRight(widths[i])));
                lines.Add(string.Empty);
                lines.Add(line(document.Columns.ToArray()));
                lines.Add(new string('-', Math.Min(LineWidth, widths.Sum() + widths.Length - 1)));
                lines.AddRange(document.Rows.Select(line));
            }
            List<List<string>> pages = new List<List<string>>();
            for (int i = 0; i < lines.Count; i += LinesPerPage)
                pages.Add(lines.Skip(i).Take(LinesPerPage).Select(l => l.Length > LineWidth ? l.Substring(0, LineWidth) : l).ToList());
            return pages;
        }

        public static void WritePdf(PrintingSystem system, Stream stream)
        {
            Encoding latin1 = Encoding.GetEncoding(28591);
            List<List<string>> pages = Pages(Doc(system));
            List<long> offsets = new List<long>();
            MemoryStream pdf = new MemoryStream();
            Action<string> write = text => { byte[] bytes = latin1.GetBytes(text); pdf.Write(bytes, 0, bytes.Length); };
            Action<int, string> obj = (number, body) => { offsets.Add(pdf.Position); write(number + " 0 obj\n" + body + "\nendobj\n"); };

            write("%PDF-1.4\n");
            obj(1, "<< /Type /Catalog /Pages 2 0 R >>");
            obj(2, "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (4 + 2 * i) + " 0 R")) + "] /Count " + pages.Count + " >>");
            obj(3, "<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>");
            for (int i = 0; i < pages.Count; i++)
            {
                StringBuilder content = new StringBuilder("BT /F1 9 Tf 11 TL 40 800 Td\n");
                foreach (string line in pages[i])
                    content.Append('(').Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
                content.Append("ET");
                obj(4 + 2 * i, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>");
                obj(5 + 2 * i, "<< /Length " + latin1.GetByteCount(content.ToString()) + " >>\nstream\n" + content + "\nendstream");
            }
            long xref = pdf.Position;
            StringBuilder table = new StringBuilder("xref\n0 " + (offsets.Count + 1) + "\n0000000000 65535 f \n");
            foreach (long offset in offsets)
                table.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            write(table + "trailer\n<< /Size " + (offsets.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            pdf.WriteTo(stream);
        }

        #endregion

        public static void WriteHtml(PrintingSystem system, Stream stream)
        {
            CreatedDocument document = Doc(system);
            StringBuilder html = new StringBuilder("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>")
                .Append(WebUtility.HtmlEncode(document.Title)).Append("</title></head><body>\n<h1>").Append(WebUtility.HtmlEncode(document.Title)).Append("</h1>\n");
            foreach (string line in document.ParameterLines)
                html.Append("<p>").Append(WebUtility.HtmlEncode(line)).Append("</p>\n");
            if (document.Columns.Count > 0)
            {
                html.Append("<table>\n<tr>").Append(string.Concat(document.Columns.Select(c => "<th>" + WebUtility.HtmlEncode(c) + "</th>"))).Append("</tr>\n");
                foreach (string[] row in document.Rows)
                    html.Append("<tr>").Append(string.Concat(row.Select(v => "<td>" + WebUtility.HtmlEncode(v) + "</td>"))).Append("</tr>\n");
                html.Append("</table>\n");
            }
            html.Append("</body></html>\n");
            WriteText(stream, html.ToString());
        }

        /// <summary>The data table, one line a row, comma separated; a value holding a comma, quote
        /// or line break is quoted.</summary>
        public static void WriteCsv(PrintingSystem system, Stream stream)
        {
            StringBuilder csv = new StringBuilder();
            foreach (string[] row in Table(Doc(system)))
                csv.Append(string.Join(",", row.Select(v => v.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? v : "\"" + v.Replace("\"", "\"\"") + "\""))).Append("\r\n");
            WriteText(stream, csv.ToString());
        }

        public static void WriteXls(PrintingSystem system, Stream stream)
        {
            XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
            XDocument book = new XDocument(new XProcessingInstruction("mso-application", "progid=\"Excel.Sheet\""),
                new XElement(ss + "Workbook", new XAttribute(XNamespace.Xmlns + "ss", ss),
                    new XElement(ss + "Worksheet", new XAttribute(ss + "Name", "Sheet1"),
                        new XElement(ss + "Table", Table(Doc(system)).Select(r => new XElement(ss + "Row",
                            r.Select(v => new XElement(ss + "Cell", new XElement(ss + "Data", new XAttribute(ss + "Type", "String"), v)))))))));
            book.Save(stream);
        }

        public static void WriteXlsx(PrintingSystem system, Stream stream)
        {
            XNamespace main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
            XNamespace rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
            XNamespace pkg = "http://schemas.openxmlformats.org/package/2006/relationships";
            XNamespace types = "http://schemas.openxmlformats.org/package/2006/content-types";
            Dictionary<string, XElement> parts = new Dictionary<string, XElement>
            {
                ["[Content_Types].xml"] = new XElement(types + "Types",
                    new XElement(types + "Default", new XAttribute("Extension", "rels"), new XAttribute("ContentType", "application/vnd.openxmlformats-package.relationships+xml")),
                    new XElement(types + "Default", new XAttribute("Extension", "xml"), new XAttribute("ContentType", "application/xml")),
                    new XElement(types + "Override", new XAttribute("PartName", "/xl/workbook.xml"), new XAttribute("ContentType", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml")),
                    new XElement(types + "Override", new XAttribute("PartName", "/xl/worksheets/sheet1.xml"), new XAttribute("ContentType", "application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml"))),
                ["_rels/.rels"] = new XElement(pkg + "Relationships", new XElement(pkg + "Relationship", new XAttribute("Id", "rId1"),
                    new XAttribute("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument"), new XAttribute("Target", "xl/workbook.xml"))),
                ["xl/workbook.xml"] = new XElement(main + "workbook", new XAttribute(XNamespace.Xmlns + "r", rel),
                    new XElement(main + "sheets", new XElement(main + "sheet", new XAttribute("name", "Sheet1"), new XAttribute("sheetId", 1), new XAttribute(rel + "id", "rId1")))),
                ["xl/_rels/workbook.xml.rels"] = new XElement(pkg + "Relationships", new XElement(pkg + "Relationship", new XAttribute("Id", "rId1"),
                    new XAttribute("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet"), new XAttribute("Target", "worksheets/sheet1.xml"))),
                ["xl/worksheets/sheet1.xml"] = new XElement(main + "worksheet", new XElement(main + "sheetData",
                    Table(Doc(system)).Select(r => new XElement(main + "row", r.Select(v => new XElement(main + "c", new XAttribute("t", "inlineStr"),
                        new XElement(main + "is", new XElement(main + "t", v))))))))
            };
            using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (KeyValuePair<string, XElement> part in parts)
                {
                    using (Stream entry = zip.CreateEntry(part.Key).Open())
                        new XDocument(part.Value).Save(entry);
                }
            }
        }

        private static void WriteText(Stream stream, string text)
        {
            byte[] bytes = new UTF8Encoding(false).GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
