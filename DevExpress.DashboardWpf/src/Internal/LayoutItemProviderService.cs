/*
 * Gives view models the size of, and a reference to, the element this service is attached to,
 * through explicit ILayoutItemProviderService members.
 */
using System.Windows;
using DevExpress.Mvvm.UI;

namespace DevExpress.DashboardWpf.Internal
{
    public class LayoutItemProviderService : ServiceBase, ILayoutItemProviderService
    {
        double ILayoutItemProviderService.ActualWidth
        {
            get
            {
                // Before attachment both sizes read as 0, and FrameworkElement returns null.
                if (AssociatedObject == null) return 0;
                return AssociatedObject.ActualWidth;
            }
        }

        double ILayoutItemProviderService.ActualHeight
        {
            get
            {
                if(AssociatedObject == null) return 0;
                return AssociatedObject.ActualHeight;
            }
        }

        FrameworkElement ILayoutItemProviderService.FrameworkElement
        {
            get { return AssociatedObject; }
        }
    }
}
