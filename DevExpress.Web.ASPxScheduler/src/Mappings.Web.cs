/*
 * Adapts the scheduler's appointment and resource mapping descriptions for a web control, so that
 * a page designer can bind each scheduler field to a column of a data source. Each mapping
 * property is re-declared with design-time metadata, but its getter and setter forward to the base
 * class, so the base stays the one place where column names are stored. Properties that the web
 * control switches off are hidden from the designer and from serialization. CreateMapping catches
 * certain mapping names and returns web-specific mapping objects; every other name falls through
 * to the base factory. Both info classes also carry a private list of field names, reachable only
 * through IPrivateFieldOwner.
 */
namespace DevExpress.Web.ASPxScheduler {
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.Drawing.Design;
	using System.Drawing;
	using DevExpress.XtraScheduler;
	using DevExpress.XtraScheduler.Native;
	using DevExpress.Web.ASPxScheduler.Internal;
	using DevExpress.XtraScheduler.Localization;
	using System.Xml.Serialization;
	using DevExpress.Entity.Model;
	using DevExpress.Web;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using DevExpress.Utils.Design;
	using DevExpress.XtraScheduler.Native.Storages.Xml;
	#region ASPxAppointmentMappingInfo

	/// <summary>
	/// The type editor is named by an assembly-qualified string rather than a Type. The design
	/// assembly is therefore resolved by name only when a designer asks for it, and this assembly
	/// needs no compile-time reference to it.
	/// </summary>
	[EditorAttribute("DevExpress.Web.ASPxScheduler.Design.ASPxAppointmentMappingInfoTypeEditor,DevExpress.Web.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a", typeof(System.Drawing.Design.UITypeEditor))]
	public class ASPxAppointmentMappingInfo : AppointmentMappingInfo, IPrivateFieldOwner {
		/// <summary>
		/// Starts empty and is owned by this instance. IPrivateFieldOwner.PrivateFields hands out
		/// this same list object, so callers add to and read the list in place. Nothing in this
		/// class reads it.
		/// </summary>
		List<string> privateFields = new List<string>();
		public ASPxAppointmentMappingInfo() {
		}
		/// <summary>
		/// Always false, so percent-complete mapping is off for the web control. The attributes
		/// hide the switch from the property grid, from IntelliSense and from serialization. The
		/// PercentComplete property further down is hidden the same way.
		/// </summary>
		[
		Browsable(false),
		EditorBrowsable(EditorBrowsableState.Never),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		protected internal override bool UsePercentComplete { get { return false; } }
		#region SRxxx

		#region AppointmentId
		/// <summary>
		/// The same attribute set is repeated on every mapping property through Type.
		/// DefaultValue("") keeps unmapped properties out of the persisted markup. The converter,
		/// named by string, supplies the designer's drop-down of data-source columns.
		/// NotifyParentProperty marks the owning control as changed when the value is edited.
		/// </summary>
		[
		DefaultValue(""),
		TypeConverterAttribute("DevExpress.Web.ASPxScheduler.Design.ASPxSchedulerAppointmentDataSourceViewSchemaConverter, DevExpress.Web.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a"),
		NotifyParentProperty(true),
		AutoFormatDisable,
		DevExpressWebASPxSchedulerLocalizedDescription("ASPxAppointmentMappingInfoAppointmentId"),
		Localizable(false)
		]
		public override string AppointmentId {
			// The override adds metadata only. Reading and writing go straight to the base, so any
			// checks or change notification in the base setter still run.
			get { return base.AppointmentId; }
			set { base.AppointmentId = value; }
		}
		#endregion
		#region AllDay
		[
		DefaultValue(""),
		TypeConverterAttribute("DevExpress.Web.ASPxScheduler.Design.ASPxSchedulerAppointmentDataSourceViewSchemaConverter, DevExpress.Web.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a"),
		NotifyParentProperty(true),
		AutoFormatDisable,
		DevExpressWebASPxSchedulerLocalizedDescription("ASPxAppointmentMappingInfoAllDay"),
		Localizable(false)
		]
		public override string AllDay {
			get { return base.AllDay; }
			set { base.AllDay = value; }
		}
		#endregion
		#region Status
		[
		DefaultValue(""),
		TypeConverterAttribute("DevExpress.Web.ASPxScheduler.Design.ASPxSchedulerAppointmentDataSourceViewSchemaConverter, DevExpress.Web.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a"),
		NotifyParentProperty(true),
		AutoFormatDisable,
		DevExpressWebASPxSchedulerLocalizedDescription("ASPxAppointmentMappingInfoStatus"),
		Localizable(false)
		]
		public override string Status {
			get { return base.Status; }
			set { base.Status = value; }
		}
		#endregion
		#region Label
		[
		DefaultValue(""),
		TypeConverterAttribute("DevExpress.Web.ASPxScheduler.Design.ASPxSchedulerAppointmentDataSourceViewSchemaConverter, DevExpress.Web.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a"),
		NotifyParentProperty(true),
		AutoFormatDisable,
		DevExpressWebASPxSchedulerLocalizedDescription("ASPxAppointmentMappingInfoLabel"),
		Localizable(false)
		]
		public override string Label {
			get { return base.Label; }
			set { base.Label = value; }
		}
		#endregion
		#region Description
		[
		DefaultValue(""),
		TypeConverterAttribute("DevExpress.Web.ASPxScheduler.Design.ASPxSchedulerAppointmentDataSourceViewSchemaConverter, DevExpress.Web.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a"),
		NotifyParentProperty(true),
		AutoFormatDisable,
		DevExpressWebASPxSchedulerLocalizedDescription("ASPxAppointmentMappingInfoDescription"),
		Localizable(false)
		]
		public override string Description {
			get { return base.Description; }
			set { base.Description = value; }
		}
		#endregion
		#region End
		/// <summary>
		/// End is declared with the same pattern as Start. Only the column name is stored here; how
		/// date values are converted is decided by the mapping objects that CreateMapping builds.
		/// </summary>
		[
		DefaultValue(""),
		TypeConverterAttribute("DevExpress.Web.ASPxScheduler.Design.ASPxSchedulerAppointmentDataSourceViewSchemaConverter, DevExpress.Web.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a"),
		NotifyParentProperty(true),
		AutoFormatDisable,
		DevExpressWebASPxSchedulerLocalizedDescription("ASPxAppointmentMappingInfoEnd"),
		Localizable(false)
		]
		public override string End {
			get { return base.End; }
			set { base.End = value; }
		}
		#endregion
		#region Location
		[
		DefaultValue(""),
		TypeConverterAttribute("DevExpress.Web.ASPxScheduler.Design.ASPxSchedulerAppointmentDataSourceViewSchemaConverter, DevExpress.Web.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a"),
		NotifyParentProperty(true),
		AutoFormatDisable,
		DevExpressWebASPxSchedulerLocalizedDescription("ASPxAppointmentMappingInfoLocation"),
		Localizable(false)
		]
		public override string Location {
			get { return base.Location; }
			set { base.Location = value; }
		}
		#endregion
		#region RecurrenceInfo
		[
		DefaultValue(""),
		TypeConverterAttribute("DevExpress.Web.ASPxScheduler.Design.ASPxSchedulerAppointmentDataSourceViewSchemaConverter, DevExpress.Web.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a"),
		NotifyParentProperty(true),
		AutoFormatDisable,
		DevExpressWebASPxSchedulerLocalizedDescription("ASPxAppointmentMappingInfoRecurrenceInfo"),
		Localizable(false)
		]
		public override string RecurrenceInfo {
			get { return base.RecurrenceInfo; }
			set { base.RecurrenceInfo = value; }
		}
		#endregion
		#region ReminderInfo
		[
		DefaultValue(""),
		TypeConverterAttribute("DevExpress.Web.ASPxScheduler.Design.ASPxSchedulerAppointmentDataSourceViewSchemaConverter, DevExpress.Web.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a"),
		NotifyParentProperty(true),
		AutoFormatDisable,
		DevExpressWebASPxSchedulerLocalizedDescription("ASPxAppointmentMappingInfoReminderInfo"),
		Localizable(false)
		]
		public override string ReminderInfo {
			get { return base.ReminderInfo; }
			set { base.ReminderInfo = value; }
		}
		#endregion
		#region ResourceId
		[
		DefaultValue(""),
		TypeConverterAttribute("DevExpress.Web.ASPxScheduler.Design.ASPxSchedulerAppointmentDataSourceViewSchemaConverter, DevExpress.Web.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a"),
		NotifyParentProperty(true),
		AutoFormatDisable,
		DevExpressWebASPxSchedulerLocalizedDescription("ASPxAppointmentMappingInfoResourceId"),
		Localizable(false)
		]
		public override string ResourceId {
			get { return base.ResourceId; }
			set { base.ResourceId = value; }
		}
		#endregion
		#region Start
		[
		DefaultValue(""),
		TypeConverterAttribute("DevExpress.Web.ASPxScheduler.Design.ASPxSchedulerAppointmentDataSourceViewSchemaConverter, DevExpress.Web.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a"),
		NotifyParentProperty(true),
		AutoFormatDisable,
		DevExpressWebASPxSchedulerLocalizedDescription("ASPxAppointmentMappingInfoStart"),
		Localizable(false)
		]
		public override string Start {
			get { return base.Start; }
			set { base.Start = value; }
		}
		#endregion
		#region Subject
		[
		DefaultValue(""),
		TypeConverterAttribute("DevExpress.Web.ASPxScheduler.Design.ASPxSchedulerAppointmentDataSourceViewSchemaConverter, DevExpress.Web.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a"),
		NotifyParentProperty(true),
		AutoFormatDisable,
		DevExpressWebASPxSchedulerLocalizedDescription("ASPxAppointmentMappingInfoSubject"),
		Localizable(false)
		]
		public override string Subject {
			get { return base.Subject; }
			set { base.Subject = value; }
		}
		#endregion
		#region Type
		[
		DefaultValue(""),
		TypeConverterAttribute("DevExpress.Web.ASPxScheduler.Design.ASPxSchedulerAppointmentDataSourceViewSchemaConverter, DevExpress.Web.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a"),
		NotifyParentProperty(true),
		AutoFormatDisable,
		DevExpressWebASPxSchedulerLocalizedDescription("ASPxAppointmentMappingInfoType"),
		Localizable(false)
		]
		public override string Type {
			get { return base.Type; }
			set { base.Type = value; }
		}

		#endregion
		#region PercentComplete
		/// <summary>
		/// Hidden from the designer and never serialized, yet still forwarded to the base. A value
		/// set from code is therefore kept, although the designer will not show it or write it to
		/// markup.
		/// </summary>
		[
		Browsable(false),
		EditorBrowsable(EditorBrowsableState.Never),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		public override string PercentComplete {
			get { return base.PercentComplete; }
			set { base.PercentComplete = value; }
		}
		#endregion
		#endregion
		/// <summary>
		/// The name is compared by exact, case-sensitive string equality. For
		/// "OriginalOccurrenceEnd" the web subclass is built with this info's current
		/// DateTimeSavingMode, so changing that mode later does not affect mappings that were
		/// already created. Any other name, null included, is handled by the base.
		/// </summary>
		protected internal override MappingBase CreateMapping(string mappingName) {
			if (mappingName == "OriginalOccurrenceEnd") {
				return new ASPxAppointmentOriginalOccurrenceEndMapping(DateTimeSavingMode);
			}
			return base.CreateMapping(mappingName);
		}
		/// <summary>
		/// Copies the base list and appends "Id" at the end. For example, if the base returns two
		/// names, the result has three, with "Id" last. No duplicate check is made, so if the base
		/// list already holds "Id" it appears twice. A new array is built on each call.
		/// </summary>
		public override string[] GetRequiredMappingNames() {
			List<string> requiredFields = new List<string>();
			requiredFields.AddRange(base.GetRequiredMappingNames());
			requiredFields.Add("Id");
			return requiredFields.ToArray();
		}
		/// <summary>
		/// Returns a new web-specific token-info set on every call; no instance is cached.
		/// </summary>
		protected internal override MappingsTokenInfos GetMappingsTokenInfos() {
			return new ASPxAppointmentMappingsTokenInfos();
		}
		List<string> IPrivateFieldOwner.PrivateFields { get { return privateFields; } }
	}
	#endregion
	#region ASPxResourceMappingInfo


	/// <summary>
	/// Same structure as the appointment class: a string-named type editor, forwarding properties
	/// and a private field list.
	/// </summary>
	[EditorAttribute("DevExpress.Web.ASPxScheduler.Design.ASPxResourceMappingInfoTypeEditor,DevExpress.Web.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a", typeof(System.Drawing.Design.UITypeEditor))]
	public class ASPxResourceMappingInfo : ResourceMappingInfo, IPrivateFieldOwner {
		List<string> privateFields = new List<string>();
		public ASPxResourceMappingInfo() {
		}
		/// <summary>
		/// Resource hierarchy mapping is off for the web control. This is why ParentId below is
		/// hidden as well.
		/// </summary>
		[
		Browsable(false),
		EditorBrowsable(EditorBrowsableState.Never),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		protected internal override bool UseParentId { get { return false; } }
		/// <summary>
		/// Reports "ResourceId" as this info's id property name. That is the public alias property
		/// below and the name that CreateMapping routes to GetResourceIdMapping.
		/// </summary>
		[
		Browsable(false),
		EditorBrowsable(EditorBrowsableState.Never),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		protected internal override string SRId { get { return "ResourceId"; } }
		#region SRxxx
		#region ResourceId
		/// <summary>
		/// An alias for Id: both the getter and the setter go through Id, so setting either
		/// property changes the same base value. Because Id is hidden and not serialized, the
		/// designer shows and persists the column name only through ResourceId.
		/// </summary>
		[
		DefaultValue(""),
		TypeConverterAttribute("DevExpress.Web.ASPxScheduler.Design.ASPxSchedulerResourceDataSourceViewSchemaConverter, DevExpress.Web.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a"),
		NotifyParentProperty(true),
		AutoFormatDisable,
		DevExpressWebASPxSchedulerLocalizedDescription("ASPxResourceMappingInfoResourceId"),
		Localizable(false)
		]
		public virtual string ResourceId { get { return Id; } set { Id = value; } }
		#endregion
		#region Id
		/// <summary>
		/// Kept visible to code but removed from the property grid, IntelliSense and serialization.
		/// Without this, the value would also be written out a second time under Id.
		/// </summary>
		[
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		DefaultValue(""),
		TypeConverterAttribute("DevExpress.XtraScheduler.Design.ResourceColumnNameConverter,DevExpress.XtraScheduler.v19.2.Core"),
		NotifyParentProperty(true),
		AutoFormatDisable,
		Localizable(false),
		EditorBrowsable(EditorBrowsableState.Never)
		]
		public override string Id { get { return base.Id; } set { base.Id = value; } }
		#endregion
		#region Caption
		[
		DefaultValue(""),
		TypeConverterAttribute("DevExpress.Web.ASPxScheduler.Design.ASPxSchedulerResourceDataSourceViewSchemaConverter, DevExpress.Web.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a"),
		NotifyParentProperty(true),
		AutoFormatDisable,
		DevExpressWebASPxSchedulerLocalizedDescription("ASPxResourceMappingInfoCaption"),
		Localizable(false)
		]
		public override string Caption { get { return base.Caption; } set { base.Caption = value; } }
		#endregion
		#region Color
		[
		DefaultValue(""),
		TypeConverterAttribute("DevExpress.Web.ASPxScheduler.Design.ASPxSchedulerResourceDataSourceViewSchemaConverter, DevExpress.Web.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a"),
		NotifyParentProperty(true),
		AutoFormatDisable,
		DevExpressWebASPxSchedulerLocalizedDescription("ASPxResourceMappingInfoColor"),
		Localizable(false)
		]
		public override string Color { get { return base.Color; } set { base.Color = value; } }
		#endregion
		#region Image
		[
		DefaultValue(""),
		TypeConverterAttribute("DevExpress.Web.ASPxScheduler.Design.ASPxSchedulerResourceDataSourceViewSchemaConverter, DevExpress.Web.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a"),
		NotifyParentProperty(true),
		AutoFormatDisable,
		DevExpressWebASPxSchedulerLocalizedDescription("ASPxResourceMappingInfoImage"),
		Localizable(false)
		]
		public override string Image { get { return base.Image; } set { base.Image = value; } }
		#endregion
		#region ParentId
		/// <summary>
		/// Hidden in the same way as Id. It still forwards to the base, but with UseParentId
		/// returning false the designer offers no way to set it.
		/// </summary>
		[
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		DefaultValue(""),
		TypeConverterAttribute("DevExpress.XtraScheduler.Design.ResourceColumnNameConverter,DevExpress.XtraScheduler.v19.2.Core"),
		NotifyParentProperty(true),
		AutoFormatDisable,
		Localizable(false),
		EditorBrowsable(EditorBrowsableState.Never)
		]
		public override string ParentId { get { return base.ParentId; } set { base.ParentId = value; } }
		#endregion
		#endregion
		/// <summary>
		/// Returns a new web-specific id mapping on each call. CreateMapping calls this method, so
		/// a subclass that overrides it also changes what CreateMapping returns for "ResourceId".
		/// </summary>
		protected internal override ResourceIdMapping GetResourceIdMapping() {
			return new ASPxResourceIdMapping();
		}
		protected internal override MappingsTokenInfos GetMappingsTokenInfos() {
			return new ASPxResourceMappingsTokenInfos();
		}
		List<string> IPrivateFieldOwner.PrivateFields { get { return privateFields; } }
		/// <summary>
		/// An exact match on "ResourceId" bypasses the base factory. Any other name is passed to
		/// the base.
		/// </summary>
		protected internal override MappingBase CreateMapping(string mappingName) {
			if (mappingName == "ResourceId")
				return GetResourceIdMapping();
			return base.CreateMapping(mappingName);
		}
	}
	#endregion
	/// <summary>
	/// Changes how the end of an original occurrence is turned into a stored value. Only
	/// GetDateTimeValue is overridden; the date-time saving mode is passed unchanged to the base.
	/// </summary>
	public class ASPxAppointmentOriginalOccurrenceEndMapping : AppointmentOriginalOccurrenceEndMapping {
		public ASPxAppointmentOriginalOccurrenceEndMapping(DateTimeSavingMode dateTimeSavingMode) : base(dateTimeSavingMode) { }
		/// <summary>
		/// Reads the appointment's original occurrence end and, for a recurring pattern that has no
		/// end date, drops the time of day. For example, a value at 17:30 on some day becomes
		/// midnight of that same day. The result then goes through the converter together with a
		/// time-zone adjustment.
		/// </summary>
		protected override object GetDateTimeValue(Appointment apt) {
			DateTime originalOccurrenceEnd = apt.OriginalOccurrenceEnd;
			// The && operator short-circuits, so RecurrenceInfo is read only for pattern
			// appointments. Occurrences, exceptions and normal appointments keep their full date
			// and time.
			if (apt.Type == AppointmentType.Pattern && apt.RecurrenceInfo.Range == RecurrenceRange.NoEndDate)
				originalOccurrenceEnd = originalOccurrenceEnd.Date;
			// The lambda captures the appointment and works out its time-zone id each time the
			// converter calls it. The adjustment uses the appointment's own time-zone engine,
			// reached through IInternalAppointment.
			return GetValueViaConverter<DateTime, DateTime>(originalOccurrenceEnd, apt, end => GetDateValue(end, ((IInternalAppointment)apt).TimeZoneEngine, CalculateTimeZoneId(apt)));
		}
	}
}
