/*
 * Names the three data source edit operations: insert, update and delete.
 */
namespace DevExpress.Web.ASPxGantt.Internal {
    public enum DataSourceEditingMode {
        Insert,
        Update,
        Delete
    }
}
