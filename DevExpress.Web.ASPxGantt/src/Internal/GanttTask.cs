/*
 * Defines the data objects for gantt tasks, dependencies, resources and resource assignments, plus
 * two helper holders for data operations. Each object type overrides InitializeByDataItem to read
 * one value per property from its GanttDataItem through the getter for that object kind, and does
 * nothing when DataItem is null. DataOperationInfo pairs cancelable event arguments with an object
 * type, and DataOperationDictionaries holds three ordered dictionaries named Keys, Values and
 * NewValues.
 */
using System;
using System.ComponentModel;

namespace DevExpress.Web.ASPxGantt.Internal {
	public class GanttTask : GanttDataObject {
		public GanttTask() {
		}
		protected internal GanttTask(GanttDataItem dataItem)
			: base(dataItem) {
		}
		public object ID { get; set; }
		public object ParentID { get; set; }
		public string Title { get; set; }
		public DateTime? Start { get; set; }
		public DateTime? End { get; set; }
		public int? Progress { get; set; }
		protected override void InitializeByDataItem() {
			if(DataItem == null)
				return;
			ID = DataItem.GetTaskPropertyValue(GanttTaskField.Key);
			ParentID = DataItem.GetTaskPropertyValue(GanttTaskField.ParentKey);
			// The as casts here and below do no conversion: a DBNull or a value of another type
			// becomes null.
			Title = DataItem.GetTaskPropertyValue(GanttTaskField.Title) as string;
			Start = DataItem.GetTaskPropertyValue(GanttTaskField.Start) as DateTime?;
			End = DataItem.GetTaskPropertyValue(GanttTaskField.End) as DateTime?;
			// A boxed long 50, for example, yields null rather than 50, because as int? only
			// unboxes an actual int.
			Progress = DataItem.GetTaskPropertyValue(GanttTaskField.Progress) as int?;
		}
	}
	public class GanttDependency : GanttDataObject {
		public GanttDependency() {
		}
		protected internal GanttDependency(GanttDataItem dataItem)
			: base(dataItem) {
		}
		public object ID { get; set; }
		public object PredecessorID { get; set; }
		public object SuccessorID { get; set; }
		public int DependencyType { get; set; }
		protected override void InitializeByDataItem() {
			if(DataItem == null)
				return;
			ID = DataItem.GetTaskDependencyPropertyValue(GanttTaskDependencyProperty.ID);
			PredecessorID = DataItem.GetTaskDependencyPropertyValue(GanttTaskDependencyProperty.PredecessorID);
			SuccessorID = DataItem.GetTaskDependencyPropertyValue(GanttTaskDependencyProperty.SuccessorID);
			// Unlike the other fields, the value is converted to int; a missing value leaves the default.
			object dependencyType = DataItem.GetTaskDependencyPropertyValue(GanttTaskDependencyProperty.DependencyType);
			// Convert.ToInt32 does convert: the string "2" gives 2 and the double 1.6 rounds to 2.
			// A value that cannot be converted, such as the string "abc", throws instead of
			// falling back to 0.
			DependencyType = dependencyType == null || dependencyType is DBNull ? 0 : Convert.ToInt32(dependencyType);
		}
	}
	public class GanttResource : GanttDataObject {
		public GanttResource() {
		}
		protected internal GanttResource(GanttDataItem dataItem)
			: base(dataItem) {
		}
		public object ID { get; set; }
		public string Text { get; set; }
		protected override void InitializeByDataItem() {
			if(DataItem == null)
				return;
			ID = DataItem.GetTaskResourcePropertyValue(GanttTaskResourceProperty.ID);
			// A non-string name value leaves Text null, as with Title on tasks.
			Text = DataItem.GetTaskResourcePropertyValue(GanttTaskResourceProperty.Name) as string;
		}
	}
	public class GanttResourceAssignment : GanttDataObject {
		public GanttResourceAssignment() {
		}
		protected internal GanttResourceAssignment(GanttDataItem dataItem)
			: base(dataItem) {
		}
		public object ID { get; set; }
		public object TaskID { get; set; }
		public object ResourceID { get; set; }
		protected override void InitializeByDataItem() {
			if(DataItem == null) return;
			ID = DataItem.GetTaskResourceAssignmentPropertyValue(GanttTaskResourceAssignmentProperty.ID);
			TaskID = DataItem.GetTaskResourceAssignmentPropertyValue(GanttTaskResourceAssignmentProperty.TaskID);
			ResourceID = DataItem.GetTaskResourceAssignmentPropertyValue(GanttTaskResourceAssignmentProperty.ResourceID);
		}
	}
	public class DataOperationInfo {
		public DataOperationInfo(CancelEventArgs args, GanttDataObjectType type) {
			// The args object is stored by reference, so a Cancel flag set through Args is seen by
			// every holder of the same instance.
			Args = args;
			ObjectType = type;
		}
		public CancelEventArgs Args { get; private set; }
		public GanttDataObjectType ObjectType { get; private set; }
	}
	public class DataOperationDictionaries {
		/// <summary>
		/// Each dictionary is created at construction and cannot be replaced from outside, because
		/// the setter is private; OrderedDictionary keeps insertion order and allows access by
		/// index as well as by key.
		/// </summary>
		public System.Collections.Specialized.OrderedDictionary Keys { get; private set; } = new System.Collections.Specialized.OrderedDictionary();
		public System.Collections.Specialized.OrderedDictionary Values { get; private set; } = new System.Collections.Specialized.OrderedDictionary();
		public System.Collections.Specialized.OrderedDictionary NewValues { get; private set; } = new System.Collections.Specialized.OrderedDictionary();
	}
}
