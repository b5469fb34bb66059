/*
 * KPI view model: Update takes an integer System.Drawing size and an item count, while MeasureSize
 * is a double-based WPF size.
 */
using System.Drawing;
using System.Windows;

namespace DevExpress.DashboardWpf.Internal {
	public interface IKpiItemViewModel {
		ICardContentArranger Arranger { get; }
		void Update(System.Drawing.Size size, int itemsCount);
		System.Windows.Size MeasureSize { get; }
	}
}
