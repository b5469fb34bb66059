/*
 * Binds to an OPC UA entity reference's monitored item and hands that item to a caller-supplied
 * callback once it carries a value whose status is not uncertain. Attach is reference-counted: the
 * first call resolves the reference and marks it in use. If the monitored item already exists,
 * Attach delivers a usable value at once and then observes DataValue; if not, it observes the
 * reference until the item appears, and OnMonitoredItemViewModelChanged then does the same setup.
 * All observers are created and torn down under one lock, and the matching last Detach clears the
 * in-use mark and disposes them.
 */
using Opc.Ua;
using OPCUAViewModel;
using System;
using System.Threading;
using UFRecipeExecutionContext;

namespace OpcUaEntityBinding
{
    internal class EntityReferenceBinder : IDisposable
    {
        /// <summary>
        /// Watches the reference's MonitoredItemViewModel while it is still null after resolution;
        /// OnMonitoredItemViewModelChanged disposes it once an item appears, and Detach disposes it
        /// otherwise.
        /// </summary>
        private ViewModelLib.PropertyObserver<OPCUAEntityReference> _opcUAEntityReferencePropObserver;

        private ViewModelLib.PropertyObserver<MonitoredItemViewModel> _mivPropObserver;

        /// <summary>
        /// Created only in reconnect mode, and only when the item has both a subscription parent
        /// and a session parent.
        /// </summary>
        private ViewModelLib.PropertyObserver<SessionViewModel> _sessionPropObserver;

        private readonly UFRecipeExecuter.UFRecipeExecuter mParent;

        private readonly OPCUAEntityReference mRef;

        private readonly Action<MonitoredItemViewModel> mdelegate;

        private readonly Action<MonitoredItemViewModel, RecipeExecutionContext> mEventHandler;

        private readonly RecipeExecutionContext mPackage;

        /// <summary>
        /// Set only by the first constructor, always opposite to CallbackOnReconnect; the second
        /// constructor leaves both false, so it always takes the one-shot OnDataValueChanged path
        /// with no session observer.
        /// </summary>
        private readonly bool bCallbackOnDataChanged;

        private readonly bool CallbackOnReconnect;

        /// <summary>
        /// Counts nested Attach calls; only the 0→1 and 1→0 transitions do any work.
        /// </summary>
        private long _useCount;

        /// <summary>
        /// Guards the three observer fields, which Attach, Detach and the property-change handlers
        /// all replace or dispose.
        /// </summary>
        private object mutex;

        private bool _disposed;

        /// <summary>
        /// Status of the current value, or a fixed status code when there is no monitored item or
        /// no value yet.
        /// </summary>
        public StatusCode Quality
        {
            get
            {
                if (mRef.MonitoredItemViewModel != null)
                {
                    if (mRef.MonitoredItemViewModel.DataValue != null)
                    {
                        return mRef.MonitoredItemViewModel.DataValue.StatusCode;
                    }
                    return 2150760448u;
                }
                return 2150760448u;
            }
        }

        /// <summary>
        /// When callbackOnDataChanged is true the callback fires on every DataValue change; when
        /// false it fires once on the first usable value and again whenever the session reconnects.
        /// </summary>
        public EntityReferenceBinder(UFRecipeExecuter.UFRecipeExecuter parent, OPCUAEntityReference entityReference, Action<MonitoredItemViewModel> callback, bool callbackOnDataChanged)
        {
            mutex = new object();
            mParent = parent;
            mRef = entityReference;
            mdelegate = callback;
            bCallbackOnDataChanged = callbackOnDataChanged;
            CallbackOnReconnect = !callbackOnDataChanged;
        }

        /// <summary>
        /// The handler also receives the execution context passed here on every call.
        /// </summary>
        public EntityReferenceBinder(UFRecipeExecuter.UFRecipeExecuter parent, OPCUAEntityReference entityReference, Action<MonitoredItemViewModel, RecipeExecutionContext> eventHandler, RecipeExecutionContext inPackage)
        {
            mutex = new object();
            mParent = parent;
            mRef = entityReference;
            mEventHandler = eventHandler;
            mPackage = inPackage;
        }

