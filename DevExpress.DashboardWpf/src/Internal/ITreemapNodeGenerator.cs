/*
 * Turns one IDashboardTreemapNode into a TreemapNodeXpf through Generate.
 */
using DevExpress.Data.Utils;
using DevExpress.Utils;

namespace DevExpress.DashboardWpf.Internal {
    public interface ITreemapNodeGenerator {
        TreemapNodeXpf Generate(IDashboardTreemapNode node);
    }
}
