/*
 * Turns an OPC UA entity reference into callbacks that report the monitored item's value to recipe
 * execution, either to a foreground action or to a background action that also receives an
 * execution context. RegisterObservers and ReleaseObservers are counted, so only the first
 * registration resolves the reference and builds watchers, and only the last release tears them
 * down. When the reference has no monitored item yet, a watcher on the reference waits for one and
 * then sets up the same value watching. The observer fields are shared with the change handlers
 * and are guarded by observerLock.
 */
using System;
using OPCUAViewModel;
using Opc.Ua;
using UFRecipeExecutionContext;
using ViewModelLib;
using DocumentManager.ComponentService;

namespace OpcUaRecipeBinding
{
    /// <summary>
    /// Each instance serves one entity reference, and its use count lets several users share it.
    /// </summary>
    class MonitoredItemBinding : IDisposable
    {
        /// <summary>
        /// Watches the reference for its monitored item to appear. It exists only while that item
        /// is missing after Resolve.
        /// </summary>
        PropertyObserver<OPCUAEntityReference> opcUAEntityReferenceObserver;
        /// <summary>
        /// Watches the item's DataValue. In monitored mode it forwards every change; otherwise it
        /// fires once and then unhooks itself.
        /// </summary>
        PropertyObserver<MonitoredItemViewModel> monitoredItemViewModelObserver;
        /// <summary>
        /// Exists only in polled mode with a foreground callback, when the item's subscription has
        /// a session parent.
        /// </summary>
        PropertyObserver<SessionViewModel> sessionViewModelObserver;
        private readonly UFRecipeExecuter.UFRecipeExecuter ufRecipeExecuter;
        private readonly OPCUAEntityReference opcUAEntityReference;
        /// <summary>
        /// Foreground callback. It stays null when the second constructor is used.
        /// </summary>
        private readonly Action<MonitoredItemViewModel> functionForOPCReadValueCompletion;
        /// <summary>
        /// Background callback, used only when the foreground one is null; executionContext is
        /// passed along with it.
        /// </summary>
        private readonly Action<MonitoredItemViewModel, RecipeExecutionContext> backgroundFunctionForOPCReadValueCompletion;
        private readonly RecipeExecutionContext executionContext;
        /// <summary>
        /// Both mode flags stay false under the second constructor, so background bindings take the
        /// one-shot DataValue path without a session watch.
        /// </summary>
        private readonly bool subscriptionModeMonitored;
        private readonly bool subscriptionModePolled;
        /// <summary>
        /// Nesting count of RegisterObservers/ReleaseObservers. For example, two registrations take
        /// it 0→1→2 and only the first does work; releases take it 2→1, which does nothing, then
        /// 1→0, which tears down.
        /// </summary>
        private long useCount = 0;

        /// <summary>
        /// Serialises creation and teardown of the three observer fields between registration,
        /// release and the change handlers.
        /// </summary>
        private object observerLock = new object();
        /// <summary>
        /// Makes Dispose act once, so it takes away one use, not all of them.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// monitored true selects monitored mode; false selects polled mode, which also
        /// re-reports on session reconnect.
        /// </summary>
        public MonitoredItemBinding(UFRecipeExecuter.UFRecipeExecuter ufRecipeExecuter, OPCUAEntityReference opcUAEntityReference, Action<MonitoredItemViewModel> functionForOPCReadValueCompletion, bool monitored)
        {
            this.ufRecipeExecuter = ufRecipeExecuter;
            this.opcUAEntityReference = opcUAEntityReference;
            this.functionForOPCReadValueCompletion = functionForOPCReadValueCompletion;
            this.subscriptionModeMonitored = monitored;
            this.subscriptionModePolled = !monitored;
        }

