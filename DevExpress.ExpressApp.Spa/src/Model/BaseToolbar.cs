/*
 * Groups toolbar commands into two dictionary-backed lists, split by whether they depend on a
 * selection. It also holds a plain settings class with menu-placement text and icon.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DevExpress.ExpressApp.Spa.Model {
    public class BaseToolbar : Component
    {
        [JsonProperty(PropertyName = "selectionIndependent")]
        public List<Command> SelectionIndependent
        {
            // Returns null, not an empty list, until a list has been assigned. SelectionDependent
            // behaves the same way.
            get { return GetPropertyValue<List<Command>>("selectionIndependent"); }
            set { SetPropertyValue("selectionIndependent", value); }
        }
        [JsonProperty(PropertyName = "selectionDependent")]
        public List<Command> SelectionDependent
        {
            get { return GetPropertyValue<List<Command>>("selectionDependent"); }
            set { SetPropertyValue("selectionDependent", value); }
        }
    }
    public class LocateInMenuOptionsSettings {
        [JsonProperty(PropertyName = "icon")]
        public string Icon { get; set; }
        [JsonProperty(PropertyName = "text")]
        public string Text { get; set; }
    }
}
