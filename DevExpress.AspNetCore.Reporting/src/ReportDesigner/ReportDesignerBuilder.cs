/*
 * Configures a Report Designer for a Razor view through chained calls and turns the result into
 * the client script that creates it. Each setter writes into a single ReportDesignerSettings
 * instance and returns the builder, so the calls can come in any order before rendering. The
 * report comes either from storage by URL through Bind(string), or from an XML layout or an
 * XtraReport instance. CreateJsObject, overridden from the base class, builds the designer model
 * from the bound report and the settings. It then serializes the model to JSON and wraps it
 * together with the client-side events.
 */
using DevExpress.AspNetCore.Reporting.Native;
using DevExpress.AspNetCore.Reporting.ReportDesigner.Native;
using DevExpress.AspNetCore.Reporting.ReportDesigner.Native.Services;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.Web.ClientControls;
using DevExpress.XtraReports.Web.Extensions;
using DevExpress.XtraReports.Web.Native.ClientControls;
using DevExpress.XtraReports.Web.Native.ClientControls.Services;
using DevExpress.XtraReports.Web.ReportDesigner;
using DevExpress.XtraReports.Web.Security;
using DevExpress.XtraReports.Native;
using DevExpress.XtraReports.Web.ReportDesigner.Native;
using DevExpress.XtraReports.Web.ReportDesigner.Native.Services;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DevExpress.XtraReports.Web.ReportDesigner.DataContracts;

namespace DevExpress.AspNetCore.Reporting.ReportDesigner {
    public class ReportDesignerBuilder : HtmlContentBuilderBase<ReportDesignerSettings, ReportDesignerBuilder> {
        private readonly ReportDesignerSettings settings = new ReportDesignerSettings();
        /// <summary>
        /// The report the model is built from. It stays null until Bind or OpenReportXmlLayout sets
        /// it, and is handed as is to the model generator.
        /// </summary>
        private XtraReport report;
        /// <summary>
        /// Last URL passed to Bind(string), and only that method sets it. Binding a report or a
        /// layout directly leaves an earlier URL in place, and that URL still reaches the designer
        /// model.
        /// </summary>
        private string reportUrl;
        private readonly IReportDesignerModelGenerator modelGenerator;
        private readonly IJSContentGenerator<XtraReports.Web.ReportDesigner.ReportDesignerModel> jsContentGenerator;
        private readonly IEncodingService encodingService;
        private readonly ReportStorageWebExtension reportStorageWebExtension;
        /// <summary>
        /// Created over settings.ClientSideEvents, the same object that CreateJsObject passes to
        /// the script generator.
        /// </summary>
        protected ReportDesignerClientSideEventsBuilder ClientSideEventsBuilder { get; private set; }

        protected override ReportDesignerSettings Settings {
            get { return settings; }
        }

        protected override string DataBindingName {
            get { return "dxReportDesigner"; }
        }

        /// <summary>
        /// Asks the generator for a model of the bound report, using the data sources, subreports
        /// and menu items from the settings. It then copies the URL, the three handler URIs, the
        /// right-to-left flag and the wizard settings onto that model. These values are set after
        /// Generate returns, so they replace whatever the generator put in those fields. The method
        /// is virtual, so a subclass can adjust the model before it is serialized.
        /// </summary>
        protected virtual XtraReports.Web.ReportDesigner.ReportDesignerModel GenerateDesignerModel() {
            var designerModelSettings = new ReportDesignerModelSettings(true, true);
            var designerModel = modelGenerator.Generate(report, Settings.DataSources, Settings.Subreports, Settings.MenuItems, designerModelSettings);
            designerModel.ReportUrl = reportUrl;
            designerModel.ReportDesignerHandlerUri = Settings.ReportDesignerHandlerUri;
            designerModel.ReportPreviewHandlerUri = Settings.ReportPreviewHandlerUri;
            designerModel.QueryBuilderHandlerUri = Settings.QueryBuilderHandlerUri;
            designerModel.RightToLeft = Settings.RightToLeft;
            // Wizard settings go through Assign instead of replacing the model's WizardSettings
            // reference.
            designerModel.WizardSettings.Assign(Settings.WizardSettings);
            return designerModel;
        }

        /// <summary>
        /// Works in two passes. First the model is serialized to JSON in sbModel under
        /// ClientSideModelSettings. Then that JSON text, the encoding service and the client-side
        /// events are combined into the script that is returned.
        /// </summary>
        protected override string CreateJsObject() {
            var sbModel = new StringBuilder();
            var sb = new StringBuilder();
            var designerModel = GenerateDesignerModel();
            jsContentGenerator.GenerateJson(sbModel, designerModel, Settings.ClientSideModelSettings);
            ReportDesignerJSContentGenerator.GenerateInitializedModel(sb, encodingService, sbModel.ToString(), Settings.ClientSideEvents);
            return sb.ToString();
        }

