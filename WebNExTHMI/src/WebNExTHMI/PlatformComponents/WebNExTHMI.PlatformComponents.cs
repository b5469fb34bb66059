/*
 * Builds a rendered DevExpress report from a JSON options string, and sets up the static state
 * shared by the partial class. A non-empty refReport value selects an alarm report, built from the
 * project document with date-range, filter, paging and alarm-type values read from the JSON.
 * Otherwise a report document file is loaded from a path resolved under the project root. Both
 * paths first check that a module is available, then pass the document and the collected
 * parameters to ReportServiceHelper and render the result. The static constructor creates the
 * component host, plugin services, settings and data-layer dictionaries, manager components and
 * tile lists before any static member is used.
 */
using DocumentManager.ComponentService;
using System;
using System.Collections.Generic;
using ReportManager.ReportService;
using ReportParameters;
using WebNExTHMI.Properties;
using UFInterfaces;
using UFInterfaces.CoreHostComponents;
using LanroTix.ComponentService;
using ReportSettings.Documents;
using DevExpress.XtraReports.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebNExTHMI.PlatformComponents
{
    public abstract partial class PlatformComponents
    { //used for windows service
        public static XtraReport CreateReportDocument(string jsonoptions)
        {
            // kind stays Document for file reports and becomes Alarms only on the refReport path;
            // ReportServiceHelper receives it later.
            DefaultSourceType kind = DefaultSourceType.Document;
            JObject dynObj = (JObject)JsonConvert.DeserializeObject(jsonoptions);
            string strRefReport = (string)dynObj["refReport"], reportPath;
            List<Parameter> parameters;
            ReportDocument reportDoc;
            ReportPeriodType reportPeriodType;
            DateTime time, startDate, endDate;
            int startIndex, take;

            if (!string.IsNullOrEmpty(strRefReport))
            {
                // The alarm path needs the OPCUAReportXT module and the file path needs ReportXT;
                // a missing module aborts the call with a resource message.
                if (!MSZ.MSZView.GetModules("OPCUAReportXT", null))
                    throw new Exception(Resources.ModuleNotExists);
                kind = DefaultSourceType.Alarms;
            }
            else if (!MSZ.MSZView.GetModules("ReportXT", null))
                throw new Exception(Resources.NoReportLicense);

            // refScreen takes precedence, and refReportDocument is read only when refScreen is
            // null or empty.
            reportPath = (string)dynObj["refScreen"];
            if (string.IsNullOrEmpty(reportPath))
                reportPath = (string)dynObj["refReportDocument"];

            parameters = new List<Parameter>();

            JToken list = dynObj["ReportParameters"];
            if (list != null)
            {
                // A missing string field just becomes null, but an entry without Type makes the
                // int cast throw and aborts the whole call.
                foreach (JToken item in list)
                {
                    Parameter parameter = new Parameter();
                    parameters.Add(parameter);
                    parameter.Name = (string)item["Name"];
                    parameter.StringRef = (string)item["StringRef"];
                    parameter.Description = (string)item["Description"];
                    parameter.Type = (ParameterType)(int)item["Type"];
                    parameter.Value = (string)item["Value"];
                }
            }

            // Zero means paging is left to ReportServiceHelper's own defaults.
            take = 0;
            startIndex = 0;

            if (!string.IsNullOrEmpty(strRefReport))
            {
                reportPeriodType = ReportPeriodType.Yesterday;
                // A missing or non-integer reportPeriodType is swallowed, so the period stays
                // Yesterday.
                try
                {
                    reportPeriodType = (ReportPeriodType)(int)dynObj["reportPeriodType"];
                }
                catch { }

                startDate = DateTime.MinValue;
                endDate = DateTime.MinValue;

                // Each named period ends now and starts a fixed span earlier. For example,
                // Last7Days at 10:00 on the 15th gives a start of 10:00 on the 8th. Yesterday is
                // therefore the last 24 hours, not the previous calendar day.
                switch (reportPeriodType)
                {
                    case ReportPeriodType.Yesterday:
                        time = DateTime.Now;
                        startDate = time.AddDays(-1);
                        endDate = DateTime.Now;
                        break;
                    case ReportPeriodType.DayBeforeYesterday:
                        time = DateTime.Now;
                        startDate = time.AddDays(-2);
                        endDate = DateTime.Now;
                        break;
                    case ReportPeriodType.Last7Days:
                        time = DateTime.Now;
                        startDate = time.AddDays(-7);
                        endDate = DateTime.Now;
                        break;
                    case ReportPeriodType.PreviousMonth:
                        time = DateTime.Now;
                        startDate = time.AddMonths(-1);
                        endDate = DateTime.Now;
                        break;
                    case ReportPeriodType.PreviousYear:
                        time = DateTime.Now;
                        startDate = time.AddYears(-1);
                        endDate = DateTime.Now;
                        break;
                    // Any other period reads explicit startdate and enddate values. If startdate
                    // fails to convert, both dates stay MinValue. If only enddate fails, the start
                    // is kept and the end stays MinValue.
                    default:
                        try
                        {
                            startDate = (DateTime)dynObj["startdate"];
                            endDate = (DateTime)dynObj["enddate"];
                        }
                        catch { }
                        break;
                }

                // These four parameters are appended after the caller's, so a caller entry with
                // the same name is not replaced. Filter carries the raw JSON token, which is null
                // when absent.
                parameters.Add(new Parameter() { Name = "StartDate", Type = ParameterType.DateTime, Value = startDate });
                parameters.Add(new Parameter() { Name = "EndDate", Type = ParameterType.DateTime, Value = endDate });
                parameters.Add(new Parameter() { Name = "Period", Type = ParameterType.Integer, Value = (int)reportPeriodType });
                parameters.Add(new Parameter() { Name = "Filter", Type = ParameterType.String, Value = dynObj["filter"] });

                // take and startIndex fall back to 0 when absent or not integers.
                try
                {
                    take = (int)dynObj["take"];
                }
                catch { }

                try
                {
                    startIndex = (int)dynObj["startIndex"];
                }
                catch { }

                // The alarm report type defaults to Alarms when the field is missing or invalid.
                AlarmReportType alarmReportType = AlarmReportType.Alarms;
                try
                {
                    alarmReportType = (AlarmReportType)(int)dynObj["alarmReportType"];
                }
                catch { }

                reportDoc = new ReportAlarms.ReportAlarms(alarmReportType, projectDocument).GetReportDocument();
            }
            else
            {
                // Leading slashes are trimmed so Path.Combine appends the path under rootBase
                // instead of returning it as a rooted path. For example, "/reports/a.rep" resolves
                // to rootBase\reports\a.rep.
                reportPath = System.IO.Path.Combine(GetProjectDocument().rootBase, MakeAbsolute(reportPath, null).Item1.TrimStart('/', '\\'));
                reportDoc = ReportDocument.FromFile(reportPath, GetProjectDocument(), false, true);
            }

            // On both paths the project document becomes the report's parent before the helper
            // prepares it.
            reportDoc.Parent = GetProjectDocument();

            ReportServiceHelper helper = new ReportServiceHelper(reportDoc, LanroTixComponent, kind);
            // Only positive values override the helper's limits.
            if (take > 0)
                helper.MaxTake = take;
            if (startIndex > 0)
                helper.StartIndex = startIndex;

            XtraReport result = helper.PrepareXtraReportDocument(parameters);
            // The extension entry is set before CreateDocument generates the pages, so the
            // returned report is already built.
            result.Extensions["InfoDataSource"] = "DataSerializer";
            result.CreateDocument();

            return result;
        }

        /// <summary>
        /// This runs once, before the first static access, so every dictionary and list starts
        /// empty and never null.
        /// </summary>
        static PlatformComponents()
        {
            coreHostComponent = new ComponentHost();
            pluginServices = new PluginServices();
            historiansettings = new Dictionary<string, string>();
            eventsettings = new Dictionary<string, string>();
            serverentitysettings = new Dictionary<string, string>();
            schedulersettings = new Dictionary<string, string>();

            dataLayers = new Dictionary<string, DevExpress.Xpo.IDataLayer>();
            historianDataLayers = new Dictionary<string, DevExpress.Xpo.IDataLayer>();

            _UFProjectManagerComponent = new UFProjectManager.ComponentService.UFProjectManagerComponent();
            _UFUserEditorComponent = new UFUserEditor.ComponentService.UFUserEditorManagerComponent();
            _StringEditorComponent = new StringManager.ComponentService.StringEditorManagerComponent();
            _LanroTixComponent = new LanroTix.ComponentService.LanroTixManagerComponent();
            _SchedulerComponent = new MSEditor.ComponentService.SchedulerEditorManagerComponent();
            _ScreenComponent = new ScreenManager.ComponentService.ScreenManagerComponent();
            _ReportComponent = new ReportManager.ComponentService.ReportManagerComponent();

            listTiles = new List<TileInfo>();
            listTilesFlat = new List<TileInfo>();
            listMapPinsFlat = new List<TileInfo>();
            mapTiles = new Dictionary<string, IList<TileInfo>>();
        }
    }
}
