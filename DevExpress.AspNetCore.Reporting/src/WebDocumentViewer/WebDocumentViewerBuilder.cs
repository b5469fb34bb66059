/*
 * Configures a Document Viewer for a Razor view through chained calls and produces the script that
 * creates it on the client. Setters write into a single WebDocumentViewerSettings instance. The
 * report to show is held in Report, CachedReportSource or ReportUrl, and the Bind overloads never
 * leave both Report and CachedReportSource set. Bind(string) resolves a URL locally unless a
 * remote server URI is configured. CreateJsObject builds the viewer model from whichever source is
 * set, plus the settings, and serializes it in one call.
 */
using DevExpress.AspNetCore.Reporting.Native;
using DevExpress.AspNetCore.Reporting.WebDocumentViewer.Native;
using DevExpress.AspNetCore.Reporting.WebDocumentViewer.Native.DataContracts;
using DevExpress.AspNetCore.Reporting.WebDocumentViewer.Native.Services;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.Web;
using DevExpress.XtraReports.Web.ClientControls;
using DevExpress.XtraReports.Web.Native.ClientControls;
using DevExpress.XtraReports.Web.Native.ClientControls.Services;
using DevExpress.XtraReports.Web.Security;
using DevExpress.XtraReports.Web.WebDocumentViewer;
using DevExpress.XtraReports.Web.WebDocumentViewer.Native;
using DevExpress.XtraReports.Web.WebDocumentViewer.Native.Services;
using DevExpress.XtraReports.Web.WebDocumentViewer.DataContracts;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Text;

namespace DevExpress.AspNetCore.Reporting.WebDocumentViewer {
    public class WebDocumentViewerBuilder : HtmlContentBuilderBase<WebDocumentViewerSettings, WebDocumentViewerBuilder> {
        private readonly WebDocumentViewerSettings settings = new WebDocumentViewerSettings();
        private readonly IWebDocumentViewerModelGenerator modelGenerator;
        private readonly IJSContentGenerator<WebDocumentViewerModel> jsContentGenerator;
        private readonly IWebDocumentViewerReportResolver reportResolver;
        private readonly ICachedReportSourceWebResolver cachedReportSourceResolver;

        private WebDocumentViewerClientSideEventsBuilder ClientSideEventsBuilder { get; set; }
        /// <summary>
        /// Kept alongside whatever source Bind(string) resolved. The other Bind overloads clear it
        /// when they change the source.
        /// </summary>
        protected string ReportUrl { get; set; }
        protected XtraReport Report { get; set; }
        /// <summary>
        /// When it is set, it takes precedence over Report and ReportUrl as the model is built.
        /// </summary>
        protected CachedReportSourceWeb CachedReportSource { get; set; }

        protected override WebDocumentViewerSettings Settings {
            get { return settings; }
        }

        protected override string DataBindingName {
            get { return "dxReportViewer"; }
        }

        public WebDocumentViewerBuilder(IHtmlHelper htmlHelper) : this(htmlHelper, null) { }
        public WebDocumentViewerBuilder(IHtmlHelper htmlHelper, string name) : base(htmlHelper) {
            SecuritySettingsManager.UseStrict();
            settings.Name = name;
            // Both resolvers are used only by Bind(string). GetService returns null for an
            // unregistered service, and that null only surfaces when the field is used.
            reportResolver = ServiceProvider.GetService<IWebDocumentViewerReportResolver>();
            cachedReportSourceResolver = ServiceProvider.GetService<ICachedReportSourceWebResolver>();
            modelGenerator = ServiceProvider.GetService<IWebDocumentViewerModelGenerator>();
            jsContentGenerator = ServiceProvider.GetService<IJSContentGenerator<WebDocumentViewerModel>>();
            ClientSideEventsBuilder = new WebDocumentViewerClientSideEventsBuilder(settings.ClientSideEvents);
        }

        public WebDocumentViewerBuilder Name(string name) {
            Settings.Name = name;
            return this;
        }

        public WebDocumentViewerBuilder Width(string width) {
            Settings.Width = width;
            return this;
        }

        public WebDocumentViewerBuilder Height(string height) {
            Settings.Height = height;
            return this;
        }

        public WebDocumentViewerBuilder AutoBind(bool autoBind) {
            Settings.AutoBind = autoBind;
            return this;
        }

        public WebDocumentViewerBuilder CssClassName(string cssClassName) {
            Settings.CssClassName = cssClassName;
            return this;
        }

        public WebDocumentViewerBuilder RightToLeft(bool rightToLeft) {
            Settings.RightToLeft = rightToLeft;
            return this;
        }

        public WebDocumentViewerBuilder ClientSideModelSettings(Action<ClientSideModelSettings> configure) {
            configure(Settings.ClientSideModelSettings);
            return this;
        }

        public WebDocumentViewerBuilder TabPanelSettings(Action<TabPanelSettings> configure) {
            configure(Settings.TabPanelSettings);
            return this;
        }

        public WebDocumentViewerBuilder ProgressBarSettings(Action<ProgressBarSettings> configure) {
            configure(Settings.ProgressBarSettings);
            return this;
        }

        public WebDocumentViewerBuilder MobileMode(bool mobileMode) {
            Settings.MobileMode = mobileMode;
            return this;
        }

