/*
 * Exposes the MapLegendType that says which kind of legend a map legend is.
 */
namespace DevExpress.DashboardWpf.Internal {
	public interface IMapLegendTypeProvider {
		MapLegendType LegendType { get; }
	}
}
