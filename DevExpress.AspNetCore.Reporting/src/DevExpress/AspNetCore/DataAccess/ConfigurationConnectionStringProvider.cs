using System.Linq;
using DevExpress.Data.Entity;
using DevExpress.DataAccess.Native;
using Microsoft.Extensions.Configuration;

namespace DevExpress.AspNetCore.DataAccess.Internal {
    /// <summary>
    /// The connection strings of a configuration section (ConnectionStrings: name = connection
    /// string), as the report designer's wizard and the reports' data sources read them.
    /// </summary>
    public class ConfigurationConnectionStringProvider : IConfigConnectionStringProvider {
        readonly IConfigurationSection configurationSection;
        public ConfigurationConnectionStringProvider(IConfigurationSection configurationSection) {
            this.configurationSection = configurationSection;
        }

        protected virtual IConnectionStringInfo CreateConnectionStringInfo(string name, string connectionString) {
            return new ConnectionStringInfo { Name = name, RunTimeConnectionString = connectionString };
        }

        public IConnectionStringInfo[] GetConnections() {
            if(configurationSection == null)
                return new IConnectionStringInfo[0];
            return configurationSection.GetChildren().Select(entry => CreateConnectionStringInfo(entry.Key, entry.Value)).ToArray();
        }

        public IConnectionStringInfo[] GetConfigFileConnections() {
            return GetConnections();
        }

        public IConnectionStringInfo GetConnectionStringInfo(string connectionStringName) {
            return GetConnections().FirstOrDefault(info => info.Name == connectionStringName);
        }

        public string GetConnectionString(string connectionStringName) {
            return GetConnectionStringInfo(connectionStringName)?.RunTimeConnectionString;
        }
    }
}
