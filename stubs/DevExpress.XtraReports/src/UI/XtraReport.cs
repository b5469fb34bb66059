// Stand-in for DevExpress XtraReports' XtraReport. No layout renderer is rebuilt: a report is a
// name, parameters, a data source (a DataSet or DataTable and its data member) and extensions;
// CreateDocument makes its document from those (title, parameter values, the data member's rows)
// and the exports write that document (see DevExpress.XtraPrinting.PrintingSystem).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.Native;
using DevExpress.XtraReports.Parameters;
using Newtonsoft.Json;

namespace DevExpress.XtraReports.UI
{
    public class XtraReport : IDisposable
    {
        private const string LayoutRoot = "XtraReportsLayout";

        public XtraReport()
        {
            PrintingSystem = new PrintingSystem();
        }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        /// <summary>A DataSet (its DataMember table, or the first one) or a DataTable.</summary>
        public object DataSource { get; set; }

        public string DataMember { get; set; }

        public ParameterCollection Parameters { get; } = new ParameterCollection();

        public Dictionary<string, string> Extensions { get; } = new Dictionary<string, string>();

        public PrintingSystem PrintingSystem { get; }

        /// <summary>Makes the report's document from its current parameters and data.</summary>
        public void CreateDocument()
        {
            PrintingSystem.Document = ReportDocumentBuilder.Build(this);
        }

        private void Export(Action<PrintingSystem, Stream> write, Stream stream)
        {
            if (PrintingSystem.Document == null)
                CreateDocument();
            write(PrintingSystem, stream);
        }

        private void Export(Action<PrintingSystem, Stream> write, string path)
        {
            using (FileStream stream = File.Create(path))
                Export(write, stream);
        }

        public void ExportToPdf(string path) => Export(Exporters.WritePdf, path);
        public void ExportToPdf(Stream stream) => Export(Exporters.WritePdf, stream);
        public void ExportToHtml(string path) => Export(Exporters.WriteHtml, path);
        public void ExportToHtml(Stream stream) => Export(Exporters.WriteHtml, stream);
        public void ExportToCsv(string path) => Export(Exporters.WriteCsv, path);
        public void ExportToCsv(Stream stream) => Export(Exporters.WriteCsv, stream);
        public void ExportToXls(string path) => Export(Exporters.WriteXls, path);
        public void ExportToXls(Stream stream) => Export(Exporters.WriteXls, stream);
        public void ExportToXlsx(string path) => Export(Exporters.WriteXlsx, path);
        public void ExportToXlsx(Stream stream) => Export(Exporters.WriteXlsx, stream);

        /// <summary>Checks the report's scripts; the stand-in runs no report scripts, so none has errors.</summary>
        public System.CodeDom.Compiler.CompilerErrorCollection ValidateScripts()
        {
            return new System.CodeDom.Compiler.CompilerErrorCollection();
        }

        #region Layout

        /// <summary>
        /// Writes the layout: name, data member, parameters, extensions and, when a registered
        /// data serializer takes it, the data source.
        /// </summary>
        public void SaveLayoutToXml(Stream stream)
        {
            XElement root = new XElement(LayoutRoot,
                new XElement("Name", Name), new XElement("DisplayName", DisplayName), new XElement("DataMember", DataMember),
                new XElement("Parameters", Parameters.Select(p => new XElement("Item",
                    new XElement("Name", p.Name), new XElement("Description", p.Description), new XElement("Type", p.Type.FullName),
                    new XElement("Visible", p.Visible), new XElement("Value", ToText(p.Value))))),
                new XElement("Extensions", Extensions.Select(e => new XElement("Item", new XElement("Key", e.Key), new XElement("Value", e.Value)))));
            if (DataSource != null)
            {
                foreach (KeyValuePair<string, IDataSerializer> serializer in SerializationService.Serializers)
                {
                    if (!serializer.Value.CanSerialize(DataSource, this))
                        continue;
                    root.Add(new XElement("DataSource", new XElement("Serializer", serializer.Key), new XElement("Type", DataSource.GetType().FullName),
                        new XElement("Value", serializer.Value.Serialize(DataSource, this))));
                    break;
                }
            }
            new XDocument(root).Save(stream);
        }

        /// <summary>Reads a report from a layout that SaveLayoutToXml wrote.</summary>
        public static XtraReport FromStream(Stream stream, bool loadState)
        {
            return FromLayout(XDocument.Load(stream).Root);
        }

        /// <summary>Reads a report from the same layout given as a JSON object; other members of the
        /// object are ignored.</summary>
        public static XtraReport FromJsonString(string json)
        {
            return FromLayout(JsonConvert.DeserializeXNode(json, LayoutRoot).Root);
        }

        private static XtraReport FromLayout(XElement root)
        {
            if (root == null || root.Name.LocalName != LayoutRoot)
                throw new InvalidDataException("The data holds no report layout.");
            XtraReport report = new XtraReport { Name = Text(root, "Name"), DisplayName = Text(root, "DisplayName"), DataMember = Text(root, "DataMember") };
            foreach (XElement item in Items(root, "Parameters"))
            {
                Type type = Type.GetType(Text(item, "Type") ?? typeof(string).FullName) ?? typeof(string);
                string value = Text(item, "Value");
                report.Parameters.Add(new Parameter
                {
                    Name = Text(item, "Name"),
                    Description = Text(item, "Description"),
                    Type = type,
                    Visible = Text(item, "Visible") != "false",
                    Value = value == null ? null : Convert.ChangeType(value, type, CultureInfo.InvariantCulture)
                });
            }
            foreach (XElement item in Items(root, "Extensions"))
                report.Extensions[Text(item, "Key")] = Text(item, "Value");
            XElement source = root.Element("DataSource");
            if (source != null)
            {
                string name = Text(source, "Serializer"), type = Text(source, "Type"), value = Text(source, "Value");
                IDataSerializer serializer = SerializationService.Serializers.Where(s => s.Key == name).Select(s => s.Value).FirstOrDefault();
                if (serializer != null && serializer.CanDeserialize(value, type, report))
                    report.DataSource = serializer.Deserialize(value, type, report);
            }
            return report;
        }

        /// <summary>An element's text (or, from JSON, an attribute's); null when absent or empty.</summary>
        private static string Text(XElement element, string name)
        {
            string text = element.Element(name)?.Value ?? element.Attribute(name)?.Value;
            return string.IsNullOrEmpty(text) ? null : text;
        }

        private static IEnumerable<XElement> Items(XElement root, string name)
        {
            XElement list = root.Element(name);
            return list == null ? Enumerable.Empty<XElement>() : list.Elements("Item");
        }

        private static string ToText(object value)
        {
            if (value is DateTime time)
                return time.ToString("o", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        #endregion

        public void Dispose()
        {
            PrintingSystem.Document = null;
            DataSource = null;
        }
    }
}
