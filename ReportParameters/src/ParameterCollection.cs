/*
 * Holds a list of report parameters and, between PrepareExecution and TerminateExecution, keeps
 * the values of those bound to OPC UA tag references current. PrepareExecution indexes each
 * parameter whose reference is absolute or already resolved, puts its name on a pending list, and
 * watches the reference until it gets a monitored item, then watches that item's data value. Each
 * good value is copied into the parameter, and the first one per name takes the name off the
 * pending list; once the list is empty IsReady turns true and Ready is raised on a thread pool
 * thread. TerminateExecution disposes the observers, releases the references and empties the index
 * and pending list. ObjectLock guards the observer lists and the pending list.
 */
using System;
using System.Collections.Generic;
using ReportParameters.Properties;
using UFInterfaces;
using OPCUAViewModel;
using ViewModelLib;
using Opc.Ua;
using DocumentManager.ComponentService;
using System.Threading;
using System.Linq;
using Utilities;

namespace ReportParameters
{
    /// <summary>
    /// A collection of <see cref="Parameter"/> objects.
    /// </summary>
    public class ParameterCollection : List<Parameter>, IDisposable
    {
        private object ObjectLock = new object();
        /// <summary>
        /// Parameters indexed by name for the current execution; filled by PrepareExecution and
        /// emptied by TerminateExecution.
        /// </summary>
        private Dictionary<string, Parameter> Parameters;
        /// <summary>
        /// Observers on tag references still waiting for a monitored item; each is removed and
        /// disposed when its item arrives.
        /// </summary>
        private List<PropertyObserver<OPCUAEntityReference>> EntityReferenceObservers;
        /// <summary>
        /// Observers on monitored items, one per parameter whose item has arrived; disposed by
        /// TerminateExecution.
        /// </summary>
        private List<PropertyObserver<MonitoredItemViewModel>> MonitoredItemObservers;
        /// <summary>
        /// Names still waiting for their first good data value; IsReady becomes true when this list
        /// empties.
        /// </summary>
        private List<string> addedAsyncParameterNames;
        /// <summary>
        /// Set by PrepareExecution and cleared by TerminateExecution, so a second prepare before a
        /// terminate, or a terminate without a prepare, does nothing.
        /// </summary>
        private bool executing;

        private EventHandler _Ready;
        /// <summary>
        /// Event that indicates that the data values for all OPC UA parameters have been updated.
        /// </summary>
        public event EventHandler Ready
        {
            // Adds the handler without a lock: the new delegate is built from a snapshot and
            // stored only if the field still holds that snapshot, else the loop retries.
            add { EventHandler original, comparand; do { original = _Ready; comparand = original + value; } while (original != System.Threading.Interlocked.CompareExchange(ref _Ready, comparand, original)); }
            remove { EventHandler original, comparand; do { original = _Ready; comparand = original - value; } while (original != System.Threading.Interlocked.CompareExchange(ref _Ready, comparand, original)); }
        }

