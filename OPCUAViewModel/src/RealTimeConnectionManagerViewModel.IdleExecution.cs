/*
 * Drives a connection's lifecycle from a periodic idle callback and provides locked lookups of
 * node and monitored-item view models. Each IdleExecution pass checks the session and does one of
 * four things: waits for data types, builds a subscription through
 * updateConnectionFromDescription, refreshes item settings while monitoring, or resets state and
 * retries the session when disconnected. The lookups read NodeIdsByText, NodeIdViewModelsByNodeId
 * and _monitoredNodeIdViewModels under lockObject. Disposal is deferred: RequestDispose sets a
 * flag and schedules a pass, and that pass disposes the object and stops rescheduling.
 */
using Opc.Ua;
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModelLib;
using OPCUAUtilities;
using Utilities;
using OPCUAViewModel.Properties;

namespace OPCUAViewModel
{
    public partial class RealTimeConnectionManagerViewModel : TreeViewItemViewModel, UFInterfaces.IEntityReference
    {
        internal NodeIdViewModel GetNodeIdModel(string browseName, string fullName)
        {
            // The key is built from the full name and then the browse name, in that order; a pair
            // with no entry yields null.
            string key = GetItemInstanceString(fullName, browseName);
            NodeIdViewModel ret;

            lock (lockObject)
            {
                if (!NodeIdsByText.ContainsKey(key))
                {
                    ret = null;
                }
                else
                {
                    ret = NodeIdsByText[key];
                }
            }
            return ret;
        }

        internal NodeIdViewModel GetNodeIdModel(Opc.Ua.NodeId nodeId)
        {
            NodeIdViewModel ret;
            lock (lockObject)
            {
                // A NodeId that was never registered returns null rather than throwing from the
                // indexer.
                if (NodeIdViewModelsByNodeId.ContainsKey(nodeId))
                {
                    return NodeIdViewModelsByNodeId[nodeId];
                }
                ret = null;
            }
            return ret;
        }
        internal MonitoredItemViewModel GetMonitoredItemViewModel(string browseName, string fullName)
        {
            // This is a two-step lookup: the text key finds the NodeIdViewModel, whose nodeId,
            // cast to NodeId, keys the monitored map. It returns null if either step misses, and
            // an empty key skips the lock.
            string key = GetItemInstanceString(fullName, browseName);
            if (!string.IsNullOrEmpty(key))
            {
                lock (lockObject)
                {
                    if (NodeIdsByText.ContainsKey(key) && _monitoredNodeIdViewModels.ContainsKey((NodeId)NodeIdsByText[key].nodeId))
                    {
                        return _monitoredNodeIdViewModels[(NodeId)NodeIdsByText[key].nodeId];
                    }
                }
            }
            return null;
        }
        internal MonitoredItemViewModel GetMonitoredItemViewModel(Opc.Ua.NodeId nodeId)
        {
            if (!Opc.Ua.NodeId.IsNull(nodeId))
            {
                lock (lockObject)
                {
                    if (_monitoredNodeIdViewModels.ContainsKey(nodeId))
                    {
                        return _monitoredNodeIdViewModels[nodeId];
                    }
                }
            }
            return null;
        }

        void updateConnectionFromDescription()
        {
            // IsReconnecting is a re-entry guard, so only one build runs at a time. It is set
            // before any work and cleared again on subscription failure or once monitoring starts.
            if (IsReconnecting || session == null)
            {
                return;
            }
            IsReconnecting = true;
            if (NamespacesUris == null)
            {
                // Namespace URIs are taken from the session only the first time.
                NamespacesUris = session.NamespaceUris;
            }

            SessionSettings settings = GetSession(sessionName);
            if (settings == null)
            {
                return;
            }

            AppNameSettings app = null;
            Dictionary<string, AppNameSettings> map = settings.MapAppNameSettings;
            if (map != null)
            {
                //get parent
                if (map.Count == 0 && !string.IsNullOrEmpty(settings.ParentTitle))
                {
                    SessionSettings parent = GetSession(settings.ParentTitle);
                    if (parent != null)
                    {
                        map = parent.MapAppNameSettings;
                    }
                }
                // Takes the first entry passing HasAppNameKey, or null when none matches, so the
                // session-level settings apply.
                app = map.Where<KeyValuePair<string, AppNameSettings>>(HasAppNameKey).Select<KeyValuePair<string, AppNameSettings>, AppNameSettings>(x => x.Value).FirstOrDefault<AppNameSettings>();
            }

            subscription = session.CreateSubscription(string.Format(Resource.NormalSubscriptionName, HostName, AppName), app != null ? app.UsePollingRead : false);
            if (subscription == null)
            {
                // Clearing the guard lets a later pass retry the build after about 2000 ms.
                IsReconnecting = false;
                this.PromoteIdleExecution(2000, false);
                return;
            }

            //set subscription settings
            if (app != null)
            {
                //overwrite data by current app name
                subscription.PublishingInterval = app.PublishingInterval;
            }
            else
            {
                subscription.PublishingInterval = settings.PublishingInterval;
            }
            subscription.PublishingEnabled = PublishEnabled;
            // A failed Modify only records its message; setup continues with operation limits and
            // redundancy state.
            try
            {
                subscription.subscription.Modify();
            }
            catch (Exception ex)
            {
                LastMessage = ex.Message;
            }
            ReadOperationLimits();
            ReadRedundancyState();
            // Monitoring starts only when IsBusy holds, so later passes take the monitoring branch
            // instead of rebuilding.
            if (IsBusy)
            {
                IsMonitoring = true;
                IsReconnecting = false;
            }
            this.PromoteIdleExecution(200, false);
        }

        protected override void IdleExecution()
        {
            if (IsDisposeRequested)
            {
                // A request from RequestDispose disposes the base object on the next idle tick, ahead
                // of the disposed check.
                base.Dispose();
            }
            // Returning here without scheduling another pass ends the idle loop.
            if (isDisposed)
            {
                return;
            }

            // Until data types are fetched, none of the connection branches run.
            if (session != null && !session.DataTypeFetched)
            {
                this.PromoteIdleExecution(1000, false);
            }
            else if (!IsMonitoring && session != null && session.Connected)
            {
                updateConnectionFromDescription();
            }
            else if (IsMonitoring && session != null && session.Connected)
            {
                ResetSessionState(true);
                ReloadItemSettings(false);
                this.PromoteIdleExecution(2000, false);
            }
            else
            {
                // This branch covers a missing or disconnected session. A monitoring session also
                // reloads settings and prunes dead connections, and if EnsureSession fails, a
                // connection error is flagged.
                ResetSessionState(false);
                if (IsMonitoring && session != null)
                {
                    ReloadItemSettings(false);
                    CleanDeadConnections(false);
                }
                if (!EnsureSession() || !session.Connected)
                {
                    SetServerConnectionError(true);
                }
            }

            // IsSessionLoaded is one-shot: it is cleared first, so identity renewal and the
            // shutdown subscription happen once per load.
            if (IsSessionLoaded && session != null && session.Connected)
            {
                IsSessionLoaded = false;
                RenewIdentity();
                ConfigureShutdownSubscription();
                SetServerConnectionError(!HasActiveConnections());
            }
            // Every pass reaching here asks for another pass in 1000 ms.
            this.PromoteIdleExecution(1000, false);
        }

        private void RequestDispose()
        {
            IsDisposeRequested = true;
            // A 1 ms delay makes the dispose happen on the very next idle pass.
            this.PromoteIdleExecution(1, false);
        }
    }
}