        public void Attach()
        {
            // Only the first Attach proceeds; for example, two Attach calls followed by one Detach
            // leave the binding active.
            if (Interlocked.Increment(ref _useCount) != 1)
            {
                return;
            }
            mRef.Resolve(mParent.TheExecutionContext, mParent.RecipeDocument);
            // The item is not available yet, so setup finishes in OnMonitoredItemViewModelChanged
            // when the reference raises a change.
            if (mRef.MonitoredItemViewModel == null)
            {
                lock (mutex)
                {
                    _opcUAEntityReferencePropObserver = new ViewModelLib.PropertyObserver<OPCUAEntityReference>(mRef);
                    _opcUAEntityReferencePropObserver.RegisterHandler((OPCUAEntityReference m) => m.MonitoredItemViewModel, OnMonitoredItemViewModelChanged);
                }
                mRef.SetInUse(mParent.RecipeDocument.RecipeEntity, value: true);
                return;
            }
            mRef.SetInUse(mParent.RecipeDocument.RecipeEntity, value: true);
            // A usable value that already exists is delivered immediately instead of waiting for
            // the next change; mdelegate takes priority over mEventHandler.
            if (mRef.MonitoredItemViewModel.DataValue != null && StatusCode.IsNotUncertain(mRef.MonitoredItemViewModel.DataValue.StatusCode))
            {
                if (mdelegate != null)
                {
                    mdelegate(mRef.MonitoredItemViewModel);
                }
                else if (mEventHandler != null)
                {
                    mEventHandler(mRef.MonitoredItemViewModel, mPackage);
                }
            }
            lock (mutex)
            {
                _mivPropObserver = new ViewModelLib.PropertyObserver<MonitoredItemViewModel>(mRef.MonitoredItemViewModel);
                if (bCallbackOnDataChanged)
                {
                    // Data-changed mode: the observer calls mdelegate directly for every change,
                    // with no status filtering.
                    _mivPropObserver.RegisterHandler((MonitoredItemViewModel m) => m.DataValue, mdelegate);
                }
                else
                {
                    // Reconnect mode: the current item is delivered again each time its session
                    // becomes connected.
                    if (CallbackOnReconnect && mdelegate != null)
                    {
                        SubscriptionViewModel subscriptionViewModel = mRef.MonitoredItemViewModel.GetSubscriptionViewModelParent();
                        if (subscriptionViewModel != null)
                        {
                            SessionViewModel sessionViewModelParent = subscriptionViewModel.GetSessionViewModelParent();
                            if (sessionViewModelParent != null)
                            {
                                _sessionPropObserver = new ViewModelLib.PropertyObserver<SessionViewModel>(sessionViewModelParent);
                                _sessionPropObserver.RegisterHandler((SessionViewModel m) => m.Connected, OnSessionConnectedChanged);
                            }
                        }
                    }
                    // One-shot handler that ignores missing or uncertain values.
                    _mivPropObserver.RegisterHandler((MonitoredItemViewModel m) => m.DataValue, OnDataValueChanged);
                }
            }
        }

        public void Detach()
        {
            if (Interlocked.Decrement(ref _useCount) != 0)
            {
                return;
            }
            // Clears the in-use mark first, then removes the observers.
            mRef.SetInUse(mParent.RecipeDocument.RecipeEntity, value: false);
            lock (mutex)
            {
                // Each observer is unregistered, disposed and nulled so that a later first Attach
                // builds fresh ones.
                if (_sessionPropObserver != null)
                {
                    _sessionPropObserver.UnregisterHandler((SessionViewModel r) => r.Connected);
                    _sessionPropObserver.Dispose();
                    _sessionPropObserver = null;
                }
                if (_mivPropObserver != null)
                {
                    _mivPropObserver.UnregisterHandler((MonitoredItemViewModel r) => r.DataValue);
                    _mivPropObserver.Dispose();
                    _mivPropObserver = null;
                }
                if (_opcUAEntityReferencePropObserver != null)
                {
                    _opcUAEntityReferencePropObserver.UnregisterHandler((OPCUAEntityReference r) => r.MonitoredItemViewModel);
                    _opcUAEntityReferencePropObserver.Dispose();
                    _opcUAEntityReferencePropObserver = null;
                }
            }
        }

