/*
 * Models the Gantt's work-time rules for the client. Recurrence settings form a chain, Daily to
 * Weekly to Monthly to Yearly. Each level's GetClientInfo adds its keys to the hashtable built by
 * its base, and each Assign copies its own fields after its base's. A rule pairs one recurrence,
 * made by the subclass through CreateRecurrence, with a work-day flag and a list of time ranges.
 * WorkTimeRulesCollection turns its rules into an array of client objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Utils;
using DevExpress.Web.Internal;
using DevExpress.Web.Design;
using DevExpress.Web.Localization;

namespace DevExpress.Web.ASPxGantt {
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class Daily {
		/// <summary>
		/// These key strings are the names the client reads, so they must stay exactly as written,
		/// spelling included.
		/// </summary>
		protected static string startKey = "start";
		protected static string endKey = "end";
		protected static string occurrenceKey = "occurenceCount";
		protected static string intervalKey = "interval";
		[DefaultValue(null), NotifyParentProperty(true)]
		public DateTime? Start { get; set; }
		[DefaultValue(null), NotifyParentProperty(true)]
		public DateTime? End { get; set; }
		[DefaultValue(1), NotifyParentProperty(true)]
		public int Interval { get; set; } = 1;
		[DefaultValue(0), NotifyParentProperty(true)]
		public int OccurrenceCount { get; set; }
		/// <summary>
		/// Start and End are written only when they have a value, while OccurrenceCount and
		/// Interval are always written. A default Daily gives occurenceCount 0 and interval 1 with
		/// no start or end key.
		/// </summary>
		protected internal virtual object GetClientInfo() {
			var result = new Hashtable();
			if(Start.HasValue)
				result[startKey] = Start;
			if(End.HasValue)
				result[endKey] = End;
			result[occurrenceKey] = OccurrenceCount;
			result[intervalKey] = Interval;
			return result;
		}
		/// <summary>
		/// A null source leaves every field unchanged.
		/// </summary>
		public virtual void Assign(Daily source) {
			if(source != null) {
				Start = source.Start;
				End = source.End;
				Interval = source.Interval;
				OccurrenceCount = source.OccurrenceCount;
			}
		}
	}
	public class Weekly : Daily {
		protected static string dayOfWeekKey = "dayOfWeek";
		[NotifyParentProperty(true)]
		public DayOfWeek DayOfWeek { get; set; }
		/// <summary>
		/// The base hashtable is extended in place. DayOfWeek is sent as its integer value, so
		/// Monday goes as 1.
		/// </summary>
		protected internal override object GetClientInfo() {
			var result = base.GetClientInfo() as Hashtable;
			if(result != null)
				result[dayOfWeekKey] = (int)DayOfWeek;
			return result;
		}
		/// <summary>
		/// The Daily fields are always copied. DayOfWeek is copied only when the source is a Weekly
		/// or derives from it.
		/// </summary>
		public override void Assign(Daily source) {
			base.Assign(source);
			var src = source as Weekly;
			if(src != null) {
				DayOfWeek = src.DayOfWeek;
			}
		}
	}
	public class Monthly : Weekly {
		protected static string dayKey = "day";
		protected static string dayOfWeekOccurrenceKey = "dayOfWeekOccurance";
		protected static string calculateByDayOfWeekKey = "calculateByDayOfWeek";
		/// <summary>
		/// Day defaults to 1.
		/// </summary>
		[DefaultValue(1), NotifyParentProperty(true)]
		public int Day { get; set; } = 1;
		[NotifyParentProperty(true)]
		public DayOfWeekMonthlyOccurrence DayOfWeekOccurrence { get; set; }
		[DefaultValue(false), NotifyParentProperty(true)]
		public bool CalculateByDayOfWeek { get; set; }
		/// <summary>
		/// Day, CalculateByDayOfWeek and DayOfWeekOccurrence are all sent, whatever the value of
		/// CalculateByDayOfWeek.
		/// </summary>
		protected internal override object GetClientInfo() {
			var result = base.GetClientInfo() as Hashtable;
			if(result != null) {
				result[dayKey] = Day;
				result[calculateByDayOfWeekKey] = CalculateByDayOfWeek;
				result[dayOfWeekOccurrenceKey] = (int)DayOfWeekOccurrence;
			}
			return result;
		}
		public override void Assign(Daily source) {
			base.Assign(source);
			var src = source as Monthly;
			if(src != null) {
				Day = src.Day;
				DayOfWeekOccurrence = src.DayOfWeekOccurrence;
				CalculateByDayOfWeek = src.CalculateByDayOfWeek;
			}
		}
	}
	public class Yearly : Monthly {
		protected static string monthKey = "month";
		/// <summary>
		/// Month is sent as its enum integer value.
		/// </summary>
		[DefaultValue(Month.January), NotifyParentProperty(true)]
		public Month Month { get; set; }
		protected internal override object GetClientInfo() {
			var result = base.GetClientInfo() as Hashtable;
			if(result != null) {
				result[monthKey] = (int)Month;
			}
			return result;
		}
		public override void Assign(Daily source) {
			base.Assign(source);
			var src = source as Yearly;
			if(src != null) {
				Month = src.Month;
			}
		}
	}

	public class WorkTimeRange {
		public TimeSpan Start { get; set; }
		public TimeSpan End { get; set; }
	}

	public abstract class RuleBase : CollectionItem {
		protected abstract Daily CreateRecurrence();
		/// <summary>
		/// Recurrence is created once here by the subclass override and never replaced, since its
		/// setter is private.
		/// </summary>
		public RuleBase() {
			Recurrence = CreateRecurrence();
			WorkTimeRanges = new List<WorkTimeRange>();
		}
		[DefaultValue(true), NotifyParentProperty(true)]
		public bool IsWorkDay { get; set; } = true;
		/// <summary>
		/// The property is protected. Each rule subclass shows it again as a public property of its
		/// own recurrence type, for markup persistence.
		/// </summary>
		protected Daily Recurrence { get; private set; }
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty)]
		public List<WorkTimeRange> WorkTimeRanges { get; private set; }
		protected internal virtual object GetClientInfo() {
			var result = new Hashtable();
			result["recurrence"] = Recurrence.GetClientInfo();
			// The type comes from the lower-cased runtime class name. For example, a WeeklyRule's
			// Weekly gives "weekly".
			result["recurrenceType"] = Recurrence.GetType().Name.ToLower();
			result["isWorkDay"] = IsWorkDay;
			// Each range becomes an anonymous object with Item1 set to Start and Item2 set to End.
			result["workTimeRanges"] = WorkTimeRanges.Select(r => new { Item1 = r.Start, Item2 = r.End }).ToArray();
			return result;
		}
		public override void Assign(CollectionItem source) {
			base.Assign(source);
			var src = source as RuleBase;
			if(src != null) {
				// The existing recurrence is filled in, not replaced. The target's override
				// decides what is copied: a Yearly target given a Weekly source copies the Daily
				// and Weekly fields and keeps its own Monthly and Yearly values.
				Recurrence.Assign(src.Recurrence);
				IsWorkDay = src.IsWorkDay;
				// The list gets the source's WorkTimeRange objects themselves, so both rules share
				// the same range instances.
				WorkTimeRanges.Clear();
				WorkTimeRanges.AddRange(src.WorkTimeRanges);
			}
		}
	}
	public class DailyRule : RuleBase {
		protected override Daily CreateRecurrence() {
			return new Daily();
		}
		/// <summary>
		/// This public property of the concrete type hides the base property, and the attributes
		/// persist its contents as inner markup.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty)]
		public Daily Recurrence {
			get { return base.Recurrence; }
		}
	}
	public class WeeklyRule : RuleBase {
		protected override Daily CreateRecurrence() {
			return new Weekly();
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty)]
		public Weekly Recurrence {
			// The as-cast cannot give null here, because CreateRecurrence returned a Weekly and
			// the value is never reassigned.
			get { return base.Recurrence as Weekly; }
		}
	}
	public class MonthlyRule : RuleBase {
		protected override Daily CreateRecurrence() {
			return new Monthly();
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty)]
		public Monthly Recurrence {
			get { return base.Recurrence as Monthly; }
		}
	}
	public class YearlyRule : RuleBase {
		protected override Daily CreateRecurrence() {
			return new Yearly();
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty)]
		public Yearly Recurrence {
			get { return base.Recurrence as Yearly; }
		}
	}

	[Editor("DevExpress.Web.Design.CommonDesignerEditor," + AssemblyInfo.SRAssemblyWebDesignFull, typeof(UITypeEditor))]
	public class WorkTimeRulesCollection : Collection {
		public WorkTimeRulesCollection(IWebControlObject webControlObject) : base(webControlObject) {
		}
		/// <summary>
		/// List is this collection seen as IList, so every member below works through the base
		/// collection's IList implementation.
		/// </summary>
		protected System.Collections.IList List { get { return this; } }
		/// <summary>
		/// The as-cast gives null for an item that is not a RuleBase.
		/// </summary>
		public RuleBase this[int index] { get { return List[index] as RuleBase; } }
		public void Add(RuleBase rule) {
			List.Add(rule);
		}
		public void AddRange(params RuleBase[] rules) {
			// BeginUpdate and EndUpdate bracket the batch. EndUpdate still runs if an Add throws,
			// and the rules added before the failure stay in the collection.
			BeginUpdate();
			try {
				foreach(RuleBase rule in rules) List.Add(rule);
			} finally { EndUpdate(); }
		}
		public void Insert(int index, RuleBase rule) {
			List.Insert(index, rule);
		}
		public void Remove(RuleBase rule) {
			List.Remove(rule);
		}
		public int IndexOf(RuleBase rule) {
			return List.IndexOf(rule);
		}
		protected override void OnChanged() {
			base.OnChanged();
		}
		protected override void OnInsertComplete(int index, object value) {
			base.OnInsertComplete(index, value);
		}
		/// <summary>
		/// RuleBase is reported as the collection's item type.
		/// </summary>
		protected override Type GetKnownType() {
			return typeof(RuleBase);
		}
		protected internal virtual object GetClientInfo() {
			// OfType skips any item that is not a RuleBase. Each remaining rule's hashtable
			// becomes one array element, in collection order.
			return List.OfType<RuleBase>().Select(r => r.GetClientInfo()).ToArray();
		}
	}
}
