/*
 * A command typed "command.button" whose "kind" key holds a ButtonType enum value.
 */
using DevExpress.ExpressApp.Spa.Actions;
using Newtonsoft.Json;
using System;

namespace DevExpress.ExpressApp.Spa.Model {
    public class ButtonCommand : Command {
        public ButtonCommand() {
            Type = "command.button";
            // Sets Normal up front, so "kind" is present even if it is never assigned.
            ButtonType = ButtonType.Normal;
        }
        [JsonProperty(PropertyName = "kind")]
        public ButtonType ButtonType
        {
            get { return GetPropertyValue<ButtonType>("kind"); }
            set { SetPropertyValue("kind", value); }
        }
    }
}
