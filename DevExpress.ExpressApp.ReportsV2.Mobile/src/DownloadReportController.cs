/*
 * Adds a Download Report action to detail views of report data objects and has the mobile client
 * fetch the report file itself. The constructor builds the action through InitializeComponent,
 * with one item per ExportTarget value carrying a content type and a file extension. On
 * activation, and again on every frame view change, a client script is registered that turns the
 * chosen item into a download URL for the current object. The key property name in that script
 * comes from the current view's type info, so the script is rebuilt whenever the view changes.
 * Deactivation removes the view-change subscription.
 */
using System;
using System.Collections.Generic;
using DevExpress.XtraReports.Web.WebDocumentViewer;
using DevExpress.XtraReports.Web;
using DevExpress.ExpressApp.Actions;
using DevExpress.XtraPrinting;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Utils;
using DevExpress.Web.Internal;

namespace DevExpress.ExpressApp.ReportsV2.Mobile {
    public class DownloadReportController : ReportDataViewController {
        private System.ComponentModel.IContainer components;
        private SingleChoiceAction downloadReportAction;
        public const String DownloadReportActionId = "DownloadReportAction";

        public DownloadReportController() {
            InitializeComponent();
        }

        private SingleChoiceAction CreateDownloadReportAction() {
            SingleChoiceAction action = new SingleChoiceAction(this, DownloadReportActionId, "Save");
            action.Caption = "Download Report";
            action.ImageName = "download";
            action.ItemType = SingleChoiceActionItemType.ItemIsOperation;
            action.SelectionDependencyType = SelectionDependencyType.RequireSingleObject;
            // Fills the items before the action is returned, so the action is never exposed
            // without its export formats.
            FillItemWithEnumValues(action, typeof(ExportTarget));
            return action;
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.downloadReportAction = this.CreateDownloadReportAction();
            this.TargetObjectType = typeof(IReportDataV2);
            this.TargetViewType = ViewType.DetailView;
        }

        private void FillItemWithEnumValues(SingleChoiceAction action, Type enumType) {
            EnumDescriptor ed = new EnumDescriptor(enumType);
            // Produces one item per enum value, in declaration order; each item's Data is the
            // boxed enum value.
            foreach (Object enumValue in Enum.GetValues(enumType)) {
                ChoiceActionItem actionItem = new ChoiceActionItem(ed.GetCaption(enumValue), enumValue);
                actionItem.ImageName = ImageLoader.Instance.GetEnumValueImageName(enumValue);
                // The extension and the MIME type derived from it travel to the client as the
                // item's parameter data, read there as actionParameter.data.extension and
                // actionParameter.data.contentType.
                string extension = ExportTargetHelper.GetDefaultExtension((ExportTarget)enumValue);
                string contentType = HttpUtils.GetContentType(extension);
                actionItem.SetClientScriptOnExecuteActionParameterData(new Dictionary<string, object> { { "contentType", contentType }, { "extension", extension } });
                action.Items.Add(actionItem);
            }
        }
        private void RegisterClientScriptForDownloadAction() {
            // With no view there is no key member to read, so no script is registered.
            if (Frame.View != null) {
                string keyFieldName = Frame.View.ObjectTypeInfo.KeyMember.Name;
                // The script swaps DataService.svc for DownloadReportService.svc in the service
                // URL. It then appends the current object's key, read through the key property
                // name inserted at {0}, and the chosen item's idPath as the format. The file is
                // named from the object's DisplayName plus the item's extension.
                string jsCode = String.Format("var reportUrl = $global.ServiceUrl.replace('DataService.svc', 'DownloadReportService.svc') + '/DownloadReport?reportKey='+$model.CurrentObject.{0}.toString()+'&format='+actionParameter.idPath;\r\n"
                    + "                                          var fileName = $model.CurrentObject.DisplayName + '.' + actionParameter.data.extension;\r\n"
                    + "                                          var contentType = actionParameter.data.contentType;\r\n"
                    + "                                          DevExpress.ExpressApp.Mobile.openFileFromUrl(reportUrl, fileName, contentType);", keyFieldName);
                downloadReportAction.RegisterClientScriptOnExecute("DownloadReport", jsCode);
            }
        }

        private void Frame_ViewChanged(object sender, ViewChangedEventArgs e) {
            RegisterClientScriptForDownloadAction();
        }

        protected override void OnActivated() {
            base.OnActivated();
            // Registering immediately as well as on ViewChanged covers the view that is already
            // present when the controller activates.
            this.Frame.ViewChanged += new EventHandler<ViewChangedEventArgs>(Frame_ViewChanged);
            RegisterClientScriptForDownloadAction();
        }

        protected override void OnDeactivated() {
            base.OnDeactivated();
            // A new delegate with the same target and method counts as equal, so this removes the
            // handler added in OnActivated.
            this.Frame.ViewChanged -= new EventHandler<ViewChangedEventArgs>(Frame_ViewChanged);
        }

        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public SingleChoiceAction DownloadReportAction {
            get { return downloadReportAction; }
        }
    }
}
