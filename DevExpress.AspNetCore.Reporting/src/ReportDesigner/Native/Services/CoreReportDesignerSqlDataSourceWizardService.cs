/*
 * Adapts the report designer's SQL data source wizard service so that connections named in
 * configuration are resolved through an injected IConfigConnectionStringProvider.
 */
using DevExpress.DataAccess.ConnectionParameters;
using DevExpress.DataAccess.Native;
using DevExpress.DataAccess.Native.Web;
using DevExpress.DataAccess.Web;
using DevExpress.XtraReports.Web.ReportDesigner.Native.Services;

namespace DevExpress.AspNetCore.Reporting.ReportDesigner.Native.Services {
    public class CoreReportDesignerSqlDataSourceWizardService : ReportDesignerSqlDataSourceWizardService {
        readonly IConfigConnectionStringProvider configurationConnectionStringProvider;
        public CoreReportDesignerSqlDataSourceWizardService(SqlDataSourceWizardServiceContext dataSourceWizardServiceContext,
                                                ISqlDataSourceConnectionParametersPatcher connectionParametersPatcher, IConnectionProviderFactory connectionProviderFactory,
                                                IConfigConnectionStringProvider configurationConnectionStringProvider)
            : base(dataSourceWizardServiceContext, connectionParametersPatcher, connectionProviderFactory) {
            this.configurationConnectionStringProvider = configurationConnectionStringProvider;
        }

        /// <summary>
        /// AspNetCoreAppConfigHelper looks up the name and parses it, returning null for an unknown
        /// name. It falls back to the default runtime provider if the injected one is null.
        /// </summary>
        protected override DataConnectionParametersBase LoadParametersFromConfig(string name) {
            return AspNetCoreAppConfigHelper.LoadConnectionParameters(name, configurationConnectionStringProvider);
        }
    }
}
