/*
 * Lets subscribers supply the client-side script an action runs when it executes. The static
 * GetOnExecuteClientScript finds an ActionClientScriptsManager stored in the action's Data under
 * ClientScriptsManagerKey and raises its event through that instance. This happens only while the
 * SPA application is creating its client application, or when the action has no application. In
 * the same phase, an active popup action with an application also gets its window created.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Spa;
using DevExpress.ExpressApp.Spa.Actions;
using DevExpress.ExpressApp.Spa.Model;

namespace DevExpress.ExpressApp.Spa.Actions {
    public class ActionClientScriptsManager {
		public const string ClientScriptsManagerKey = "ClientScriptsManager";

		public event EventHandler<CustomClientScriptEventArgs> CustomizeOnExecuteClientScript;

		private ActionBase action;

		public ActionClientScriptsManager(ActionBase action) {
			this.action = action;
		}

		/// <summary>
		/// A SingleChoiceAction gets args carrying the chosen item; every other action gets plain
		/// args. All handlers share one args object, so the last handler to set ClientScript
		/// decides the result.
		/// </summary>
		private string RaiseCustomizeOnExecuteClientScript(ChoiceActionItem actionItem) { 
			CustomClientScriptEventArgs args;
			if(action is SingleChoiceAction) {
				args = new SingleChoiceCustomClientScriptEventArgs(((SingleChoiceAction)action), actionItem);
			}
			else {
				args = new CustomClientScriptEventArgs(action);
			}
			if(CustomizeOnExecuteClientScript != null) {
				CustomizeOnExecuteClientScript(this, args);
			}
			return args.ClientScript;
		}

		public static string GetOnExecuteClientScript(ActionBase action, ChoiceActionItem actionItem = null) {
			// The explicit cast throws for any application that is not a SpaApplication; a null
			// application passes through as null.
			SpaApplication application = (SpaApplication)action.Application;
			if(application == null || application.ClientApplicationCreating) {
				if(application != null && (action is PopupWindowShowAction) && action.Active) {
					var parameters = application.WindowManager.CreatePopupActionShowViewParameters((PopupWindowShowAction)action);
					if(parameters != null) {
						application.WindowManager.CreateWindow(parameters);
					}
				}
				if(action.Data.ContainsKey(ClientScriptsManagerKey)) {
					var clientScriptsManager = (ActionClientScriptsManager)action.Data[ClientScriptsManagerKey];
					return clientScriptsManager.RaiseCustomizeOnExecuteClientScript(actionItem);
				}
			}
			return null;
		}
	}
}
