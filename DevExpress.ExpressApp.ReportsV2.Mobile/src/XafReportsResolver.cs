/*
 * Turns a report key from the web document viewer into a loaded report. Resolve gets an
 * application from the overridable CreateApplication hook, which authenticates the request when
 * security is present. CreateReport then finds the reports module, loads the stored report data by
 * key and prepares the report's data sources for printing. Failures while building the report are
 * logged and returned to the client as an HTTP 500 fault carrying the message, while errors raised
 * while creating the application are not wrapped.
 */
using System;
using System.ServiceModel.Web;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DataService;
using DevExpress.ExpressApp.Mobile;
using DevExpress.ExpressApp.Mobile.Services;
using DevExpress.ExpressApp.ReportsV2.Mobile;
using DevExpress.Persistent.Base;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.Web.WebDocumentViewer;

namespace DevExpress.ExpressApp.ReportsV2.Mobile {
    public class XafReportsResolver<T> : IWebDocumentViewerReportResolver where T:XafApplication {
        XtraReport CreateReport(string reportKey, XafApplication application) {
            ReportsModuleV2 reportModule = ReportsModuleV2.FindReportsModule(application.Modules);
            // Without a reports module Resolve returns null instead of throwing, so the viewer
            // receives no report.
            if(reportModule == null)
                return null;
            Type type = reportModule.ReportDataType;
            using(var objectSpace = application.CreateObjectSpace(type)) {
                // Converts the key string into the key type of the report data class before
                // lookup.
                object key = objectSpace.GetObjectKey(type, reportKey);
                IReportDataV2 reportData = (IReportDataV2)objectSpace.GetObjectByKey(type, key);
                var report = ReportDataProvider.ReportsStorage.LoadReport(reportData);
                var dataSourceHelper = new MobileReportsDataSourceHelper(application);
                dataSourceHelper.SetupBeforePrint(report);
                return report;
            }
        }
        protected virtual XafApplication CreateApplication() {
            var application = (XafApplication)XafDataService<T>.CreateApplication();
            // An application without security skips authentication here, like the download service.
            if(application.Security != null && !application.Security.IsAuthenticated) {
                // Mobile applications authenticate through the mobile data service, and any other
                // application type uses the generic data service for T.
                if(application is MobileApplication) {
                    MobileDataService<MobileApplication> dataService = new MobileDataService<MobileApplication>((MobileApplication)application);
                    dataService.AuthenticateDataRequest();
                } else {
                    XafDataService<T>  dataService = new XafDataService<T>((T)application);
                    dataService.AuthenticateDataRequest();
                }
            }
            return application;
        }
        public virtual XtraReport Resolve(string reportEntry) {
            XafApplication application = CreateApplication();
            try {
                return CreateReport(reportEntry, application);
            }
            catch(Exception e) {
                string s = "Cannot create report due to the following error: " + e.Message;
                Tracing.Tracer.LogError(s);
                throw new WebFaultException<string>(s, System.Net.HttpStatusCode.InternalServerError);
            }
        }
    }
}
