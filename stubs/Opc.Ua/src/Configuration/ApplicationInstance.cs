// Stand-in for the OPC UA .NET stack: ApplicationInstance, which loads an application's
// configuration file and starts or stops its server.
using System.Threading.Tasks;
using Opc.Ua.Server;

namespace Opc.Ua.Configuration
{
    public class ApplicationInstance
    {
        public ApplicationInstance() { }
        public ApplicationInstance(ApplicationConfiguration configuration) { ApplicationConfiguration = configuration; }

        public string ApplicationName { get; set; }
        public ApplicationType ApplicationType { get; set; }
        public string ConfigSectionName { get; set; }
        public ApplicationConfiguration ApplicationConfiguration { get; set; }
        public ServerBase Server { get; private set; }

        /// <summary>Loads the configuration file; the application name is taken from it when not set.</summary>
        public Task<ApplicationConfiguration> LoadApplicationConfiguration(string filePath, bool silent)
        {
            ApplicationConfiguration configuration = ApplicationConfiguration.Load(filePath);
            if (string.IsNullOrEmpty(configuration.ApplicationName))
                configuration.ApplicationName = ApplicationName;
            configuration.ApplicationType = ApplicationType;
            ApplicationConfiguration = configuration;
            return Task.FromResult(configuration);
        }

        /// <summary>The stand-in's channel carries no certificates, so there is none to check.</summary>
        public Task<bool> CheckApplicationInstanceCertificate(bool silent, ushort minimumKeySize) => Task.FromResult(true);

        public Task Start(ServerBase server)
        {
            Server = server;
            server.Start(ApplicationConfiguration);
            return Task.FromResult(0);
        }

        public void Stop()
        {
            Server?.Stop();
        }
    }
}
