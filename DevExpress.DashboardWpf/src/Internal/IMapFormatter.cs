/*
 * Contract that turns any map value, passed as object, into display text.
 */
using DevExpress.Map;
using DevExpress.XtraPrinting;

using NumericFormat = DevExpress.DataProcessing.InMemoryDataProcessor.PivotGrid.NumericFormat;

namespace DevExpress.DashboardWpf.Internal {
    public interface IMapFormatter {
        string Format(object value);
    }
}
