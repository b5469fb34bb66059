/*
 * Builds the client application config once in the background and hands out the finished result.
 * PrepareClientApplicationConfig starts a single task that runs outside any request: it installs a
 * fresh HttpContext, opens a DI scope, creates an XAF application and takes a detached JSON copy
 * of that application's config for all devices. GetClientApplicationModel blocks on that task, so
 * it depends on preparation having been started first.
 */
using System;
using System.Linq;
using DevExpress.ExpressApp.Spa.Model;
using Newtonsoft.Json.Linq;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.AspNetCore.Http;

namespace DevExpress.ExpressApp.Spa.AspNetCore {
    public class SpaApplicationClientConfigProvider : IClientApplicationConfigProvider, IClientApplicationConfigInitializer {
        readonly IServiceScopeFactory serviceScopeFactory;
        readonly IHttpContextAccessor httpContextAccessor;
        /// <summary>
        /// Created on the first preparation call and reused afterwards; its Result is the shared
        /// config returned to every caller.
        /// </summary>
        private Task<object> appConfigCreationTask;
        public SpaApplicationClientConfigProvider(IHttpContextAccessor httpContextAccessor, IServiceScopeFactory serviceScopeFactory) {
            this.httpContextAccessor = httpContextAccessor;
            this.serviceScopeFactory = serviceScopeFactory;
        }
        /// <summary>
        /// Ignores both arguments and waits for the background task; a failure in the task surfaces
        /// here wrapped in an AggregateException.
        /// </summary>
        public virtual object GetClientApplicationModel(string serviceUrl, DeviceTypes targetDevices = DeviceTypes.None) {
            return appConfigCreationTask.Result;
        }

        Task IClientApplicationConfigInitializer.PrepareClientApplicationConfig(string serviceUrl, CancellationToken stoppingToken) {
            if (appConfigCreationTask == null) {
                appConfigCreationTask = new Task<object>(() => CreateConfig(), stoppingToken);
                appConfigCreationTask.Start();
            }
            return appConfigCreationTask;
        }

        object CreateConfig() {
            // Creation installs its own context on the accessor, so it refuses to run while a
            // context is already present.
            if (httpContextAccessor.HttpContext != null) {
                throw new Exception("The HttpContext has already been initialized.");
            }
            httpContextAccessor.HttpContext = new DefaultHttpContext();
            using (IServiceScope scope = serviceScopeFactory.CreateScope()) {
                return CreateConfigCore(scope);
            }
        }

        protected virtual object CreateConfigCore(IServiceScope scope) {
            IXafApplicationFactory xafApplicationFactory = scope.ServiceProvider.GetRequiredService<IXafApplicationFactory>();
            using (XafApplication xafApplication = xafApplicationFactory.CreateApplicationAsync().Result) {
                object appConfig = ((IClientApplicationConfigProvider)xafApplication).GetClientApplicationModel("", DeviceTypes.All);
                // The round trip yields Newtonsoft JSON tokens, a JObject for an object, which
                // callers cast to JObject.
                string serializedAppConfig = Newtonsoft.Json.JsonConvert.SerializeObject(appConfig); //Need to serialize to new copy
                return Newtonsoft.Json.JsonConvert.DeserializeObject(serializedAppConfig);
            }
        }
    }
}
