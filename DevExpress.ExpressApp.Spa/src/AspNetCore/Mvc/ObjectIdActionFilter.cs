/*
 * Normalizes action arguments sent by a JavaScript client before the action runs. An "id" of
 * "null" or "undefined" becomes a real null. Any JObject payloads inside a "requestModel" argument
 * are turned into objects by JsonSerializationHelper: the root view model, the view state's
 * current object and, for action execution requests, the action parameter.
 */
using DevExpress.ExpressApp.Actions;
using Microsoft.AspNetCore.Mvc.Filters;
using Newtonsoft.Json.Linq;

namespace DevExpress.ExpressApp.Spa.AspNetCore.Mvc {
	public class ObjectIdActionFilter : IActionFilter {
		public void OnActionExecuting(ActionExecutingContext context) {
			if(context.ActionArguments.TryGetValue("id", out object idValue)) {
				// A non-string id yields null here and is left unchanged.
				var id = idValue as string;
				if(id == "null" || id == "undefined") {
					context.ActionArguments["id"] = null;
				}
			}
			// This step runs whether or not an id was present. It only applies when the action has
			// a RequestModel argument under that exact name.
			var requestModel = DictionaryHelper.TryGetValue<RequestModel>(context.ActionArguments, "requestModel");
			if(requestModel != null) {
				if(requestModel.RootViewModel != null) {
					// The explicit casts assume these values arrive as JObject; any other runtime
					// type makes the cast throw.
					requestModel.RootViewModel = new JsonSerializationHelper().JTokenToObject((JObject)requestModel.RootViewModel);
				}
				if(requestModel.ViewState != null && requestModel.ViewState.CurrentObject != null) {
					requestModel.ViewState.CurrentObject = new JsonSerializationHelper().JTokenToObject((JObject)requestModel.ViewState.CurrentObject);
				}
				if(requestModel is ExecuteActionRequestModel executeActionRequestModel) {
					// Unlike the other payloads, the action parameter is type-checked, so scalar
					// parameters pass through untouched.
					if(executeActionRequestModel.ActionParameter != null && executeActionRequestModel.ActionParameter is JObject) {
						executeActionRequestModel.ActionParameter = new JsonSerializationHelper().JTokenToObject((JObject)executeActionRequestModel.ActionParameter);
					}
				}
			}
		}
		public void OnActionExecuted(ActionExecutedContext context) {
		}
	}
}
