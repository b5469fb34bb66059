/*
 * Turns event-to-command arguments into pie mouse event arguments, returned as object.
 */
namespace DevExpress.DashboardWpf.Internal {
    public interface IPieItem {
        object CreatePieItemMouseEventArgs(EventToCommandEventArgs args);
    }
}
