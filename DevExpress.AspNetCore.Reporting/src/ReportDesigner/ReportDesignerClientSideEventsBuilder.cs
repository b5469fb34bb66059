/*
 * Collects the report designer's client-side callback strings into one shared
 * ReportDesignerClientSideEvents object through chained calls. Each setter writes its argument
 * onto the matching property of that object and returns the same builder, so calls can be chained.
 * Preview callbacks go through a nested builder that the constructor creates once over the same
 * events object, so designer and preview settings end up in one contract. Calling a setter again
 * overwrites the earlier value, and the strings are stored exactly as given, null included.
 */
using System;
using DevExpress.AspNetCore.Reporting.ReportDesigner.Native.DataContracts;

namespace DevExpress.AspNetCore.Reporting.ReportDesigner {
    public class ReportDesignerClientSideEventsBuilder {
        readonly ReportDesignerClientSideEvents events;
        /// <summary>
        /// Built once per designer builder and handed to every Preview call, so several Preview
        /// calls add to the same preview settings.
        /// </summary>
        readonly ReportDesignerPreviewClientSideEventsBuilder preview;
        /// <summary>
        /// Internal, so only library code can create a builder; both this builder and the preview
        /// builder write into the events instance passed here.
        /// </summary>
        internal ReportDesignerClientSideEventsBuilder(ReportDesignerClientSideEvents events) { 
            this.events = events; 
            this.preview = new ReportDesignerPreviewClientSideEventsBuilder(events);
        }
        /// <summary>
        /// This setter and the ones after it share a pattern: store the callback on one property
        /// and return this, with no checks on the string.
        /// </summary>
        public ReportDesignerClientSideEventsBuilder CustomizeMenuActions(string callback) {
            events.CustomizeMenuActions = callback;
            return this;
        }
        public ReportDesignerClientSideEventsBuilder CustomizeParameterEditors(string callback) {
            events.CustomizeParameterEditors = callback;
            return this;
        }
        public ReportDesignerClientSideEventsBuilder CustomizeParameterLookUpSource(string callback) {
            events.CustomizeParameterLookUpSource = callback;
            return this;
        }
        public ReportDesignerClientSideEventsBuilder ExitDesigner(string callback) {
            events.ExitDesigner = callback;
            return this;
        }
        public ReportDesignerClientSideEventsBuilder ReportSaving(string callback) {
            events.ReportSaving = callback;
            return this;
        }
        public ReportDesignerClientSideEventsBuilder ReportSaved(string callback) {
            events.ReportSaved = callback;
            return this;
        }
        public ReportDesignerClientSideEventsBuilder ReportOpening(string callback) {
            events.ReportOpening = callback;
            return this;
        }
        public ReportDesignerClientSideEventsBuilder ReportOpened(string callback) {
            events.ReportOpened = callback;
            return this;
        }
        public ReportDesignerClientSideEventsBuilder OnServerError(string callback) {
            events.OnServerError = callback;
            return this;
        }
        public ReportDesignerClientSideEventsBuilder ComponentAdded(string callback) {
            events.ComponentAdded = callback;
            return this;
        }
        public ReportDesignerClientSideEventsBuilder CustomizeElements(string callback) {
            events.CustomizeElements = callback;
            return this;
        }
        public ReportDesignerClientSideEventsBuilder CustomizeSaveDialog(string callback) {
            events.CustomizeSaveDialog = callback;
            return this;
        }
        public ReportDesignerClientSideEventsBuilder CustomizeSaveAsDialog(string callback) {
            events.CustomizeSaveAsDialog = callback;
            return this;
        }
        public ReportDesignerClientSideEventsBuilder CustomizeOpenDialog(string callback) {
            events.CustomizeOpenDialog = callback;
            return this;
        }
        public ReportDesignerClientSideEventsBuilder CustomizeToolbox(string callback) {
            events.CustomizeToolbox = callback;
            return this;
        }
        public ReportDesignerClientSideEventsBuilder CustomizeFieldListActions(string callback) {
            events.CustomizeFieldListActions = callback;
            return this;
        }
        public ReportDesignerClientSideEventsBuilder ReportTabClosing(string callback) {
            events.ReportTabClosing = callback;
            return this;
        }
        public ReportDesignerClientSideEventsBuilder ReportTabClosed(string callback) {
            events.ReportTabClosed = callback;
            return this;
        }
        public ReportDesignerClientSideEventsBuilder TabChanged(string callback) {
            events.TabChanged = callback;
            return this;
        }
        public ReportDesignerClientSideEventsBuilder CustomizeLocalization(string callback) {
            events.CustomizeLocalization = callback;
            return this;
        }
        public ReportDesignerClientSideEventsBuilder BeforeRender(string callback) {
            events.BeforeRender = callback;
            return this;
        }
        public ReportDesignerClientSideEventsBuilder CustomizeWizard(string callback) {
            events.CustomizeWizard = callback;
            return this;
        }
        /// <summary>
        /// The delegate runs right away and only once, against the shared preview builder, and its
        /// changes land on the same events object before this method returns the designer builder
        /// for more chaining.
        /// </summary>
        public ReportDesignerClientSideEventsBuilder Preview(Action<ReportDesignerPreviewClientSideEventsBuilder> configure) {
            configure(preview);
            return this;
        }
    }
}
