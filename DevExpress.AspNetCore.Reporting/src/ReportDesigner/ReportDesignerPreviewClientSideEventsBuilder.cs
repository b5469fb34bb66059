/*
 * Sets the designer's preview callbacks through chained calls. It writes into the same
 * ReportDesignerClientSideEvents object as the designer builder, mostly on properties named with a
 * Preview prefix. Each method stores its string as given and returns this, and a later call
 * replaces an earlier value.
 */
using DevExpress.AspNetCore.Reporting.ReportDesigner.Native.DataContracts;

namespace DevExpress.AspNetCore.Reporting.ReportDesigner {
    public class ReportDesignerPreviewClientSideEventsBuilder {
        readonly ReportDesignerClientSideEvents events;
        /// <summary>
        /// Only the designer builder creates this. Sharing its events instance is what makes
        /// preview settings show up in the designer's contract.
        /// </summary>
        internal ReportDesignerPreviewClientSideEventsBuilder(ReportDesignerClientSideEvents events) { this.events = events; }
        public ReportDesignerPreviewClientSideEventsBuilder DocumentReady(string callback) {
            events.PreviewDocumentReady = callback;
            return this;
        }
        public ReportDesignerPreviewClientSideEventsBuilder EditingFieldChanged(string callback) {
            events.PreviewEditingFieldChanged = callback;
            return this;
        }
        public ReportDesignerPreviewClientSideEventsBuilder CustomizeElements(string callback) {
            events.PreviewCustomizeElements = callback;
            return this;
        }
        public ReportDesignerPreviewClientSideEventsBuilder CustomizeMenuActions(string callback) {
            events.PreviewCustomizeMenuActions = callback;
            return this;
        }
        /// <summary>
        /// Unlike the other setters, this one writes to a property whose name already starts with
        /// Preview, so no extra prefix is added.
        /// </summary>
        public ReportDesignerPreviewClientSideEventsBuilder PreviewClick(string callback) {
            events.PreviewClick = callback;
            return this;
        }
        public ReportDesignerPreviewClientSideEventsBuilder ParametersSubmitted(string callback) {
            events.PreviewParametersSubmitted = callback;
            return this;
        }
        public ReportDesignerPreviewClientSideEventsBuilder ParametersReset(string callback) {
            events.PreviewParametersReset = callback;
            return this;
        }
        public ReportDesignerPreviewClientSideEventsBuilder CustomizeExportOptions(string callback) {
            events.PreviewCustomizeExportOptions = callback;
            return this;
        }
    }
}
