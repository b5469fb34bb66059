/*
 * Holds a settable SeriesPointPresentationData for a pie point.
 */
using DevExpress.Xpf.Charts;

namespace DevExpress.DashboardWpf.Internal {
    public interface IPiePointItem {
        SeriesPointPresentationData Presentation { get; set; }
    }
}
