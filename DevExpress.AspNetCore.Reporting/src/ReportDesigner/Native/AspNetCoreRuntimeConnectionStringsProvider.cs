/*
 * Installs the default runtime connection-string provider: it finds the "ConnectionStrings"
 * configuration section and replaces RuntimeConnectionStringsProvider.CreateDefault with a factory
 * over that section.
 */
using Microsoft.AspNetCore.Hosting;
using DevExpress.DataAccess.Native;
using Microsoft.Extensions.Configuration;
using DevExpress.AspNetCore.DataAccess.Internal;

namespace DevExpress.AspNetCore.Reporting.ReportDesigner.Native {
    internal static class AspNetCoreRuntimeConnectionStringsProvider {
        internal static void StaticInitialize(IHostingEnvironment hostingEnv, IConfiguration configuration) {
            var connectionStringsSection = GetConnectionStringsSection(hostingEnv, configuration);
            // The section is resolved once here, and each later CreateDefault call builds a new
            // provider over that same section.
            RuntimeConnectionStringsProvider.CreateDefault = () => new ConfigurationConnectionStringProvider(connectionStringsSection);
        }
        static IConfigurationSection GetConnectionStringsSection(IHostingEnvironment hosting, IConfiguration configuration) {
            // Without an IConfiguration, an optional appsettings.json under the content root is
            // read instead; with neither, the section is null.
            if (configuration == null && hosting != null) {
                configuration = new ConfigurationBuilder().SetBasePath(hosting.ContentRootPath).AddJsonFile("appsettings.json", true).Build();
            }
            return configuration?.GetSection("ConnectionStrings");
        }
    }
}
