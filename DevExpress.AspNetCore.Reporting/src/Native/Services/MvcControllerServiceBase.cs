/*
 * Base controller service that passes requests to the injected request manager and builds the
 * localization JSON from its provider and encoder through LocalizationInitializer. Both methods
 * are virtual so derived services can change either path.
 */
using System.Collections.Specialized;

using DevExpress.XtraReports.Web.Native.ClientControls;
using DevExpress.XtraReports.Web.Native.ClientControls.Services;

namespace DevExpress.AspNetCore.Reporting.Native.Services {
    public abstract class MvcControllerServiceBase : IMvcControllerService {
        readonly IRequestManager requestManager;
        readonly ILocalizationInfoProvider localizationInfoProvider;
        readonly IEncodingService encodingService;
        /// <summary>
        /// The three dependencies are stored as given and used only by the two methods below.
        /// </summary>
        public MvcControllerServiceBase(IRequestManager requestManager, ILocalizationInfoProvider localizationInfoProvider, IEncodingService encodingService) {
            this.requestManager = requestManager;
            this.localizationInfoProvider = localizationInfoProvider;
            this.encodingService = encodingService;
        }

        public virtual string GetLocalizationJson() {
            return LocalizationInitializer.GetLocalizationJson(localizationInfoProvider, encodingService);
        }

        public virtual HttpActionResultBase ProcessRequest(NameValueCollection query) {
            // The query collection is handed over unchanged; the returned result comes straight
            // from the request manager.
            return requestManager.ProcessRequest(query);
        }
    }
}
