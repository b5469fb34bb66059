/*
 * Contract that maps a string id to text through GetString.
 */
namespace DevExpress.DashboardWpf.Internal {
    public interface IDashboardLocalizer {
        string GetString(string id);
    }
}
