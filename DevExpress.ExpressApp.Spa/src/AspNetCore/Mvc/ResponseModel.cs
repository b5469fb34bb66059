/*
 * JSON shapes returned to the SPA client after a request is processed, with an explicit camelCase
 * name on every member. A ResponseModel carries view descriptions, the global model and flags. A
 * ViewState describes one view's id, current object, criteria, modification state and raw view
 * dictionary, and it can nest further view states through ViewSources.
 */
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Spa.ConditionalAppearance;
using DevExpress.ExpressApp.Spa.Layouts;
using DevExpress.ExpressApp.Spa.SystemModule;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace DevExpress.ExpressApp.Spa.AspNetCore.Mvc {
    public class ResponseModel {
        [JsonProperty(PropertyName = "viewState")]
        public ViewState ViewState { get; set; }
        /// <summary>
        /// ProcessRequestAdapter fills this instead of ViewState when the response shows a view
        /// other than the one requested.
        /// </summary>
        [JsonProperty(PropertyName = "newViewState")]
        public ViewState NewViewState { get; set; }
        [JsonProperty(PropertyName = "globalModel")]
        public IDictionary<string, object> GlobalModel { get; set; }
        [JsonProperty(PropertyName = "overrideHistory")]
        public bool OverrideHistory { get; set; }
        [JsonProperty(PropertyName = "isObjectsModified")]
        public bool IsObjectsModified { get; set; }
    }
    public class ViewState {
        [JsonProperty(PropertyName = "viewId")]
        public string ViewId { get; set; }
        [JsonProperty(PropertyName = "viewStateId")]
        public string ViewStateId { get; set; }
        [JsonProperty(PropertyName = "isClosed")]
        public bool IsClosed { get; set; }
        [JsonProperty(PropertyName = "replaceUrl")]
        public bool ReplaceUrl { get; set; }
        [JsonProperty(PropertyName = "isModified")]
        public bool IsModified { get; set; }
        /// <summary>
        /// An opaque string that makes a round trip. The adapter reads it from PreviousObjectsState
        /// in the processor's output and writes a client-sent value back into PreviousObjectsState
        /// on the innermost window.
        /// </summary>
        [JsonProperty(PropertyName = "objectsState")]
        public string ObjectsState { get; set; }
        [JsonProperty(PropertyName = "configDiffs")]
        public object ConfigDiffs { get; set; }
        [JsonProperty(PropertyName = "currentObjectKey")]
        public object CurrentObjectKey { get; set; }
        [JsonProperty(PropertyName = "currentObject")]
        public object CurrentObject { get; set; }
        [JsonProperty(PropertyName = "isNewCurrentObject")]
        public bool IsNewCurrentObject { get; set; }
        /// <summary>
        /// A public field rather than a property; the JsonProperty attribute still makes Json.NET
        /// serialize it under "model".
        /// </summary>
        [JsonProperty(PropertyName = "model")]
        public IDictionary<string, object> Model;
        [JsonProperty(PropertyName = "criteria")]
        public IDictionary<string, object> Criteria { get; set; }
        [JsonProperty(PropertyName = "selectedObjects")]
        public string[] SelectedObjects { get; set; }
        [JsonProperty(PropertyName = "viewSources")]
        public ViewSource[] ViewSources { get; set; }
    }
    /// <summary>
    /// Pairs an action id with a view state. ViewState.ViewSources holds these, so the JSON can
    /// nest view states inside one another.
    /// </summary>
    public class ViewSource {
        [JsonProperty(PropertyName = "sourceActionId")]
        public string SourceActionId { get; set; }
        [JsonProperty(PropertyName = "viewState")]
        public ViewState ViewState { get; set; }
    }
}
