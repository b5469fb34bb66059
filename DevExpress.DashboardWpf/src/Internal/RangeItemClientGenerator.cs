/*
 * Gives a RangeControl a client built from a template. When the control raises Initialized, a
 * client loaded from RangeControlClientTemplate becomes the control's Client unless Client already
 * has a value. The handler is subscribed on attach and removed on detach.
 */
using System.Windows;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors.RangeControl;
using DevExpress.Mvvm.UI.Native;

namespace DevExpress.DashboardWpf.Internal
{
    public class RangeItemClientGenerator : Behavior<RangeControl>
    {
        public static readonly DependencyProperty RangeControlClientTemplateProperty;

        static RangeItemClientGenerator()
        {
            DependencyPropertyRegistrator<RangeItemClientGenerator>.New()
                .Register(x => x.RangeControlClientTemplate, out RangeControlClientTemplateProperty, null);
        }

        public DataTemplate RangeControlClientTemplate
        {
            get { return (DataTemplate)GetValue(RangeControlClientTemplateProperty); }
            set { SetValue(RangeControlClientTemplateProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // The client is only set in this handler, so if the control has already raised
            // Initialized before attachment, no client is assigned.
            AssociatedObject.Initialized += AssociatedObjectInitialized;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Initialized -= AssociatedObjectInitialized;
            base.OnDetaching();
        }

        void AssociatedObjectInitialized(object sender, System.EventArgs e)
        {
            // The loader is passed as a lambda, so the template is loaded only when Client is not
            // already set, and an explicitly set Client is kept.
            AssociatedObject.SetCurrentValueIfNotSet(RangeControl.ClientProperty, () => TemplateHelper.LoadFromTemplate<IRangeControlClient>(RangeControlClientTemplate));
        }
    }
}
