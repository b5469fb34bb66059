/*
 * Map layer kinds with explicit values 0 to 4, so reordering members keeps their numbers.
 */
using DevExpress.XtraReports.Services;
using System.Runtime.CompilerServices;
namespace DevExpress.DashboardWpf.Internal {
    public enum MapLayerType {
        Dashboards = 0,
        GeoPoint = 1,
        ClusteredGeoPoint = 2,
        Bubble = 3,
        Pie = 4
    }
}
