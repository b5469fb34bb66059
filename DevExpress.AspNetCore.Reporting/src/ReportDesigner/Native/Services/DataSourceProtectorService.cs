/*
 * Protects and unprotects data source XML by wrapping the injected ISecureDataConverter for a
 * ReportsDataSourceProtectorFactory. Each call builds a fresh wrapper and factory, so the service
 * keeps no state beyond the converter.
 */
using System.Xml.Linq;
using DevExpress.AspNetCore.Reporting.Native;
using DevExpress.XtraReports.Web.ClientControls;
using DevExpress.XtraReports.Web.ReportDesigner.Native.Services;

namespace DevExpress.AspNetCore.Reporting.ReportDesigner.Native.Services {
    public class DataSourceProtectorService : IDataSourceProtectorService {
        readonly ISecureDataConverter secureDataConverter;

        public DataSourceProtectorService(ISecureDataConverter secureDataConverter) {
            this.secureDataConverter = secureDataConverter;
        }

        public void Protect(XElement dataSourceXML) {
            new ReportsDataSourceProtectorFactory(new WebSecureDataConverterWrapper(secureDataConverter))
                .Protect(dataSourceXML);
        }

        public void Unprotect(XElement dataSourceXML) {
            new ReportsDataSourceProtectorFactory(new WebSecureDataConverterWrapper(secureDataConverter))
                .Unprotect(dataSourceXML);
        }
    }
}
