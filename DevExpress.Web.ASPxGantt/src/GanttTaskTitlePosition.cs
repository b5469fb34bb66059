/*
 * Lists task title position options with explicitly fixed underlying values.
 */
using DevExpress.Web.ASPxGantt;

namespace DevExpress.Web.ASPxGantt {
    public enum GanttTaskTitlePosition {
        Inside = 0,
        Outside = 1,
        None = 2
    }
}
