// Stand-in for DevExpress' web document viewer services (DevExpress.XtraReports.Web.WebDocumentViewer
// and its .DataContracts/.Native/.Native.Services). No document engine is rebuilt: the viewer model
// is plain data written as JSON, reports come from the registered report storage, the storages and
// the report cache hold nothing, and requests get the stand-in's "not implemented" answer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.Web.ClientControls;
using DevExpress.XtraReports.Web.Extensions;
using DevExpress.XtraReports.Web.Native.ClientControls;
using DevExpress.XtraReports.Web.Native.ClientControls.Services;
using DevExpress.XtraReports.Web.WebDocumentViewer.DataContracts;
using DevExpress.XtraReports.Web.WebDocumentViewer.Native.Services;

namespace DevExpress.XtraReports.Web.WebDocumentViewer.DataContracts
{
    public class TabPanelSettings
    {
    }

    public class ProgressBarSettings
    {
    }

    public class MobileViewerSettings
    {
    }

    /// <summary>A viewer showing documents of another server (ServerUri) rather than this one.</summary>
    public class RemoteSourceSettings
    {
        public string ServerUri { get; set; }
    }
}

namespace DevExpress.XtraReports.Web.WebDocumentViewer
{
    /// <summary>The client-side model of the document viewer.</summary>
    public class WebDocumentViewerModel
    {
        public WebDocumentViewerModel()
        {
        }

        public WebDocumentViewerModel(WebDocumentViewerModel model)
        {
            ReportUrl = model.ReportUrl;
            RightToLeft = model.RightToLeft;
            MobileMode = model.MobileMode;
            MobileModeSettings = model.MobileModeSettings;
            TabPanelSettings = model.TabPanelSettings;
            ProgressBarSettings = model.ProgressBarSettings;
            AllowURLsWithJSContent = model.AllowURLsWithJSContent;
            RemoteSourceSettings = model.RemoteSourceSettings;
            HandlerUri = model.HandlerUri;
            MenuItems = model.MenuItems;
        }

        public string ReportUrl { get; set; }
        public bool RightToLeft { get; set; }
        public bool MobileMode { get; set; }
        public MobileViewerSettings MobileModeSettings { get; set; }
        public TabPanelSettings TabPanelSettings { get; set; }
        public ProgressBarSettings ProgressBarSettings { get; set; }
        public bool AllowURLsWithJSContent { get; set; }
        public RemoteSourceSettings RemoteSourceSettings { get; set; }
        public string HandlerUri { get; set; }
        public List<ClientControlsMenuItemModel> MenuItems { get; set; }
    }

    /// <summary>What the viewer shows: a report (by url or instance) or a cached report source.</summary>
    public interface IReportModelInfo
    {
        string ReportUrl { get; }
    }

    public class ReportModelInfo : IReportModelInfo
    {
        public ReportModelInfo(string reportUrl, XtraReport report)
        {
            ReportUrl = reportUrl;
            Report = report;
        }

        public string ReportUrl { get; }
        public XtraReport Report { get; }
    }

    public class CachedReportSourceModelInfo : IReportModelInfo
    {
        public CachedReportSourceModelInfo(string reportUrl, CachedReportSourceWeb cachedReportSource)
        {
            ReportUrl = reportUrl;
            CachedReportSource = cachedReportSource;
        }

        public string ReportUrl { get; }
        public CachedReportSourceWeb CachedReportSource { get; }
    }

    /// <summary>A report kept with its created document between requests.</summary>
    public class CachedReportSourceWeb
    {
        public CachedReportSourceWeb(XtraReport report)
        {
            Report = report;
        }

        public XtraReport Report { get; }
    }

    public interface ICachedReportSourceWebResolver
    {
        bool TryGetCachedReportSourceWeb(string url, out CachedReportSourceWeb cachedReportSourceWeb);
    }

    /// <summary>The viewer's cached report sources: none are built by the stand-in.</summary>
    public class CachedReportSourceWebResolver : ICachedReportSourceWebResolver
    {
        public bool TryGetCachedReportSourceWeb(string url, out CachedReportSourceWeb cachedReportSourceWeb)
        {
            cachedReportSourceWeb = null;
            return false;
        }
    }

    public interface IWebDocumentViewerReportResolver
    {
        XtraReport Resolve(string reportEntry);
    }

    public interface IWebDocumentViewerModelGenerator
    {
        WebDocumentViewerModel Generate(IReportModelInfo reportInfo, List<ClientControlsMenuItemModel> menuItems);
    }

    public class WebDocumentViewerModelGenerator : IWebDocumentViewerModelGenerator
    {
        public WebDocumentViewerModel Generate(IReportModelInfo reportInfo, List<ClientControlsMenuItemModel> menuItems)
        {
            return new WebDocumentViewerModel { ReportUrl = reportInfo?.ReportUrl, MenuItems = menuItems };
        }
    }

    /// <summary>The services the viewer's HTML helpers take when no request is at hand.</summary>
    public static class DefaultWebDocumentViewerContainer
    {
        public static IServiceProvider Current { get; set; }
    }

    /// <summary>Where the viewer's operations are reported; the stand-in reports none.</summary>
    public class WebDocumentViewerOperationLogger
    {
    }
}

