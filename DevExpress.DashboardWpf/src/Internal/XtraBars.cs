/*
 * Two dashboard item contracts: a view model gives caption, item type and caption visibility and
 * creates its DashboardLayoutItem, and a wrapper builds its layout into a docking LayoutGroup for
 * a given behavior.
 */
using DevExpress.Xpf.Bars;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Viewer;
using DevExpress.DashboardWpf.Services;

namespace DevExpress.DashboardWpf.Internal {
    public interface IDashboardItemViewModelXpf {
        string Caption { get; }
        DashboardItemType ItemType { get;  }
        bool ShowCaption { get; }
        DashboardLayoutItem CreateLayoutItem();
    }

    public interface IDashboardItemWrapper {
        void CreateLayout(DevExpress.Xpf.Docking.LayoutGroup group, DockLayoutManagerDashboardBehavior control);
    }
}
