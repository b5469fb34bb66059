/*
 * Lets the view model behind a SimpleButton adjust the button's text brush. On attach and on each
 * DataContext change, the current Foreground is passed to the context's ChangeColorBrightness, and
 * the returned brush replaces it; the handler is removed on detach.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Core;

namespace DevExpress.DashboardWpf.Internal
{
    public class ButtonForegroundBehavior : Behavior<SimpleButton>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.DataContextChanged += AssociatedObject_DataContextChanged;
            ChangeForeground();
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.DataContextChanged -= AssociatedObject_DataContextChanged;
        }

        void AssociatedObject_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ChangeForeground();
        }
        void ChangeForeground()
        {
            if (AssociatedObject.DataContext != null)
            {
                // A non-null DataContext must implement IDashboardColorHelperProvider and
                // Foreground must be a SolidColorBrush, or the casts throw; the brush passed in is
                // whatever an earlier call assigned.
                IDashboardColorHelperProvider provider = (IDashboardColorHelperProvider) AssociatedObject.DataContext;
                AssociatedObject.Foreground = (Brush)provider.ChangeColorBrightness((SolidColorBrush)AssociatedObject.Foreground);
            }
        }
    }
}
