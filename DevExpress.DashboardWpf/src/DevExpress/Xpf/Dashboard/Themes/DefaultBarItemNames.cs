/*
 * Gathers string constants that name bar items, toolbars and menus in two areas: the dashboard
 * title and the dashboard item caption. The class holds only const fields, so it keeps no state
 * and needs no call order. Because C# copies const values into every assembly that reads them, a
 * changed value reaches other compiled code only after that code is rebuilt.
 */
using System.Windows.Controls;

namespace DevExpress.Xpf.Dashboard.Themes {
    public static class DefaultBarItemNames {
        /// <summary>
        /// Title-area names: a toolbar, a parameters button, and an export button with its popup
        /// menu and its preview, PDF, image and Excel entries.
        /// </summary>
        public const string DashboardTitle_Toolbar = "DashboardTitle_Toolbar";
        public const string DashboardTitle_ParametersButton = "DashboardTitle_ParametersButton";
        public const string DashboardTitle_ExportToButton = "DashboardTitle_ExportToButton";
        public const string DashboardTitle_ExportToPopupMenu = "DashboardTitle_ExportToPopupMenu";
        public const string DashboardTitle_ExportPreviewButton = "DashboardTitle_ExportPreviewButton";
        public const string DashboardTitle_ExportToPdfButton = "DashboardTitle_ExportToPdfButton";
        public const string DashboardTitle_ExportToImageButton = "DashboardTitle_ExportToImageButton";
        public const string DashboardTitle_ExportToExcelButton = "DashboardTitle_ExportToExcelButton";

        /// <summary>
        /// Caption-area names start here, with a context menu and a toolbar, then buttons for
        /// clearing the master filter, drilling up and selecting elements.
        /// </summary>
        public const string DashboardItemCaption_ContextMenu = "DashboardItemCaption_ContextMenu";
        public const string DashboardItemCaption_Toolbar = "DashboardItemCaption_Toolbar";
        public const string DashboardItemCaption_ClearMasterFilterButton = "DashboardItemCaption_ClearMasterFilterButtonl";
        public const string DashboardItemCaption_DrillUpButton = "DashboardItemCaption_DrillUpButton";
        public const string DashboardItemCaption_MultiSelectButton = "DashboardItemCaption_MultiSelectButton";
        public const string DashboardItemCaption_SelectElementButton = "DashboardItemCaption_SelectElementButton";

        /// <summary>
        /// Per-item export entries follow the title-area export set, without a popup menu, using
        /// the same preview, PDF, image and Excel split.
        /// </summary>
        public const string DashboardItemCaption_ExportToButton = "DashboardItemCaption_ExportToButton";
        public const string DashboardItemCaption_ExportPreviewButton = "DashboardItemCaption_ExportPreviewButton";
        public const string DashboardItemCaption_ExportToPdfButton = "DashboardItemCaption_ExportToPdfButton";
        public const string DashboardItemCaption_ExportToImageButton = "DashboardItemCaption_ExportToImageButton";
        public const string DashboardItemCaption_ExportToExcelButton = "DashboardItemCaption_ExportToExcelButton";

        public const string DashboardItemCaption_InitialExtentButton = "DashboardItemCaption_InitialExtentButton";

        /// <summary>
        /// Names for period selection and for maximizing or minimizing an item from its caption.
        /// </summary>
        public const string DashboardItemCaption_SelectDateTimePeriod = "DashboardItemCaption_SelectDateTimePeriod";
        public const string DashboardItemCaption_MaximizeBarItemButton = "DashboardItemCaption_MaximizeBarItemButton";
        public const string DashboardItemCaption_MinimizeBarItemButton = "DashboardItemCaption_MinimizeBarItemButton";

        /// <summary>
        /// Whole-dashboard export entries also sit in the caption group; the word Dashboard after
        /// Export, in both name and value, separates them from the per-item set.
        /// </summary>
        public const string DashboardItemCaption_ExportDashboardButton= "DashboardItemCaption_ExportDashboardButton";
        public const string DashboardItemCaption_ExportDashboardPreviewButton = "DashboardItemCaption_ExportDashboardPreviewButton";
        public const string DashboardItemCaption_ExportDashboardToPdfButton = "DashboardItemCaption_ExportDashboardToPdfButton";
        public const string DashboardItemCaption_ExportDashboardToImageButton = "DashboardItemCaption_ExportDashboardToImageButton";
        public const string DashboardItemCaption_ExportDashboardToExcelButton = "DashboardItemCaption_ExportDashboardToExcelButton";
        /// <summary>
        /// The remaining caption buttons cover scrolling forward and back, a drop-down, a custom
        /// range period and the data inspector.
        /// </summary>
        public const string DashboardItemCaption_ScrollNextButton = "DashboardItemCaption_ScrollNextButton";
        public const string DashboardItemCaption_ScrollPrevButton = "DashboardItemCaption_ScrollPrevButton";
        public const string DashboardItemCaption_DropDownButton = "DashboardItemCaption_DropDownButton";
        public const string DashboardItemCaption_CustomRangePeriodButton = "DashboardItemCaption_CustomRangePeriodButton";
        public const string DashboardItemCaption_DataInspectorBarItemButton = "DashboardItemCaption_DataInspectorBarItemButton";
    }
}
