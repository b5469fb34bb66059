/*
 * Toolbar variant that only sets its client type to "xaf-appbar".
 */
namespace DevExpress.ExpressApp.Spa.Model {
    public class Appbar : BaseToolbar {
        public Appbar() {
            Type = "xaf-appbar";
        }
    }
}
