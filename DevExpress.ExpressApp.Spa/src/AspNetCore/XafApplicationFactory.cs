/*
 * Creates XafApplication instances for ASP.NET Core requests and ties their per-request values to
 * the HttpContext. XafApplicationFactory builds and sets up an application of type T and can add
 * principal-based security from the current request. XafApplicationProvider creates one secured
 * application lazily and disposes it. The factory's constructor also switches XAF's ValueManager
 * to HttpContextValueManager, which keeps values in a per-request DisposableDictionary in
 * HttpContext.Items that is disposed with the response.
 */
using System;
using System.Threading.Tasks;
using DevExpress.ExpressApp.Spa.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Utils;
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Authentication;
using System.Security.Principal;

namespace DevExpress.ExpressApp.Spa.AspNetCore {
    public class XafApplicationFactory<T> : IXafApplicationFactory where T : XafApplication {
        protected readonly IHttpContextAccessor httpContextAccessor;
        protected readonly AuthenticationServiceAdapter xafAuthenticationService;
        protected readonly IServiceProvider serviceProvider;
        public XafApplicationFactory(IHttpContextAccessor httpContextAccessor, IServiceProvider serviceProvider, AuthenticationServiceAdapter xafAuthenticationService) {
            this.httpContextAccessor = httpContextAccessor;
            this.serviceProvider = serviceProvider;
            this.xafAuthenticationService = xafAuthenticationService;
            // Both assignments are static and process-wide; every factory construction sets them
            // again.
            ValueManager.ValueManagerType = typeof(HttpContextValueManager<>).GetGenericTypeDefinition();
            HttpContextValueManager.HttpContextAccessor = httpContextAccessor;
        }
        /// <summary>
        /// Runs in order: construct through CreateApplicationCore, turn on SVG images globally,
        /// apply the optional ASP.NET Core and service-provider hooks, then Setup and
        /// CheckCompatibility. The work is synchronous and returned as a completed task.
        /// </summary>
        public Task<XafApplication> CreateApplicationAsync() {
            var application = CreateApplicationCore();
            ImageLoader.Instance.UseSvgImages = true;
            if(application is IAspNetCoreSupport aspNetCoreSupport) {
                aspNetCoreSupport.ConfigureForAspNetCore();
            }
            if(application is ISupportServiceProvider supportServiceProvider) {
                supportServiceProvider.ServiceProvider = this.serviceProvider;
            }
            application.Setup();
            application.CheckCompatibility();
            return Task.FromResult<XafApplication>(application);
        }
        public async Task<XafApplication> CreateSecuredApplicationAsync() {
            var application = await CreateApplicationAsync();
            // Security is bound to the HttpContext of the request that asks for the application.
            var xafPrincipalSecurity = new PrincipalSecurityAdapter(application, httpContextAccessor.HttpContext, xafAuthenticationService);
            await xafPrincipalSecurity.Init();
            return application;
        }
        protected virtual T CreateApplicationCore() {
            // ActivatorUtilities fills T's constructor parameters from the service provider;
            // derived factories can override this method.
            return ActivatorUtilities.CreateInstance<T>(serviceProvider);
        }
    }
    public class XafApplicationProvider : IXafApplicationProvider, IDisposable {
        private Lazy<XafApplication> serviceApplication;
        protected IXafApplicationFactory spaApplicationFactory;
        public XafApplicationProvider(IXafApplicationFactory spaApplicationFactory) {
            this.spaApplicationFactory = spaApplicationFactory;
            // Creation waits until Application is first read, and .Result blocks until the secured
            // application is ready. Lazy's default mode means concurrent first reads create only
            // one application.
            this.serviceApplication = new Lazy<XafApplication>(() => {
                return spaApplicationFactory.CreateSecuredApplicationAsync().Result;
            });
        }
        public XafApplication Application {
            get {
                return serviceApplication.Value;
            }
        }
        public void Dispose() {
            // An application that was never requested is not created just to be disposed; setting
            // the field to null makes a second Dispose skip this step.
            if(serviceApplication != null && serviceApplication.IsValueCreated) {
                serviceApplication.Value.Dispose();
                serviceApplication = null;
            }
            this.spaApplicationFactory = null;
        }
    }
    public class DisposableDictionary : System.Collections.Generic.Dictionary<string, Object>, IDisposable {
        bool isDisposed;
        public bool IsDisposed { get { return isDisposed; } }
        #region IDisposable implementation
        /// <summary>
        /// The flag makes GetStorage stop returning this dictionary after the request ends.
        /// </summary>
        public void Dispose() {
            this.Clear();
            isDisposed = true;
        }
        #endregion
    }
    public class HttpContextValueManager {
        internal const string XafValueManagerStorageKey = "XafValueManagerStorage";
        public static IHttpContextAccessor HttpContextAccessor { get; set; }
    }
    public class HttpContextValueManager<ValueType> : HttpContextValueManager, IValueManager<ValueType> {
        string key;
        public HttpContextValueManager(string key) {
            this.key = key;
        }
        /// <summary>
        /// Returns null when there is no current HttpContext or the request's dictionary is already
        /// disposed. On first use in a request, it creates the dictionary, stores it under
        /// XafValueManagerStorageKey and registers it for disposal with the response.
        /// </summary>
        System.Collections.Generic.IDictionary<string, Object> GetStorage() {
            if(HttpContextAccessor != null && HttpContextAccessor.HttpContext != null) {
                var context = HttpContextAccessor.HttpContext;
                var disposableStorage = context.Items[XafValueManagerStorageKey] as DisposableDictionary;
                if(disposableStorage == null) {
                    disposableStorage = new DisposableDictionary();
                    context.Items[XafValueManagerStorageKey] = disposableStorage;
                    context.Response.RegisterForDispose(disposableStorage);
                }
                if(!disposableStorage.IsDisposed) {
                    return disposableStorage;
                }
            }
            return null;
        }
        #region IValueManager<ValueType> Members
        public ValueType Value {
            get {
                // With no storage, or when the key is absent, the getter returns
                // default(ValueType); with no storage, the setter and Clear do nothing.
                Object value = default(ValueType);
                var storage = GetStorage();
                if(storage != null) {
                    if(!storage.TryGetValue(key, out value)) {
                        value = default(ValueType);
                    }
                }
                return (ValueType)value;
            }
            set {
                var storage = GetStorage();
                if(storage != null) {
                    storage[key] = value;
                }
            }
        }
        public void Clear() {
            var storage = GetStorage();
            if(storage != null) {
                storage.Remove(key);
            }
        }
        #endregion
        #region IValueManagerBase
        /// <summary>
        /// False outside a request or after the request's storage is disposed.
        /// </summary>
        public bool CanManageValue {
            get { return GetStorage() != null; }
        }
        #endregion
    }
}
