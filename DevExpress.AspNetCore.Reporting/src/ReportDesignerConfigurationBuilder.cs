/*
 * Fluent builder that writes Report Designer data-source wizard services into the
 * IServiceCollection given at construction, each method returning this for chaining. Many methods
 * compose others: the config variants reuse the generic connection-strings and JSON-storage
 * registrations, and the override flags open temporary QueryBuilderConfigurationBuilder or
 * WebDocumentViewerConfigurationBuilder instances over the same collection. This lets one designer
 * setting change what the viewer or query builder resolves. Nothing is resolved here;
 * registrations matter only once the service provider is built.
 */
using DevExpress.AspNetCore.Reporting.Native;
using DevExpress.AspNetCore.Reporting.ReportDesigner.Native.Services;
using DevExpress.DataAccess.Native;
using DevExpress.DataAccess.Native.Json;
using DevExpress.DataAccess.Native.Web;
using DevExpress.DataAccess.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using DevExpress.XtraReports.Web.ReportDesigner.Native.Services;
using DevExpress.XtraReports.Web.WebDocumentViewer.Native.Services;

namespace DevExpress.AspNetCore.Reporting {
    public class ReportDesignerConfigurationBuilder {
        readonly IServiceCollection serviceCollection;
        public ReportDesignerConfigurationBuilder(IServiceCollection serviceCollection) {
            this.serviceCollection = serviceCollection;
        }

        /// <summary>
        /// Registers ConfigFileDataSourceWizardConnectionStringsProvider alone; unlike the
        /// IConfigurationSection overloads below, it adds no IConfigConnectionStringProvider.
        /// </summary>
        public ReportDesignerConfigurationBuilder RegisterDataSourceWizardConfigFileConnectionStringsProvider() {
            RegisterDataSourceWizardConnectionStringsProvider<ConfigFileDataSourceWizardConnectionStringsProvider>();
            return this;
        }
        /// <summary>
        /// Pairs the JSON storage service with GlobalConfigJsonDataSourceConnectionStringProvider
        /// as a singleton type, whereas the two-section overload registers a provider instance
        /// built from a section.
        /// </summary>
        public ReportDesignerConfigurationBuilder RegisterDataSourceWizardConfigFileJsonConnectionStringsProvider() {
            RegisterDataSourceWizardJsonConnectionStorage<DataSourceWizardJsonConnectionStorageService>();
            ReportingConfigurator.RegisterSingleton<IConfigJsonDataSourceConnectionStringProvider, GlobalConfigJsonDataSourceConnectionStringProvider>(serviceCollection);
            return this;
        }
        /// <summary>
        /// Builds one ConfigurationConnectionStringProvider from connectionStringsSection and
        /// registers that instance as the singleton IConfigConnectionStringProvider, then registers
        /// the config-file wizard provider.
        /// </summary>
        public ReportDesignerConfigurationBuilder RegisterDataSourceWizardConfigurationConnectionStringsProvider(IConfigurationSection connectionStringsSection) {
            ReportingConfigurator.RegisterSingleton<IConfigConnectionStringProvider>(serviceCollection, new DataAccess.Internal.ConfigurationConnectionStringProvider(connectionStringsSection));
            RegisterDataSourceWizardConnectionStringsProvider<ConfigFileDataSourceWizardConnectionStringsProvider>();
            return this;
        }

        /// <summary>
        /// Adds JSON sources to the single-section overload: a
        /// ConfigSectionJsonDataSourceConnectionStringProvider built from the second section
        /// becomes the singleton JSON provider. Both providers are built here, once, from the
        /// sections passed in.
        /// </summary>
        public ReportDesignerConfigurationBuilder RegisterDataSourceWizardConfigurationConnectionStringsProvider(IConfigurationSection connectionStringsSection, IConfigurationSection jsonDataSourceConnectionStringsSection) {
            ReportingConfigurator.RegisterSingleton<IConfigConnectionStringProvider>(serviceCollection, new DataAccess.Internal.ConfigurationConnectionStringProvider(connectionStringsSection));
            RegisterDataSourceWizardConnectionStringsProvider<ConfigFileDataSourceWizardConnectionStringsProvider>();
            ReportingConfigurator.RegisterSingleton<IConfigJsonDataSourceConnectionStringProvider>(serviceCollection, new ConfigSectionJsonDataSourceConnectionStringProvider(jsonDataSourceConnectionStringsSection));
            RegisterDataSourceWizardJsonConnectionStorage<DataSourceWizardJsonConnectionStorageService>();
            return this;
        }
        /// <summary>
        /// With overrideWebConfigConnections false this is the parameterless overload. With true,
        /// the wizard gets DataSourceWizardEmptyConnectionStringsProvider&lt;T&gt;, and
        /// IConnectionProviderFactory also maps to
        /// WizardConnectionsBasedConnectionProviderFactory&lt;T&gt;.
        /// </summary>
        public ReportDesignerConfigurationBuilder RegisterDataSourceWizardConnectionStringsProvider<T>(bool overrideWebConfigConnections) where T : class, IDataSourceWizardConnectionStringsProvider, new() {
            if(overrideWebConfigConnections) {
                RegisterDataSourceWizardConnectionStringsProvider<DataSourceWizardEmptyConnectionStringsProvider<T>>();
                ReportingConfigurator.RegisterTransient<IConnectionProviderFactory, WizardConnectionsBasedConnectionProviderFactory<T>>(serviceCollection);
            } else {
                RegisterDataSourceWizardConnectionStringsProvider<T>();
            }
            return this;
        }

