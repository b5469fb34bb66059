/*
 * Holds a tooltip object set in markup and hands it to callers through IMapControlToolTipService.
 * If the tooltip is a FrameworkElement, it first receives the map control's DataContext so its
 * bindings resolve against the map's data.
 */
using System.Windows;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Map;

namespace DevExpress.DashboardWpf.Internal
{
    public class MapControlToolTipService : ServiceBase, IMapControlToolTipService
    {
        public static readonly DependencyProperty ToolTipProperty;

        static MapControlToolTipService()
        {
            DependencyPropertyRegistrator<MapControlToolTipService>.New()
                .Register(d => d.ToolTip, out ToolTipProperty, null);
        }

        public object ToolTip
        {
            get { return GetValue(ToolTipProperty); }
            set { SetValue(ToolTipProperty, value); }
        }

        MapControl MapControl
        {
            // Null when the service is attached to something other than a MapControl.
            get { return AssociatedObject as MapControl; }
        }

        object IMapControlToolTipService.ToolTip
        {
            // Reading this property reassigns the tooltip's DataContext on every read; a tooltip
            // that is not a FrameworkElement is returned untouched.
            get
            {
                (ToolTip as FrameworkElement).Do(x => x.DataContext = MapControl.DataContext);
                return ToolTip;
            }
        }
    }
}
