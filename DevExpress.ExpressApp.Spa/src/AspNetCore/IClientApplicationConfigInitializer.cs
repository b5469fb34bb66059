/*
 * Contract for preparing the client application's configuration for a service URL; the work can be
 * cancelled through the token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace DevExpress.ExpressApp.Spa.AspNetCore {
    public interface IClientApplicationConfigInitializer {
        Task PrepareClientApplicationConfig(string serviceUrl, CancellationToken stoppingToken);
    }
}
