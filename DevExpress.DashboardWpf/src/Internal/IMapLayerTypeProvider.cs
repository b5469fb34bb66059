/*
 * Exposes the MapLayerType that says which kind of layer a map layer is.
 */
namespace DevExpress.DashboardWpf.Internal {
	public interface IMapLayerTypeProvider {
		MapLayerType LayerType { get; }
	}
}