namespace DevExpress.XtraReports.Web.WebDocumentViewer.Native
{
    /// <summary>Registers the document viewer's standard services.</summary>
    public static class WebDocumentViewerServiceConfigurator
    {
        public static void RegisterStandardServices(IServiceContainerRegistrator registrator, object configuration)
        {
            registrator.RegisterSingleton<IReportManagementService, EmptyStorage>();
            registrator.RegisterSingleton<IDocumentStorage, EmptyStorage>();
            registrator.RegisterSingleton<IReportStorage, EmptyStorage>();
            registrator.RegisterSingleton<IExportedDocumentStorage, EmptyStorage>();
            registrator.RegisterSingleton<WebDocumentViewerOperationLogger, WebDocumentViewerOperationLogger>();
            registrator.RegisterSingleton<IWebDocumentViewerModelGenerator, WebDocumentViewerModelGenerator>();
            registrator.RegisterSingleton<IWebDocumentViewerRequestManager, RequestManager>();
            registrator.RegisterSingleton<IWebDocumentViewerLocalizationInfoProvider, LocalizationInfoProvider>();
        }
    }
}

namespace DevExpress.XtraReports.Web.WebDocumentViewer.Native.Services
{
    public interface IWebDocumentViewerRequestManager : IRequestManager
    {
    }

    public interface IWebDocumentViewerLocalizationInfoProvider : ILocalizationInfoProvider
    {
    }

    public interface IWebDocumentViewerUriProvider : IUriProviderService
    {
    }

    public interface IWebDocumentViewerWebResourcesService : IWebResourcesService<IWebDocumentViewerLocalizationInfoProvider>
    {
    }

    /// <summary>Keeps the reports the viewer opened; ClearCache drops those older than the time given.</summary>
    public interface IReportManagementService
    {
        void ClearCache(TimeSpan timeToLive);
    }

    public interface IDocumentStorage
    {
        void Clean(TimeSpan timeToLive);
    }

    public interface IReportStorage
    {
        void Clean(TimeSpan timeToLive);
    }

    public interface IExportedDocumentStorage
    {
        void Clean(TimeSpan timeToLive);
    }

    /// <summary>The viewer's storages: the stand-in creates no viewer documents, so they hold none.</summary>
    public class EmptyStorage : IReportManagementService, IDocumentStorage, IReportStorage, IExportedDocumentStorage
    {
        public void ClearCache(TimeSpan timeToLive)
        {
        }

        public void Clean(TimeSpan timeToLive)
        {
        }
    }

    public interface IPageExportService
    {
    }

    /// <summary>Page export by scaling (the choice off Windows); the stand-in exports no pages here.</summary>
    public class PageExportServiceScaleBased : IPageExportService
    {
    }

    /// <summary>Opens the reports the registered report storage holds.</summary>
    public class WebDocumentViewerReportStorageExtensionReportResolver : IWebDocumentViewerReportResolver
    {
        private readonly ReportStorageWebExtension reportStorageWebExtension;

        public WebDocumentViewerReportStorageExtensionReportResolver(ReportStorageWebExtension reportStorageWebExtension)
        {
            this.reportStorageWebExtension = reportStorageWebExtension;
        }

        public XtraReport Resolve(string reportEntry)
        {
            byte[] layout = reportStorageWebExtension?.GetData(reportEntry);
            if (layout == null)
                return ReportNotFound(reportEntry);
            using (MemoryStream stream = new MemoryStream(layout))
                return XtraReport.FromStream(stream, true);
        }

        protected virtual XtraReport ReportNotFound(string reportUrl)
        {
            throw new ArgumentException("No report at " + reportUrl + ".", nameof(reportUrl));
        }
    }

    /// <summary>Writes the viewer's model as a JSON object.</summary>
    public abstract class WebDocumentViewerJSContentGeneratorBase : IJSContentGenerator<WebDocumentViewerModel>
    {
        private readonly IEncodingService encodingService;

        protected WebDocumentViewerJSContentGeneratorBase(string handlerUri, IWebDocumentViewerLocalizationInfoProvider localizationInfoProvider,
            IWebDocumentViewerUriProvider uriProvider, IEncodingService encodingService, IWebDocumentViewerWebResourcesService webResourcesService)
        {
            this.encodingService = encodingService;
        }

        protected abstract IJsAssignmentGenerator GetAssignmentGenerator(StringBuilder stb, IEncodingService encodingService, string localVarName);

        protected virtual IJsAssignmentGenerator CustomizeGeneratedModel(IJsAssignmentGenerator generator, string localVarName, WebDocumentViewerModel model, ClientSideModelSettings settings)
        {
            return generator;
        }

        public void Generate(StringBuilder stb, string localVarName, WebDocumentViewerModel model, ClientSideModelSettings settings)
        {
            IJsAssignmentGenerator generator = GetAssignmentGenerator(stb, encodingService, localVarName).AppendContractRaw("viewerModel", model);
            CustomizeGeneratedModel(generator, localVarName, model, settings).Close();
        }

        public void GenerateJson(StringBuilder stb, WebDocumentViewerModel model, ClientSideModelSettings settings)
        {
            Generate(stb, null, model, settings);
        }
    }
}