        private void OnReadyEvent()
        {
            // Copies the field first so a handler removed on another thread between the check and
            // the call cannot leave it null.
            EventHandler handler = _Ready;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private void enumerateParameterNames(List<Parameter> parameters)
        {
            parameters.ForEach(delegate(Parameter c)
            {
                // Dictionary.Add throws ArgumentException if two resolved parameters share a name
                // or the name is already indexed.
                Parameters.Add(c.Name, c);
                this.addedAsyncParameterNames.Add(c.Name);
            });
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterCollection"/> class.
        /// </summary>
        public ParameterCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterCollection"/> class.
        /// </summary>
        /// <param name="collection">The collection whose elements are copied to the new list.</param>
        public ParameterCollection(IEnumerable<Parameter> collection)
            : base(collection)
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterCollection"/> class.
        /// </summary>
        /// <param name="capacity">The number of elements that the new list can initially store.</param>
        public ParameterCollection(int capacity)
            : base(capacity)
        {
            
        }

        /// <summary>
        /// Returns whether this collection contains parameters with unresolved relative entity references.
        /// </summary>
        public bool ContainsRelativeEntityReferences()
        {
            // True when at least one parameter has a relative reference that is not yet resolved;
            // such parameters are skipped by PrepareExecution.
            return this.Where(c => c.TagRef != null && c.TagRef.IsRelative && !c.TagRef.ResolvedItem).ToList<Parameter>().Count > 0;
        }

        private void prepareParameters()
        {
            this.ForEach(prepareParameter);
        }
        
        private void prepareParameter(Parameter underlyingParameter)
        {
            if (underlyingParameter.TagRef == null) return;
            // Replaces the reference with the object read back from its XML form, so observers and
            // resolution below work on that instance.
            string val = XmlHelper.ToXml(underlyingParameter.TagRef);
            underlyingParameter.TagRef = XmlHelper.FromXml<OPCUAEntityReference>(val);
        }

        private void updateParameterValue(string parameterName, MonitoredItemViewModel item)
        {
            // Null items, missing values and values whose status is not good leave the parameter
            // unchanged and do not count toward readiness.
            if (item == null || item.DataValue == null) return;
            if (!StatusCode.IsGood(item.DataValue.StatusCode)) return;
            Parameters[parameterName].Value = item.DataValue.Value;
            lock (ObjectLock)
            {
                // Only the first good value per name changes readiness; later ones just update
                // Value. Example: with A, B and C pending, a value for B leaves two names; after A
                // and C the list is empty and IsReady turns true once.
                if (addedAsyncParameterNames.Contains(parameterName))
                {
                    addedAsyncParameterNames.Remove(parameterName);
                    IsReady = addedAsyncParameterNames.Count == 0;
                }
            }
        }

        /// <summary>
        /// Resolves the parameters' <see cref="OPCUAEntityReference" />s.
        /// </summary>
        /// <param name="SessionString">The session ID of the active OPC UA session.</param>
        /// <param name="EntityReference">The entity reference of the document containing the parameters. Required for relative <see cref=" OPCUAEntityReference"/>s.</param>
        public void PrepareExecution(string SessionString, IEntityReference EntityReference, IDocument parent)
        {
            if (executing) return;
            executing = true;
            if (string.IsNullOrEmpty(SessionString))
                throw new InvalidOperationException("Cannot execute report because of invalid report server connection.");
            if (EntityReference == null)
                throw new InvalidOperationException("Unable to execute report because of invalid tag references.");
            prepareParameters();
            // Set on the field, not the property, so this reset raises no Ready event.
            readyflag = false;
            // Parameters with an unresolved relative reference are left out and are never counted
            // as pending.
            List<Parameter> resolvedParameters = this.Where(c => c.TagRef != null && (!c.TagRef.IsRelative || c.TagRef.ResolvedItem)).ToList<Parameter>();
            if (resolvedParameters.Count > 0)
            {
                if (Parameters == null) Parameters = new Dictionary<string, Parameter>();
                if (addedAsyncParameterNames == null) addedAsyncParameterNames = new List<string>();
                enumerateParameterNames(resolvedParameters);
            }
            // With nothing to watch, IsReady turns true at once, and because it was just reset to
            // false, Ready is still raised.
            if (Parameters == null || Parameters.Count <= 0)
            {
                IsReady = true;
                return;
            }
            foreach (string ParameterName in Parameters.Keys)
            {
                // Anonymous objects give each iteration its own captured name and observer for the
                // closures below.
                var UnderlyingParameter = new
                {
                    paramName = ParameterName
                };
                
                var underlyingParam = new
                {
                    handler = new PropertyObserver<OPCUAEntityReference>(Parameters[UnderlyingParameter.paramName].TagRef)
                };
                lock (ObjectLock)
                {
                    if (EntityReferenceObservers == null) EntityReferenceObservers = new List<PropertyObserver<OPCUAEntityReference>>();
                    EntityReferenceObservers.Add(underlyingParam.handler);
                }
                // One-shot handler: when the reference's monitored item is set it stops watching
                // the reference, swaps its observer for one on the item, and starts following the
                // item's data value.
                underlyingParam.handler.RegisterHandler(p => p.MonitoredItemViewModel, delegate(OPCUAEntityReference reference)
                {
                    underlyingParam.handler.UnregisterHandler(p => p.MonitoredItemViewModel);
                    PropertyObserver<MonitoredItemViewModel> itemObserver = new PropertyObserver<MonitoredItemViewModel>(reference.MonitoredItemViewModel);
                    lock (ObjectLock)
                    {
                        EntityReferenceObservers.Remove(underlyingParam.handler);
                        underlyingParam.handler.Dispose();
                        if (MonitoredItemObservers == null) MonitoredItemObservers = new List<PropertyObserver<MonitoredItemViewModel>>();
                        MonitoredItemObservers.Add(itemObserver);
                    }
                    itemObserver.RegisterHandler(m => m.DataValue, delegate(MonitoredItemViewModel item)
                    {
                        updateParameterValue(UnderlyingParameter.paramName, item);
                    });
                    // Reads the value already present when the item arrives, without waiting for a
                    // change.
                    updateParameterValue(UnderlyingParameter.paramName, reference.MonitoredItemViewModel);
                });
                // Resolve and SetInUse run after the handler is registered, so it is in place
                // while they run.
                Parameters[UnderlyingParameter.paramName].TagRef.Resolve(SessionString, parent);
                Parameters[UnderlyingParameter.paramName].TagRef.SetInUse(EntityReference, true);
            }
        }

        /// <summary>
        /// Sets the OPC UA <see cref="OPCUAEntityReference" />s of the prepared parameters not in use.
        /// </summary>
        /// <param name="EntityReference">The entity reference the parameters were prepared for.</param>
        public void TerminateExecution(IEntityReference EntityReference)
        {            
            if (!executing) return;
            executing = false;
            if (EntityReference == null)
                throw new InvalidOperationException("Unable to execute report because of invalid tag references.");
            object monitor0 = ObjectLock;
            lock(monitor0)
            {
                if (MonitoredItemObservers != null)
                {
                    // Disposes a copy of the list, skipping null entries, then empties the
                    // original.
                    MonitoredItemObservers.ToList<PropertyObserver<MonitoredItemViewModel>>().ForEach(delegate(PropertyObserver<MonitoredItemViewModel> item) { if (item != null) item.Dispose(); });
                    MonitoredItemObservers.Clear();
                }
                if (EntityReferenceObservers != null)
                {
                    EntityReferenceObservers.ToList<PropertyObserver<OPCUAEntityReference>>().ForEach(item => item.Dispose());
                    EntityReferenceObservers.Clear();
                }
                if (Parameters != null)
                {
                    foreach (string p in Parameters.Keys)
                    {
                        // Releases the use marked by PrepareExecution for the same entity
                        // reference.
                        Parameters[p].TagRef.SetInUse(EntityReference,false);
                    }
                    Parameters.Clear();
                }
                // IsReady keeps its value until the next PrepareExecution resets it.
                if (addedAsyncParameterNames != null)
                    addedAsyncParameterNames.Clear();
            }
        }

        /// <summary>
        /// True once every pending parameter has had a good value; the setter acts only on a
        /// change, and only a change to true queues the Ready event on the thread pool, so handlers
        /// run on a pool thread rather than the caller's.
        /// </summary>
        public bool IsReady
        {
            get { return readyflag; }
            private set
            {
                if (readyflag == value) return;
                readyflag = value;
                if (readyflag) ThreadPool.QueueUserWorkItem(signalReadyState);
            }
        }

        private void signalReadyState(object state)
        {
            OnReadyEvent();
        }

        private bool readyflag;

        public void AddNewDefault(string basename=null)
        {
            long counter = 0;
            do
            {
                // Tries names numbered from 1 until one is free; if the resource name with 1 and 2
                // both exist, the new parameter gets number 3.
                basename = string.Format("{0} {1}", Resources.ReportNewParameterName, ++counter);
            }
            while(this.Where(c => c.Name == basename).ToList().Count > 0);
            Add(new Parameter() { Name = basename, Type = ParameterType.String });
        }

        public List<Parameter> GetParameterListStartingWith(string prefix)
        {
            // Uses PLINQ without AsOrdered, so the result order need not match the collection
            // order.
            return this.AsParallel().Where(c => c.Name.StartsWith(prefix)).ToList();
        }

        /// <summary>
        /// Returns whether a parameter with the given name exists in this collection.
        /// </summary>
        /// <param name="key">Parameter name.</param>
        /// <returns>True if an element is found.</returns>
        public bool ContainsKey(string key)
        {
            if (key == null) throw new ArgumentNullException("key");
            // Linear, case-sensitive scan using ordinal string equality.
            return this.Where(c => c.Name == key).Select(c => c.Name).ToList().Count > 0;
        }

        /// <summary>
        /// Gets the first element with the given name.
        /// </summary>
        /// <param name="key">Parameter name.</param>
        /// <returns>First element found with the given name.</returns>
        public Parameter this[string key]
        {
            get
            {
                if (key == null) throw new ArgumentNullException("key");
                // First throws InvalidOperationException when no parameter has the name; with
                // duplicates the earliest one is returned.
                return this.Where(c => c.Name == key).First<Parameter>();
            }
        }

        /// <summary>
        /// Removes all elements from the collection and disposes them.
        /// </summary>
        public new void Clear()
        {
            // Hides List.Clear, so a call through a List<Parameter> reference removes items
            // without disposing them.
            foreach (Parameter p in this) p.Dispose();
            base.Clear();
        }

        public void Dispose()
        {
            // Disposing the collection disposes and removes every parameter.
            Clear();
        }
    }
}
