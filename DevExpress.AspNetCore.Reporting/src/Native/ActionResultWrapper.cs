/*
 * Adapts a reporting HttpActionResultBase into an ASP.NET Core ActionResult, so a controller can
 * return it and MVC runs it against the current response.
 */
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.Web.Native.ClientControls;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;
using System.Runtime.CompilerServices;

namespace DevExpress.AspNetCore.Reporting.Native
{
    public class ActionResultWrapper : ActionResult
    {
        protected readonly HttpActionResultBase response;

        public ActionResultWrapper(HttpActionResultBase response)
        {
            this.response = response;
        }

        public override void ExecuteResult(ActionContext actionContext)
        {
            // The wrapped result writes itself through a WebApiHttpResponse adapter built around
            // the current HTTP response.
            response.Write(new WebApiHttpResponse(actionContext.HttpContext.Response));
        }
    }
}
