/*
 * Turns an incoming HTTP request into a call on the injected reporting controller service and maps
 * the service's result to an MVC action result. ProcessRequest gathers GET query values or form
 * values into a NameValueCollection, passes them to the service, and then returns one of three
 * results: a file result for binary output, a text content result with copied headers and status
 * for JSON output, or a wrapper for anything else.
 */
using DevExpress.AspNetCore.Reporting.Native.Services;
using DevExpress.XtraReports.Web.Native.ClientControls;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace DevExpress.AspNetCore.Reporting.Native {
	public abstract class ControllerBase : Controller {
		readonly IMvcControllerService controllerService;
		protected ControllerBase(IMvcControllerService controllerService) {
			this.controllerService = controllerService;
			// Runs every time a derived controller is constructed.
			XtraReports.Web.Security.SecuritySettingsManager.UseStrict();
		}

		[Route("")]
		public virtual Task<IActionResult> Invoke() {
			return ProcessRequest();
		}

		[Route("GetLocalization"), ResponseCache(Duration = int.MaxValue)]
		public virtual ActionResult GetLocalization() {
			string json = GetLocalizationJson();
			return this.Content(json, "application/json");
		}

		protected virtual string GetLocalizationJson() {
			return controllerService.GetLocalizationJson();
		}

		protected async Task<IActionResult> ProcessRequest() {
			// GET reads the query string and any other method awaits the form body; both are cast
			// to one key/value sequence so a single loop can copy them.
			var requestParams = HttpContext.Request.Method == "GET" ? (System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, StringValues>>)HttpContext.Request.Query : await HttpContext.Request.ReadFormAsync();
			var requestParamsNativeFormat = new NameValueCollection();
			foreach(var kvp in requestParams)
				requestParamsNativeFormat[kvp.Key] = kvp.Value;
			var result = controllerService.ProcessRequest(requestParamsNativeFormat);
			if(result is BinaryHttpActionResult) {
				var binaryResult = (BinaryHttpActionResult)result;
				// The header is written only when both name and disposition are present, and its
				// value adds a UTF-8 filename* parameter holding the URI-escaped name.
				if(!string.IsNullOrEmpty(binaryResult.FileName) && !string.IsNullOrEmpty(binaryResult.ContentDisposition)) {
					var contentDispositionHeader = new ContentDispositionHeaderValue(binaryResult.ContentDisposition);
					contentDispositionHeader.SetHttpFileName(binaryResult.FileName);
					contentDispositionHeader.SetMimeFileName(binaryResult.FileName);
					var encodedFileName = System.Uri.EscapeUriString(binaryResult.FileName);
					Response.Headers["Content-Disposition"] = string.Format("{0}; filename*=UTF-8''{1}", contentDispositionHeader, encodedFileName);
				}
				var fileResult = new FileContentResult(binaryResult.Bytes, binaryResult.ContentType);
				// FileDownloadName makes the file result send an attachment disposition, so it is
				// set only for non-inline output.
				if(!binaryResult.Inline && !string.IsNullOrEmpty(binaryResult.FileName)) {
					fileResult.FileDownloadName = binaryResult.FileName;
				}
				return fileResult;
			}
			if(result is IJsonContentResult) {
				foreach(var kvp in result.Headers) {
					WebApiHttpResponse.AddHeader(Response, kvp.Key, kvp.Value);
				}
				var res = this.Content(((IJsonContentResult)result).Stringify(), result.ContentType);
				// The service's status enum is cast to its numeric HTTP code.
				res.StatusCode = (int)result.Status;
				return res;
			}
			return new ActionResultWrapper(result);
		}
	}
}