        /// <summary>
        /// Background variant: it has no mode flag and reports a value once, through the one-shot
        /// DataValue handler.
        /// </summary>
        public MonitoredItemBinding(UFRecipeExecuter.UFRecipeExecuter ufRecipeExecuter, OPCUAEntityReference opcUAEntityReference, Action<MonitoredItemViewModel, RecipeExecutionContext> backgroundFunctionForOPCReadValueCompletion, RecipeExecutionContext executionContext)
        {
            this.ufRecipeExecuter = ufRecipeExecuter;
            this.opcUAEntityReference = opcUAEntityReference;
            this.backgroundFunctionForOPCReadValueCompletion = backgroundFunctionForOPCReadValueCompletion;
            this.executionContext = executionContext;
        }

        /// <summary>
        /// Reports BadUnexpectedError while there is no item or no value yet; otherwise it reports
        /// the status of the last DataValue.
        /// </summary>
        public Opc.Ua.StatusCode Quality
        {
            get
            {
                if (opcUAEntityReference.MonitoredItemViewModel == null || opcUAEntityReference.MonitoredItemViewModel.DataValue == null)
                {
                    return Opc.Ua.StatusCodes.BadUnexpectedError;
                }
                else
                {
                    return opcUAEntityReference.MonitoredItemViewModel.DataValue.StatusCode;
                }
            }
        }

