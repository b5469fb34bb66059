/*
 * Converts Gantt tasks, dependencies, resources and resource assignments into lists of small
 * anonymous objects whose property names are the ones sent to the client. GetClientModelInfo
 * gathers the four lists into one hashtable under fixed keys, and each Create method maps one
 * entity type field by field. A null or empty input yields null rather than an empty list.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace DevExpress.Web.ASPxGantt.Internal {
    public class GanttClientModelHelper {
        /// <summary>
        /// Short keys for the updated, inserted and deleted sections. ApplyChangesResult and
        /// GanttApplyChangesRequest use the same letters as literals.
        /// </summary>
        public const string UpdatedKey = "u";
        public const string InsertedKey = "i";
        public const string DeletedKey = "d";

        public GanttClientModelHelper(GanttDataUpdateHelper owner) {
            Owner = owner;
        }

        protected GanttDataUpdateHelper Owner { get; private set; }
        protected GanttMappings Mappings {
            get { return Owner.Mappings; }
        }

        public System.Collections.IDictionary GetClientModelInfo(IEnumerable<GanttTask> tasks, IEnumerable<GanttDependency> dependencies, IEnumerable<GanttResource> resources, IEnumerable<GanttResourceAssignment> resourceAssignments) {
            Hashtable result = new Hashtable();
            result["tasks"] = CreateTasksClientModel(tasks);
            result["dependencies"] = CreateDependenciesClientModel(dependencies);
            result["resources"] = CreateResourcesClientModel(resources);
            // The key is sent exactly as spelled here, so the client must read the same spelling.
            result["resourceAssigments"] = CreateResourceAssignmentsClientModel(resourceAssignments);
            return result;
        }

        public object CreateTasksClientModel(IEnumerable<GanttTask> tasks) {
            // Count() enumerates the sequence before Select enumerates it again, so a lazily built
            // source is walked twice. An empty source gives null.
            if(tasks == null || tasks.Count() == 0) return null;
            // A task's Title is exposed as text, the same property name that resources use for
            // their Text.
            return tasks.Select(t => new { id = t.ID, parentId = t.ParentID, text = t.Title, start = t.Start, end = t.End, progress = t.Progress }).ToList();
        }

        public object CreateDependenciesClientModel(IEnumerable<GanttDependency> dependencies) {
            if(dependencies == null || dependencies.Count() == 0) return null;
            return dependencies.Select(d => new { id = d.ID, predecessorId = d.PredecessorID, successorId = d.SuccessorID, dependencyType = d.DependencyType }).ToList();
        }

        public object CreateResourcesClientModel(IEnumerable<GanttResource> resources) {
            if(resources == null || resources.Count() == 0) return null;
            return resources.Select(r => new { id = r.ID, text = r.Text }).ToList();
        }

        public object CreateResourceAssignmentsClientModel(IEnumerable<GanttResourceAssignment> resourceAssignments) {
            if(resourceAssignments == null || resourceAssignments.Count() == 0) return null;
            return resourceAssignments.Select(r => new { id = r.ID, taskId = r.TaskID, resourceId = r.ResourceID }).ToList();
        }
    }
}