        public ReportDesignerBuilder(IHtmlHelper htmlHelper) : this(htmlHelper, null) { }
        public ReportDesignerBuilder(IHtmlHelper htmlHelper, string name) : base(htmlHelper) {
            // Strict security settings are switched on whenever a builder is created, before any
            // service is resolved.
            SecuritySettingsManager.UseStrict();
            settings.Name = name;
            // Services come from the base class's ServiceProvider. GetService returns null for an
            // unregistered service, and that null only surfaces when the field is used, for
            // example reportStorageWebExtension in Bind(string).
            modelGenerator = ServiceProvider.GetService<IReportDesignerModelGenerator>();
            jsContentGenerator = ServiceProvider.GetService<IJSContentGenerator<XtraReports.Web.ReportDesigner.ReportDesignerModel>>();
            encodingService = ServiceProvider.GetService<IEncodingService>();
            reportStorageWebExtension = ServiceProvider.GetService<ReportStorageWebExtension>();
            ClientSideEventsBuilder = new ReportDesignerClientSideEventsBuilder(settings.ClientSideEvents);
        }

        public ReportDesignerBuilder Name(string name) {
            Settings.Name = name;
            return this;
        }

        public ReportDesignerBuilder Width(string width) {
            Settings.Width = width;
            return this;
        }

        public ReportDesignerBuilder Height(string height) {
            Settings.Height = height;
            return this;
        }

        public ReportDesignerBuilder AutoBind(bool autoBind) {
            Settings.AutoBind = autoBind;
            return this;
        }

        public ReportDesignerBuilder CssClassName(string cssClassName) {
            Settings.CssClassName = cssClassName;
            return this;
        }

        public ReportDesignerBuilder RightToLeft(bool rightToLeft) {
            Settings.RightToLeft = rightToLeft;
            return this;
        }

        public ReportDesignerBuilder ClientSideModelSettings(Action<ClientSideModelSettings> configure) {
            configure(Settings.ClientSideModelSettings);
            return this;
        }

        public ReportDesignerBuilder WizardSettings(Action<WizardSettings> configure) {
            configure(Settings.WizardSettings);
            return this;
        }

        public ReportDesignerBuilder ReportDesignerHandlerUri(string designerHandlerUri) {
            Settings.ReportDesignerHandlerUri = designerHandlerUri;
            return this;
        }

        public ReportDesignerBuilder ReportPreviewHandlerUri(string previewHandlerUri) {
            Settings.ReportPreviewHandlerUri = previewHandlerUri;
            return this;
        }

        public ReportDesignerBuilder QueryBuilderHandlerUri(string queryBuilderHandlerUri) {
            Settings.QueryBuilderHandlerUri = queryBuilderHandlerUri;
            return this;
        }

        public ReportDesignerBuilder ClientSideEvents(Action<ReportDesignerClientSideEventsBuilder> configure) {
            configure(ClientSideEventsBuilder);
            return this;
        }

        public ReportDesignerBuilder DataSources(Action<Dictionary<string, object>> configure) {
            configure(Settings.DataSources);
            return this;
        }

        public ReportDesignerBuilder AllowMDI(bool allowMdi) {
            Settings.AllowMDI = allowMdi;
            return this;
        }

        /// <summary>
        /// Loads only when the URL differs from the last one, so calling Bind("a") twice reads
        /// storage once. Because reportUrl starts as null, Bind(null) on a new builder does
        /// nothing. The stored bytes go through OpenReportXmlLayout, which sets report, so the
        /// optional AfterGetData hook that follows sees the newly loaded report.
        /// </summary>
        public ReportDesignerBuilder Bind(string reportUrl) {
            if (this.reportUrl != reportUrl) {
                // The URL is recorded before loading. If GetData or deserialization throws,
                // repeating Bind with the same URL skips loading.
                this.reportUrl = reportUrl;
                OpenReportXmlLayout(reportStorageWebExtension.GetData(reportUrl));
                (reportStorageWebExtension as IReportStorageTool2)?.AfterGetData(reportUrl, report);
            }
            return this;
        }

        /// <summary>
        /// Deserializes the layout bytes into a new XtraReport and binds it, and the stream is
        /// disposed once Bind returns. reportUrl is left unchanged. A null array makes the
        /// MemoryStream constructor throw ArgumentNullException.
        /// </summary>
        public ReportDesignerBuilder OpenReportXmlLayout(byte[] reportLayout) {
            using(MemoryStream ms = new MemoryStream(reportLayout)) {
                var newReport = XtraReport.FromStream(ms, true);
                return Bind(newReport);
            }
        }

        /// <summary>
        /// Compares by reference and returns the builder either way. Passing null clears the bound
        /// report.
        /// </summary>
        public ReportDesignerBuilder Bind(XtraReport report) {
            if(this.report != report) {
                this.report = report;
            }
            return this;
        }
    }
}
