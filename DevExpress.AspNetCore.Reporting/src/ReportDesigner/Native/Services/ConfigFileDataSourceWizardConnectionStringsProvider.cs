/*
 * Supplies the data source wizard with the connection names from the configuration file, read
 * through an IConfigConnectionStringProvider. It returns no connection parameters for any name.
 */
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Entity;
using DevExpress.DataAccess.ConnectionParameters;
using DevExpress.DataAccess.Native;
using DevExpress.DataAccess.Web;

namespace DevExpress.AspNetCore.Reporting.ReportDesigner.Native.Services {
    public class ConfigFileDataSourceWizardConnectionStringsProvider : IDataSourceWizardConnectionStringsProvider {
        readonly IConfigConnectionStringProvider configurationConnectionStringProvider;

        public ConfigFileDataSourceWizardConnectionStringsProvider(IConfigConnectionStringProvider configurationConnectionStringProvider)
        {
            this.configurationConnectionStringProvider = configurationConnectionStringProvider;
        }

        public Dictionary<string, string> GetConnectionDescriptions() {
            // Each name serves as both key and description. A null result gives an empty
            // dictionary, while duplicate names make ToDictionary throw.
            return configurationConnectionStringProvider.GetConfigFileConnections()?
                .ToDictionary(x => x.Name, y => y.Name) ?? new Dictionary<string, string>();
        }

        public DataConnectionParametersBase GetDataConnectionParameters(string name) {
            return null;
        }
    }
}
