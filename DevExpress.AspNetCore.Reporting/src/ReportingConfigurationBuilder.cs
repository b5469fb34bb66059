/*
 * Top-level fluent entry for reporting configuration: it holds the IServiceCollection, and each
 * Configure method creates a fresh sub-builder over that collection, runs the caller's callback on
 * it at once, and returns itself. Because the sub-builders write straight into the shared
 * collection, nothing is lost when each one is dropped after its callback.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using DevExpress.AspNetCore.Reporting.WebDocumentViewer;
using DevExpress.AspNetCore.Reporting.ReportDesigner;

namespace DevExpress.AspNetCore.Reporting {
    public class ReportingConfigurationBuilder {
        readonly IServiceCollection serviceCollection;
        public ReportingConfigurationBuilder(IServiceCollection serviceCollection) {
            this.serviceCollection = serviceCollection;
        }
        /// <summary>
        /// A null configure throws when invoked; the builder is not kept after the call.
        /// </summary>
        public ReportingConfigurationBuilder ConfigureWebDocumentViewer(Action<WebDocumentViewerConfigurationBuilder> configure) {
            var builder = new WebDocumentViewerConfigurationBuilder(serviceCollection);
            configure(builder);
            return this;
        }
        public ReportingConfigurationBuilder ConfigureReportDesigner(Action<ReportDesignerConfigurationBuilder> configure) {
            var builder = new ReportDesignerConfigurationBuilder(serviceCollection);
            configure(builder);
            return this;
        }
        public ReportingConfigurationBuilder ConfigureQueryBuilder(Action<QueryBuilderConfigurationBuilder> configure) {
            var builder = new QueryBuilderConfigurationBuilder(serviceCollection);
            configure(builder);
            return this;
        }
    }
}
