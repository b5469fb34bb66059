/*
 * Wires the reporting web components into an ASP.NET Core app and adapts its data-protection
 * helpers. Register fills the service collection: it runs the standard registrations for the
 * common client controls, document viewer, query builder and report designer, then adds the
 * ASP.NET Core implementations, deferred-resolution delegates and a platform-dependent export
 * service. Configure must run after Register has been applied to the app's container, because it
 * resolves IStoragesCleaner from that container. It publishes the root provider to three static
 * containers and starts one storage cleaner kept in a static property. The two smaller classes
 * pass secure-data conversion through to SQL data source protection.
 */
using System;
using System.Runtime.InteropServices;
using DevExpress.AspNetCore.Internal;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using DevExpress.XtraReports.Web.Native.ClientControls;
using DevExpress.XtraReports.Web.Native.ClientControls.Services;
using DevExpress.XtraReports.Web.ReportDesigner;
using DevExpress.XtraReports.Web.ReportDesigner.Native;
using DevExpress.XtraReports.Web.ReportDesigner.Native.Services;
using DevExpress.XtraReports.Web.WebDocumentViewer;
using DevExpress.XtraReports.Web.WebDocumentViewer.Native;
using DevExpress.XtraReports.Web.WebDocumentViewer.Native.Services;
using DevExpress.XtraReports.Web.QueryBuilder;
using DevExpress.XtraReports.Web.QueryBuilder.Native;
using DevExpress.XtraReports.Web.QueryBuilder.Native.Services;
using DevExpress.AspNetCore.Reporting.ReportDesigner.Native.Services;
using DevExpress.AspNetCore.Reporting.QueryBuilder.Native.Services;
using DevExpress.AspNetCore.Reporting.WebDocumentViewer.Native.Services;
using DevExpress.AspNetCore.Reporting.Native.Services;
using DevExpress.DataAccess.Native;
using DevExpress.DataAccess.Native.Web;
using DevExpress.DataAccess.Web;
using DevExpress.Utils;
using DevExpress.Web.Internal;
using DevExpress.XtraReports.Web.ClientControls;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using DevExpress.AspNetCore.Reporting.Native.Localization;
using ISecureDataConverter = DevExpress.XtraReports.Web.ClientControls.ISecureDataConverter;
using DevExpress.AspNetCore.Reporting.ReportDesigner.Native;

