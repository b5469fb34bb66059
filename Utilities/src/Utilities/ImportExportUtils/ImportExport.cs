using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Utilities.ImportExportUtils
{
    /// <summary>
    /// Reads delimited text tables (tab, semicolon or comma separated; quoted fields may hold
    /// separators, line breaks and doubled quotes).
    /// </summary>
    public static class ImportExport
    {
        /// <summary>
        /// The first row of the file becomes headers (an empty array for an empty file); every
        /// later non-empty row is added to rows as a string[]. The separator is the first of tab,
        /// semicolon and comma found in the header row.
        /// </summary>
        public static void ImportFromFile(string file, List<object> rows, ref string[] headers)
        {
            string text = File.ReadAllText(file);
            string firstLine = text.Split('\n')[0];
            char separator = new[] { '\t', ';', ',' }.FirstOrDefault(c => firstLine.IndexOf(c) >= 0);
            if (separator == '\0')
                separator = ',';
            List<string[]> records = Parse(text, separator);
            headers = records.Count > 0 ? records[0] : new string[0];
            foreach (string[] record in records.Skip(1))
                rows.Add(record);
        }

        private static List<string[]> Parse(string text, char separator)
        {
            List<string[]> records = new List<string[]>();
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else if (c == '"')
                        quoted = false;
                    else
                        field.Append(c);
                }
                else if (c == '"')
                    quoted = true;
                else if (c == separator)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                        i++;
                    EndRecord(records, fields, field);
                }
                else
                    field.Append(c);
            }
            EndRecord(records, fields, field);
            return records;
        }

        private static void EndRecord(List<string[]> records, List<string> fields, StringBuilder field)
        {
            fields.Add(field.ToString());
            field.Clear();
            if (fields.Count > 1 || fields[0].Length > 0)
                records.Add(fields.ToArray());
            fields.Clear();
        }
    }
}
