/*
 * Map legend kinds numbered from zero: color list and color scale for dashboard layers, and color
 * list, color scale and size for bubble and pie.
 */
namespace DevExpress.DashboardWpf.Internal {
    public enum MapLegendType {
        DashboardColorList,
        DashboardColorScale,
        BubbleColorList,
        BubbleColorScale,
        BubbleSize,
        PieColorList,
        PieColorScale,
        PieSize
    }
}
