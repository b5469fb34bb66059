/*
 * Registers the mobile reporting module, which depends on ReportsModuleV2 and runs in one of two
 * modes selected by EnableReportViewer. In viewer mode it adds a generator updater that rewrites
 * the report detail view layout, and it adds the controller that turns off editing. It also hooks
 * application events to insert the viewer view item, add the "reportviewer" client module, patch
 * the analytics script and register the resource reader. Otherwise it ensures two Cordova file
 * plugins for the download mode. Setup must run before the model-reading helpers, because they use
 * the stored MobileApplication.
 */
using DevExpress.ExpressApp;
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp.Updating;
using System.ComponentModel;
using System.Drawing;
using DevExpress.ExpressApp.DC;
using System.Web.UI;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Mobile;
using DevExpress.XtraReports.Web.WebDocumentViewer;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Mobile.MobileModel;
using DevExpress.ExpressApp.Mobile.ResourcesHttpHandler;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Web.Internal;
using System.Linq;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Model.NodeGenerators;
using System.Collections;
using DevExpress.ExpressApp.Security;
using DevExpress.XtraReports.Web;
using DevExpress.Persistent.Base.ReportsV2;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using DevExpress.ExpressApp.Model;

namespace DevExpress.ExpressApp.ReportsV2.Mobile {
    [
    Description("Includes Controller to download reports in Mobile applications. The Mobile UI is in maintenance mode."),
    ToolboxItemFilter("Xaf.Platform.Mobile"),
    ToolboxBitmap(typeof(ReportsMobileModuleV2), "Resources.Toolbox_Module_ReportsV2_Mobile.ico")
    ]
    public class ReportsMobileModuleV2 : ModuleBase, IMobileResourcesHolder {
        public const string mobileReportViewerViewItemId = "ReportViewer";
        private MobileApplication mobileApplication;
        private string reportDetailViewId = null;
        bool enableReportViewer;
        
        [DefaultValue(false)]
        public bool EnableReportViewer {
            get { return enableReportViewer; }
            set { enableReportViewer = value; }
        }
        private ReportsModuleV2 ReportsModuleV2 {
            // Looked up on each access; the module is always present because
            // GetRequiredModuleTypesCore requires it.
            get { return mobileApplication.Modules.FindModule<ReportsModuleV2>(); }
        }

        private string ReportDetailViewId {
            get {
                // Computed on first use from the report data class's default detail view and then
                // cached for the module's lifetime.
                if (reportDetailViewId == null) {
                    IModelClass reportDataClass = mobileApplication.Model.BOModel.GetClass(ReportsModuleV2.ReportDataType);
                    reportDetailViewId = reportDataClass.DefaultDetailView.Id;
                }
                return reportDetailViewId;
            }
        }

        public override void AddGeneratorUpdaters(DevExpress.ExpressApp.Model.Core.ModelNodesGeneratorUpdaters updaters) {
            base.AddGeneratorUpdaters(updaters);
            // Viewer mode only, so the detail view layout keeps its default form when downloads
            // are used.
            if (EnableReportViewer) {
                updaters.Add(new ReportsViewsNodesGenerator(ReportsModuleV2.ReportDataType));
            }
        }

        public string GetMobileResourcesRelativePath() {
            return "MobileResources";
        }
        void MobileTestApplicationMobileModule_CustomizeApplicationConfig(object sender, CustomizeApplicationConfigEventArgs e) {
            MobileModule module = new MobileModule { Name = "reportviewer" };
            e.ApplicationConfig.Modules.Add(module);
            MobileApplication currentMobileApplication = (MobileApplication)sender;
            ReportsViewCustomizer customizer = new ReportsViewCustomizer();
            customizer.Customize(currentMobileApplication, e.ApplicationConfig);
        }

        void Application_DetailViewCreated(object sender, DetailViewCreatedEventArgs e) {
            // The view item is added only to the report data class's default detail view,
            // identified by id.
            if (e.View.Id == ReportDetailViewId) {
                MobileReportViewerViewItem item = new MobileReportViewerViewItem(ReportsModuleV2.ReportDataType, mobileReportViewerViewItemId);
                item.Setup(e.View.ObjectSpace, Application);
                e.View.AddItem(item);
            }
        }

