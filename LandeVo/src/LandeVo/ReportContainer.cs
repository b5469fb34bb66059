/*
 * Caches a project's report documents by resource URI and reads or changes one named parameter
 * inside a stored report. GetReport turns a report name, and an optional subfolder under the
 * project's reports folder, into a URI. It loads the document once and reuses the cached instance
 * after that. Both parameter methods go through GetReport, rebuild the report from its XML layout
 * bytes when present or its other data otherwise, and act on the first parameter with a matching
 * name. SetParameterValue writes the changed report back into the document and flags it, so a
 * later Save persists it.
 */
using DevExpress.Xpf.Reports.UserDesigner;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using ReportManager.ComponentService;
using ReportSettings.Documents;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using UFProjectManager;
using UFProjectManager.ComponentService;

namespace LandeVo
{
    public class ReportContainer : IDisposable
    {
        UFProjectDocument projectDocument;
        UFProjectManagerComponent projectManager;

        /// <summary>
        /// Keyed by resolved URI, so name and subfolder pairs that resolve to the same URI share
        /// one document. Entries are only added here and are removed only by Dispose.
        /// </summary>
        Dictionary<Uri, ReportDocument> reports;

        /// <summary>
        /// Static, so every container shares this one component.
        /// </summary>
        static ReportManagerComponent ReportManagerComponent = new ReportManagerComponent();

        public ReportContainer(DocumentManager.ComponentService.IDocument parent, UFProjectManagerComponent manager)
        {
            reports = new Dictionary<Uri, ReportDocument>();
            projectManager = manager;
            // A parent that is not a UFProjectDocument makes this cast throw InvalidCastException.
            projectDocument = (UFProjectDocument)parent;
        }

        public ReportDocument GetReport(string name, string subfolder = null)
        {
            Uri rootUri = (Uri)projectDocument.GetResourcePath(DirectoryNames.REPORTS, subfolder);
            Uri reportUri = ReportManagerComponent.GetUriFromName(rootUri, projectDocument, name);

            // A null URI means the name did not resolve. A document that fails to load is not
            // cached, so a later call tries to load it again.
            if (reportUri == null) return null;
            if (!this.reports.ContainsKey(reportUri))
            {
                ReportDocument doc = (ReportDocument)ReportManagerComponent.GetDocument(projectDocument, reportUri, false);
                if (doc != null) this.reports[reportUri] = doc;
                else return null;
            }

            return this.reports[reportUri];
        }

        public object GetParameterValue(string reportName, string paramName, string subfolder = null) {
            ReportDocument doc = this.GetReport(reportName, subfolder);

            if (doc == null) return null;

            byte[] reportBin;

            // XML layout bytes take precedence over ReportData, and the casts expect both
            // properties to hold byte arrays.
            if (doc.ReportDataXML != null)
                reportBin = (byte[])doc.ReportDataXML;
            else
                reportBin = (byte[])doc.ReportData;

            if (reportBin == null) return null;

            using (MemoryStream reportStream = new MemoryStream(reportBin)) {
                XtraReport report;
                try
                {
                    // A report that fails to deserialize yields null, the same result as a missing
                    // report or parameter.
                    report = XtraReport.FromStream(reportStream, true);
                }
                catch (Exception)
                {
                    return null;
                }

                if (report == null || report.Parameters == null) return null;

                // Names are compared case-sensitively with ==. If several parameters share the
                // name, only the first is read.
                List<Parameter> reportParams = report.Parameters.Cast<Parameter>().Where(p => p.Name == paramName).ToList();

                if (reportParams.Count > 0)
                {
                    // Read from the copy built from the stored bytes; the cached document is not
                    // changed.
                    return reportParams[0].Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Each failing stage returns its own code, in order: NoReport, NoData, ReportInvalid,
        /// NoParameter, DataConversionFail, then ParamSetFail.
        /// </summary>
        public ReportReturnCode SetParameterValue(string reportName, string paramName, Object value, string subfolder = null)
        {
            ReportDocument doc = this.GetReport(reportName, subfolder);

            if (doc == null) return ReportReturnCode.NoReport;

            byte[] reportBin = null;

            if (doc.ReportDataXML != null)
                reportBin = (byte[])doc.ReportDataXML;
            else
                reportBin = (byte[])doc.ReportData;

            if (reportBin == null)
                return ReportReturnCode.NoData;

            bool dataSaveFailed = false;
            bool layoutSaveFailed = false;

            using (MemoryStream reportStream = new MemoryStream(reportBin))
            {
                XtraReport report;
                try
                {
                    report = XtraReport.FromStream(reportStream, true);
                }
                catch (Exception)
                {
                    return ReportReturnCode.ReportInvalid;
                }

                if (report == null || report.Parameters == null) return ReportReturnCode.NoParameter;

                List<Parameter> reportParams = report.Parameters.Cast<Parameter>().Where(p => p.Name == paramName).ToList();

                if (reportParams.Count == 0) return ReportReturnCode.NoParameter;

                try
                {
                    // The value is stored converted to the parameter type; a value that cannot be
                    // converted leaves the parameter unchanged.
                    reportParams[0].Value = Convert.ChangeType(value, reportParams[0].Type);
                }
                catch (Exception)
                {
                    return ReportReturnCode.DataConversionFail;
                }

                using (MemoryStream bufferReportStream = new MemoryStream())
                {
                    try
                    {
                        // Uses the serializer of a newly created designer to fill ReportData. A
                        // failure is recorded rather than returned, so the XML layout below is
                        // still written.
                        new DevExpress.Xpf.Reports.UserDesigner.ReportDesigner().ReportSerializer.Save(bufferReportStream, report);
                        doc.ReportData = bufferReportStream.ToArray();
                    }
                    catch (Exception)
                    {
                        dataSaveFailed = true;
                    }
                }

                using (MemoryStream bufferReportStream = new MemoryStream())
                {
                    try
                    {
                        // Writes the layout XML, which GetParameterValue reads first.
                        report.SaveLayoutToXml(bufferReportStream);
                        doc.ReportDataXML = bufferReportStream.ToArray();
                    }
                    catch (Exception)
                    {
                        layoutSaveFailed = true;
                    }
                }
            }

            // Only the failure of both writes is an error. If one succeeds the result is Ok, and
            // the field whose write failed keeps its previous bytes.
            if (dataSaveFailed && layoutSaveFailed)
                return ReportReturnCode.ParamSetFail;

            // The flag makes Save write this document to file.
            doc.NeedsSave = true;

            return ReportReturnCode.Ok;
        }

        public void Save()
        {
            // Only cached documents whose NeedsSave flag is set are written.
            if (this.reports.Count > 0)
            {
                foreach (ReportDocument rpt in this.reports.Values)
                {
                    if (rpt.NeedsSave)
                        rpt.SaveToFile(false);
                }
            }
        }

        public void Dispose()
        {
            foreach (ReportDocument doc in this.reports.Values)
            {
                doc.Dispose();
            }

            // Clearing the cache after disposal makes a later GetReport load a fresh document.
            this.reports.Clear();
        }
    }
}
