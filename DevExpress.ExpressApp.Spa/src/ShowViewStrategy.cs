/*
 * Shows views in an SPA application by building a SpaWindow for each request and adding it to an
 * ordered list of shown windows. A modal request without a DialogController gets one, and its
 * SaveOnAccept depends on whether the view shares the source's object space. CurrentActiveWindow
 * is the most recently shown window that is still open, and Dispose disposes the listed windows in
 * reverse order.
 */
using DevExpress.ExpressApp.Actions;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.SystemModule;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.ExpressApp.Spa {
    public class ShowViewStrategy : ShowViewStrategyBase {
        private List<WindowInfo> shownWindowsInfo = new List<WindowInfo>();

        public ShowViewStrategy(XafApplication application) : base(application) { }

        private bool IsDialogController(Controller controller) {
            return controller is DialogController;
        }

        protected override void ShowViewCore(ShowViewParameters parameters, ShowViewSource showViewSource) {
            // The source action id is null when no action triggered the view.
            ShowWindow(CreateWindow(parameters, showViewSource), showViewSource.SourceAction?.Id);
        }

        public SpaWindow CreateWindow(ShowViewParameters parameters, ShowViewSource showViewSource) {
            if(parameters.TargetWindow == TargetWindow.NewModalWindow && !parameters.Controllers.Exists(IsDialogController)) {
                DialogController dialogController = Application.CreateController<DialogController>();
                // A null source is replaced by an empty ShowViewSource before the comparison;
                // saving on accept is enabled only when the view's object space differs from the
                // source's.
                dialogController.SaveOnAccept = !IsSameObjectSpace(parameters, showViewSource ?? new ShowViewSource(null, null));
                parameters.Controllers.Add(dialogController);
            }

            var res = (SpaWindow)Application.CreateWindow(((SpaApplication)Application).CalculateContext(parameters.Context), parameters.Controllers.ToArray(), parameters.CreateAllControllers, false, parameters.CreatedView);

            // The source frame may be null when there is no source.
            var sourceFrame = showViewSource?.SourceFrame;
            res.SetView(parameters.CreatedView, sourceFrame);
            return res;
        }

        public void ShowWindow(SpaWindow spaWindow, string sourceActionId) {
            // Windows are only appended here; closed windows stay listed until ClearWindows or
            // Dispose.
            shownWindowsInfo.Add(new WindowInfo(spaWindow, sourceActionId));
        }

        public void ClearWindows() {
            shownWindowsInfo.Clear();
        }

        /// <summary>
        /// Keeps the last window in the list that is not closed, which is the newest open one, or
        /// null if every window is closed.
        /// </summary>
        public SpaWindow CurrentActiveWindow => shownWindowsInfo.Where(windowInfo => !windowInfo.Window.IsClosed)
                                                                .Select(windowInfo => windowInfo.Window)
                                                                .LastOrDefault();

        /// <summary>
        /// Exposes the live list, not a copy.
        /// </summary>
        public List<WindowInfo> ShownWindowsInfo => shownWindowsInfo;

        /// <summary>
        /// The base is disposed first, then the windows are disposed newest first through
        /// SafeExecutor, and the list is emptied.
        /// </summary>
        public override void Dispose() {
            base.Dispose();
            SafeExecutor se = new SafeExecutor(this);
            for (int i = shownWindowsInfo.Count - 1; i >= 0; i--) {
                se.Dispose(shownWindowsInfo[i].Window);
            }

            shownWindowsInfo.Clear();
        }
    }
}
