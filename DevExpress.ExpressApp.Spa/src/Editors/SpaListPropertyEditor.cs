/*
 * Nested list property editor. Setup stores the SPA application, whose window manager then builds
 * the nested frame, and the frame template's components are wrapped in a stack panel that becomes
 * the control.
 */
using System;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.ExpressApp.Spa.Templates;

namespace DevExpress.ExpressApp.Spa.Editors {
    public class SpaListPropertyEditor : ListPropertyEditor, IComplexViewItem {
        private SpaApplication application;
        public SpaListPropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) {
        }
        /// <summary>
        /// Needs Setup to have run, since the application is assigned only there.
        /// </summary>
        protected override Frame CreateFrame(ListView listView) {
            return application.WindowManager.CreateWindow(TemplateContext.NestedFrame, null, true, false, listView);
        }
        public void Setup(IObjectSpace objectSpace, XafApplication application) {
            base.Setup(objectSpace, application);
            this.application = (SpaApplication)application;
        }
        /// <summary>
        /// The base control must be a SpaNestedFrameTemplate, or the cast throws. Its controls are
        /// created before its components are taken.
        /// </summary>
        protected override object CreateControlCore() {
            SpaNestedFrameTemplate template = (SpaNestedFrameTemplate)base.CreateControlCore();
            template.CreateControls();
            return new StackPanel() { Components = template.Components };
        }
    }
}
