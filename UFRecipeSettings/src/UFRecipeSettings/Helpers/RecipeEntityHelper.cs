/*
 * Connects a recipe entity to OPC UA nodes so that its values can be read from or written to a
 * server, either through one method call per group or directly through monitored items.
 * PrepareExecution loads the references under a shared lock, resolves them against a session and
 * marks them in use. It can then wait until they are usable. Per-group one-shot timers keep
 * polling whether the method nodes are executable. The Execute overloads check CanExecute and then
 * move the values. TerminateExecution and Dispose undo the setup in reverse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Opc.Ua;
using Utilities;
using ViewModelLib;
using OPCUAViewModel;
using UFInterfaces;
using UFRecipeSettings.UFRecipeModel;
using LanroTix.ComponentService;

using IDocument = DocumentManager.ComponentService.IDocument;

namespace UFRecipeSettings.Helpers
{
    /// <summary>
    /// The instance is bound to one recipe entity and one direction, read or write, fixed at
    /// construction.
    /// </summary>
    public class RecipeEntityHelper : IDisposable
    {
        private readonly IDocument ParentDocument;
        private readonly ILanroTixManager LanroTixService;
        private readonly UFRecipeEntity RecipeEntity;

        /// <summary>
        /// True when constructed with write false; picks the read or write entity reference XML and
        /// the direction of the monitored-item Execute.
        /// </summary>
        private readonly bool RecipeRead;
        /// <summary>
        /// Guards the reference and monitored-item dictionaries and the timer dictionary against
        /// property-change handlers and timer callbacks on other threads.
        /// </summary>
        private readonly object ExecutionSessionLocker;
        /// <summary>
        /// Makes PrepareExecution a no-op until TerminateExecution clears it again.
        /// </summary>
        private bool EntitiesLoaded;

        /// <summary>
        /// Keyed by group ID, the address text before the first dot; holds one method-bearing
        /// reference per group.
        /// </summary>
        private Dictionary<string, OPCUAEntityReference> EntityReferencesDictionary;
        /// <summary>
        /// Holds both group observers, keyed by group ID, and monitored-item observers, keyed by
        /// the Guid's string form, so Dispose can release them all in one pass.
        /// </summary>
        private Dictionary<string, PropertyObserver<OPCUAEntityReference>> OPCUAEntityReferencePropertyObserverDictionary;
        /// <summary>
        /// One one-shot availability-polling timer per group ID.
        /// </summary>
        private Dictionary<string, Timer> MethodEntityResettingTimerDictionary;
        /// <summary>
        /// Only created when PrepareExecution gets a non-zero timeout; it is set when the nodes
        /// become usable and reset when they stop being usable.
        /// </summary>
        private ManualResetEvent ExecutionOPCUAEntityStateAvailableAutoReset;
        /// <summary>
        /// Keyed by each valid recipe value's NodeId, filled in LoadEntityReferences.
        /// </summary>
        private Dictionary<Guid, OPCUAEntityReference> MonitoredItemEntityReferencesDictionary;
        /// <summary>
        /// Holds only those monitored references whose MonitoredItemViewModel has arrived, so
        /// comparing its count with the dictionary above tells whether all are ready.
        /// </summary>
        private Dictionary<Guid, MonitoredItemViewModel> MonitoredItemsDictionary;

        /// <summary>
        /// Milliseconds; used by the address-based Execute when it is called with a timeout of 0.
        /// </summary>
        private int TriggerTimeout;
        /// <summary>
        /// Makes CanExecute return false while an Execute is running.
        /// </summary>
        private bool RecipeExecutionInProgress = false;
        /// <summary>
        /// Last availability computed by ResettingCallback; for recipes with group references only,
        /// CanExecute goes by this value.
        /// </summary>
        private bool OPCUAEntityStateAvailable;
        private bool Disposed = false;

        public RecipeEntityHelper(IDocument parent, ILanroTixManager lanroTixService, UFRecipeEntity recipeEntity, bool write)
        {
            ExecutionSessionLocker = new object();
            ParentDocument = parent;

            LanroTixService = lanroTixService;

            RecipeEntity = recipeEntity;
            RecipeRead = !write;
        }

        public int DefaultTimeout
        {
            get { return TriggerTimeout; }
            set { TriggerTimeout = value; }
        }

        /// <summary>
        /// Loads and resolves the references without waiting for them to become available.
        /// </summary>
        public void PrepareExecution(string sessionname)
        {
            PrepareExecution(sessionname, TimeSpan.Zero);
        }

        /// <summary>
        /// Resolves every reference against the named session and, for a non-zero timeout, blocks
        /// until the nodes are usable or the timeout passes.
        /// </summary>
        public void PrepareExecution(string sessionname, TimeSpan timeout)
        {
            lock (ExecutionSessionLocker)
            {
                // A second call returns at once and does not wait, even if a timeout is given.
                if (EntitiesLoaded)
                {
                    return;
                }

                EntitiesLoaded = true;
                LoadEntityReferences();

                // With TimeSpan.Zero no event exists, so nothing ever signals and the wait at the
                // end is skipped.
                if (timeout != TimeSpan.Zero)
                {
                    ExecutionOPCUAEntityStateAvailableAutoReset = new ManualResetEvent(false);
                }

                #region RefereceResolvement

                // The keys are copied with ToList because handlers fired during Resolve may run
                // while the loop is still going.
                foreach (var referenceID in EntityReferencesDictionary.Keys.ToList())
                {
                    if (EntityReferencesDictionary[referenceID] == null)
                    {
                        return;
                    }

                    if (OPCUAEntityReferencePropertyObserverDictionary == null)
                    {
                        OPCUAEntityReferencePropertyObserverDictionary = new Dictionary<string, PropertyObserver<OPCUAEntityReference>>();
                    }

                    if (MethodEntityResettingTimerDictionary == null)
                    {
                        MethodEntityResettingTimerDictionary = new Dictionary<string, Timer>();
                    }

                    // Each change of NodeIdViewModel re-arms that group's polling timer, so
                    // availability is checked again about one second after the node changes.
                    OPCUAEntityReferencePropertyObserverDictionary[referenceID] =
                        new PropertyObserver<OPCUAEntityReference>(EntityReferencesDictionary[referenceID]).RegisterHandler
                        (
                            n => n.NodeIdViewModel,
                            n => RestartResettingTimer(referenceID)
                        );
                    // Resolving happens after the observer is registered, so a NodeIdViewModel set
                    // during resolution is still seen.
                    EntityReferencesDictionary[referenceID].Resolve(sessionname, ParentDocument);
                    EntityReferencesDictionary[referenceID].SetInUse(RecipeEntity, true);
                }
                #endregion

                #region MonitoringResolvementDisclosureResetting

                // Monitored references get the same treatment as group references, but readiness
                // is tracked by MonitoredItemViewModel arriving instead of by a timer.
                foreach (var id in MonitoredItemEntityReferencesDictionary.Keys.ToList())
                {
                    if (MonitoredItemEntityReferencesDictionary[id] == null)
                    {
                        return;
                    }

                    if (OPCUAEntityReferencePropertyObserverDictionary == null)
                    {
                        OPCUAEntityReferencePropertyObserverDictionary = new Dictionary<string, PropertyObserver<OPCUAEntityReference>>();
                    }

                    if (MonitoredItemsDictionary == null)
                    {
                        MonitoredItemsDictionary = new Dictionary<Guid, MonitoredItemViewModel>();
                    }

                    // The Guid is stored in string form so it can share the observer dictionary
                    // with the group IDs.
                    OPCUAEntityReferencePropertyObserverDictionary[id.ToString()] =
                        new PropertyObserver<OPCUAEntityReference>(MonitoredItemEntityReferencesDictionary[id]).RegisterHandler
                        (
                            n => n.MonitoredItemViewModel,
                            n =>
                            {
                                lock (ExecutionSessionLocker)
                                {
                                    if (Disposed)
                                    {
                                        return;
                                    }
                                    // Remove then Add replaces the entry; a null view model leaves
                                    // the id absent, which lowers the ready count.
                                    if (MonitoredItemsDictionary.ContainsKey(id))
                                    {
                                        MonitoredItemsDictionary.Remove(id);
                                    }
                                    if (n.MonitoredItemViewModel != null)
                                    {
                                        MonitoredItemsDictionary.Add(id, n.MonitoredItemViewModel);
                                    }
                                    // The event is signalled here only for recipes with no group
                                    // references, once every monitored reference has a view model;
                                    // for example, with 3 monitored values, the third arrival sets
                                    // it.
                                    if (ExecutionOPCUAEntityStateAvailableAutoReset != null &&
                                        EntityReferencesDictionary.Count == 0 &&
                                        MonitoredItemsDictionary.Count == MonitoredItemEntityReferencesDictionary.Count)
                                    {
                                        ExecutionOPCUAEntityStateAvailableAutoReset.Set();
                                    }
                                }
                            }
                        );

                    // A view model that already exists before Resolve is taken at once, because
                    // the observer may fire only on later changes.
                    if (MonitoredItemEntityReferencesDictionary[id].MonitoredItemViewModel != null)
                    {
                        MonitoredItemsDictionary[id] = MonitoredItemEntityReferencesDictionary[id].MonitoredItemViewModel;
                        if (ExecutionOPCUAEntityStateAvailableAutoReset != null &&
                            EntityReferencesDictionary.Count == 0 &&
                            MonitoredItemsDictionary.Count == MonitoredItemEntityReferencesDictionary.Count)
                        {
                            ExecutionOPCUAEntityStateAvailableAutoReset.Set();
                        }
                    }

                    MonitoredItemEntityReferencesDictionary[id].Resolve(sessionname, ParentDocument);
                    MonitoredItemEntityReferencesDictionary[id].SetInUse(RecipeEntity, true);
                }
                #endregion
            }

            // Waiting happens outside the lock so that handlers, which take the same lock, can set
            // the event meanwhile.
            if (ExecutionOPCUAEntityStateAvailableAutoReset != null)
            {
                ExecutionOPCUAEntityStateAvailableAutoReset.WaitOne(timeout);
            }
        }

        /// <summary>
        /// Builds both reference dictionaries only if they are null, so they are rebuilt only after
        /// TerminateExecution has nulled them.
        /// </summary>
        private void LoadEntityReferences()
        {
            #region AddressSpaceAndContextMenuEntityReferences

            if (EntityReferencesDictionary == null)
            {
                EntityReferencesDictionary = new Dictionary<string, OPCUAEntityReference>();

                // The recipe's own starting address, then each group's, then each communicated
                // value's, may each add a group ID; the first one found for an ID wins because
                // later ones are skipped by ContainsKey.
                if (!string.IsNullOrEmpty(RecipeEntity.StartingAddress))
                {
                    var tempGroupID = GetGroupID(RecipeEntity.StartingAddress);
                    if (!string.IsNullOrEmpty(tempGroupID) && !EntityReferencesDictionary.ContainsKey(tempGroupID))
                    {
                        var tempOPCUAEntityReference = GetReferencedOpcEntity(tempGroupID);
                        if (tempOPCUAEntityReference != null)
                        {
                            EntityReferencesDictionary[tempGroupID] = tempOPCUAEntityReference;
                        }
                    }
                }

                // Only the Where filter runs in parallel; ToList collects the matches and the
                // ForEach that writes the dictionary runs sequentially.
                RecipeEntity.Groups.AsParallel().Where(recipegroup => !string.IsNullOrEmpty(recipegroup.StartingAddress)).ToList().ForEach(group =>
                {
                    var tempGroupID = GetGroupID(group.StartingAddress);
                    if (!string.IsNullOrEmpty(tempGroupID) && !EntityReferencesDictionary.ContainsKey(tempGroupID))
                    {
                        var tempOPCUAEntityReference = GetReferencedOpcEntity(tempGroupID);
                        if (tempOPCUAEntityReference != null)
                        {
                            EntityReferencesDictionary[tempGroupID] = tempOPCUAEntityReference;
                        }
                    }
                });

                // Only values with UseInCommunication set contribute group IDs.
                RecipeEntity.GetFlatDataValuesCollection().AsParallel().Where(recipevalues =>
                    recipevalues.UseInCommunication && !string.IsNullOrEmpty(recipevalues.StartingAddress)).ToList().ForEach(dataValue =>
                    {
                        var tempGroupID = GetGroupID(dataValue.StartingAddress);
                        if (!string.IsNullOrEmpty(tempGroupID) && !EntityReferencesDictionary.ContainsKey(tempGroupID))
                        {
                            var tempOPCUAEntityReference = GetReferencedOpcEntity(tempGroupID);
                            if (tempOPCUAEntityReference != null)
                            {
                                EntityReferencesDictionary[tempGroupID] = tempOPCUAEntityReference;
                            }
                        }
                    }
                );
            }
            #endregion

            #region MonitoringEntityReferences

            // Values that fail IsTagIOReferenceValid are left out; ToDictionary throws
            // ArgumentException if two valid values share a NodeId.
            if (MonitoredItemEntityReferencesDictionary == null)
            {
                MonitoredItemEntityReferencesDictionary = RecipeEntity.GetFlatDataValuesCollection()
                    .Where(c => c.IsTagIOReferenceValid()).ToDictionary(value => value.NodeId, value => value.TagIODataValue);
            }
            #endregion
        }

        /// <summary>
        /// Replaces the group's timer with a fresh one-shot timer due in 1000 ms and with no
        /// period; ResettingCallback calls this again, so polling continues until Dispose.
        /// </summary>
        private void RestartResettingTimer(string referenceID)
        {
            lock (ExecutionSessionLocker)
            {
                if (Disposed)
                {
                    return;
                }

                if (MethodEntityResettingTimerDictionary.ContainsKey(referenceID))
                {
                    MethodEntityResettingTimerDictionary[referenceID].Dispose();
                }
                // A period of -1 disables repetition, so each timer fires once and the re-arm is
                // explicit.
                MethodEntityResettingTimerDictionary[referenceID] = new Timer(ResettingCallback, referenceID, 1000, -1);
            }
        }

        /// <summary>
        /// Recomputes whether every group method is executable and every monitored item is present,
        /// and updates the cached flag and the event only when the result changes.
        /// </summary>
        private void ResettingCallback(object state)
        {
            var tempGroupID = state as string;
            // The thread-pool thread's priority is lowered during the check and restored
            // afterwards, so the pool thread is returned unchanged.
            var tempPriority = Thread.CurrentThread.Priority;

            try
            {
                Thread.CurrentThread.Priority = ThreadPriority.Lowest;

                // Availability needs every group's method to be executable and, when monitored
                // values exist, every one of them to have its MonitoredItemViewModel.
                bool tempStateAvailable = EntityReferencesDictionary.Values.All(r => r.NodeIdViewModel.IsMethodExecutable) &&
                    (MonitoredItemEntityReferencesDictionary.Count == 0 ||
                     MonitoredItemsDictionary == null ||
                     MonitoredItemEntityReferencesDictionary.Count == MonitoredItemsDictionary.Count);

                // Comparing with the cached value keeps Set and Reset from being repeated every
                // second while nothing changes.
                if (tempStateAvailable != OPCUAEntityStateAvailable)
                {
                    OPCUAEntityStateAvailable = tempStateAvailable;
                    if (ExecutionOPCUAEntityStateAvailableAutoReset != null)
                    {
                        if (OPCUAEntityStateAvailable)
                        {
                            ExecutionOPCUAEntityStateAvailableAutoReset.Set();
                        }
                        else
                        {
                            ExecutionOPCUAEntityStateAvailableAutoReset.Reset();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception during the check, such as a group without a NodeIdViewModel,
                // counts as not available.
                if (OPCUAEntityStateAvailable)
                {
                    OPCUAEntityStateAvailable = false;
                    if (ExecutionOPCUAEntityStateAvailableAutoReset != null)
                    {
                        ExecutionOPCUAEntityStateAvailableAutoReset.Reset();
                    }
                }
            }

            // Restored outside the try so both paths reset the priority.
            Thread.CurrentThread.Priority = tempPriority;

            // Re-arming goes through the lock and stops once Disposed is set.
            RestartResettingTimer(tempGroupID);
        }

        /// <summary>
        /// Returns the text before the first dot, or an empty string without one; "Line1.Speed"
        /// gives "Line1", "Speed" gives "".
        /// </summary>
        private string GetGroupID(string address)
        {
            var groupID = string.Empty;
            var index = address.IndexOf('.');
            if (index == -1)
            {
                return groupID;
            }
            groupID = address.Substring(0, index);
            return groupID;
        }

        /// <summary>
        /// Asks the service for the read or write reference XML of a group and deserializes it; an
        /// empty or null answer yields null, and the group is then left out.
        /// </summary>
        private OPCUAEntityReference GetReferencedOpcEntity(string groupID)
        {
            string entityReferenceXml;
            if (RecipeRead)
            {
                entityReferenceXml = LanroTixService.GetReadValuesEntityReference(ParentDocument, groupID);
            }
            else
            {
                entityReferenceXml = LanroTixService.GetWriteValuesEntityReference(ParentDocument, groupID);
            }

            if (string.IsNullOrEmpty(entityReferenceXml))
            {
                return null;
            }

            return XmlHelper.FromXml<OPCUAEntityReference>(entityReferenceXml);
        }

        /// <summary>
        /// Moves values through the monitored items in the order of the recipe's valid flat values;
        /// values[i] pairs with the i-th item that has a view model.
        /// </summary>
        public ExecutionResult Execute(Variant[] values)
        {
            ExecutionResult tempExecutionResult = new ExecutionResult
            {
                ResultState = false,
            };

            if (!CanExecute())
            {
                return tempExecutionResult;
            }

            // Items without a view model yet are skipped, which makes the list shorter than values
            // and causes the length check to fail.
            List<MonitoredItemViewModel> temMonitoredItemViewModels = new List<MonitoredItemViewModel>();
            lock (ExecutionSessionLocker)
            {
                foreach (var recipeValue in RecipeEntity.GetFlatDataValuesCollection().Where(c => c.IsTagIOReferenceValid()))
                {
                    MonitoredItemViewModel tempItem;
                    if (MonitoredItemsDictionary.TryGetValue(recipeValue.NodeId, out tempItem))
                    {
                        temMonitoredItemViewModels.Add(tempItem);
                    }
                }
            }

            // For example, 4 valid recipe values but only 3 view models gives a count of 3 against
            // 4 values, so it returns failure without touching the server.
            if (temMonitoredItemViewModels.Count != values.Length)
            {
                return new ExecutionResult { ResultState = false };
            }

            try
            {
                RecipeExecutionInProgress = true;

                tempExecutionResult.OutputValues = new Variant[temMonitoredItemViewModels.Count];
                // Reading returns the current monitored value per slot and falls back to the
                // caller's value where none has been received.
                if (RecipeRead)
                {
                    for (int i = 0; i < temMonitoredItemViewModels.Count; i++)
                    {
                        Variant v = new Variant(temMonitoredItemViewModels[i].DataValue?.Value);
                        if (v.Value == null)
                        {
                            v = values[i];
                        }
                        tempExecutionResult.OutputValues[i] = v;
                    }
                }
                else
                {
                    // Writing sends each caller value to its item; OutputValues stays an array of
                    // default Variants.
                    for (int i = 0; i < temMonitoredItemViewModels.Count; i++)
                    {
                        temMonitoredItemViewModels[i].WriteValue(values[i].Value);
                    }
                }
                tempExecutionResult.ResultState = true;
            }
            catch (Exception ex)
            {
                tempExecutionResult.ExceptionInfo = ex;
            }
            finally
            {
                RecipeExecutionInProgress = false;
            }

            return tempExecutionResult;
        }

        /// <summary>
        /// Calls the group method at startAddress, retrying with growing pauses until it succeeds
        /// or the timeout in milliseconds has passed.
        /// </summary>
        public ExecutionResult Execute(string startAddress, Variant[] values, int timeout = 0)
        {
            ExecutionResult tempExecutionResult = new ExecutionResult
            {
                ResultState = false,
            };

            if (!CanExecute())
            {
                return tempExecutionResult;
            }

            // 0 means use DefaultTimeout; a negative value, or a zero default, gives a single
            // attempt.
            if (timeout == 0)
            {
                timeout = DefaultTimeout;
            }

            if (timeout <= 0)
            {
                return Execute_Pvt(startAddress, values);
            }

            DateTime tempTimeout = DateTime.UtcNow.Add(TimeSpan.FromMilliseconds(timeout));

            // The pause doubles while under 1000 ms: 100, 200, 400, 800, then 1600 from then on.
            // With a 1000 ms timeout the attempts start near 0, 100, 300 and 700 ms; after the 800
            // ms pause the deadline has passed and the last failed result is returned.
            int waitInterval = 100;
            while (true)
            {
                tempExecutionResult = Execute_Pvt(startAddress, values);

                if (tempExecutionResult.ResultState)
                    break;

                Thread.Sleep(waitInterval);

                if (waitInterval < 1000)
                    waitInterval *= 2;

                // The deadline is checked after sleeping, so the total wait can go past the
                // timeout by up to one pause.
                if (tempTimeout < DateTime.UtcNow)
                    break;
            }

            return tempExecutionResult;
        }

        /// <summary>
        /// Looks up the group reference by the address's group ID and calls its method with the
        /// values; any failure, including an unknown group, is returned in ExceptionInfo.
        /// </summary>
        private ExecutionResult Execute_Pvt(string startAddress, Variant[] values)
        {
            var tempExecutionResult = new ExecutionResult();

            try
            {
                RecipeExecutionInProgress = true;

                string methodAddress = GetGroupID(startAddress);
                tempExecutionResult.OutputValues = EntityReferencesDictionary[methodAddress].NodeIdViewModel.CallMethod(startAddress, values).ToArray();
                tempExecutionResult.ResultState = true;
            }
            catch (Exception ex)
            {
                tempExecutionResult.ExceptionInfo = ex;
            }
            finally
            {
                RecipeExecutionInProgress = false;
            }

            return tempExecutionResult;
        }

        /// <summary>
        /// No references at all means false; any monitored references mean true; otherwise it needs
        /// the polled availability and a NodeIdViewModel on every group reference.
        /// </summary>
        public bool CanExecute()
        {
            if (Disposed || RecipeExecutionInProgress)
            {
                return false;
            }

            bool result;
            try
            {
                // Before PrepareExecution, or after TerminateExecution, the dictionaries are null,
                // so Count throws and the catch returns false.
                if (EntityReferencesDictionary.Count == 0 && MonitoredItemEntityReferencesDictionary.Count == 0)
                {
                    result = false;
                }
                else if (MonitoredItemEntityReferencesDictionary.Count > 0)
                {
                    result = true;
                }
                else
                {
                    // Only recipes with group references and no monitored values reach this
                    // branch.
                    result = OPCUAEntityStateAvailable;
                    if (result)
                    {
                        foreach (var key in EntityReferencesDictionary.Keys)
                        {
                            if (EntityReferencesDictionary[key] == null || EntityReferencesDictionary[key].NodeIdViewModel == null)
                            {
                                result = false;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Releases the in-use marks and drops the dictionaries so the next PrepareExecution loads
        /// everything again; observers and timers are released only in Dispose.
        /// </summary>
        public void TerminateExecution()
        {
            lock (ExecutionSessionLocker)
            {
                if (!EntitiesLoaded)
                {
                    return;
                }

                EntitiesLoaded = false;

                // In-use marks are cleared before the dictionaries are emptied, since the marks
                // are held on the reference objects themselves.
                if (EntityReferencesDictionary != null)
                {
                    EntityReferencesDictionary.Keys.ToList().ForEach(key => EntityReferencesDictionary[key]?.SetInUse(RecipeEntity, false));
                    EntityReferencesDictionary.Clear();
                    EntityReferencesDictionary = null;
                }

                if (MonitoredItemEntityReferencesDictionary != null)
                {
                    MonitoredItemEntityReferencesDictionary.Keys.ToList().ForEach(key => MonitoredItemEntityReferencesDictionary[key]?.SetInUse(RecipeEntity, false));
                    MonitoredItemsDictionary?.Clear();
                    MonitoredItemEntityReferencesDictionary.Clear();
                    MonitoredItemEntityReferencesDictionary = null;
                }

                if (ExecutionOPCUAEntityStateAvailableAutoReset != null)
                {
                    ExecutionOPCUAEntityStateAvailableAutoReset.Dispose();
                    ExecutionOPCUAEntityStateAvailableAutoReset = null;
                }
            }
        }

        /// <summary>
        /// Stops observers and timers, waits for the running timer callbacks to finish, then tears
        /// down the execution state.
        /// </summary>
        public void Dispose()
        {
            if (Disposed)
            {
                return;
            }

            Disposed = true;

            // Handles are collected inside the lock but waited on outside it, because a callback
            // may be blocked on the same lock in RestartResettingTimer.
            List<WaitHandle> waitHandles = new List<WaitHandle>();

            lock (ExecutionSessionLocker)
            {
                if (OPCUAEntityReferencePropertyObserverDictionary != null)
                {
                    foreach (var observer in OPCUAEntityReferencePropertyObserverDictionary.Values)
                    {
                        observer.Dispose();
                    }

                    OPCUAEntityReferencePropertyObserverDictionary.Clear();
                }

                if (MethodEntityResettingTimerDictionary != null)
                {
                    foreach (var element in MethodEntityResettingTimerDictionary.Values)
                    {
                        // Timer.Dispose(WaitHandle) signals the handle once all queued callbacks
                        // have completed; such a callback then finds Disposed set and does not
                        // re-arm.
                        AutoResetEvent instance = new AutoResetEvent(false);
                        element.Change(0, -1);
                        element.Dispose(instance);
                        waitHandles.Add(instance);
                    }

                    MethodEntityResettingTimerDictionary.Clear();
                }
            }

            if (waitHandles.Count > 0)
            {
                waitHandles.ForEach(handle => handle.WaitOne());
            }

            // Runs after the callbacks have stopped, so none of them reads the dictionaries while
            // they are being cleared.
            TerminateExecution();
        }
    }
}
