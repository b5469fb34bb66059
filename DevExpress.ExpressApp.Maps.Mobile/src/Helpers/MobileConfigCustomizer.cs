/*
 * Hooks a mobile application's config event to adjust map views and to copy the maps module's
 * Google API key into the config. Init must run first, because it creates the view customizer and
 * subscribes the handler.
 */
using DevExpress.ExpressApp.Maps.Mobile.Helpers;
using DevExpress.ExpressApp.Mobile;
using DevExpress.ExpressApp.Mobile.MobileModel;

namespace DevExpress.ExpressApp.Maps.Mobile.Helpers {
    public class MobileConfigCustomizer {
        MobileApplication mobileApplication;
        MapViewCustomizer mapViewCustomizer;
        public MobileConfigCustomizer(MobileApplication mobileApplication) {
            this.mobileApplication = mobileApplication;
        }
        public virtual void Init() {
            mapViewCustomizer = new MapViewCustomizer();
            mobileApplication.CustomizeApplicationConfig += MobileApplication_CustomizeApplicationConfig;
        }
        /// <summary>
        /// Customizes the views before setting the key.
        /// </summary>
        private void MobileApplication_CustomizeApplicationConfig(object sender, CustomizeApplicationConfigEventArgs e) {
            ApplicationConfig appConfig = e.ApplicationConfig;
            CustomizeMapsViews(appConfig);
            SetGoogleApiKey(appConfig);
        }
        protected virtual void CustomizeMapsViews(ApplicationConfig appConfig) {
            mapViewCustomizer.Customize(mobileApplication, appConfig);
        }
        /// <summary>
        /// If MapsMobileModule is not registered, the config keeps the key it already had.
        /// </summary>
        protected virtual void SetGoogleApiKey(ApplicationConfig appConfig) {
            MapsMobileModule mapsDemoMobile = mobileApplication.Modules.FindModule<MapsMobileModule>();
            if(mapsDemoMobile != null) {
                appConfig.GoogleApiKey = mapsDemoMobile.GoogleApiKey;
            }
        }
    }
}
