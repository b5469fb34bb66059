/*
 * A hosted background service that starts client config preparation when the application starts,
 * with an empty service URL and the host's stopping token, and returns the preparation task so the
 * host observes it.
 */
using DevExpress.ExpressApp.Spa;
using Microsoft.Extensions.Hosting;
using System.Threading.Tasks;
using System.Threading;

namespace DevExpress.ExpressApp.Spa.AspNetCore {
    public class SpaApplicationClientConfigStartupManager : BackgroundService {
        readonly IClientApplicationConfigInitializer configInitializer;
        public SpaApplicationClientConfigStartupManager(IClientApplicationConfigInitializer configInitializer) {
            this.configInitializer = configInitializer;
        }
        protected override Task ExecuteAsync(CancellationToken stoppingToken) {
            string serviceUrl = "";
            return configInitializer.PrepareClientApplicationConfig(serviceUrl, stoppingToken);
        }
    }
}
