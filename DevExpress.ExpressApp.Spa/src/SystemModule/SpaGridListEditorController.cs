/*
 * In nested list views that use the grid editor, it turns off the grid's state storing once the
 * view controls exist. List views with any other editor are left as they are.
 */
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.ExpressApp.Spa.Editors;

namespace DevExpress.ExpressApp.Spa.SystemModule {
    public class SpaGridListEditorController : ViewController<ListView> {
        public SpaGridListEditorController() {
            TargetViewNesting = Nesting.Nested;
        }
        protected override void OnViewControlsCreated() {
            base.OnViewControlsCreated();
            // The editor's control is read here, after the controls are created; a non-grid editor
            // makes the as-cast yield null.
            SpaGridListEditor gridListEditor = View.Editor as SpaGridListEditor;
            if(gridListEditor != null) {
                ((Grid)gridListEditor.Control).StateStoring = new StateStoring { Enabled = false };
            }
        }
    }
}
