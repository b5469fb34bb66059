/*
 * Contract that exposes the GaugeViewType of a gauge view.
 */
using System.Windows;
using DevExpress.DashboardCommon;

namespace DevExpress.DashboardWpf.Internal {
	public interface IGaugeViewTypeProvider {
		GaugeViewType ViewType { get; }
	}
}
