/*
 * A titled component typed "button" whose text, click handler, value, icon and kind all live in
 * the shared property dictionary.
 */
using Newtonsoft.Json;
using System;

namespace DevExpress.ExpressApp.Spa.Model {
    public class Button : TitledComponent {
        public Button() {
            // Sets the type tag at construction, so every new instance starts out tagged "button".
            Type = "button";
        }
        [JsonProperty(PropertyName = "text")]
        public string Text
        {
            get { return GetPropertyValue<string>("text"); }
            set { SetPropertyValue("text", value); }
        }
        [JsonProperty(PropertyName = "onClick")]
        public Function OnClick
        {
            get { return GetPropertyValue<Function>("onClick"); }
            set { SetPropertyValue("onClick", value); }
        }
        [JsonProperty(PropertyName = "value")]
        public string Value
        {
            get { return GetPropertyValue<string>("value"); }
            set { SetPropertyValue("value", value); }
        }
        [JsonProperty(PropertyName = "icon")]
        public string Icon
        {
            get { return GetPropertyValue<string>("icon"); }
            set
            {
                // Assigning null first stores null and then removes the key, so the serialized
                // object omits "icon" instead of writing it as null. A later non-null assignment
                // adds it back.
                SetPropertyValue("icon", value);
                if(value == null) {
                    RemoveProperty("icon");
                }
            }
        }
        [JsonProperty(PropertyName = "kind")]
        public string Kind
        {
            get { return GetPropertyValue<string>("kind"); }
            set { SetPropertyValue("kind", value); }
        }
    }
}
