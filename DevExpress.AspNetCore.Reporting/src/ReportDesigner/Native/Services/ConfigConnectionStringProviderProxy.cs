/*
 * Implements IConfigConnectionStringProvider by forwarding every call to an
 * IConnectionStringsProvider. That is the provider passed in or, when none is given, a default
 * created on first use.
 */
using DevExpress.Data.Entity;
using DevExpress.DataAccess.ConnectionParameters;
using DevExpress.DataAccess.Native;
using DevExpress.Utils;
using Microsoft.Extensions.Configuration;

namespace DevExpress.AspNetCore.Reporting.ReportDesigner.Native.Services {
    public class ConfigConnectionStringProviderProxy : IConfigConnectionStringProvider {
        IConnectionStringsProvider connectionStringsProvider;
        /// <summary>
        /// CreateDefault is read on first access rather than at construction, so a default that
        /// startup code installs after this object is built still applies. The created instance is
        /// then cached for every later call.
        /// </summary>
        IConnectionStringsProvider ConnectionStringsProvider { get { return connectionStringsProvider ?? (connectionStringsProvider = RuntimeConnectionStringsProvider.CreateDefault()); } }

        /// <summary>
        /// Leaves the provider null, so the default is used.
        /// </summary>
        public ConfigConnectionStringProviderProxy() : this(null) { }
        public ConfigConnectionStringProviderProxy(IConnectionStringsProvider connectionStringsProvider) {
            this.connectionStringsProvider = connectionStringsProvider;
        }
        public IConnectionStringInfo[] GetConnections() {
            return ConnectionStringsProvider.GetConnections();
        }

        public IConnectionStringInfo[] GetConfigFileConnections() {
            return ConnectionStringsProvider.GetConfigFileConnections();
        }

        public IConnectionStringInfo GetConnectionStringInfo(string connectionStringName) {
            return ConnectionStringsProvider.GetConnectionStringInfo(connectionStringName);
        }

        public string GetConnectionString(string connectionStringName) {
            return ConnectionStringsProvider.GetConnectionString(connectionStringName);
        }
    }
}
