namespace ReportManager.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ReportManager.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AlignmentRibbonTitle {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(904), resourceCulture);
            }
        }
        
        public static string BorderDash {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(948), resourceCulture);
            }
        }

        public static string BorderDashDot {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(972), resourceCulture);
            }
        }
        
        public static string BorderDashDotDot {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1002), resourceCulture);
            }
        }
        
        public static string BorderDot {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1038), resourceCulture);
            }
        }
        
        public static string BorderDouble {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1060), resourceCulture);
            }
        }
        
        public static string Borders {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1088), resourceCulture);
            }
        }
        
        public static string BordersAll {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1106), resourceCulture);
            }
        }
        
        public static string BordersBottom {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1130), resourceCulture);
            }
        }

        public static string BordersLeft {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1160), resourceCulture);
            }
        }
        
        public static string BordersNone {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1186), resourceCulture);
            }
        }
        
        public static string BorderSolid {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1212), resourceCulture);
            }
        }
        
        public static string BordersRibbonTitle {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1238), resourceCulture);
            }
        }
        
        public static string BordersRight {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1278), resourceCulture);
            }
        }
        
        public static string BordersTop {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1306), resourceCulture);
            }
        }
        
        public static string BorderStyle {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1330), resourceCulture);
            }
        }
        
        public static string BorderWidth {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1356), resourceCulture);
            }
        }
        
        public static string ConfirmRemove {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1382), resourceCulture);
            }
        }
        
        public static string CouldNotLocateUri {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1412), resourceCulture);
            }
        }
        
        public static string DocNotFound {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1450), resourceCulture);
            }
        }
        
        public static string DocumentEditorRibbonTitle {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1476), resourceCulture);
            }
        }

        public static string EditDelete {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1530), resourceCulture);
            }
        }

        public static string EditRejectChanges {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1554), resourceCulture);
            }
        }

        public static string EditRibbonTitle {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1592), resourceCulture);
            }
        }
        
        public static string EditWatermark {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1626), resourceCulture);
            }
        }
        
        public static string ErrorLoadingReport {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1656), resourceCulture);
            }
        }
        
        public static string ErrorSavingReport {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1696), resourceCulture);
            }
        }
        
        public static string FontRibbonTitle {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1734), resourceCulture);
            }
        }
        
        public static string FromAlias {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(242), resourceCulture);
            }
        }
        
        public static string LayoutRibbonTitle {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1768), resourceCulture);
            }
        }
        
        public static string LicenseManager {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1806), resourceCulture);
            }
        }

        public static string MessageSent {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1838), resourceCulture);
            }
        }

        public static string MissingParameterExecutingReportCommand {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1864), resourceCulture);
            }
        }

        public static string NewReportWizard {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1944), resourceCulture);
            }
        }

        public static string NoRecipeLicense {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(1978), resourceCulture);
            }
        }
        
        public static string NoStatisticsLicense {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(2012), resourceCulture);
            }
        }
        
        public static string OpenReportDesigner {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(2054), resourceCulture);
            }
        }
        
        public static string PageOptionsRibbonTitle {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(2094), resourceCulture);
            }
        }
        
        public static string PageSetup {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(2142), resourceCulture);
            }
        }
        
        public static string PreparePrinting {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(2164), resourceCulture);
            }
        }
        
        public static string PrintingPages {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(2198), resourceCulture);
            }
        }
        
        public static string ProjectRibbonTitle {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(2228), resourceCulture);
            }
        }
        
        public static string RefrencedBy {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(2268), resourceCulture);
            }
        }
        
        public static string ReportDataPrintingError {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(2294), resourceCulture);
            }
        }
        
        public static string ReportDataSavingError {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(2344), resourceCulture);
            }
        }
        
        public static string ReportDataSendingError {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(2390), resourceCulture);
            }
        }
        
        public static string ReportDataSetInitError {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(2438), resourceCulture);
            }
        }
        
        public static string ReportDesignerLayout {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(2486), resourceCulture);
            }
        }
        
        public static string ReportExecuter {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(2530), resourceCulture);
            }
        }
        
        public static string ReportPrinted {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(2562), resourceCulture);
            }
        }
        
        public static string ReportRibbonTitle {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(2592), resourceCulture);
            }
        }
        
        public static string ReportSaved {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(2630), resourceCulture);
            }
        }
        
        public static string ReportWpfStartDesignError {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(2656), resourceCulture);
            }
        }

        public static string SaveDoc {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(2710), resourceCulture);
            }
        }

        public static string StatisticReport {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(2728), resourceCulture);
            }
        }

        public static string TypeTitle {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(2762), resourceCulture);
            }
        }

        public static string WaitText {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(2784), resourceCulture);
            }
        }
        
        public static string ZoomRibbonTitle {
            get {
                return ResourceManager.GetString(StringTable.StringLookup.GetString(2804), resourceCulture);
            }
        }
    }
}
