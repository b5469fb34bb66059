/*
 * Forces every action it filters to open the logon detail view. Before the action runs, it
 * overwrites or adds the "viewId" action argument with a shortcut string built for the detail view
 * of the current logon parameters type. After the action runs, it does nothing.
 */
using Microsoft.AspNetCore.Mvc.Filters;

namespace DevExpress.ExpressApp.Spa.AspNetCore.Mvc {
	public class AuthenticationActionFilter : IAuthenticationActionFilter {
		protected IXafApplicationProvider applicationProvider;
		public AuthenticationActionFilter(IXafApplicationProvider applicationProvider) {
			this.applicationProvider = applicationProvider;
		}
		public void OnActionExecuting(ActionExecutingContext context) {
			// A missing "viewId" argument becomes an empty string, so GetLogonViewId always
			// receives a non-null value and the argument is always set afterwards.
			var viewId = context.ActionArguments.ContainsKey("viewId") ? (string)context.ActionArguments["viewId"] : "";
			context.ActionArguments["viewId"] = GetLogonViewId(viewId);
		}
		public void OnActionExecuted(ActionExecutedContext context) {
		}
		/// <summary>
		/// Override point for subclasses. The base result comes only from the runtime type of
		/// SecuritySystem.LogonParameters: it finds that type's detail view id and turns it into a
		/// WindowShortcut string in View edit mode.
		/// </summary>
		protected virtual string GetLogonViewId(string sourceViewId) {
			var detailViewId = applicationProvider.Application.FindDetailViewId(SecuritySystem.LogonParameters.GetType());
			var modelViewId = new WindowShortcut(detailViewId, DevExpress.ExpressApp.Editors.ViewEditMode.View).ToString();
			return modelViewId;
		}
	}
}