        /// <summary>
        /// Always registers T through a temporary QueryBuilderConfigurationBuilder over the same
        /// collection. Only when overrideReportPreviewProvider is true is
        /// DBSchemaProviderExFactoryWrapper also registered for the viewer.
        /// </summary>
        public ReportDesignerConfigurationBuilder RegisterDataSourceWizardDBSchemaProviderExFactory<T>(bool overrideReportPreviewProvider) where T: class, IDataSourceWizardDBSchemaProviderExFactory {
            new QueryBuilderConfigurationBuilder(serviceCollection).RegisterDataSourceWizardDBSchemaProviderExFactory<T>();
            if(overrideReportPreviewProvider) {
                new WebDocumentViewerConfigurationBuilder(serviceCollection).RegisterDBSchemaProviderExFactory<DBSchemaProviderExFactoryWrapper>();
            }
            return this;
        }

        /// <summary>
        /// Core registration reused by the config-file and override paths above; T becomes the
        /// transient IDataSourceWizardConnectionStringsProvider.
        /// </summary>
        public ReportDesignerConfigurationBuilder RegisterDataSourceWizardConnectionStringsProvider<T>() where T : class, IDataSourceWizardConnectionStringsProvider {
            ReportingConfigurator.RegisterTransient<IDataSourceWizardConnectionStringsProvider, T>(serviceCollection);
            return this;
        }
        /// <summary>
        /// Registers T as JSON storage first; with overrideWebConfigConnections true, it also
        /// registers JsonDataConnectionProviderFactoryWrapper as the viewer's JSON data connection
        /// provider factory.
        /// </summary>
        public ReportDesignerConfigurationBuilder RegisterDataSourceWizardJsonConnectionStorage<T>(bool overrideWebConfigConnections) where T : class, IDataSourceWizardJsonConnectionStorage {
            RegisterDataSourceWizardJsonConnectionStorage<T>();
            if (overrideWebConfigConnections) {
                new WebDocumentViewerConfigurationBuilder(serviceCollection).RegisterJsonDataConnectionProviderFactory<JsonDataConnectionProviderFactoryWrapper>();
            }
            return this;
        }
        /// <summary>
        /// This and the two object data source methods below each map one interface to T as
        /// transient, with no further wiring.
        /// </summary>
        public ReportDesignerConfigurationBuilder RegisterObjectDataSourceWizardTypeProvider<T>() where T : class, IObjectDataSourceWizardTypeProvider {
            ReportingConfigurator.RegisterTransient<IObjectDataSourceWizardTypeProvider, T>(serviceCollection);
            return this;
        }
        public ReportDesignerConfigurationBuilder RegisterObjectDataSourceConstructorFilterService<T>() where T : class, IObjectDataSourceConstructorFilterService {
            ReportingConfigurator.RegisterTransient<IObjectDataSourceConstructorFilterService, T>(serviceCollection);
            return this;
        }
        public ReportDesignerConfigurationBuilder RegisterObjectDataSourceMemberFilterService<T>() where T : class, IObjectDataSourceMemberFilterService {
            ReportingConfigurator.RegisterTransient<IObjectDataSourceMemberFilterService, T>(serviceCollection);
            return this;
        }
        public ReportDesignerConfigurationBuilder RegisterDataSourceWizardJsonConnectionStorage<T>() where T : class, IDataSourceWizardJsonConnectionStorage {
            ReportingConfigurator.RegisterTransient<IDataSourceWizardJsonConnectionStorage, T>(serviceCollection);
            return this;
        }
        public ReportDesignerConfigurationBuilder AllowPassingDataSourceConnectionParametersToClient() {
            ReportingConfigurator.RegisterTransient<ISqlDataSourceConnectionParametersPatcher, BlankSqlDataSourceConnectionParametersPatcher>(serviceCollection);
            return this;
        }
        /// <summary>
        /// Shortcut for
        /// RegisterSqlDataSourceWizardCustomizationService&lt;DataSourceWizardEnableCustomQueryService&gt;;
        /// both target the same ISqlDataSourceWizardCustomizationService interface.
        /// </summary>
        public ReportDesignerConfigurationBuilder EnableCustomSql() {
            RegisterSqlDataSourceWizardCustomizationService<DataSourceWizardEnableCustomQueryService>();
            return this;
        }
        public ReportDesignerConfigurationBuilder RegisterSqlDataSourceWizardCustomizationService<T>() where T : ISqlDataSourceWizardCustomizationService {
            ReportingConfigurator.RegisterTransient<ISqlDataSourceWizardCustomizationService, T>(serviceCollection);
            return this;
        }
    }
}
