/*
 * Wraps an action reference as a dictionary-backed component that holds an action id and an
 * optional parameter string.
 */
using System;
using Newtonsoft.Json;
namespace DevExpress.ExpressApp.Spa.Model {
    public class Action : BaseComponent {
        [JsonProperty(PropertyName = "actionId")]
        public string ActionId
        {
            get { return GetPropertyValue<string>("actionId"); }
            set
            {
                SetPropertyValue("actionId", value);
                // Copies the value into the "id" key as well, so both keys carry it. Setting Id
                // later leaves "actionId" as it was.
                Id = value;
            }
        }
        [JsonProperty(PropertyName = "actionParameter")]
        public string ActionParameter
        {
            get { return GetPropertyValue<string>("actionParameter"); }
            set { SetPropertyValue("actionParameter", value); }
        }
    }  

}
