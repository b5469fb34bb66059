/*
 * Builds client binding paths to properties of the current object by prefixing each property name
 * with a root binding, such as the detail or list view roots below.
 */
namespace DevExpress.ExpressApp.Spa {
    public class BindingManager {
        internal const string DetailViewObjectBinding = "$local.currentObject";
        internal const string ListViewObjectBinding = "$item";
        string currentObjectBinding;
        public BindingManager(string currentObjectBinding) {
            this.currentObjectBinding = currentObjectBinding;
        }
        public string BindToCurrentObjectProperty(string propertyName) {
            // For example, root "$item" and property "Name" give "$item.Name".
            return string.Format("{0}.{1}", currentObjectBinding, propertyName);
        }
    }
}
