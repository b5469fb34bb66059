/*
 * Public task field names, plus internal enumerations naming Gantt data object kinds and the
 * properties of dependencies, resources and resource assignments.
 */
namespace DevExpress.Web.ASPxGantt {
    /// <summary>
    /// Members take implicit values in declaration order, so Key is zero and Progress is five.
    /// </summary>
    public enum GanttTaskField {
        Key,
        ParentKey,
        Title,
        Start,
        End,
        Progress
    }
}

namespace DevExpress.Web.ASPxGantt.Internal {
    using DevExpress.Web.ASPxGantt;
    using System;

    public enum GanttDataObjectType {
        Task,
        Dependency,
        Resource,
        ResourceAssignment
    }

    public enum GanttTaskDependencyProperty {
        ID,
        PredecessorID,
        SuccessorID,
        DependencyType
    }

    public enum GanttTaskResourceProperty {
        ID,
        Name
    }

    public enum GanttTaskResourceAssignmentProperty {
        ID,
        TaskID,
        ResourceID
    }
}
