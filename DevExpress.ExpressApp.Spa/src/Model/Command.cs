/*
 * A dictionary-backed command that holds text, a show-text setting, a shortcut, a confirmation
 * prompt, menu placement, location, hint, icon, two client function slots and the owning
 * controller's full name. Each is stored under its JSON key. Command sets no type tag itself.
 * Unlike Button's icon, assigning null to any of these leaves the key in place with a null value.
 */
using DevExpress.ExpressApp.Spa.Actions;
using Newtonsoft.Json;

namespace DevExpress.ExpressApp.Spa.Model {
    public class Command : Component {
        /// <summary>
        /// A public key constant, so other code can read or write the controller name through
        /// GetPropertyValue and SetPropertyValue without repeating the string. ControllerFullName
        /// below uses it.
        /// </summary>
        public const string ActionControllerFullName = "controllerFullName";
        public Command() {
        }
        [JsonProperty(PropertyName = "text")]
        public string Text
        {
            get { return GetPropertyValue<string>("text"); }
            set { SetPropertyValue("text", value); }
        }
        [JsonProperty(PropertyName = "showText")]
        public string ShowText
        {
            // Held as a string rather than a bool, and the getter returns null while it is unset.
            get { return GetPropertyValue<string>("showText"); }
            set { SetPropertyValue("showText", value); }
        }
        [JsonProperty(PropertyName = "shortcut")]
        public string Shortcut
        {
            get { return GetPropertyValue<string>("shortcut"); }
            set { SetPropertyValue("shortcut", value); }
        }
        [JsonProperty(PropertyName = "confirmationMessage")]
        public string ConfirmationMessage
        {
            get { return GetPropertyValue<string>("confirmationMessage"); }
            set { SetPropertyValue("confirmationMessage", value); }
        }
        [JsonProperty(PropertyName = "locateInMenuOptions")]
        public LocateInMenuOptionsSettings LocateInMenuOptions
        {
            // Holds a plain settings object, so its fields are written through their own
            // JsonProperty names inside this entry.
            get { return GetPropertyValue<LocateInMenuOptionsSettings>("locateInMenuOptions"); }
            set { SetPropertyValue("locateInMenuOptions", value); }
        }
        [JsonProperty(PropertyName = "location")]
        public string Location
        {
            get { return GetPropertyValue<string>("location"); }
            set { SetPropertyValue("location", value); }
        }
        [JsonProperty(PropertyName = "hint")]
        public string Hint
        {
            get { return GetPropertyValue<string>("hint"); }
            set { SetPropertyValue("hint", value); }
        }
        [JsonProperty(PropertyName = "icon")]
        public string Icon
        {
            get { return GetPropertyValue<string>("icon"); }
            set { SetPropertyValue("icon", value); }
        }
        [JsonProperty(PropertyName = "onExecute")]
        public Function OnExecute
        {
            // onExecute and onClick are separate keys, so setting one leaves the other unchanged.
            get { return GetPropertyValue<Function>("onExecute"); }
            set { SetPropertyValue("onExecute", value); }
        }
        [JsonProperty(PropertyName = "onClick")]
        public Function OnClick
        {
            get { return GetPropertyValue<Function>("onClick"); }
            set { SetPropertyValue("onClick", value); }
        }
        [JsonProperty(PropertyName = "controllerFullName")]
        public string ControllerFullName
        {
            get { return GetPropertyValue<string>(ActionControllerFullName); }
            set { SetPropertyValue(ActionControllerFullName, value); }
        }
    }
}