        public void Dispose()
        {
            // Repeated Dispose calls do not call Detach again.
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            Detach();
        }

        private void OnSessionConnectedChanged(SessionViewModel session)
        {
            // Only a transition to connected triggers the callback, and it receives the monitored
            // item, not the session.
            if (session.Connected)
            {
                mdelegate(mRef.MonitoredItemViewModel);
            }
        }

        private void OnDataValueChanged(MonitoredItemViewModel monitoredItem)
        {
            // Missing or uncertain values are ignored and the observer stays registered, waiting
            // for a better value.
            if (monitoredItem.DataValue == null || !StatusCode.IsNotUncertain(monitoredItem.DataValue.StatusCode))
            {
                return;
            }
            // The first accepted value stops DataValue observation, so this path calls the
            // callback once per attach.
            lock (mutex)
            {
                if (_mivPropObserver != null)
                {
                    _mivPropObserver.UnregisterHandler((MonitoredItemViewModel r) => r.DataValue);
                    _mivPropObserver.Dispose();
                }
            }
            if (mdelegate != null)
            {
                mdelegate(monitoredItem);
            }
            else if (mEventHandler != null)
            {
                mEventHandler(monitoredItem, mPackage);
            }
        }

        private void OnMonitoredItemViewModelChanged(OPCUAEntityReference entityReference)
        {
            lock (mutex)
            {
                // Notifications that arrive while the item is still null are skipped, which keeps
                // the reference observer alive until an item appears.
                if (_opcUAEntityReferencePropObserver != null && entityReference.MonitoredItemViewModel != null)
                {
                    _opcUAEntityReferencePropObserver.UnregisterHandler((OPCUAEntityReference r) => r.MonitoredItemViewModel);
                    _opcUAEntityReferencePropObserver.Dispose();
                    // Mirrors the second half of Attach, now that the item exists.
                    _mivPropObserver = new ViewModelLib.PropertyObserver<MonitoredItemViewModel>(entityReference.MonitoredItemViewModel);
                    if (bCallbackOnDataChanged)
                    {
                        _mivPropObserver.RegisterHandler((MonitoredItemViewModel m) => m.DataValue, mdelegate);
                    }
                    else
                    {
                        if (CallbackOnReconnect && mdelegate != null)
                        {
                            SubscriptionViewModel subscriptionViewModel = mRef.MonitoredItemViewModel.GetSubscriptionViewModelParent();
                            if (subscriptionViewModel != null)
                            {
                                SessionViewModel sessionViewModelParent = subscriptionViewModel.GetSessionViewModelParent();
                                if (sessionViewModelParent != null)
                                {
                                    _sessionPropObserver = new ViewModelLib.PropertyObserver<SessionViewModel>(sessionViewModelParent);
                                    _sessionPropObserver.RegisterHandler((SessionViewModel m) => m.Connected, OnSessionConnectedChanged);
                                }
                            }
                        }
                        _mivPropObserver.RegisterHandler((MonitoredItemViewModel m) => m.DataValue, OnDataValueChanged);
                    }
                }
            }
            // After the observers are rewired, the current value is delivered at once if present
            // and not uncertain, as Attach does.
            if (entityReference.MonitoredItemViewModel == null)
            {
                return;
            }
            if (entityReference.MonitoredItemViewModel.DataValue == null || !StatusCode.IsNotUncertain(entityReference.MonitoredItemViewModel.DataValue.StatusCode))
            {
                return;
            }
            if (mdelegate != null)
            {
                mdelegate(entityReference.MonitoredItemViewModel);
            }
            else if (mEventHandler != null)
            {
                mEventHandler(entityReference.MonitoredItemViewModel, mPackage);
            }
        }
    }
}
