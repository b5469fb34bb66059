using DevExpress.AspNetCore.Reporting.Native;
using DevExpress.DataAccess.Web;
using DevExpress.XtraReports.Web.WebDocumentViewer;
using DevExpress.XtraReports.Web.WebDocumentViewer.Native.Services;
using Microsoft.Extensions.DependencyInjection;

namespace DevExpress.AspNetCore.Reporting {
    /// <summary>
    /// Registrations for the document viewer on the shared service collection; each method returns
    /// this for chaining.
    /// </summary>
    public class WebDocumentViewerConfigurationBuilder {
        readonly IServiceCollection serviceCollection;
        public WebDocumentViewerConfigurationBuilder(IServiceCollection serviceCollection) {
            this.serviceCollection = serviceCollection;
        }

        /// <summary>
        /// Documents are built from cached report sources, so a report opened by its url is
        /// created once and its pages are built from the cache.
        /// </summary>
        public WebDocumentViewerConfigurationBuilder UseCachedReportSourceBuilder() {
            ReportingConfigurator.RegisterSingleton<ICachedReportSourceWebResolver, CachedReportSourceWebResolver>(serviceCollection);
            return this;
        }

        public WebDocumentViewerConfigurationBuilder RegisterDBSchemaProviderExFactory<T>() where T : class, IDBSchemaProviderExFactory {
            ReportingConfigurator.RegisterTransient<IDBSchemaProviderExFactory, T>(serviceCollection);
            return this;
        }

        public WebDocumentViewerConfigurationBuilder RegisterJsonDataConnectionProviderFactory<T>() where T : class, IJsonDataConnectionProviderFactory {
            ReportingConfigurator.RegisterTransient<IJsonDataConnectionProviderFactory, T>(serviceCollection);
            return this;
        }
    }
}
