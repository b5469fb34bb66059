/*
 * Wraps a raw data-source record together with the Gantt field mappings, so callers can read task,
 * dependency, resource and resource-assignment values by logical property instead of by field
 * name. Each getter looks up the mapped field name and reads it through DataUtils.GetFieldValue,
 * throwing when no name is mapped. GanttDataObject is the base for model objects built from such a
 * record; assigning a record through SetDataItem immediately calls the subclass's
 * InitializeByDataItem.
 */
using System;
using DevExpress.Web.Internal;
namespace DevExpress.Web.ASPxGantt.Internal {
	public class GanttDataItem {
		const string FieldNotFoundErrorFormat = "A field specified by the {0} mapping for the {1} property is not found in the underlying data source. Make sure the field name is spelled correctly. Pay attention to a character case.";
		public GanttDataItem(GanttMappings mappings, object item) {
			Mappings = mappings;
			Item = item;
		}
		public object Item { get; private set; }
		protected GanttMappings Mappings { get; private set; }
		/// <summary>
		/// Reads the named field from Item and passes the mappings' DesignMode flag through to the
		/// reader.
		/// </summary>
		protected internal object GetValue(string fieldName)
		{
			return DataUtils.GetFieldValue(Item, fieldName, true, Mappings.DesignMode);
		}
		/// <summary>
		/// A null or empty mapping throws with a message naming the set and the property; for
		/// example, an unmapped Title yields "...by the Task mapping for the Title property...". A
		/// mapped name that the source lacks is left to GetValue.
		/// </summary>
		public virtual object GetTaskPropertyValue(GanttTaskField propertyType)
		{
			var field = Mappings.Task.GetFieldName(propertyType);
			if (string.IsNullOrEmpty(field))
				throw new Exception(string.Format(FieldNotFoundErrorFormat, "Task", propertyType));
			return GetValue(field);
		}
		/// <summary>
		/// The dependency, resource and resource-assignment getters repeat the same steps, each
		/// with its own mapping set and label.
		/// </summary>
		public virtual object GetTaskDependencyPropertyValue(GanttTaskDependencyProperty propertyType)
		{
			var field = Mappings.Dependency.GetFieldName(propertyType);
			if (string.IsNullOrEmpty(field))
				throw new Exception(string.Format(FieldNotFoundErrorFormat, "Dependency", propertyType));
			return GetValue(field);
		}
		public virtual object GetTaskResourcePropertyValue(GanttTaskResourceProperty propertyType)
		{
			var field = Mappings.Resource.GetFieldName(propertyType);
			if (string.IsNullOrEmpty(field))
				throw new Exception(string.Format(FieldNotFoundErrorFormat, "Resource", propertyType));
			return GetValue(field);
		}
		public virtual object GetTaskResourceAssignmentPropertyValue(GanttTaskResourceAssignmentProperty propertyType)
		{
			var field = Mappings.ResourceAssignment.GetFieldName(propertyType);
			if (string.IsNullOrEmpty(field))
				throw new Exception(string.Format(FieldNotFoundErrorFormat, "ResourceAssignment", propertyType));
			return GetValue(field);
		}
	}
	public abstract class GanttDataObject {
		public GanttDataObject() {
		}
		/// <summary>
		/// Because initialization runs inside this base constructor, a subclass's
		/// InitializeByDataItem runs before that subclass's constructor body. The parameterless
		/// constructor leaves DataItem null until SetDataItem is called.
		/// </summary>
		protected internal GanttDataObject(GanttDataItem dataItem) {
			SetDataItem(dataItem);
		}
		protected internal GanttDataItem DataItem { get; private set; }
		protected abstract void InitializeByDataItem();
		/// <summary>
		/// DataItem is assigned before InitializeByDataItem so the override can read it; calling
		/// this again replaces the record and reinitializes.
		/// </summary>
		protected internal void SetDataItem(GanttDataItem dataItem) {
			DataItem = dataItem;
			InitializeByDataItem();
		}
	}
}
