/*
 * Exposes a FrameworkElement alongside actual width and height values as doubles.
 */
using System.Windows;
namespace DevExpress.DashboardWpf.Internal {
    public interface ILayoutItemProviderService {
        double ActualWidth { get; }
        double ActualHeight { get; }
        FrameworkElement FrameworkElement { get; }
    }
}
