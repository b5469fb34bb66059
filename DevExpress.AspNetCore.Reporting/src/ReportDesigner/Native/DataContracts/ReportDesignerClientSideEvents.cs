/*
 * A data contract holding the string values for the report designer's client-side events and for
 * the events of its preview, ready for serialization.
 */
using System.Runtime.Serialization;

namespace DevExpress.AspNetCore.Reporting.ReportDesigner.Native.DataContracts {
    /// <summary>
    /// Only members marked DataMember are serialized, so a new event property without that
    /// attribute never reaches the output.
    /// </summary>
    [DataContract]
    public class ReportDesignerClientSideEvents {
        /// <summary>
        /// EmitDefaultValue = false drops null properties, so events that were never assigned are
        /// absent from the serialized output rather than written as null. Each serialized name is
        /// the property name itself, because no Name is given.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string SaveCommandExecute { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string CustomizeMenuActions { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string CustomizeParameterEditors { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string CustomizeParameterLookUpSource { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string ExitDesigner { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string ReportSaving { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string ReportSaved { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string ReportOpening { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string ReportOpened { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string ReportTabClosing { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string ReportTabClosed { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string TabChanged { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string OnServerError { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string ComponentAdded { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string CustomizeElements { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string CustomizeSaveDialog { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string CustomizeSaveAsDialog { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string CustomizeOpenDialog { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string CustomizeToolbox { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string CustomizeFieldListActions { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string CustomizeLocalization { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string BeforeRender { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string CustomizeWizard { get; set; }
        #region Preview
        /// <summary>
        /// Members in this region carry a Preview prefix and hold the values for the preview's
        /// events, kept apart from the designer-level events above.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string PreviewDocumentReady { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string PreviewEditingFieldChanged { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string PreviewCustomizeElements { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string PreviewCustomizeMenuActions { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string PreviewClick { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string PreviewParametersReset { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string PreviewParametersSubmitted { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string PreviewCustomizeExportOptions { get; set; }
        #endregion
    }
}
