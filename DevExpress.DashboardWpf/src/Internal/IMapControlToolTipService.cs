/*
 * Contract that exposes a map tooltip as an untyped object.
 */
namespace DevExpress.DashboardWpf.Internal {
    public interface IMapControlToolTipService {
        object ToolTip { get; }
    }
}