namespace DevExpress.AspNetCore.Reporting.Native {
    public class ReportingConfigurator : IServiceRegistrator, IApplicationConfigurator {
        /// <summary>
        /// Serialises the check-and-assign of StoragesCleaner in Configure among calls on this
        /// instance.
        /// </summary>
        readonly object sync = new object();
        /// <summary>
        /// Each helper wraps the given collection in a new AppBuilderServiceRegistrator and
        /// forwards a single registration, so callers need not keep a registrator of their own.
        /// </summary>
        internal static void RegisterSingleton<T, TImpl>(IServiceCollection services) where TImpl : class, T {
            var registrator = new AppBuilderServiceRegistrator(services);
            registrator.RegisterSingleton<T, TImpl>();
        }
        internal static void RegisterSingleton<T>(IServiceCollection services, T instance) {
            var registrator = new AppBuilderServiceRegistrator(services);
            registrator.RegisterInstance(instance);
        }
        internal static void RegisterTransient<T, TImpl>(IServiceCollection services) where TImpl : T {
            var registrator = new AppBuilderServiceRegistrator(services);
            registrator.RegisterTransient<T, TImpl>();
        }
        internal static void RegisterScoped<T, TImpl>(IServiceCollection services) where TImpl : T {
            var registrator = new AppBuilderServiceRegistrator(services);
            registrator.RegisterScoped<T, TImpl>();
        }
        /// <summary>
        /// Static, so a value assigned once here is reused by every later Configure call and every
        /// configurator instance.
        /// </summary>
        internal static IStoragesCleaner StoragesCleaner { get; set; }
    /// <summary>
    /// Resolving a single service returns its last registration, so any interface added by the
    /// standard registrations and again below resolves to the implementation added here.
    /// </summary>
    void IServiceRegistrator.Register(Microsoft.Extensions.DependencyInjection.IServiceCollection services) {
            var registrator = new AppBuilderServiceRegistrator(services);
            ClientControlCommonBootstrapper.RegisterStandardServices(registrator);
            WebDocumentViewerServiceConfigurator.RegisterStandardServices(registrator, null);
            QueryBuilderServiceConfigurator.RegisterStandardServices(registrator, null);
            ReportDesignerServiceConfigurator.RegisterStandardServices(registrator);
            services.AddScoped<IWebDocumentViewerMvcControllerService, WebDocumentViewerMvcControllerService>();
            services.AddScoped<IReportDesignerMvcControllerService, ReportDesignerMvcControllerService>();
            services.AddScoped<IQueryBuilderMvcControllerService, QueryBuilderMvcControllerService>();
            services.AddScoped<IDataSourceSerializationService, CoreReportDataSourceSerializationService>();
            services.AddTransient<IJSContentGenerator<ReportDesignerModel>, ReportDesignerJSContentGenerator>();
            services.AddTransient<IJSContentGenerator<WebDocumentViewerModel>, WebDocumentViewerJSContentGenerator>();
            // UriProvider is transient, so each resolve gets a new instance; each AddSingleton
            // line for WebResourcesService has its own descriptor, so the three interfaces get
            // three separate singleton instances, not one shared one.
            services.AddTransient<IWebDocumentViewerUriProvider, UriProvider>();
            services.AddTransient<IReportDesignerUriProvider, UriProvider>();
            services.AddSingleton<IWebDocumentViewerWebResourcesService, WebResourcesService>();
            services.AddSingleton<IQueryBuilderWebResourcesService, WebResourcesService>();
            services.AddSingleton<IReportDesignerWebResourcesService, WebResourcesService>();
            services.AddTransient<IQueryBuilderUriProvider, UriProvider>();
            services.AddTransient<IEncodingService, AspNetCoreEncodingService>();
            services.AddTransient<IGuidGenerator, DevExpress.XtraReports.Web.Native.ClientControls.Services.GuidGenerator>();
            // Only non-Windows hosts get the scale-based page export service here; on Windows
            // nothing is added for IPageExportService in this method.
            if (! IsWindowsPlatform())
                services.AddTransient<IPageExportService, PageExportServiceScaleBased>();
            // Makes the ASP.NET Core data-protection services available in the container alongside
            // the converter singletons below.
            services.AddDataProtection();
            services.AddSingleton<ISecureDataConverter, AspNetCoreSecureDataConverter>();
            services.AddSingleton<IDataSourceProtectorService, DataSourceProtectorService>();
            services.AddSingleton<ILocalizerService, AspNetCoreReportsLocalizer>();
            services.AddSingleton<ISqlDataSourceConnectionParametersPatcher, DevExpress.XtraReports.Web.ReportDesigner.Native.Services.SqlDataSourceConnectionParametersPatcher>();
            // A pre-built instance, so one proxy object serves the whole app.
            services.AddSingleton<IConfigConnectionStringProvider>(new ConfigConnectionStringProviderProxy());
            services.AddScoped<IReportSqlDataSourceWizardService, CoreReportDesignerSqlDataSourceWizardService>();
            services.AddScoped<ISqlDataSourceWizardService, CoreReportDesignerSqlDataSourceWizardService>();
            // These delegates capture the provider they were resolved from, so invoking one later
            // resolves from that same scope; GetService returns null when the target type has no
            // registration.
            services.AddScoped<Func<IReportManagementService>>(provider => () => provider.GetService<IReportManagementService>());
            services.AddScoped<IStoragesCleaner, AspNetCoreThreadingTimerStoragesCleaner>();
            services.AddScoped<Func<IStoragesCleaner>>(provider => () => provider.GetService<IStoragesCleaner>());
            services.AddScoped<Func<IConnectionProviderFactory>>(provider => () => provider.GetService<IConnectionProviderFactory>());
            services.AddScoped<Func<IDBSchemaProviderExFactory>>(provider => () => provider.GetService<IDBSchemaProviderExFactory>());
            services.AddScoped<Func<IJsonDataConnectionProviderFactory>>(provider => () => provider.GetService<IJsonDataConnectionProviderFactory>());
            services.AddScoped<Func<IReportSqlDataSourceWizardService>>(provider => () => provider.GetService<IReportSqlDataSourceWizardService>());
            // Registered as a singleton, so this delegate captures the root provider rather than a
            // request scope.
            services.AddSingleton<Func<ISqlDataSourceConnectionParametersPatcher>>(provider => () => provider.GetService<ISqlDataSourceConnectionParametersPatcher>());
            // With a non-empty DXResourceDirectory value, for example a folder path, UrlResolver
            // becomes one RelativeUrlResolver rooted there; with null, a non-string or "", it
            // falls back to a scoped WebDocumentViewerUrlResolver.
            var rootPath = AppDomain.CurrentDomain.GetData("DXResourceDirectory") as string;
            if (!string.IsNullOrEmpty(rootPath))
                services.AddSingleton<UrlResolver>(new DevExpress.Utils.Url.RelativeUrlResolver(rootPath));
            else
                services.AddScoped<UrlResolver, WebDocumentViewerUrlResolver>();
            services.AddScoped<IWebDocumentViewerReportResolver, Services.WebDocumentViewerReportStorageExtensionReportResolver>();
            services.AddScoped<IReportScriptsService, CoreReportScriptsService>();
            services.AddScoped<IReportDesignerLocalizationInfoProvider, ReportDesignerLocalizationInfoProviderPlatform>();
            // TryAdd only registers when the type has no registration yet, so accessors the app
            // registered itself are kept.
            services.TryAddSingleton<IActionContextAccessor, ActionContextAccessor>();
            services.TryAddSingleton<IHttpContextAccessor, HttpContextAccessor>();
        }

