/*
 * Extension helpers that read a view's edit mode and turn a view into a window shortcut string.
 */
using DevExpress.ExpressApp.Editors;

namespace DevExpress.ExpressApp.Spa.SystemModule {
    static public class ViewExtensions {
        static public ViewEditMode GetViewEditMode(this View view) {
            // Anything other than a DetailView, such as a ListView, reports Edit, and that mode
            // then goes into the shortcut.
            ViewEditMode viewEditMode = ViewEditMode.Edit;

            if (view is DetailView) {
                viewEditMode = ((DetailView)view).ViewEditMode;
            }

            return viewEditMode;
        }
        static public string CreateViewShortcut(this View view) {
            WindowShortcut windowShortcut = new WindowShortcut(view.Id, GetViewEditMode(view));
            return windowShortcut.ToString();
        }
    }

}
