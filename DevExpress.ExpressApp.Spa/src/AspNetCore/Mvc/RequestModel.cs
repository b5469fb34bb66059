/*
 * JSON shapes of SPA request bodies, with JsonProperty mapping camelCase client fields onto these
 * properties. ViewDataRequestModel adds data-loading options, and ExecuteActionRequestModel adds
 * the clicked action and its parameter, which ProcessRequestAdapter copies into the window state.
 */
using DevExpress.Data.Filtering;
using Newtonsoft.Json;
using System.Dynamic;
using System.Runtime.CompilerServices;

namespace DevExpress.ExpressApp.Spa.AspNetCore.Mvc {
    public class RequestModel {
        [JsonProperty(PropertyName = "viewState")]
        public ViewState ViewState { get; set; }
        [JsonProperty(PropertyName = "rootViewModel")]
        public object RootViewModel { get; set; }
    }
    public class ViewDataRequestModel : RequestModel {
        [JsonProperty(PropertyName = "loadOptions")]
        public DataSourceLoadOptions LoadOptions { get; set; }
    }
    public class ExecuteActionRequestModel : RequestModel {
        [JsonProperty(PropertyName = "actionId")]
        public string ActionId { get; set; }
        [JsonProperty(PropertyName = "actionParameter")]
        public object ActionParameter { get; set; }
    }
}
