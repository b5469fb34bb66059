/*
 * Reads JSON data source connection strings from a configuration section. Lookup comes from the
 * base configuration provider, and only the way each entry is wrapped changes.
 */
using DevExpress.AspNetCore.DataAccess.Internal;
using DevExpress.Data.Entity;
using DevExpress.DataAccess.Native.Json;
using Microsoft.Extensions.Configuration;

namespace DevExpress.AspNetCore.Reporting.ReportDesigner.Native.Services {
    public class ConfigSectionJsonDataSourceConnectionStringProvider : ConfigurationConnectionStringProvider, IConfigJsonDataSourceConnectionStringProvider {
        public ConfigSectionJsonDataSourceConnectionStringProvider(IConfigurationSection configurationSection) : base(configurationSection) { }

        /// <summary>
        /// Every entry is tagged with the provider name "JsonSourceProvider", and its value is
        /// stored as the run-time connection string.
        /// </summary>
        protected override IConnectionStringInfo CreateConnectionStringInfo(string name, string connectionString) {
            return new ConnectionStringInfo {
                Name = name,
                RunTimeConnectionString = connectionString,
                ProviderName = "JsonSourceProvider"
            };
        }
    }
}
