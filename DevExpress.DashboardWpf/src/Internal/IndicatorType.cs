/*
 * Indicator kinds numbered from zero, so a default value is None.
 */
namespace DevExpress.DashboardWpf.Internal {
	public enum IndicatorType {
		None,
		UpArrow,
		DownArrow,
		Warning,
	}
}
