/*
 * Fluent builder that writes query builder services into the IServiceCollection given at
 * construction; each method adds one transient mapping through ReportingConfigurator and returns
 * the same builder, so calls can be chained.
 */
using DevExpress.AspNetCore.Reporting.Native;
using DevExpress.DataAccess.Web;
using System.ComponentModel;
using Microsoft.Extensions.DependencyInjection;

namespace DevExpress.AspNetCore.Reporting {
    public class QueryBuilderConfigurationBuilder {
        readonly IServiceCollection serviceCollection;
        public QueryBuilderConfigurationBuilder(IServiceCollection serviceCollection) {
            this.serviceCollection = serviceCollection;
        }
        /// <summary>
        /// Hidden from IntelliSense by EditorBrowsable(Never); registers the plain factory
        /// interface, while the Ex variant below is a separate service type with its own
        /// registration.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public QueryBuilderConfigurationBuilder RegisterDataSourceWizardDBSchemaProviderFactory<T>() where T : IDataSourceWizardDBSchemaProviderFactory{
            ReportingConfigurator.RegisterTransient<IDataSourceWizardDBSchemaProviderFactory, T>(serviceCollection);
            return this;
        }

        public QueryBuilderConfigurationBuilder RegisterDataSourceWizardDBSchemaProviderExFactory<T>() where T : IDataSourceWizardDBSchemaProviderExFactory {
            ReportingConfigurator.RegisterTransient<IDataSourceWizardDBSchemaProviderExFactory, T>(serviceCollection);
            return this;
        }
    }
}
