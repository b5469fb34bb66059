/*
 * Applies the Style property to RowControl elements in a PropertyGridControl by storing it as the
 * implicit style in the grid's resources.
 */
using System.Windows;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.PropertyGrid;

namespace DevExpress.DashboardWpf.Internal {
    public class StylePropertyGridBehavior : Behavior<PropertyGridControl> {
        public Style Style { get; set; }

        protected override void OnAttached() {
            base.OnAttached();
            // Stored once on attach; a later change to Style does not update the resource.
            this.AssociatedObject.Resources[typeof(RowControl)] = this.Style;
        }
    }
}
