/*
 * Timescale options ordered from finest to coarsest, with explicit values zero through seven.
 */
namespace DevExpress.Web.ASPxGantt {
    public enum GanttViewType {
        TenMinutes = 0,
        Hours = 1,
        SixHours = 2,
        Days = 3,
        Weeks = 4,
        Months = 5,
        Quarter = 6,
        Years = 7,
    }
}
