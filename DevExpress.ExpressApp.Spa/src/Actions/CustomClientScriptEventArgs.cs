/*
 * Event arguments that carry the action a client script belongs to and an assignable script
 * string.
 */
using System;
using DevExpress.ExpressApp.Actions;

namespace DevExpress.ExpressApp.Spa.Actions {
    public class CustomClientScriptEventArgs : EventArgs {
        public CustomClientScriptEventArgs(ActionBase action) {
            Action = action;
        }
        public ActionBase Action { get; private set; }
        public string ClientScript { get; set; }
    }
}