        public WebDocumentViewerBuilder HandlerUri(string handlerUri) {
            Settings.HandlerUri = handlerUri;
            return this;
        }

        public WebDocumentViewerBuilder AllowUrlWithJsContent(bool allowUrlWithJsContent) {
            Settings.AllowUrlWithJsContent = allowUrlWithJsContent;
            return this;
        }

        public WebDocumentViewerBuilder ClientSideEvents(Action<WebDocumentViewerClientSideEventsBuilder> configure) {
            configure(ClientSideEventsBuilder);
            return this;
        }

        public WebDocumentViewerBuilder MobileSettings(Action<MobileViewerSettings> configure) {
            configure(Settings.MobileSettings);
            return this;
        }

        public WebDocumentViewerBuilder RemoteSourceSettings(Action<RemoteSourceSettings> configure) {
            configure(Settings.RemoteSourceSettings);
            return this;
        }

        /// <summary>
        /// Picks the report info by precedence. A cached source wins and is paired with ReportUrl.
        /// Otherwise a Report or a non-empty ReportUrl gives a ReportModelInfo, and with nothing
        /// bound the generator receives null. For example, after Bind("Invoice") finds a cached
        /// source, the model gets CachedReportSourceModelInfo("Invoice", source). The settings
        /// values are copied onto the generated model afterwards. Client-side events are attached
        /// to the wrapper, not to the model.
        /// </summary>
        protected virtual WebDocumentViewerClientSideModel GenerateViewerModel() {
            var menuItems = Settings.MenuItems;
            IReportModelInfo reportInfo = null;
            if(CachedReportSource != null) {
                reportInfo = new CachedReportSourceModelInfo(ReportUrl, CachedReportSource);
            } else if(Report != null || !string.IsNullOrEmpty(ReportUrl)) {
                reportInfo = new ReportModelInfo(ReportUrl, Report);
            }
            var viewerModel = modelGenerator.Generate(reportInfo, menuItems);
            viewerModel.RightToLeft = Settings.RightToLeft;
            viewerModel.MobileMode = Settings.MobileMode;
            viewerModel.MobileModeSettings = Settings.MobileSettings;
            viewerModel.TabPanelSettings = Settings.TabPanelSettings;
            viewerModel.ProgressBarSettings = Settings.ProgressBarSettings;
            viewerModel.AllowURLsWithJSContent = Settings.AllowUrlWithJsContent;
            viewerModel.RemoteSourceSettings = Settings.RemoteSourceSettings;
            viewerModel.HandlerUri = Settings.HandlerUri;
            return new WebDocumentViewerClientSideModel(viewerModel) { ClientSideEvents = Settings.ClientSideEvents };
        }

        /// <summary>
        /// Unlike the designer, the whole model, events included, is written into the returned
        /// script by a single Generate call.
        /// </summary>
        protected override string CreateJsObject() {
            var sb = new StringBuilder();
            var viewerModel = GenerateViewerModel();
            jsContentGenerator.Generate(sb, null, viewerModel, Settings.ClientSideModelSettings);
            return sb.ToString();
        }

        /// <summary>
        /// ServerUri is read when this method is called, so RemoteSourceSettings must be configured
        /// before Bind(string) for the remote case to apply. With no server URI, a cached report
        /// source is tried first, and the resolver is called only when none exists for the URL.
        /// </summary>
        public WebDocumentViewerBuilder Bind(string reportUrl) {
            // With a remote server URI, nothing is resolved locally, and any previously bound
            // Report or CachedReportSource stays next to the new URL.
            if(string.IsNullOrEmpty(Settings.RemoteSourceSettings.ServerUri)) {
                CachedReportSourceWeb cachedReportSource;
                if(cachedReportSourceResolver.TryGetCachedReportSourceWeb(reportUrl, out cachedReportSource)) {
                    Bind(cachedReportSource);
                } else {
                    Bind(reportResolver.Resolve(reportUrl));
                }
            }
            // Assigned last because either inner Bind clears ReportUrl when it changes the source.
            ReportUrl = reportUrl;
            return this;
        }

        /// <summary>
        /// Deserializes the bytes and binds the new report. If it differs from the current one,
        /// that also clears ReportUrl and any cached source.
        /// </summary>
        public WebDocumentViewerBuilder OpenReportXmlLayout(byte[] reportLayout) {
            using(var ms = new MemoryStream(reportLayout)) {
                return Bind(XtraReport.FromStream(ms, true));
            }
        }

        /// <summary>
        /// Switching to a different report, null included, drops any cached source and URL. Passing
        /// the current report changes nothing.
        /// </summary>
        public WebDocumentViewerBuilder Bind(XtraReport report) {
            if (Report != report) {
                CachedReportSource = null;
                ReportUrl = null;
                Report = report;
            }
            return this;
        }

        /// <summary>
        /// Mirrors Bind(XtraReport): a different cached source, null included, clears Report and
        /// ReportUrl.
        /// </summary>
        public WebDocumentViewerBuilder Bind(CachedReportSourceWeb cachedReportSource) {
            if(CachedReportSource != cachedReportSource) {
                Report = null;
                ReportUrl = null;
                CachedReportSource = cachedReportSource;
            }
            return this;
        }
    }
}
