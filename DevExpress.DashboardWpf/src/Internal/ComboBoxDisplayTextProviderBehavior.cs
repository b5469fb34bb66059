/*
 * Shows "(All)" as a ComboBoxEdit's total display text when the selected value holds as many items
 * as the item source. The behavior installs a DashboardDisplayTextProvider on attach. The provider
 * holds the editor only through a weak reference and otherwise returns the editor's own text.
 */
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;

namespace DevExpress.DashboardWpf.Internal
{
    public class ComboBoxDisplayTextProviderBehavior : Behavior<ComboBoxEdit>
    {
        protected override void OnAttached() {
            base.OnAttached();
            BaseEditHelper.SetTotalDisplayTextProvider(AssociatedObject, new DashboardDisplayTextProvider(AssociatedObject));
        }
    }

    public class DashboardDisplayTextProvider : IDisplayTextProvider
    {
        System.WeakReference weakComboBox;

        ComboBoxEdit Edit {
            get { return weakComboBox.Target as ComboBoxEdit; }
        }

        public DashboardDisplayTextProvider(ComboBoxEdit edit)
        {
            weakComboBox = new System.WeakReference(edit);
        }

        public bool? GetDisplayText(string originalDisplayText, object value, out string displayText)
        {
            if(Edit != null) {
                // Each count is null when ItemsSource or the value is not an IList.
                int? allItemsCount = Mvvm.Native.MayBe.Return(Edit.ItemsSource as System.Collections.IList, (System.Collections.IList x) => (int?)x.Count, () => null as int?);
                int? showingItemsCount = Mvvm.Native.MayBe.Return(value as System.Collections.IList, (System.Collections.IList x) => (int?)x.Count, () => null as int?);
                // Example: 5 source items and a 5-item value give "(All)"; 5 and 3 keep the
                // original text, as do 0 and 0, and so does any null count, because a lifted
                // comparison with null is false.
                if(0 < allItemsCount && allItemsCount == showingItemsCount) {
                    displayText = "(All)";
                    return true;
                }
            }
            displayText = originalDisplayText;
            // The fallback passes the original text through and returns null instead of true.
            return null;
        }
    }
}