        public void Configure(Microsoft.AspNetCore.Builder.IApplicationBuilder applicationBuilder) {
            var services = applicationBuilder.ApplicationServices;
            // All three static containers receive the same root provider.
            DefaultReportDesignerContainer.Current = services;
            DefaultWebDocumentViewerContainer.Current = services;
            DefaultQueryBuilderContainer.Current = services;
            // GetService returns null for an unregistered type, so either argument may be null
            // here.
            AspNetCoreRuntimeConnectionStringsProvider.StaticInitialize(services.GetService<Microsoft.AspNetCore.Hosting.IHostingEnvironment>(), services.GetService<IConfiguration>());

            lock (sync) {
                // The cleaner is registered as scoped, so it is resolved from a newly created
                // scope; resolving it from the root provider can fail when scope validation is on.
                // A cleaner that is already set is reused.
                StoragesCleaner = StoragesCleaner ?? services.CreateScope().ServiceProvider.GetService<IStoragesCleaner>();
            }
            // Runs outside the lock and on every Configure call, including when an existing
            // cleaner was reused.
            StoragesCleaner.SafeStart();

        }
        /// <summary>
        /// Virtual so a subclass can change the platform test that decides, in Register, whether
        /// the scale-based export service is added.
        /// </summary>
        protected virtual bool IsWindowsPlatform() {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        }
    }

    /// <summary>
    /// Passes Protect and Unprotect straight to the wrapped converter, unchanged.
    /// </summary>
    public class WebSecureDataConverterWrapper : ISecureDataConverterBase {
        readonly ISecureDataConverter dataConverter;
        public WebSecureDataConverterWrapper(ISecureDataConverter dataConverter) {
            this.dataConverter = dataConverter;
        }
        string ISecureDataConverterBase.Protect(string entity) {
            return dataConverter.Protect(entity);
        }

        string ISecureDataConverterBase.Unprotect(string protectedEntity) {
            return dataConverter.Unprotect(protectedEntity);
        }
    }
    public class ReportsDataSourceProtectorFactory : DataSourceProtectorFactory
    {
        public ReportsDataSourceProtectorFactory(ISecureDataConverterBase secureDataConverter) : base(secureDataConverter)
        {
        }

        /// <summary>
        /// Only an exact, case-sensitive "SqlDataSource" gets a SqlDataSourceProtector that shares
        /// this factory's converter; any other name, such as "sqldatasource", goes to the base
        /// factory.
        /// </summary>
        protected override DataSourceProtector Create(string elementName) {
            if(elementName == "SqlDataSource")
                return new SqlDataSourceProtector(SecureDataConverter);
            return base.Create(elementName);
        }
    }
 }
