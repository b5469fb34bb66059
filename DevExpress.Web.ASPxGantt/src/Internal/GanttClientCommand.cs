/*
 * Enumerates six client command identifiers covering tasks, subtasks, dependencies and context
 * items.
 */
namespace DevExpress.Web.ASPxGantt.Internal {
    public enum GanttClientCommand {
        CreateTask,
        CreateSubTask,
        RemoveTask,
        RemoveDependency,
        TaskInformation,
        TaskAddContextItem
    }
}
