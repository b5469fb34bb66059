/*
 * Restores server-side action and navigation state from a JSON object of differences reported by
 * the client. RestoreViewState finds the view in both the client diffs and the global web
 * application config. It then lets ActionsDiffsIterator pair the entries and pushes each client
 * action state into the matching controller's action. RestoreMainWindowState picks the first
 * navigation item the client marks active and selects it once ShowNavigationItemController raises
 * ItemsInitialized. Either entry point does nothing when its section is missing from the diffs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Spa.Model.Utils;
using Newtonsoft.Json.Linq;
using DevExpress.ExpressApp.UI.Templates;
using DevExpress.ExpressApp.Spa.Templates.ActionContainers;

namespace DevExpress.ExpressApp.Spa.AspNetCore {
	class ActionsSynchronizerService : IActionsSynchronizerService {
		private IClientApplicationConfigProvider configProvider;
		public ActionsSynchronizerService(IClientApplicationConfigProvider configProvider) {
			this.configProvider = configProvider;
		}
		private void RestoreViewActionsState(string viewId, ICollection<Controller> controllers, JObject clientDiffs) {
			var clientViewState = JsonModelUtils.FindView(viewId, clientDiffs);
			if(clientViewState != null) {
				var metaModel = (JObject)configProvider.GetClientApplicationModel(null, DeviceTypes.Web);
				var applicationConfig = JsonModelUtils.GetGlobalDeviceApplicationConfig(DeviceTypes.Web, metaModel);
				// The global config for the view is the baseline that the client's view state is
				// compared against; without it, nothing is restored.
				var globalViewActions = JsonModelUtils.FindView(viewId, applicationConfig);
				if(globalViewActions != null) {
					// Each callback gets an ActionInfo whose base config names the controller
					// type. The controller is matched by type full name, and entries with no
					// matching controller are skipped.
					Action<object> synchronizeAction = actionInfo => {
						var testInfo = (ActionInfo)actionInfo;
						var Controller = controllers.Where(c => c.GetType().FullName == (string)testInfo.BaseConfig["controllerFullName"]).FirstOrDefault();
						if(Controller != null) {
							RestoreControllerActionsState(Controller, testInfo.ClientConfig);
						}
					};
					// The casts assume both view tokens convert to dictionaries.
					new ActionsDiffsIterator().SynchronizeModel((IDictionary<string, object>)new JsonSerializationHelper().JTokenToObject(globalViewActions), (IDictionary<string, object>)new JsonSerializationHelper().JTokenToObject(clientViewState), synchronizeAction);
				}
			}
		}
		private void RestoreNavigationState(ICollection<Controller> controllers, JObject clientDiffs) {
			var clientNavigationState = JsonModelUtils.FindNavigation(clientDiffs);
			if(clientNavigationState != null) {
				var showNavigationItemController = controllers.Where(c => c is ShowNavigationItemController).FirstOrDefault() as ShowNavigationItemController;
				if(showNavigationItemController != null) {
					// Only the first active item found in a depth-first walk is used.
					var result = clientNavigationState.Children().SelectMany(FindActiveClientNavigationItems).FirstOrDefault();
					if(result != null) {
						// The handler is declared before it is assigned so it can unsubscribe
						// itself, which makes the selection run only on the first ItemsInitialized
						// after this call.
						EventHandler<EventArgs> showNavigationItemControllerItemsInitialized = null;
						showNavigationItemControllerItemsInitialized = (sender, e) => {
							showNavigationItemController.ItemsInitialized -= showNavigationItemControllerItemsInitialized;
							// Top-level items are joined with all their descendants so a nested
							// item can match. If no id matches, SelectedItem becomes null.
							var navigationItems = (showNavigationItemController.ShowNavigationItemAction.Items).Concat(showNavigationItemController.ShowNavigationItemAction.Items.SelectMany(n => IterateSingleChoiceActionItems(n)));
							var selectedItem = navigationItems.FirstOrDefault(item => item.Id == (string)result["id"]);
							showNavigationItemController.ShowNavigationItemAction.SelectedItem = selectedItem;
						};
						showNavigationItemController.ItemsInitialized += showNavigationItemControllerItemsInitialized;
					}
				}
			}
		}
		private IEnumerable<ChoiceActionItem> IterateSingleChoiceActionItems(ChoiceActionItem item) {
			// A null Items collection ends the recursion with an empty sequence.
			if(item.Items == null) return new ChoiceActionItem[0];
			return item.Items.Concat(item.Items.SelectMany(n => IterateSingleChoiceActionItems(n)));
		}
		private IEnumerable<JToken> FindActiveClientNavigationItems(JToken item) {
			// A property is searched through its value's children. An object with an isActive key
			// is returned only when that key is true, and its children are not searched. An object
			// without the key is searched through its children. Any other token yields nothing.
			if(item is JProperty) {
				return ((JProperty)item).Value.SelectMany(FindActiveClientNavigationItems);
			}
			if(item is JObject) {
				if(((JObject)item).TryGetValue("isActive", out JToken isActive)) {
					// Only a boolean true counts; a string "true" does not.
					if(true.Equals(((JValue)isActive).Value)) {
						return new[] { item };
					}
				}
				else {
					return ((JObject)item).Children().SelectMany(FindActiveClientNavigationItems);
				}
			}
			return Enumerable.Empty<JToken>();
		}
		private void RestoreControllerActionsState(Controller targetController, IDictionary<string, object> clientActionState) {
			// The action is matched by the client's id. If there is no match, or the action is
			// neither parametrized nor single-choice, nothing changes.
			var targetAction = targetController.Actions.Where(a => a.Id == (string)clientActionState["id"]).FirstOrDefault();
			if(targetAction is ParametrizedAction) {
				ParameterizedCommandActionItem.SynchronizeActionWithClient((ParametrizedAction)targetAction, clientActionState);
			}
			else if(targetAction is SingleChoiceAction) {
				SingleChoiceActionCommandItem.SynchronizeActionWithClient((SingleChoiceAction)targetAction, clientActionState);
			}
		}
		public void RestoreMainWindowState(ICollection<Controller> controllers, JObject clientDiffs) {
			RestoreNavigationState(controllers, clientDiffs);
		}
		public void RestoreViewState(string viewId, ICollection<Controller> controllers, JObject clientDiffs) {
			RestoreViewActionsState(viewId, controllers, clientDiffs);
		}
	}
}
