using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Mobile.SystemModule;
using DevExpress.ExpressApp.Actions;

namespace DevExpress.ExpressApp.ReportsV2.Mobile {
    /// <summary>
    /// Customize Controller to disable editing of a ReportData object in mobile applications.
    /// </summary>
    public class ReportDetailViewCustomizeController : ViewController {
        /// <summary>
        /// The key under which the edit state is stored.
        /// </summary>
        public const String EnabledInMobileReportViewer = "EnabledInMobileReportViewer";
        /// <summary>
        /// Initializes a new instance of the ReportDetailViewCustomizeController class.
        /// </summary>
        public ReportDetailViewCustomizeController() {
            TargetObjectType = typeof(IReportDataV2);
        }
        protected override void OnActivated() {
            base.OnActivated();
            // Editing, the Edit action and the Download action are switched off while a report
            // detail view is shown.
            EnableEdit(false);
        }
        /// <summary>
        /// Raises the Controller.Deactivated event.
        /// </summary>
        protected override void OnDeactivated() {
            EnableEdit(true);
            base.OnDeactivated();
        }
        /// <summary>
        /// Every change is keyed under EnabledInMobileReportViewer. As a result, deactivation
        /// removes only this controller's veto, and other keys in AllowEdit and the actions' Active
        /// lists still decide the final state. The frame may lack either controller, so each one is
        /// checked for null.
        /// </summary>
        private void EnableEdit(bool enabled) {
            View.AllowEdit.SetItemValue(EnabledInMobileReportViewer, enabled);
            MobileModificationsController controller = Frame.GetController<MobileModificationsController>();
            if (controller != null) {
                controller.EditAction.Active.SetItemValue(EnabledInMobileReportViewer, enabled);
            }
            DownloadReportController reportActionsController = Frame.GetController<DownloadReportController>();
            if (reportActionsController != null) {
                reportActionsController.DownloadReportAction.Active.SetItemValue(EnabledInMobileReportViewer, enabled);
            }
        }
    }
}