        void MobileApplication_ModifyMobileResource(object sender, ModifyMobileResourceEventArgs e) {
            if (e.Name.Contains("webresources/dx-analytics-core.js")) {
                AppendSystemjsGlobalModuleFormat(e);
            }
        }

        private void AppendSystemjsGlobalModuleFormat(ModifyMobileResourceEventArgs e) {
            // Prepends a "format global" directive line ahead of the script text.
            e.ContentsAsString = "\"format global\";\r\n" + e.ContentsAsString;
        }

        protected override IEnumerable<Type> GetRegularTypes() {
            return null;
        }
        protected override IEnumerable<Type> GetDeclaredControllerTypes() {
            List<Type> types = new List<Type> { 
                typeof(DownloadReportController),
                typeof(MobileNewReportWizardController),
                typeof(MobilePrintSelectionBaseController),
                typeof(MobileCustomizeNavigationItemsController)
            };
            // Editing is turned off only in viewer mode. In download mode the detail view stays
            // editable.
            if (EnableReportViewer) {
                types.Add(typeof(ReportDetailViewCustomizeController));
            }
            return types;
        }
        protected override IEnumerable<Type> GetDeclaredExportedTypes() {
            return Type.EmptyTypes;
        }
        protected override ModuleTypeList GetRequiredModuleTypesCore() {
            ModuleTypeList list = base.GetRequiredModuleTypesCore();
            list.Add(typeof(ReportsModuleV2));
            return list;
        }
        public override void Setup(XafApplication application) {
            base.Setup(application);
            // The cast throws InvalidCastException for any application that is not a
            // MobileApplication.
            mobileApplication = (MobileApplication)application;
            if (EnableReportViewer) {
                mobileApplication.DetailViewCreated += new EventHandler<DetailViewCreatedEventArgs>(Application_DetailViewCreated);
                mobileApplication.CustomizeApplicationConfig += MobileTestApplicationMobileModule_CustomizeApplicationConfig;
                mobileApplication.ModifyMobileResource += MobileApplication_ModifyMobileResource;
                mobileApplication.CustomizeMobileResourcesReadersList += MobileApplication_CustomizeMobileResourcesReadersList;
            } else {
                // The download path asks the mobile build for the file-opener2 and file-transfer
                // plugins.
                mobileApplication.EnsurePhoneGapPlugin("<gap:plugin name=\"cordova-plugin-file-opener2\" source=\"npm\" />");
                mobileApplication.EnsurePhoneGapPlugin("<gap:plugin name=\"cordova-plugin-file-transfer\" source=\"npm\" />");
            }
        }
        void MobileApplication_CustomizeMobileResourcesReadersList(object sender, CustomizeMobileResourcesReadersListEventArgs e) {
            IMobileResourcesReader reportsResourcesReader = new ReportsResourcesReader();
            for (int i = 0; i < e.ResourcesReaders.Count; i++) {
                IMobileResourcesReader resourcesReader = e.ResourcesReaders[i];
                // The reports reader goes directly after the XAF assembly reader. With no such
                // reader it is appended at the end.
                if (resourcesReader is XafMobileAssemblyResourcesReader) {
                    e.ResourcesReaders.Insert(i + 1, reportsResourcesReader);
                    return;
                }
            }
            e.ResourcesReaders.Add(reportsResourcesReader);
        }
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            if (mobileApplication != null) {
                // Removing handlers that were never added, as in download mode, is a no-op for C#
                // events.
                mobileApplication.DetailViewCreated -= new EventHandler<DetailViewCreatedEventArgs>(Application_DetailViewCreated);
                mobileApplication.CustomizeApplicationConfig -= MobileTestApplicationMobileModule_CustomizeApplicationConfig;
                mobileApplication.ModifyMobileResource -= MobileApplication_ModifyMobileResource;
                mobileApplication.CustomizeMobileResourcesReadersList -= MobileApplication_CustomizeMobileResourcesReadersList;
            }
            mobileApplication = null;
        }
    }
}