        /// <summary>
        /// Resolves the reference, marks it in use for the recipe entity and reports a value that
        /// is already present. It then installs watchers for later values.
        /// </summary>
        public void RegisterObservers()
        {
            // Only the call that lifts the count to 1 acts; later nested calls just count.
            if (System.Threading.Interlocked.Increment(ref useCount) == 1)
            {
                opcUAEntityReference.Resolve(ufRecipeExecuter.RecipeName, ufRecipeExecuter.RecipeDocument);

                // The item is not resolved yet, so the binding waits on the reference instead. The
                // value is reported later by
                // OpcUAEntityReferenceObserver_OnchangedMonitoredItemViewModel.
                if (opcUAEntityReference.MonitoredItemViewModel == null)
                {
                    lock (observerLock)
                    {
                        opcUAEntityReferenceObserver = new PropertyObserver<OPCUAViewModel.OPCUAEntityReference>(opcUAEntityReference);
                        opcUAEntityReferenceObserver.RegisterHandler(entityReference => entityReference.MonitoredItemViewModel, OpcUAEntityReferenceObserver_OnchangedMonitoredItemViewModel);
                    }

                    opcUAEntityReference.SetInUse(ufRecipeExecuter.RecipeDocument.RecipeEntity, true);
                    return;
                }

                opcUAEntityReference.SetInUse(ufRecipeExecuter.RecipeDocument.RecipeEntity, true);

                // IsNotUncertain passes Good and Bad statuses and skips Uncertain ones, which
                // leaves them to a later change.
                if (opcUAEntityReference.MonitoredItemViewModel.DataValue != null && StatusCode.IsNotUncertain(opcUAEntityReference.MonitoredItemViewModel.DataValue.StatusCode))
                {
                    // The foreground callback takes precedence. The background one runs only when
                    // no foreground callback was given.
                    if (functionForOPCReadValueCompletion != null)
                        functionForOPCReadValueCompletion(opcUAEntityReference.MonitoredItemViewModel);
                    else if (backgroundFunctionForOPCReadValueCompletion != null)
                    {
                        backgroundFunctionForOPCReadValueCompletion(opcUAEntityReference.MonitoredItemViewModel, executionContext);
                    }
                }

                lock (observerLock)
                {
                    // The value just reported may have completed the binding's use, which released
                    // it: no watcher is left behind then.
                    if (System.Threading.Interlocked.Read(ref useCount) == 0)
                        return;
                    // Built under the lock so that a concurrent ReleaseObservers either sees no
                    // observer or sees a fully registered one.
                    monitoredItemViewModelObserver = new PropertyObserver<OPCUAViewModel.MonitoredItemViewModel>(opcUAEntityReference.MonitoredItemViewModel);

                    if (subscriptionModeMonitored)
                    {
                        // Monitored mode hands every DataValue change straight to the callback,
                        // with no status filtering.
                        monitoredItemViewModelObserver.RegisterHandler(monitoredItem => monitoredItem.DataValue, functionForOPCReadValueCompletion);
                    }
                    else
                    {
                        // Polled mode also watches session reconnects, so the value is reported
                        // again once the session is Connected.
                        if (subscriptionModePolled && functionForOPCReadValueCompletion != null)
                        {
                            SubscriptionViewModel subscriptionViewModel;
                            // Walks item → subscription → session. A missing parent at either step
                            // skips the session watch.
                            subscriptionViewModel = opcUAEntityReference.MonitoredItemViewModel.GetSubscriptionViewModelParent();
                            SessionViewModel sessionViewModel;
                            sessionViewModel = subscriptionViewModel == null ? null : subscriptionViewModel.GetSessionViewModelParent();

                            if (sessionViewModel != null)
                            {
                                sessionViewModelObserver = new PropertyObserver<OPCUAViewModel.SessionViewModel>(sessionViewModel);
                                sessionViewModelObserver.RegisterHandler(session => session.Connected, OnSessionViewModelChanged);
                            }
                        }

                        // One-shot path: the handler ignores null or Uncertain values, unhooks
                        // itself and then reports.
                        monitoredItemViewModelObserver.RegisterHandler(monitoredItem => monitoredItem.DataValue, OnMonitoredItemViewModelDataValueChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Undoes RegisterObservers. Only the call that brings the count to 0 clears the in-use
        /// mark and drops every watcher.
        /// </summary>
        public void ReleaseObservers()
        {
            if (System.Threading.Interlocked.Decrement(ref useCount) == 0)
            {
                opcUAEntityReference.SetInUse(ufRecipeExecuter.RecipeDocument.RecipeEntity, false);

                // Each observer is unregistered, disposed and nulled. The lock keeps this from
                // interleaving with handlers that create or dispose the same fields.
                lock (observerLock)
                {
                    if (sessionViewModelObserver != null)
                    {
                        sessionViewModelObserver.UnregisterHandler(session => session.Connected);
                        sessionViewModelObserver.Dispose();
                        sessionViewModelObserver = null;
                    }

                    if (monitoredItemViewModelObserver != null)
                    {
                        monitoredItemViewModelObserver.UnregisterHandler(monitoredItem => monitoredItem.DataValue);
                        monitoredItemViewModelObserver.Dispose();
                        monitoredItemViewModelObserver = null;
                    }

                    if (opcUAEntityReferenceObserver != null)
                    {
                        opcUAEntityReferenceObserver.UnregisterHandler(entityReference => entityReference.MonitoredItemViewModel);
                        opcUAEntityReferenceObserver.Dispose();
                        opcUAEntityReferenceObserver = null;
                    }
                }
            }
        }

        /// <summary>
        /// Releases one use. A binding registered twice still holds one use after Dispose.
        /// </summary>
        public void Dispose()
        {
            if (disposed == true)
                return;
            disposed = true;
            ReleaseObservers();
        }

        /// <summary>
        /// Registered only in polled mode with a foreground callback, so that callback is set here.
        /// It ignores disconnects and reports the current item on each transition to Connected.
        /// </summary>
        private void OnSessionViewModelChanged(SessionViewModel sessionVM)
        {
            if (sessionVM.Connected == false)
                return;
            functionForOPCReadValueCompletion(opcUAEntityReference.MonitoredItemViewModel);
        }

        /// <summary>
        /// Fires on DataValue changes outside monitored mode and reports the first value that is
        /// present and not Uncertain.
        /// </summary>
        private void OnMonitoredItemViewModelDataValueChanged(MonitoredItemViewModel monitoredItemViewModel)
        {
            if (monitoredItemViewModel.DataValue == null)
                return;

            if (!Opc.Ua.StatusCode.IsNotUncertain(monitoredItemViewModel.DataValue.StatusCode))
                return;

            // The watcher is unhooked before reporting, so later changes do not report again. The
            // field itself is not cleared here.
            lock (observerLock)
            {
                if (monitoredItemViewModelObserver != null)
                {
                    monitoredItemViewModelObserver.UnregisterHandler(monitoredItem => monitoredItem.DataValue);
                    monitoredItemViewModelObserver.Dispose();
                }
            }

            // Same callback precedence as in RegisterObservers: foreground first, background
            // otherwise.
            if (functionForOPCReadValueCompletion != null)
                functionForOPCReadValueCompletion(monitoredItemViewModel);
            else if (backgroundFunctionForOPCReadValueCompletion != null)
            {
                backgroundFunctionForOPCReadValueCompletion(monitoredItemViewModel, executionContext);
            }
        }

        /// <summary>
        /// Runs when the reference's MonitoredItemViewModel changes after a deferred
        /// RegisterObservers. The parameter is the observed reference and shadows the field.
        /// </summary>
        private void OpcUAEntityReferenceObserver_OnchangedMonitoredItemViewModel(OPCUAEntityReference opcUAEntityReference)
        {
            lock (observerLock)
            {
                // Acts only once an item is present and the reference watcher is still held. It
                // then swaps that watcher for item watchers built as in RegisterObservers.
                if (this.opcUAEntityReferenceObserver != null && opcUAEntityReference.MonitoredItemViewModel != null)
                {
                    opcUAEntityReferenceObserver.UnregisterHandler(entityReference => entityReference.MonitoredItemViewModel);
                    opcUAEntityReferenceObserver.Dispose();

                    monitoredItemViewModelObserver = new PropertyObserver<OPCUAViewModel.MonitoredItemViewModel>(opcUAEntityReference.MonitoredItemViewModel);

                    if (subscriptionModeMonitored)
                    {
                        monitoredItemViewModelObserver.RegisterHandler(monitoredItem => monitoredItem.DataValue, functionForOPCReadValueCompletion);
                    }
                    else
                    {
                        if (subscriptionModePolled && functionForOPCReadValueCompletion != null)
                        {
                            SubscriptionViewModel subscriptionViewModel;
                            // Reads the item through the field, which is the same reference the
                            // observer was created for.
                            subscriptionViewModel = this.opcUAEntityReference.MonitoredItemViewModel.GetSubscriptionViewModelParent();
                            SessionViewModel sessionViewModel;
                            sessionViewModel = subscriptionViewModel == null ? null : subscriptionViewModel.GetSessionViewModelParent();

                            if (sessionViewModel != null)
                            {
                                sessionViewModelObserver = new PropertyObserver<OPCUAViewModel.SessionViewModel>(sessionViewModel);
                                sessionViewModelObserver.RegisterHandler(session => session.Connected, OnSessionViewModelChanged);
                            }
                        }

                        monitoredItemViewModelObserver.RegisterHandler(monitoredItem => monitoredItem.DataValue, OnMonitoredItemViewModelDataValueChanged);
                    }
                }
            }

            // After the watchers are installed, a value that is already present and not Uncertain
            // is reported at once. Otherwise the DataValue watcher waits for one.
            if (opcUAEntityReference.MonitoredItemViewModel == null || opcUAEntityReference.MonitoredItemViewModel.DataValue == null)
                return;

            if (!StatusCode.IsNotUncertain(opcUAEntityReference.MonitoredItemViewModel.DataValue.StatusCode))
                return;

            if (functionForOPCReadValueCompletion != null)
                functionForOPCReadValueCompletion(opcUAEntityReference.MonitoredItemViewModel);
            else if (backgroundFunctionForOPCReadValueCompletion != null)
            {
                backgroundFunctionForOPCReadValueCompletion(opcUAEntityReference.MonitoredItemViewModel, executionContext);
            }
        }
    }
}
