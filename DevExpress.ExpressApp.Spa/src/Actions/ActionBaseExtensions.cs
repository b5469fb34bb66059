/*
 * Extension methods that keep per-action SPA settings in the action's Data dictionary: a client
 * scripts manager created on first request, and a button type.
 */
using System.Collections.Generic;
using DevExpress.ExpressApp.Actions;

namespace DevExpress.ExpressApp.Spa.Actions {
    public static class ActionBaseExtensions {
        public static ActionClientScriptsManager GetClientScriptsManager(this ActionBase action) {
            IDictionary<string, object> data = action.Data;
            // The manager is created once per action and cached under this key, so later calls
            // return the same instance.
            if (!data.ContainsKey("ClientScriptsManager")) {
                data["ClientScriptsManager"] = new ActionClientScriptsManager(action);
            }
            return (ActionClientScriptsManager)data["ClientScriptsManager"];
        }
        public static void SetButtonType(this ActionBase action, ButtonType type) {
            IDictionary<string, object> data = action.Data;
            data["ButtonType"] = type;
        }
    }
}
