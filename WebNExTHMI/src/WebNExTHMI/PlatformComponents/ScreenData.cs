/*
 * Serves one web client's view of a screen: it loads the screen document, binds each OPC UA
 * reference used by the screen's SVG tags to an integer id the client knows, and subscribes to the
 * live values of those references. Value changes are queued in mapPushedData, one entry per
 * reference. IdleExecution later sends the queue to the client over SignalR as a single
 * UpdateValues call. References with a formula go through a shared expression bucket, either the
 * session's local bucket or the global one. The bucket's results come back through
 * OnExpressionEvaluated, and client writes pass through the reverse formula. The same object also
 * exposes alarm acknowledge/reset, statistics reset, scheduler lists and scheduler edits through
 * server method calls, and OnDispose detaches all of it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using DevExpress.Xpo;
using Opc.Ua;
using MSModel;
using MSSchedulerSettings.Document;
using OPCUAViewModel;
using ScreenSettings;
using Utilities;
using Utilities.Converters;
using ViewModelLib;
using DocumentManager.ComponentService;
using UFInterfaces;

namespace WebNExTHMI.PlatformComponents
{
	public partial class ScreenData : ViewModelBase, IEntityReference
	{
		/// <summary>
		/// Shape of one scheduled event as sent to the web client; InitSchedulerOnRuntime fills it
		/// from a SimpleScheduledEvent, leaving Time and TimeOff null when the source time is
		/// DateTime.MinValue or DateTime.MaxValue.
		/// </summary>
		public class SimpleScheduledEvent_Web
		{
			private string _FullName;
			private string _SchedulerType;
			private DateTime? _Time;
			private DateTime? _TimeOff;
			private string _Tag;
			private string _ValueOn;
			private string _ValueOff;
			private string _EnableVar;
			private bool _ExecOn;
			private bool _ExecOff;
			private string _AccessRole;
			private int _AccessLevel;
			private int _AccessMasks;

			public string FullName { get { return _FullName; } set { _FullName = value; } }
			public string SchedulerType { get { return _SchedulerType; } set { _SchedulerType = value; } }
			public DateTime? Time { get { return _Time; } set { _Time = value; } }
			
			public DateTime? TimeOff { get { return _TimeOff; } set { _TimeOff = value; } }
			public string Tag { get { return _Tag; } set { _Tag = value; } }
			public string ValueOn { get { return _ValueOn; } set { _ValueOn = value; } }
			public string ValueOff { get { return _ValueOff; } set { _ValueOff = value; } }
			public string EnableVar { get { return _EnableVar; } set { _EnableVar = value; } }
			public bool ExecOn { get { return _ExecOn; } set { _ExecOn = value; } }
			public bool ExecOff { get { return _ExecOff; } set { _ExecOff = value; } }
			public string AccessRole { get { return _AccessRole; } set { _AccessRole = value; } }
			public int AccessLevel { get { return _AccessLevel; } set { _AccessLevel = value; } }
			public int AccessMasks { get { return _AccessMasks; } set { _AccessMasks = value; } }
		}

		/// <summary>
		/// Names of the client methods called through _messageSender; every call passes
		/// _connectionId as its first argument.
		/// </summary>
		const string ValueWriteErrorMethod = "ValueWriteError";
		const string UpdateValuesMethod = "UpdateValues";
		const string ScreenNotFoundMethod = "ScreenNotFound";
		/// <summary>
		/// Appended to a reference's readable name in GetReferenceNameList, e.g. formula "a+1" with
		/// parser error "bad token" gives " (a+1: bad token)", and without an error gives " (a+1)".
		/// </summary>
		const string ExpressionErrorFormat = " ({0}: {1})";
		const string ExpressionFormat = " ({0})";
		/// <summary>
		/// When parameterPath equals this value, InitializeData asks the session for the parameter
		/// file instead of using parameterPath as a file path.
		/// </summary>
		const string SessionParameterPath = "Session";
		/// <summary>
		/// IsValidDataValue accepts a non-good status only when it equals this exact code; every
		/// other uncertain or bad status is treated as unusable.
		/// </summary>
		const uint UncertainLastUsableValue = 0x40900000;
		/// <summary>
		/// Status pushed for a reference that has no data value yet at the end of
		/// SubscribeReference, so the client still gets an entry for it.
		/// </summary>
		const uint BadWaitingForInitialData = 0x80320000;

		/// <summary>
		/// References taken from the screen's SVG tags; SubscribeReferences subscribes each of them
		/// and OnDispose releases them.
		/// </summary>
		readonly List<OPCUAEntityReference> lSubcribedList = new List<OPCUAEntityReference>();
		/// <summary>
		/// Formula and reverse formula per reference from its SVG binding; AddExpression builds a
		/// converter only for references listed here.
		/// </summary>
		readonly Dictionary<OPCUAEntityReference, Tuple<string, string>> mapDescrBindings = new Dictionary<OPCUAEntityReference, Tuple<string, string>>();
		/// <summary>
		/// Client id to reference; InitializeData replaces an existing entry for the same id, so
		/// the latest tag for an id wins.
		/// </summary>
		readonly Dictionary<int, OPCUAEntityReference> mapIDReference = new Dictionary<int, OPCUAEntityReference>();
		/// <summary>
		/// Observers waiting for each reference's monitored item; DereferenceEntityBindings
		/// disposes them.
		/// </summary>
		readonly List<PropertyObserver<OPCUAEntityReference>> lPropertyObserver = new List<PropertyObserver<OPCUAEntityReference>>();
		/// <summary>
		/// One value observer per reference; when a reference gets a new monitored item, the old
		/// observer is disposed and replaced.
		/// </summary>
		readonly Dictionary<OPCUAEntityReference, PropertyObserver<MonitoredItemViewModel>> lObservers = new Dictionary<OPCUAEntityReference, PropertyObserver<MonitoredItemViewModel>>();
		/// <summary>
		/// Converter per reference that has a formula; an entry here makes UpdatePushedData and
		/// SetValue go through the expression bucket instead of using the raw value.
		/// </summary>
		readonly Dictionary<OPCUAEntityReference, ExpressionValueConverter> mapExpressions = new Dictionary<OPCUAEntityReference, ExpressionValueConverter>();
		/// <summary>
		/// Reverse of mapIDReference; a reference without an entry here is never queued for the
		/// client in UpdatePushedData.
		/// </summary>
		readonly Dictionary<OPCUAEntityReference, int> mapReferenceID = new Dictionary<OPCUAEntityReference, int>();
		/// <summary>
		/// Latest value text of each variable under several of its names (browse name, complete
		/// path, relative path, readable name without project), handed to the bucket as formula
		/// input; it is locked on itself, not on _lock.
		/// </summary>
		readonly Dictionary<string, object> mapCurrentValues = new Dictionary<string, object>();
		/// <summary>
		/// Updates waiting for the next flush, at most one per reference, so a later change
		/// replaces an earlier unsent one; locked on itself.
		/// </summary>
		Dictionary<OPCUAEntityReference, PushedData> mapPushedData = new Dictionary<OPCUAEntityReference, PushedData>();
		/// <summary>
		/// References already handed to an expression bucket; AddExpression checks it so a
		/// reference is added only once.
		/// </summary>
		List<OPCUAEntityReference> monitoredReferences = new List<OPCUAEntityReference>();
		/// <summary>
		/// Variables used inside formulas that Item_modifiedExpression has subscribed; it checks
		/// this list so each one is subscribed once.
		/// </summary>
		List<OPCUAEntityReference> listExpressions = new List<OPCUAEntityReference>();
		/// <summary>
		/// Server method reference used by ResetStatistics; InitializeData creates and resolves it.
		/// </summary>
		OPCUAEntityReference RESET_STATISTICS_reference;
		public ImageSource CollapsedImageSource { get { return null; } }
		public ImageSource ExpandedImageSource { get { return null; } }
		public ContextMenu contextMenu { get { return null; } }
		public object Tooltip { get { return null; } }
		public object ContainedObject { get { return null; } }
		public object EntityParent { get { return null; } }
		public string TypeDefinitionString { get { return null; } }
		/// <summary>
		/// Guards the id maps, observer collections, expression maps and the initialized/disposed
		/// flags; mapCurrentValues and mapPushedData use their own locks.
		/// </summary>
		readonly object _lock = new object();
		IDocument documentRoot;
		ScreenDocument doc;
		string sessionString;
		WebNExTHMI.Session.Session session;
		/// <summary>
		/// Set the first time this object attaches its handlers to the local or global bucket, so
		/// AddExpression attaches them once and DereferenceEntityBindings detaches only what was
		/// attached.
		/// </summary>
		bool bLocalBucketSubscribed;
		bool bGlobalBucketSubscribed;
		bool isInitialized;
		readonly IClientProxy _messageSender;
		readonly string _screenPath;
		readonly string _connectionId;
		public readonly string parameterPath;
		readonly string _token;
		readonly string _fullSessionPath;
		/// <summary>
		/// Starts at construction time; IsAlive compares it against the 30-second expiry.
		/// </summary>
		DateTime _lastAccess = DateTime.UtcNow;
		static readonly TimeSpan _expiryDuration = TimeSpan.FromSeconds(30);
		SchedulerEditorDocument SchedulerDocument;
		NestedUnitOfWork UnitOfWork;
		OPCUAEntityReference GET_SCHEDULERS_LIST_reference;
		OPCUAEntityReference GET_SET_SCHEDULER_SETTINGS_reference;
		PropertyObserver<OPCUAEntityReference> onSchedulersListReady;
		bool bSortSchedulers;
		/// <summary>
		/// Output arguments of the last successful GET_SCHEDULERS_LIST call made by
		/// InitSchedulerOnRuntime.
		/// </summary>
		VariantCollection invokeServerMethodResults;
		bool isDisposed;

		/// <summary>
		/// Handles a bucket's ParsedFormula event. For each variable name in the parsed formula, it
		/// finds the matching tag reference in the screen document and subscribes to it once. On
		/// every value change of that variable, it stores the value in mapCurrentValues and passes
		/// the owning expression reference e.reference to UpdatePushedData. For a formula reference
		/// with a valid value, UpdatePushedData then recalculates the formula.
		/// </summary>
		void Item_modifiedExpression(object sender, ExpressionEvent e)
		{
			List<string> lReferenceNames = e.converter.GetAllParsedVariables();
			if (lReferenceNames.Count <= 0)
				return;
			lock (_lock)
			{
				lReferenceNames.ForEach(variable =>
				{
					// An empty result means the name matches no tag, and the variable is skipped.
					string strxml = PlatformComponents.LanroTixComponent.GetTagEntityReference(doc, variable, null, true, false);
					OPCUAEntityReference reference = null;
					if (!string.IsNullOrEmpty(strxml))
						reference = XmlHelper.FromXml<OPCUAEntityReference>(strxml);
					if (reference == null) return;
					// A variable shared by several formulas, or seen again after a reparse, is
					// already in listExpressions and is not subscribed twice.
					if (listExpressions.Contains(reference)) return;
					PropertyObserver<OPCUAEntityReference> observer = new PropertyObserver<OPCUAEntityReference>(reference)
						.RegisterHandler(n => n.MonitoredItemViewModel, n =>
						{
							if (n.MonitoredItemViewModel == null)
								return;
							try
							{
								if (n.MonitoredItemViewModel.NodeIdModel != null && !n.MonitoredItemViewModel.NodeIdModel.IsEventNotifier && n.MonitoredItemViewModel.DataValue?.Value != null)
								{
									// The variable's value is stored and the owning expression
									// reference is recomputed, since only the expression's result
									// is shown to the client.
									UpdateCurrentValue(reference);
									UpdatePushedData(e.reference, n.MonitoredItemViewModel.DataValue);
								}
							}
							catch
							{
							}
							// The previous value observer for this variable, if any, is disposed
							// and replaced, so only one observer feeds the formula per variable.
							PropertyObserver<MonitoredItemViewModel> valueObserver = new PropertyObserver<MonitoredItemViewModel>(n.MonitoredItemViewModel);
							lock (_lock)
							{
								if (lObservers.ContainsKey(reference))
								{
									lObservers[reference].Dispose();
									lObservers.Remove(reference);
								}
								lObservers.Add(reference, valueObserver);
							}
							valueObserver.RegisterHandler(m => m.DataValue, m =>
							{
								if (m.DataValue == null)
									return;
								UpdateCurrentValue(reference);
								UpdatePushedData(e.reference, m.DataValue);
							});
						});
					// The observer is registered before Resolve, so the monitored item assigned
					// while resolving is already seen by the handler.
					lPropertyObserver.Add(observer);
					reference.Resolve(doc.SessionString, doc);
					reference.SetInUse(this, true);
					listExpressions.Add(reference);
				});
			}
		}
		/// <summary>
		/// Stores the variable's value text under each of its names; an invalid or null data value
		/// leaves the previous text in place.
		/// </summary>
		void UpdateCurrentValue(OPCUAEntityReference reference)
		{
			DataValue dataValue = reference.MonitoredItemViewModel.DataValue;
			if (!IsValidDataValue(dataValue))
				return;
			string value = dataValue.Value.ToString();
			lock (mapCurrentValues)
			{
				if (reference.NodeIdViewModel != null)
				{
					mapCurrentValues[reference.NodeIdViewModel.BrowseName.Name] = value;
					mapCurrentValues[reference.NodeIdViewModel.CompletePath] = value;
				}
				else if (!string.IsNullOrEmpty(reference.RelativePath))
					mapCurrentValues[reference.RelativePath] = value;
				mapCurrentValues[reference.HumanReadableNoProject] = value;
			}
		}
		/// <summary>
		/// Bucket result callback. A forward evaluation is queued with bPing true, so
		/// UpdatePushedData queues it directly instead of sending it back to the bucket. A reverse
		/// evaluation (convertBack) is written to the variable, and a write failure is reported to
		/// the client as ValueWriteError.
		/// </summary>
		void OnExpressionEvaluated(object sender, ExpressionEvent e)
		{
			if (!e.convertBack)
			{
				UpdatePushedData(e.reference, e.value as DataValue, true);
				return;
			}
			try
			{
				e.reference.MonitoredItemViewModel.WriteValue(e.value);
			}
			catch (Exception ex)
			{
				_messageSender.SendAsync(ValueWriteErrorMethod, _connectionId, e.reference.HumanReadable, e.value, ex.Message);
			}
		}
		/// <summary>
		/// Local variables use this session's bucket; all others use the static global bucket
		/// shared across sessions.
		/// </summary>
		ExpressionBucket GetExpressionBucket(OPCUAEntityReference reference)
		{
			if (reference.IsLocalVariable)
				return session.LocalExpressionBucket;
			return WebNExTHMI.Session.Session.GlobalExpressionBucket;
		}
		public void KeepAlive()
		{
			_lastAccess = DateTime.UtcNow;
		}

		/// <summary>
		/// E.g. last KeepAlive 29 s ago gives true; 30 s or more gives false.
		/// </summary>
		public bool IsAlive()
		{
			var timeElapsed = DateTime.UtcNow - _lastAccess;
			return timeElapsed < _expiryDuration;
		}
		public bool RequireUserLogin()
		{
			if (doc != null)
				return doc.RequireUserLogin;
			return false;
		}
		public string GetFullPath()
		{
			if (doc != null)
				return doc.FullPath;
			return null;
		}
		/// <summary>
		/// Returns -1 when no document is loaded.
		/// </summary>
		public long DelayUnloadSecs()
		{
			if (doc != null)
				return doc.DelayUnloadSecs;
			return -1;
		}
		public bool KeepAlwaysInMemory()
		{
			if (doc != null)
				return doc.KeepAlwaysInMemory;
			return false;
		}
		/// <summary>
		/// Writes a client value by id. An unknown id or an unconnected variable throws
		/// ArgumentException. For a reference with a formula, the text goes to the bucket with
		/// convertBack true, and the bucket's result is written later through
		/// OnExpressionEvaluated. Otherwise the text is written directly, and a failure is sent to
		/// the client as ValueWriteError instead of being thrown.
		/// </summary>
		public void SetValue(int idreference, string value)
		{
			OPCUAEntityReference reference = null;
			lock (_lock)
			{
				if (mapIDReference.ContainsKey(idreference))
					reference = mapIDReference[idreference];
				if (reference == null)
					throw new ArgumentException(Properties.Resources.CannotFindVariableToSetValue);
				if (reference.MonitoredItemViewModel == null)
					throw new ArgumentException(Properties.Resources.VariableToSetValueNotConnected);
				if (mapExpressions.ContainsKey(reference))
				{
					GetExpressionBucket(reference).CalculateExpression(reference, mapExpressions[reference], value, mapCurrentValues, true);
					return;
				}
			}
			try
			{
				reference.MonitoredItemViewModel.WriteValue(value);
			}
			catch (Exception e)
			{
				_messageSender.SendAsync(ValueWriteErrorMethod, _connectionId, reference.HumanReadable, value, e.Message);
			}
		}
		/// <summary>
		/// Builds id to readable name for the client, with formula and parser error appended for
		/// formula references; returns an empty map until InitializeData has finished.
		/// </summary>
		public IDictionary<int, string> GetReferenceNameList()
		{
			Dictionary<int, string> result = new Dictionary<int, string>();
			if (!isInitialized)
				return result;
			Dictionary<int?, string> lExpressionErrors = new Dictionary<int?, string>();
			lock (_lock)
			{
				foreach (KeyValuePair<OPCUAEntityReference, ExpressionValueConverter> o in mapExpressions)
				{
					if (mapReferenceID.ContainsKey(o.Key))
					{
						string error = o.Value.GetParserError();
						if (!string.IsNullOrEmpty(error))
							lExpressionErrors.Add(mapReferenceID[o.Key], string.Format(ExpressionErrorFormat, o.Value.Formula, error));
						else
							lExpressionErrors.Add(mapReferenceID[o.Key], string.Format(ExpressionFormat, o.Value.Formula));
					}
				}
				foreach (KeyValuePair<int, OPCUAEntityReference> p in mapIDReference)
				{
					if (lExpressionErrors.ContainsKey(p.Key))
						result.Add(p.Key, p.Value.HumanReadable + lExpressionErrors[p.Key]);
					else
						result.Add(p.Key, p.Value.HumanReadable);
				}
			}
			return result;
		}
		/// <summary>
		/// Calls the server's reset-statistics method with the item's resolved node id as the only
		/// input argument. It throws ArgumentException when the id is unknown, the item is not
		/// connected, or the method reference is missing or unresolved.
		/// </summary>
		public void ResetStatistics(int idreference)
		{
			OPCUAEntityReference itemToReset = null;
			lock (_lock)
			{
				if (mapIDReference.ContainsKey(idreference))
					itemToReset = mapIDReference[idreference];
			}
			if (itemToReset == null)
				throw new ArgumentException(Properties.Resources.CannotFindVariableToSetValue);
			if (itemToReset.MonitoredItemViewModel == null)
				throw new ArgumentException(Properties.Resources.VariableToSetValueNotConnected);
			if (RESET_STATISTICS_reference == null)
				throw new ArgumentException(Properties.Resources.ResetStatisticServerMethodNotAvailable);
			if (RESET_STATISTICS_reference.NodeIdViewModel == null)
				throw new ArgumentException(Properties.Resources.ResetStatisticServerMethodNotAvailable);
			VariantCollection inputArguments = new VariantCollection();
			inputArguments.Add(new Variant(itemToReset.MonitoredItemViewModel.monitoredItem.ResolvedNodeId));
			RESET_STATISTICS_reference.NodeIdViewModel.CallMethod(inputArguments.ToArray());
		}

		/// <summary>
		/// Wraps each condition currently active on the referenced item in a ConditionData; the
		/// sort order is passed to GetCurrentConditionStateList.
		/// </summary>
		public List<ConditionData> GetConditionStateList(int idreference, bool bSortByTimeDescending = false)
		{
			OPCUAEntityReference item = null;
			lock (_lock)
			{
				if (mapIDReference.ContainsKey(idreference))
					item = mapIDReference[idreference];
			}
			if (item == null)
				throw new ArgumentException(Properties.Resources.CannotFindVariableToSetValue);
			if (item.MonitoredItemViewModel == null)
				throw new ArgumentException(Properties.Resources.VariableToSetValueNotConnected);

			List<ConditionData> conditionList = new List<ConditionData>();
			IList<ConditionStateViewModel> lActiveConditions = item.MonitoredItemViewModel.GetCurrentConditionStateList(bSortByTimeDescending);
			foreach (ConditionStateViewModel condition in lActiveConditions)
			{
				conditionList.Add(new ConditionData(condition));
			}
			return conditionList;
		}

		/// <summary>
		/// Calls the server's scheduler-list method with the given name, sending an empty string
		/// for null. Each output argument is read as scheduler XML and mapped to
		/// SimpleScheduledEvent_Web. The method returns null when the call throws, and an empty
		/// list when the method reference is unresolved. Entries that deserialize to null are
		/// skipped. The result is ordered by FullName.
		/// </summary>
		public List<SimpleScheduledEvent_Web> InitSchedulerOnRuntime(string schedulerName)
		{
			List<SimpleScheduledEvent_Web> retList = new List<SimpleScheduledEvent_Web>();
			if (GET_SCHEDULERS_LIST_reference != null && GET_SCHEDULERS_LIST_reference.NodeIdViewModel != null)
			{
				try
				{
					invokeServerMethodResults = GET_SCHEDULERS_LIST_reference.NodeIdViewModel.CallMethod((Variant)(schedulerName == null ? string.Empty : schedulerName));
				}
				catch (Exception)
				{
					return null;
				}


				if (invokeServerMethodResults.Count > 0)
				{
					foreach (var xmlScheduler in invokeServerMethodResults)
					{
						var sc = XmlHelper.FromXml<SimpleScheduledEvent>(xmlScheduler.ToString());
						if (sc != null)
						{
							retList.Add(new SimpleScheduledEvent_Web() {
								FullName = sc.FullName,
								SchedulerType = sc.Type.ToString(),
								Time = sc.Time == DateTime.MinValue || sc.Time == DateTime.MaxValue ? (DateTime?)null : sc.Time, //For Scheduler of type Cron, Time and TimeOff should be null because they are not used to store the scheduler information so invalid value is returned. Need to return null here because we cannot pass DateTime.MinValue back to UI because it cannot be deserialized
								TimeOff = sc.Time == DateTime.MinValue || sc.Time == DateTime.MaxValue ? (DateTime?)null : sc.TimeOff,
								Tag = sc.ScheduleVariable == null ? string.Empty : XmlHelper.FromXml<OPCUAEntityReference>(sc.ScheduleVariable).HumanReadable,
								ValueOn = sc.ValueOn,
								ValueOff = sc.ValueOff,
								EnableVar = sc.EnableVariable == null ? string.Empty : XmlHelper.FromXml<OPCUAEntityReference>(sc.EnableVariable).HumanReadable,
								ExecOn = sc.ExecOnAtStartup,
								ExecOff = sc.ExecOffAtStartup,
								AccessRole = sc.AccessRole,
								AccessLevel = sc.AccessLevels,
								AccessMasks = sc.AccessMasks
							});
						}
					}
				}
			}
			if (bSortSchedulers)
				return retList.OrderBy(tt => tt.FullName).ToList();
			else
				return retList.OrderBy(s => s.FullName).ToList();
		}

		/// <summary>
		/// Resolves both scheduler method references against the given session. The observer on the
		/// list reference is disposed and recreated on each call, so only one stays registered.
		/// </summary>
		public void PrepareExecution(string sessionname)
		{
			if (GET_SCHEDULERS_LIST_reference != null)
			{
				if (onSchedulersListReady != null)
				{
					onSchedulersListReady.UnregisterHandler(m => m.NodeIdViewModel);
					onSchedulersListReady.Dispose();
				}
				onSchedulersListReady = new PropertyObserver<OPCUAEntityReference>(GET_SCHEDULERS_LIST_reference);
				onSchedulersListReady.RegisterHandler(m => m.NodeIdViewModel, OnSchedulersListNodeReady);
				GET_SCHEDULERS_LIST_reference.Resolve(sessionname, this.doc);
				GET_SCHEDULERS_LIST_reference.SetInUse(this, true);
			}

			if (GET_SET_SCHEDULER_SETTINGS_reference != null)
			{
				GET_SET_SCHEDULER_SETTINGS_reference.Resolve(sessionname, this.doc);
				GET_SET_SCHEDULER_SETTINGS_reference.SetInUse(this, true);
			}
		}
		/// <summary>
		/// One-shot handler: removes itself as soon as the list method's node model arrives.
		/// </summary>
		void OnSchedulersListNodeReady(OPCUAEntityReference reference)
		{
			onSchedulersListReady.UnregisterHandler(m => m.NodeIdViewModel);
		}
		/// <summary>
		/// Creates the scheduler document at most once per instance. With an empty path it loads
		/// from the root base of the screen document's parent; otherwise it uses the path as a
		/// connection string. It opens a nested unit of work for UpdateScheduler's edits and
		/// returns the existing document on later calls.
		/// </summary>
		private SchedulerEditorDocument GenerateSchedulerDocument(string documentPath)
		{
			if (doc != null && SchedulerDocument == null)
			{
				if (string.IsNullOrEmpty(documentPath))
				{
					Uri uri = new Uri(doc.Parent.rootBase, UriKind.RelativeOrAbsolute);
					SchedulerDocument = SchedulerEditorDocument.FromFile(uri.GetPathString(), null, doc, true, true);
				}
				else
				{
					SchedulerDocument = SchedulerEditorDocument.FromConnectionString(documentPath, doc);
				}
				if (SchedulerDocument != null)
				{
					UnitOfWork = SchedulerDocument.BeginNestedUnitOfWork();
				}
			}
			return SchedulerDocument;
		}
		/// <summary>
		/// Fetches one scheduler by name and copies it into the first MSScheduledAction with that
		/// name and no folder in UnitOfWork, creating a new action when none matches. Only the
		/// first output argument is used. No commit is made here.
		/// </summary>
		public void UpdateScheduler(string schedulerName)
		{
			SimpleScheduledEvent scheduler;

			OPCUAEntityReference r = GET_SCHEDULERS_LIST_reference;
			NodeIdViewModel model = r != null ? r.NodeIdViewModel : null;
			// Returns silently when the list method is not resolved, and likewise when the call
			// yields no output.
			if (model == null)
			{
				return;
			}
			VariantCollection outputArguments = GET_SCHEDULERS_LIST_reference.NodeIdViewModel.CallMethod((Variant)schedulerName);
			if (outputArguments.Count == 0)
			{
				return;
			}
			scheduler = XmlHelper.FromXml<SimpleScheduledEvent>(outputArguments[0].ToString());
			var referencedItemsList = new XPQuery<MSScheduledAction>(UnitOfWork, true);
			List<MSScheduledAction> results = referencedItemsList.Where(a => a.MSFolderAss == null && a.Name == scheduler.FullName).ToList();
			MSScheduledAction action;
			if (results.Count > 0)
			{
				//We've found a match, so now we fill in just the simple properties.
				action = results[0];
			}
			else
			{
				//We didn't find a match, so we'll create a new simple action.
				action = new MSScheduledAction(UnitOfWork);
			}
			action.Fill(scheduler);
		}
		/// <summary>
		/// Acknowledges the item's active conditions whose NodeIdString is in list, or confirms
		/// them when isReset is true; conditions not enabled for that action are skipped. Matching
		/// runs in parallel, and the calls run after ToList, on the calling thread.
		/// </summary>
		public void AckReset(int idreference, string[] list, bool isReset)
		{
			OPCUAEntityReference reference = null;
			lock (_lock)
			{
				if (mapIDReference.ContainsKey(idreference))
					reference = mapIDReference[idreference];
			}
			if (reference == null)
				throw new ArgumentException(Properties.Resources.CannotFindVariableToSetValue);
			if (reference.MonitoredItemViewModel == null)
				throw new ArgumentException(Properties.Resources.VariableToSetValueNotConnected);
			IList<ConditionStateViewModel> lActiveConditions = reference.MonitoredItemViewModel.GetCurrentConditionStateList(false);
			var listNodes = new List<string>(list);
			lActiveConditions.AsParallel().Where(
				c => { return listNodes.Contains(c.NodeIdString); }
				).ToList().ForEach(
				(condition) =>
				{
					if (isReset)
					{
						if (condition.IsEnableCallConfirm)
							condition.CallConfirm(true);
					}
					else if (condition.IsEnableCallAcknowledge)
						condition.CallAcknowledge(true);
				}
			);
		}
		/// <summary>
		/// Flushes queued updates. The queue is copied and cleared under its lock, and the send
		/// happens outside the lock, so changes arriving during the send go into the next batch.
		/// Nothing is sent when the queue is empty.
		/// </summary>
		protected override void IdleExecution()
		{
			if (isDisposed)
				return;
			base.IdleExecution();
			List<PushedData> lPushedData = new List<PushedData>();
			lock (mapPushedData)
			{
				foreach (KeyValuePair<OPCUAEntityReference, PushedData> o in mapPushedData)
					lPushedData.Add(o.Value);
				mapPushedData.Clear();
			}
			if (lPushedData.Count > 0)
				_messageSender.SendAsync(UpdateValuesMethod, _connectionId, lPushedData);
		}
		/// <summary>
		/// One-time setup under _lock; it returns at once when already initialized or disposed. If
		/// the screen file cannot be loaded, the client gets ScreenNotFound with just the file
		/// name, and the object is still marked initialized so the load is not retried.
		/// </summary>
		void InitializeData()
		{
			lock (_lock)
			{
				if (isInitialized)
					return;
				if (isDisposed)
					return;
				if (doc == null)
					doc = ScreenDocument.FromFile(_screenPath, documentRoot);
				if (doc == null)
				{
					string fileName = string.Empty;
					try
					{
						fileName = Path.GetFileName(_screenPath);
					}
					catch
					{
					}
					_messageSender.SendAsync(ScreenNotFoundMethod, _connectionId, fileName);
					isInitialized = true;
					return;
				}
				doc.Parent = documentRoot;
				lSubcribedList.Clear();

				//Process SVG Connections
				foreach (SVGHelper.SVGHelper svgHelper in SVGHelper.DocSVGHelper.ImportSVGTagUsed(doc))
				{
					lSubcribedList.Add(svgHelper.Tag);
					if (mapIDReference.ContainsKey(svgHelper.SVGReferenceId))
						mapIDReference.Remove(svgHelper.SVGReferenceId);
					mapIDReference.Add(svgHelper.SVGReferenceId, svgHelper.Tag);
					if (mapReferenceID.ContainsKey(svgHelper.Tag))
						mapReferenceID[svgHelper.Tag] = svgHelper.SVGReferenceId;
					else
						mapReferenceID.Add(svgHelper.Tag, svgHelper.SVGReferenceId);
					if (string.IsNullOrEmpty(svgHelper.Expression))
						continue;
					if (mapDescrBindings.ContainsKey(svgHelper.Tag))
						mapDescrBindings.Remove(svgHelper.Tag);
					mapDescrBindings.Add(svgHelper.Tag, new Tuple<string, string>(svgHelper.Expression, svgHelper.ReverseExpression));
				}
				if (!string.IsNullOrEmpty(parameterPath))
				{
					// The value Session takes the parameter file from the session instead of from
					// a fixed path; a fixed path is kept as the session's.
					string path = parameterPath == SessionParameterPath ? session.GetParameterPath(_fullSessionPath) : (session.ParameterPath = parameterPath);
					Dictionary<string, string> mapCurrentParameteItems = doc.LoadParameterFile(path);
					lock (_lock)
					{
						// _lock is already held by this thread, so this inner lock is re-entered
						// rather than blocking.
						Parallel.ForEach(lSubcribedList, reference => reference.UpdatePathFromMap(mapCurrentParameteItems));
					}
				}
				sessionString = doc.SessionString;
				doc.UpdateSessionSettings();
				// Created before SubscribeReferences so ResetStatistics can use it as soon as the
				// client has ids.
				RESET_STATISTICS_reference = XmlHelper.FromXml<OPCUAEntityReference>(PlatformComponents.GetResetStatisticsNodeId());
				RESET_STATISTICS_reference.Resolve(sessionString, doc);
				RESET_STATISTICS_reference.SetInUse(this, true);
				SubscribeReferences();
				isInitialized = true;
			}
		}
		internal string GetSessionString()
		{
			return sessionString;
		}
		/// <summary>
		/// Null is invalid; a good status is valid; a non-good status is valid only when it equals
		/// UncertainLastUsableValue.
		/// </summary>
		bool IsValidDataValue(DataValue dataValue)
		{
			if (dataValue == null)
				return false;
			if (StatusCode.IsGood(dataValue.StatusCode))
				return true;
			return dataValue.StatusCode == UncertainLastUsableValue;
		}
		/// <summary>
		/// Queues a value for the client. A valid, non-ping value of a formula reference is not
		/// queued: the bucket recalculates from a copy of the reference's own data value, and the
		/// result returns through OnExpressionEvaluated as a ping. For example, a value of 5 goes
		/// to the bucket, and its result is queued by the ping call. Other values are queued with
		/// the node's access flags, range and engineering units.
		/// </summary>
		void UpdatePushedData(OPCUAEntityReference reference, DataValue dataValue, bool bPing = false)
		{
			if (!bPing && dataValue != null && IsValidDataValue(dataValue))
			{
				lock (_lock)
				{
					if (mapExpressions.ContainsKey(reference) && IsValidDataValue(reference.MonitoredItemViewModel?.DataValue))
					{
						dataValue = new DataValue(reference.MonitoredItemViewModel.DataValue);
						GetExpressionBucket(reference).CalculateExpression(reference, mapExpressions[reference], dataValue, mapCurrentValues, false);
						return;
					}
				}
			}
			// Defaults used when the node model is not resolved yet: all access flags true, range
			// NaN, units null.
			bool isUserReadable = true;
			bool isReadable = true;
			bool isUserWritable = true;
			bool isWritable = true;
			Opc.Ua.Range range = null;
			EUInformation euInformation = null;
			NodeIdViewModel nodeIdViewModel = reference.NodeIdViewModel;
			if (nodeIdViewModel != null)
			{
				isUserReadable = nodeIdViewModel.IsUserReadable;
				isReadable = nodeIdViewModel.IsReadable;
				isUserWritable = nodeIdViewModel.IsUserWritable;
				isWritable = nodeIdViewModel.IsWritable;
				range = nodeIdViewModel.Range;
				euInformation = nodeIdViewModel.EUInformation;
			}
			lock (mapPushedData)
			{
				// Any unsent entry for this reference is dropped, so only the newest value is
				// sent.
				if (mapPushedData.ContainsKey(reference))
					mapPushedData.Remove(reference);
				if (mapReferenceID.ContainsKey(reference))
				{
					mapPushedData.Add(
						reference,
						new PushedData(dataValue, mapReferenceID[reference])
						{
							isUserReadable = isUserReadable,
							isReadable = isReadable,
							isUserWritable = isUserWritable,
							isWritable = isWritable,
							rangeLow = range != null ? range.Low : double.NaN,
							rangeHigh = range != null ? range.High : double.NaN,
							displayName = euInformation != null ? euInformation.DisplayName.ToString() : null,
							description = euInformation != null ? euInformation.Description.ToString() : null,
						});
				}
			}
			// Schedules an idle flush after CacheDelay, so a burst of changes goes out in one
			// UpdateValues call.
			PromoteIdleExecution(PlatformComponents.CacheDelay, false);
		}
		void SubscribeReferences()
		{
			lock (_lock)
			{
				lSubcribedList.ForEach(SubscribeReference);
			}
		}
		/// <summary>
		/// Each reference is bound to its formula only once, and the bucket events are attached
		/// once per bucket, before its first formula is handed in, so that formula's parse is seen.
		/// </summary>
		void AddExpression(OPCUAEntityReference reference)
		{
			// Only references with a formula binding get a converter.
			if (!mapDescrBindings.ContainsKey(reference))
				return;
			if (monitoredReferences.Contains(reference))
				return;
			if (isDisposed)
				return;
			monitoredReferences.Add(reference);
			ExpressionValueConverter converter = new ExpressionValueConverter();
			converter.Formula = mapDescrBindings[reference].Item1;
			converter.ReverseFormula = mapDescrBindings[reference].Item2;
			if (reference.IsLocalVariable)
			{
				if (!bLocalBucketSubscribed)
				{
					bLocalBucketSubscribed = true;
					session.LocalExpressionBucket.ExpressionEvaluated += OnExpressionEvaluated;
					session.LocalExpressionBucket.ParsedFormula += Item_modifiedExpression;
				}
				session.LocalExpressionBucket.AddExpression(reference, converter);
			}
			else
			{
				if (!bGlobalBucketSubscribed)
				{
					bGlobalBucketSubscribed = true;
					WebNExTHMI.Session.Session.GlobalExpressionBucket.ExpressionEvaluated += OnExpressionEvaluated;
					WebNExTHMI.Session.Session.GlobalExpressionBucket.ParsedFormula += Item_modifiedExpression;
				}
				WebNExTHMI.Session.Session.GlobalExpressionBucket.AddExpression(reference, converter);
			}
			// The converter is registered under _lock after the bucket has it, so SetValue and
			// UpdatePushedData only route through the bucket once it can evaluate.
			lock (_lock)
			{
				if (mapExpressions.ContainsKey(reference))
					mapExpressions.Remove(reference);
				mapExpressions.Add(reference, converter);
			}
		}
		/// <summary>
		/// Detaches everything tied to observers and buckets: observers are disposed, every
		/// converter is removed from its bucket, and bucket handlers are unsubscribed. OnDispose
		/// calls it while holding _lock.
		/// </summary>
		void DereferenceEntityBindings()
		{
			lPropertyObserver.ForEach(observer => observer.Dispose());
			lPropertyObserver.Clear();
			lObservers.Values.ToList().ForEach(ob => ob.Dispose());
			lObservers.Clear();
			foreach (KeyValuePair<OPCUAEntityReference, ExpressionValueConverter> pair in mapExpressions)
				GetExpressionBucket(pair.Key).RemoveExpression(pair.Key, pair.Value);
			mapExpressions.Clear();
			if (bLocalBucketSubscribed)
			{
				session.LocalExpressionBucket.ExpressionEvaluated -= OnExpressionEvaluated;
				session.LocalExpressionBucket.ParsedFormula -= Item_modifiedExpression;
			}
			if (bGlobalBucketSubscribed)
			{
				WebNExTHMI.Session.Session.GlobalExpressionBucket.ExpressionEvaluated -= OnExpressionEvaluated;
				WebNExTHMI.Session.Session.GlobalExpressionBucket.ParsedFormula -= Item_modifiedExpression;
			}
			mapDescrBindings.Clear();
			mapIDReference.Clear();
			monitoredReferences.Clear();
		}
		/// <summary>
		/// Sets isDisposed under _lock so InitializeData, AddExpression and IdleExecution stop
		/// working. In-use marks are cleared outside the lock. Then the screen document, the nested
		/// unit of work and the scheduler document are released.
		/// </summary>
		protected override void OnDispose()
		{
			base.OnDispose();
			List<OPCUAEntityReference> list = null;
			lock (_lock)
			{
				isDisposed = true;
				if (isInitialized)
				{
					list = new List<OPCUAEntityReference>(lSubcribedList.Concat(listExpressions));
					lSubcribedList.Clear();
					listExpressions.Clear();
				}
				DereferenceEntityBindings();
			}
			if (list != null)
				list.ForEach(reference => reference.SetInUse(this, false));
			if (RESET_STATISTICS_reference != null)
				RESET_STATISTICS_reference.SetInUse(this, false);
			if (doc != null)
				doc.Dispose();
			if (UnitOfWork != null)
			{
				UnitOfWork.Disconnect();
				UnitOfWork.Dispose();
				UnitOfWork = null;
			}
			if (SchedulerDocument != null)
				SchedulerDocument.Dispose();
			SchedulerDocument = null;
		}
		/// <summary>
		/// Subscribes one reference through two handlers. The monitored-item handler creates the
		/// value observer, adds the expression, pushes the first value and stores it in
		/// mapCurrentValues. The node-model handler captures the browse name and paths that serve
		/// as mapCurrentValues keys.
		/// </summary>
		void SubscribeReference(OPCUAEntityReference reference)
		{
			string browseName = string.Empty;
			string completePath = string.Empty;
			string relativePath = string.Empty;
			PropertyObserver<OPCUAEntityReference> observer = new PropertyObserver<OPCUAEntityReference>(reference)
				.RegisterHandler(n => n.MonitoredItemViewModel, n =>
				{
					if (n.MonitoredItemViewModel == null)
						return;
					PropertyObserver<MonitoredItemViewModel> valueObserver = new PropertyObserver<MonitoredItemViewModel>(n.MonitoredItemViewModel);
					lock (_lock)
					{
						if (lObservers.ContainsKey(reference))
						{
							lObservers[reference].Dispose();
							lObservers.Remove(reference);
						}
						lObservers.Add(reference, valueObserver);
					}
					AddExpression(reference);
					try
					{
						if (n.MonitoredItemViewModel.NodeIdModel != null && !n.MonitoredItemViewModel.NodeIdModel.IsEventNotifier)
						{
							string value = string.Empty;
							if (n.MonitoredItemViewModel.DataValue.Value != null)
							{
								UpdatePushedData(reference, n.MonitoredItemViewModel.DataValue);
								value = n.MonitoredItemViewModel.DataValue.Value.ToString();
							}
							lock (mapCurrentValues)
							{
								if (n.NodeIdViewModel != null)
								{
									mapCurrentValues[browseName] = value;
									mapCurrentValues[completePath] = value;
								}
								else if (!string.IsNullOrEmpty(relativePath))
									mapCurrentValues[relativePath] = value;
								mapCurrentValues[reference.HumanReadableNoProject] = value;
							}
						}
					}
					catch (Exception)
					{
					}
					// Every non-null change is queued first, even with a bad status, so the client
					// sees the status; only valid, non-null values update mapCurrentValues.
					valueObserver.RegisterHandler(m => m.DataValue, m =>
					{
						if (m.DataValue == null)
							return;
						UpdatePushedData(reference, m.DataValue);
						if (!IsValidDataValue(m.DataValue) || m.DataValue.Value == null)
							return;
						try
						{
							if (n.MonitoredItemViewModel.NodeIdModel == null || n.MonitoredItemViewModel.NodeIdModel.IsEventNotifier)
								return;
							string value = m.DataValue.Value.ToString();
							lock (mapCurrentValues)
							{
								if (n.NodeIdViewModel != null)
								{
									mapCurrentValues[browseName] = value;
									mapCurrentValues[completePath] = value;
								}
								else if (!string.IsNullOrEmpty(relativePath))
									mapCurrentValues[relativePath] = value;
								mapCurrentValues[reference.HumanReadableNoProject] = value;
							}
						}
						catch (Exception)
						{
						}
					});
					// When no node model is known yet but an item exists, the initial push is
					// skipped here and left to the node-model handler or later value changes.
					if (n.MonitoredItemViewModel.NodeIdModel == null && n.MonitoredItemViewModel.monitoredItem != null)
						return;
					if (IsValidDataValue(n.MonitoredItemViewModel.DataValue))
						UpdatePushedData(reference, n.MonitoredItemViewModel.DataValue);
				});
			observer.RegisterHandler(n => n.NodeIdViewModel, n =>
			{
				NodeIdViewModel nodeIdViewModel = n.NodeIdViewModel;
				if (nodeIdViewModel == null || nodeIdViewModel.IsEventNotifier)
					return;
				try
				{
					browseName = nodeIdViewModel.BrowseName.Name;
					completePath = nodeIdViewModel.CompletePath;
					relativePath = nodeIdViewModel.RelativePath;
					if (n.MonitoredItemViewModel.NodeIdModel != null && !n.MonitoredItemViewModel.NodeIdModel.IsEventNotifier && n.MonitoredItemViewModel.DataValue.Value != null)
						UpdatePushedData(reference, n.MonitoredItemViewModel.DataValue);
				}
				catch
				{
				}
			});
			lPropertyObserver.Add(observer);
			// Resolve runs after both handlers are registered, so values found while resolving
			// reach them.
			reference.Resolve(sessionString, doc);
			reference.SetInUse(this, true);
			// Queues the current value, or a waiting-for-data status when there is none, so the
			// client gets an entry for this id right away.
			if (reference.MonitoredItemViewModel != null && reference.MonitoredItemViewModel.DataValue != null)
				UpdatePushedData(reference, reference.MonitoredItemViewModel.DataValue);
			else
				UpdatePushedData(reference, new DataValue((StatusCode)BadWaitingForInitialData));
		}
	}
}
