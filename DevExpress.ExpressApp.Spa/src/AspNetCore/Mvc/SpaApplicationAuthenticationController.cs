/*
 * Serves the view data, view model and action endpoints of SpaApplicationController under the
 * "authentication" route, marked AllowAnonymous and run through the IAuthenticationActionFilter
 * service filter. Each override only delegates to the base method.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace DevExpress.ExpressApp.Spa.AspNetCore.Mvc {
    [Route(SpaApplicationAuthenticationControllerRoute)]
    [ServiceFilter(typeof(IAuthenticationActionFilter))]
    public class SpaApplicationAuthenticationController : SpaApplicationController {
        public const string SpaApplicationAuthenticationControllerRoute = "authentication";

        /// <summary>
        /// Passing null as the stream storage service means CalculatePreSelect treats stream-typed
        /// members like any other member.
        /// </summary>
        public SpaApplicationAuthenticationController(IXafApplicationProvider applicationProvider, ISpaRequestProcessor requestProcessor) : base(applicationProvider, requestProcessor, null) {
        }

        [AllowAnonymous]
        public override object GetViewData(string viewId, string id, string property, string actionId, string actionId2, ViewDataRequestModel requestModel) {
            return base.GetViewData(viewId, id, property, actionId, actionId2, requestModel);
        }

        [AllowAnonymous]
        public override ResponseModel GetViewModel(string viewId, string id, string property, string actionId, string actionId2, [FromBody] RequestModel requestModel) {
            return base.GetViewModel(viewId, id, property, actionId, actionId2, requestModel);
        }

        [AllowAnonymous]
        public override ResponseModel ExecuteAction(string viewId, string id, string property, string actionId, string actionId2, [FromBody] ExecuteActionRequestModel requestModel) {
            return base.ExecuteAction(viewId, id, property, actionId, actionId2, requestModel);
        }

    }
}
