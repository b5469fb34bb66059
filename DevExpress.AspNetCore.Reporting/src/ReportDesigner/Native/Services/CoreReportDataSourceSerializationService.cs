/*
 * Serializes report data sources for the designer, passing its dependencies to
 * ReportDataSourceSerializationService and supplying its own pattern for the parameters key.
 */
using DevExpress.DataAccess.Web;
using DevExpress.XtraReports.Web.ClientControls;
using DevExpress.XtraReports.Web.ReportDesigner.Native.Services;

namespace DevExpress.AspNetCore.Reporting.ReportDesigner.Native.Services {
    public class CoreReportDataSourceSerializationService : ReportDataSourceSerializationService {
        /// <summary>
        /// The pattern matches a JSON object holding exactly one string pair and captures the key
        /// and the value. The value must consist only of characters from the bracketed class, so
        /// {"p":"a1"} gives key p and value a1.
        /// </summary>
        protected override string CutParametersKeyRegex =>
            @"^{""(?<key>.+)"":""(?<value>[\da-zA-Z-_]+)""}$";

        public CoreReportDataSourceSerializationService(ISecureDataConverter secureDataConverter,
            IDataSourceWizardConnectionStringsProvider dataSourceWizardConnectionStringsProvider, IConnectionProviderFactory connectionProviderFactory,
            IDataSourceWizardDBSchemaProviderExFactory dataSourceWizardDBSchemaProviderExFactory)
            : base(secureDataConverter, dataSourceWizardConnectionStringsProvider, connectionProviderFactory, dataSourceWizardDBSchemaProviderExFactory) {
        }

        protected internal override string TrimParametersKey(string parametersJson) {
            return base.TrimParametersKey(parametersJson);
        }
    }
}
