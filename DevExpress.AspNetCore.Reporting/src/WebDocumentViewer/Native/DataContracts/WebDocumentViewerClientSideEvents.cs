/*
 * Holds the document viewer's client callback strings as a data contract, one optional string
 * property per callback. The JS content generator emits the contract under a "callbacks" key.
 */
using System.Runtime.Serialization;

namespace DevExpress.AspNetCore.Reporting.WebDocumentViewer.Native.DataContracts {
    [DataContract]
    public class WebDocumentViewerClientSideEvents {
        /// <summary>
        /// EmitDefaultValue = false drops any member that is still null, so callbacks that were
        /// never set do not appear in the output at all.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string DocumentReady { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string EditingFieldChanged { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string ParametersSubmitted { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string ParametersReset { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string PreviewClick { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string CustomizeElements { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string CustomizeMenuActions { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string CustomizeParameterEditors { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string CustomizeParameterLookUpSource { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string CustomizeLocalization { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string BeforeRender { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string CustomizeExportOptions { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string OnServerError { get; set; }
    }
}
