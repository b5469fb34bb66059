using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.XtraReports.UI;
using LanroTix.ComponentService;
using log4net;
using OPCUAViewModel;
using ReportAlarms;
using ReportParameters;
using ReportSettings.Documents;
using UFUAHistorianModel;
using Utilities;

namespace ReportManager.ReportService
{
    /// <summary>
    /// Prepares the report of a report document for a run: the report read from the document's
    /// layout, its parameters set (the document's own values, read from their tags while the
    /// project runs, then the values given), and its default data source filled: the historian's
    /// recorded values ("Historian") or the event log ("Alarms"), within the StartDate..EndDate
    /// parameters and matching the Filter parameter, read through the project's server
    /// configuration.
    /// </summary>
    public class ReportServiceHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ReportServiceHelper));

        private readonly ReportDocument document;
        private readonly ILanroTixManager lanroTix;
        private readonly DefaultSourceType sourceType;
        private readonly bool inExecution;

        /// <param name="inExecution">True when the project runs: the document's parameters bound
        /// to tags then take the tags' values.</param>
        public ReportServiceHelper(ReportDocument document, ILanroTixManager lanroTix, DefaultSourceType sourceType, bool inExecution = false)
        {
            this.document = document;
            this.lanroTix = lanroTix;
            this.sourceType = sourceType;
            this.inExecution = inExecution;
        }

        /// <summary>The most rows read from a default source; 0 reads them all.</summary>
        public int MaxTake { get; set; }

        /// <summary>The rows of a default source skipped before the first one read.</summary>
        public int StartIndex { get; set; }

        /// <summary>The seconds a run waits for the values of the tag-bound parameters.</summary>
        public int CommandTimeout { get; set; } = 30;

        public XtraReport PrepareXtraReportDocument(IList<Parameter> parameters)
        {
            XtraReport report = LoadReport();
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (Parameter parameter in DocumentParameters().Concat(parameters ?? new Parameter[0]))
                values[parameter.Name] = parameter.GetTypedValue();
            // Values reach the parameters the report has; every value may filter the default source.
            foreach (KeyValuePair<string, object> value in values)
            {
                DevExpress.XtraReports.Parameters.Parameter reportParameter = report.Parameters[value.Key];
                if (reportParameter != null)
                    reportParameter.Value = value.Value == null ? null : Convert.ChangeType(value.Value, reportParameter.Type, CultureInfo.InvariantCulture);
            }

            // A document's report takes the default source its data member names, if any.
            DefaultSourceType source = sourceType;
            if (source == DefaultSourceType.Document && Enum.GetNames(typeof(DefaultSourceType)).Contains(report.DataMember))
                source = (DefaultSourceType)Enum.Parse(typeof(DefaultSourceType), report.DataMember);
            if (source == DefaultSourceType.Document)
                return report;

            DateTime start = Value(values, ParameterNames.StartDate, DateTime.MinValue);
            DateTime end = Value(values, ParameterNames.EndDate, DateTime.MinValue);
            string filter = Value(values, ParameterNames.Filter, string.Empty);
            string connection = source == DefaultSourceType.Historian
                ? lanroTix.GetHistorianDefaultConnection(document.Parent)
                : lanroTix.GetEventDefaultConnection(document.Parent);
            if (string.IsNullOrEmpty(connection))
            {
                Log.WarnFormat("The report {0} has no {1} connection: it gets no rows.", document.Title, source);
                return report;
            }
            DataTable table = source == DefaultSourceType.Historian
                ? ReadHistorian(connection, ToUtc(start), ToUtc(end), filter)
                : ReadEvents(connection, ToUtc(start), ToUtc(end), filter);
            DataSet dataSet = new DataSet();
            dataSet.Tables.Add(table);
            report.DataSource = dataSet;
            report.DataMember = table.TableName;
            return report;
        }

        private XtraReport LoadReport()
        {
            byte[] layout = document.ReportDataXML ?? document.ReportData;
            if (layout == null)
                return new XtraReport { Name = document.Title };
            using (MemoryStream stream = new MemoryStream(layout))
                return XtraReport.FromStream(stream, true);
        }

        /// <summary>
        /// The document's own parameters. In execution, those bound to tags are read first: the
        /// run waits (up to CommandTimeout) until each has a good value, then releases the tags.
        /// </summary>
        private IEnumerable<Parameter> DocumentParameters()
        {
            ParameterCollection own = document.Parameters;
            if (!inExecution || !own.Any(p => p.TagRef != null))
                return own;
            OPCUAEntityReference owner = XmlHelper.FromXml<OPCUAEntityReference>(lanroTix.GetServerEntityReference(document.Parent));
            // Not disposed: Ready is raised on a pool thread and may still set it after the wait.
            ManualResetEventSlim ready = new ManualResetEventSlim(false);
            EventHandler onReady = (sender, e) => ready.Set();
            own.Ready += onReady;
            try
            {
                own.PrepareExecution(document.SessionString, owner, document.Parent);
                if (!own.IsReady && !ready.Wait(TimeSpan.FromSeconds(CommandTimeout)))
                    throw new TimeoutException(string.Format("The tags of the report {0} gave no good value in {1} s.", document.Title, CommandTimeout));
                return own.ToList();
            }
            finally
            {
                own.Ready -= onReady;
                own.TerminateExecution(owner);
            }
        }

        private DataTable ReadHistorian(string connection, DateTime start, DateTime end, string filter)
        {
            DataTable table = new DataTable(DefaultSourceType.Historian.ToString());
            table.Columns.Add("Time", typeof(DateTime));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Value", typeof(string));
            table.Columns.Add("Status", typeof(string));
            using (IDataLayer dataLayer = XpoDefault.GetDataLayer(connection, AutoCreateOption.DatabaseAndSchema))
            using (UnitOfWork unitOfWork = new UnitOfWork(dataLayer))
            {
                IEnumerable<UFUAAuditDataItem> items = new XPQuery<UFUAAuditDataItem>(unitOfWork)
                    .Where(i => !i.Deleted && (start == DateTime.MinValue || i.RecordDateTimeUtc >= start) && (end == DateTime.MinValue || i.RecordDateTimeUtc <= end)
                        && (filter == string.Empty || (i.Name != null && i.Name.Contains(filter))))
                    .OrderBy(i => i.RecordDateTimeUtc);
                foreach (UFUAAuditDataItem item in Page(items))
                    table.Rows.Add(item.RecordDateTimeUtc.ToLocalTime(), item.Name, item.Value, item.Status);
            }
            return table;
        }

        private DataTable ReadEvents(string connection, DateTime start, DateTime end, string filter)
        {
            DataTable table = new DataTable(DefaultSourceType.Alarms.ToString());
            table.Columns.Add("Time", typeof(DateTime));
            table.Columns.Add("Source", typeof(string));
            table.Columns.Add("Message", typeof(string));
            table.Columns.Add("State", typeof(string));
            table.Columns.Add("Severity", typeof(int));
            table.Columns.Add("User", typeof(string));
            table.Columns.Add("Comment", typeof(string));
            using (IDataLayer dataLayer = XpoDefault.GetDataLayer(connection, AutoCreateOption.DatabaseAndSchema))
            using (UnitOfWork unitOfWork = new UnitOfWork(dataLayer))
            {
                IEnumerable<UFUAAuditLogItem> items = new XPQuery<UFUAAuditLogItem>(unitOfWork)
                    .Where(i => (start == DateTime.MinValue || i.EventDateTimeUtc >= start) && (end == DateTime.MinValue || i.EventDateTimeUtc <= end)
                        && (filter == string.Empty || (i.SourceName != null && i.SourceName.Contains(filter)) || (i.EventMessage != null && i.EventMessage.Contains(filter))))
                    .OrderBy(i => i.EventDateTimeUtc);
                foreach (UFUAAuditLogItem item in Page(items))
                    table.Rows.Add(item.EventDateTimeUtc.ToLocalTime(), item.SourceName, item.EventMessage, item.EventState, (int)item.Severity, item.UserName, item.EventComment);
            }
            return table;
        }

        private IEnumerable<T> Page<T>(IEnumerable<T> items)
        {
            items = items.Skip(StartIndex);
            return MaxTake > 0 ? items.Take(MaxTake) : items;
        }

        private static T Value<T>(Dictionary<string, object> values, string name, T otherwise)
        {
            object value;
            return values.TryGetValue(name, out value) && value != null ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : otherwise;
        }

        /// <summary>A local bound in UTC, as the logs keep their times; MinValue stays open.</summary>
        private static DateTime ToUtc(DateTime time)
        {
            return time == DateTime.MinValue ? time : time.ToUniversalTime();
        }
    }
}
