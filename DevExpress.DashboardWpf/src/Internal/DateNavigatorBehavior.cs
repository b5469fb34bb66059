/*
 * Keeps a DateNavigator's style settings in step with its date filter view model. Whenever a
 * non-null DataContext arrives, and whenever that context raises PropertyChanged for
 * CalendarMinimumView, the behavior assigns new DateNavigatorDashboardStyleSettings carrying the
 * model's CalendarMinimumView. The DataContext must implement both INotifyPropertyChanged and
 * IDateFilterModel.
 */
using System.ComponentModel;
using System.Windows;
using DevExpress.Xpf.Editors.DateNavigator;
using DevExpress.Mvvm.UI.Interactivity;

namespace DevExpress.DashboardWpf.Internal
{
    public class DateNavigatorBehavior : Behavior<DateNavigator>
    {
        /// <summary>
        /// Both views cast the DataContext again on each access, so they always refer to the
        /// context current at that moment.
        /// </summary>
        INotifyPropertyChanged Changer { get { return (INotifyPropertyChanged)AssociatedObject.DataContext; } }
        IDateFilterModel Model { get { return (IDateFilterModel)AssociatedObject.DataContext; } }
    
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.DataContextChanged += AssociatedObject_DataContextChanged;
            DataContextChanged();
        }

        void AssociatedObject_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            DataContextChanged();
        }

        void DataContextChanged()
        {
            if (AssociatedObject.DataContext != null)
            {
                UpdateStyleSettings();
                // Settings are applied before subscribing, so the navigator is up to date even if
                // the property never changes.
                Changer.PropertyChanged += DateNavigatorBehavior_PropertyChanged;
            }
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.DataContextChanged -= AssociatedObject_DataContextChanged;
            // Unsubscribes from the context that is current at detach time.
            if (AssociatedObject.DataContext != null)
                Changer.PropertyChanged -= DateNavigatorBehavior_PropertyChanged;
        }
        void DateNavigatorBehavior_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The name is compared as a literal string, so renaming the model property would
            // silently stop these updates.
            if(e.PropertyName == "CalendarMinimumView")
            {
                UpdateStyleSettings();
            }
        }
        void UpdateStyleSettings()
        {
            AssociatedObject.StyleSettings = new DateNavigatorDashboardStyleSettings() { MinimumView = Model.CalendarMinimumView };
        }
    }
}
