/*
 * Removes a FlowLayoutControl's padding when its view model reports a fixed layout. The check runs
 * on attach and on each DataContext change.
 */
using System.Windows;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.LayoutControl;

namespace DevExpress.DashboardWpf.Internal
{
    public class DateFilterPaddingBehavior : Behavior<FlowLayoutControl>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.DataContextChanged += AssociatedObject_DataContextChanged;
            ChangePadding();
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.DataContextChanged -= AssociatedObject_DataContextChanged;
        }

        void AssociatedObject_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ChangePadding();
        }
        void ChangePadding()
        {
            if (AssociatedObject.DataContext != null)
            {
                // A non-null DataContext that does not implement IFixedElementViewModel makes this
                // cast throw.
                IFixedElementViewModel model = (IFixedElementViewModel)AssociatedObject.DataContext;
                // Padding is only ever set to zero here; when IsLayoutFixed is false, the existing
                // padding stays as it is.
                if (model.IsLayoutFixed)
                {
                    AssociatedObject.Padding = new Thickness(0d);
                }
            }
        }
    }
}
