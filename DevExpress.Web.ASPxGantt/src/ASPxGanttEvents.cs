/*
 * Declares handler signatures, each taking a sender and typed arguments, for two Gantt events.
 */
namespace DevExpress.Web.ASPxGantt {
    public delegate void GanttCustomJSPropertiesEventHandler(object sender, GanttCustomJSPropertiesEventArgs e);
    public delegate void GanttItemInsertedEventHandler(object sender, GanttItemInsertedEventArgs e);
}
