/*
 * Removes the Ctrl+F shortcut from a RichEditControl once the control raises Initialized. The
 * handler is added on attach and removed on detach.
 */
using System;
using System.Windows.Forms;
using DevExpress.Xpf.RichEdit;
using DevExpress.Mvvm.UI.Interactivity;

namespace DevExpress.DashboardWpf.Internal
{
    public class RichEditControlDashboardBehavior : Behavior<RichEditControl>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.Initialized += OnAssociatedObjectInitialized;
        }
        protected override void OnDetaching()
        {
            this.AssociatedObject.Initialized -= OnAssociatedObjectInitialized;
            base.OnDetaching();
        }

        void OnAssociatedObjectInitialized(object sender, EventArgs e)
        {
            RemoveShortcutKeys();
        }

        void RemoveShortcutKeys()
        {
            // The key values come from Windows Forms because RemoveShortcutKey takes that enum;
            // only Ctrl+F is removed.
            AssociatedObject.RemoveShortcutKey(Keys.F, Keys.Control);
        }
    }
}
