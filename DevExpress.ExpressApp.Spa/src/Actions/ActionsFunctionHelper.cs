/*
 * Turns an action into the client Function model. A non-empty custom client script becomes the
 * function's Code; otherwise the function names the action by Id, plus an optional parameter.
 */
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Spa.Model;
using Action = DevExpress.ExpressApp.Spa.Model.Action;

namespace DevExpress.ExpressApp.Spa.Actions {
    public class ActionsFunctionHelper {
        public static Function GetOnExecuteFunction(ActionBase action, ChoiceActionItem choiceActionItem = null) {
            var clientScript = ActionClientScriptsManager.GetOnExecuteClientScript(action, choiceActionItem);
            if(!string.IsNullOrEmpty(clientScript)) {
                return new Function() {
                    Code = clientScript
                };
            }
            return new Function() {
                Action = new Action() {
                    ActionId = action.Id,
                    ActionParameter = choiceActionItem != null ? choiceActionItem.GetIdPath() : null
                }
            };
        }
    }
}
