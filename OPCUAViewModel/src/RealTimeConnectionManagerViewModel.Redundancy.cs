/*
 * Reads the server's redundancy settings and operation limits once per connection, and exposes
 * redundancy support, the server URI array and the service level as bindable properties. When the
 * server reports redundancy and more than one server URI, a separate subscription watches
 * ServiceLevel, and OnServiceLevelChanged pushes each new value into the ServiceLevel property.
 * The release methods take the observers and subscriptions out of their fields under lockObject
 * and then remove them from the session. The flags AreOperationLimitsRead and
 * IsRedundancyStateRead make each read one-shot until something else resets them.
 */
using OPCUAUtilities;
using UFInterfaces;
using OPCUAViewModel.Properties;
using Opc.Ua;
using Opc.Ua.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;
using ViewModelLib;

namespace OPCUAViewModel
{
    public partial class RealTimeConnectionManagerViewModel : TreeViewItemViewModel, IEntityReference
    {
        #region Private Methods

        /// <summary>
        /// 取消监控
        /// </summary>
        private void ReleaseSessionSubscription()
        {

            // lockObject guards the observer and subscription fields. IsShutdownSubscribed is
            // cleared after the lock is left.
            lock (lockObject)
            {
                // The observer is disposed before the subscription is removed from the session.
                if (ShutdownObserver != null)
                {
                    ShutdownObserver.Dispose();
                    ShutdownObserver = null;
                }
                if (session != null)
                {
                    // Without a session the shutdown subscription is not removed and stays in its
                    // field.
                    if (ShutdownSubscription != null)
                    {
                        session.RemoveSubscription(ShutdownSubscription);
                        ShutdownSubscription.Dispose();
                        ShutdownSubscription = null;
                    }
                }
            }
            // The flag is cleared even when there was nothing to release.
            IsShutdownSubscribed = false;
        }

        /// <summary>
        /// ReadRedundancyState sets ServerRedundancy. It is forced to None when there are no
        /// redundant servers.
        /// </summary>
        public RedundancySupport RedundancySupported { get { return ServerRedundancy; } }


        /// <summary>
        /// This can be null, and HasRedundantServers checks for that.
        /// </summary>
        public string[] ServerUriArray { get { return serverUris; } }


        /// <summary>
        /// Set by the initial read in ReadRedundancyState and then by OnServiceLevelChanged.
        /// </summary>
        public byte ServiceLevel { get { return serviceLevel; } }
        /// <summary>
        /// 设置是否发布
        /// </summary>
        public void SetPublishingEnabled(bool bSet)
        {
            // With no subscription the call does nothing and sets no message.
            if (subscription == null)
            {
                return;
            }
            // Only a change of state is sent to the server; passing the value publishing already
            // has changes nothing here.
            if (subscription.PublishingEnabled != bSet)
            {
                subscription.PublishingEnabled = bSet;
                try
                {
                    // Modify sends the new publishing state to the server; a failure is kept in
                    // LastMessage and the local flag keeps the requested value.
                    subscription.subscription.Modify();
                }
                catch (Exception ex)
                {
                    LastMessage = ex.Message;
                }
            }
        }

        /// <summary>
        /// Example: Hot support with URIs {"a","b"} gives true. Hot with only {"a"}, or None with
        /// any array, gives false.
        /// </summary>
        private bool HasRedundantServers()
        {
            if (RedundancySupported != RedundancySupport.None && ServerUriArray != null && ServerUriArray.Length > 1)
            {
                return true;
            }
            return false;
        }

        private void ReadOperationLimits()
        {
            // AreOperationLimitsRead is set before the read, so the limits are read at most once even
            // if the read fails.
            if (AreOperationLimitsRead)
            {
                return;
            }
            if (session == null)
            {
                return;
            }
            AreOperationLimitsRead = true;

            // ReadValues pairs node ids and types by position, so results[0..2] follow this order.
            NodeIdCollection nodeids = new NodeIdCollection();
            nodeids.Add(VariableIds.Server_ServerCapabilities_OperationLimits_MaxNodesPerBrowse);
            nodeids.Add(VariableIds.Server_ServerCapabilities_OperationLimits_MaxMonitoredItemsPerCall);
            nodeids.Add(VariableIds.Server_ServerCapabilities_OperationLimits_MaxNodesPerTranslateBrowsePathsToNodeIds);

            List<Type> types = new List<Type>();
            types.Add(typeof(uint));
            types.Add(typeof(uint));
            types.Add(typeof(uint));

            try
            {
                List<object> results;
                List<ServiceResult> errors;
                session.Session.ReadValues(nodeids, types, out results, out errors);

                // Any status that is not good aborts the whole read, so none of the three limits
                // is applied.
                for (int ii = 0; ii < errors.Count; ii++)
                {
                    if (ServiceResult.IsNotGood(errors[ii].StatusCode))
                    {
                        throw new ServiceResultException(errors[ii]);
                    }
                }

                // These are unboxing casts, so a result that is not a boxed uint throws
                // InvalidCastException and lands in the catch.
                uint maxNodesPerBrowse = (uint)results[0];
                uint maxMonitoredItemsPerCall = (uint)results[1];
                uint maxNodesPerTranslate = (uint)results[2];
                // The limits go to the main subscription, which uses them when it sizes its
                // browse, monitor and translate calls.
                subscription.SetMaxNodesPerBrowse(maxNodesPerBrowse);
                subscription.SetMaxMonitoredItemsPerCall(maxMonitoredItemsPerCall);
                subscription.SetMaxNodesPerTranslateBrowsePaths(maxNodesPerTranslate);
            }
            catch (Exception ex)
            {
                LastMessage = ex.Message;
            }
        }




        /// <summary>
        /// 读取冗余OPCUA服务器的配置数据
        /// </summary>
        private void ReadRedundancyState()
        {
            // IsRedundancyStateRead is set before the read, so a failed read is not retried on a
            // later call.
            if (IsRedundancyStateRead)
            {
                return;
            }
            if (session == null)
            {
                return;
            }
            IsRedundancyStateRead = true;

            // Positional as well: results[0] is redundancy support, [1] the URI array and [2] the
            // service level.
            NodeIdCollection nodeids = new NodeIdCollection();
            nodeids.Add(VariableIds.Server_ServerRedundancy_RedundancySupport);
            nodeids.Add(VariableIds.Server_ServerRedundancy_ServerUriArray);
            nodeids.Add(VariableIds.Server_ServiceLevel);

            List<Type> types = new List<Type>();
            // RedundancySupport is read as an int and cast to the enum below.
            types.Add(typeof(int));
            types.Add(typeof(string[]));
            types.Add(typeof(byte));

            try
            {
                List<object> results;
                List<ServiceResult> errors;
                session.Session.ReadValues(nodeids, types, out results, out errors);

                for (int ii = 0; ii < errors.Count; ii++)
                {
                    if (ServiceResult.IsNotGood(errors[ii].StatusCode))
                    {
                        throw new ServiceResultException(errors[ii]);
                    }
                }

                // Each field is assigned before its change notification, so listeners read the new
                // value.
                ServerRedundancy = (RedundancySupport)results[0];
                OnPropertyChanged(nameof(RedundancySupported));
                serverUris = (string[])results[1];
                OnPropertyChanged(nameof(ServerUriArray));
                serviceLevel = (byte)results[2];
                OnPropertyChanged(nameof(ServiceLevel));

                IsMonitoring = IsBusy = true;
                IsReconnecting = false;
            }
            catch (Exception ex)
            {
                LastMessage = ex.Message;
            }

            // Reached after both success and failure. If the read failed, the fields keep their
            // earlier values. A server reporting Hot with a single URI ends up treated as None.
            if (!HasRedundantServers())
            {
                IsMonitoring = IsBusy = true;
                IsReconnecting = false;
                ServerRedundancy = RedundancySupport.None;
                return;
            }

            // The collection is reused so that it holds only ServiceLevel for the monitored item.
            nodeids.Clear();
            nodeids.Add(VariableIds.Server_ServiceLevel);

            ServiceLevelSubscription = session.CreateSubscription(string.Format(Resource.RedundancySubscriptionName, HostName, AppName), false);
            // If no subscription is created, the method returns and ServiceLevel is never updated
            // after the first read.
            if (ServiceLevelSubscription == null)
            {
                return;
            }

            SessionSettings sessionSettings = GetSession(sessionName);
            Dictionary<string, AppNameSettings> appNameSettings = sessionSettings.MapAppNameSettings;
            // When the session has no app-name settings of its own, it takes them from its parent
            // session, if a parent title is set and that session exists.
            if (appNameSettings.Count == 0 && !string.IsNullOrEmpty(sessionSettings.ParentTitle))
            {
                SessionSettings parentSettings = GetSession(sessionSettings.ParentTitle);
                if (parentSettings != null)
                {
                    appNameSettings = parentSettings.MapAppNameSettings;
                }
            }

            // Dictionary keys are unique, so at most one entry can match AppName.
            var appkey = appNameSettings.Where(IsAppNameMatch).Select(v => v.Value).ToList();
            if (appkey.Count > 0)
            {
                ServiceLevelSubscription.PublishingInterval = appkey[0].PublishingInterval;
            }
            else
            {
                // With no matching app entry, the session-level publishing interval is used.
                ServiceLevelSubscription.PublishingInterval = sessionSettings.PublishingInterval;
            }
            ServiceLevelSubscription.PublishingEnabled = true;
            try
            {
                // A failure here is recorded, and the monitored item is still added.
                ServiceLevelSubscription.subscription.Modify();
            }
            catch (Exception ex)
            {
                LastMessage = ex.Message;
            }

            // AddMonitoredItem returns the created items keyed by NodeId. ApplyChanges then
            // creates them on the server.
            Dictionary<NodeId, MonitoredItemViewModel> monitoredItems = ServiceLevelSubscription.AddMonitoredItem(nodeids);
            ServiceLevelSubscription.ApplyChanges();
            // With no item for ServiceLevel there is no observer, so ServiceLevel keeps the value
            // from the initial read.
            if (!monitoredItems.ContainsKey(VariableIds.Server_ServiceLevel))
            {
                return;
            }
            // The observer is kept so that ReleaseSubscriptions can dispose it and stop
            // OnServiceLevelChanged.
            ServiceLevelObserver = new PropertyObserver<MonitoredItemViewModel>(monitoredItems[VariableIds.Server_ServiceLevel])
                                    .RegisterHandler(p => p.Value, OnServiceLevelChanged);
        }

        private void ReleaseSubscriptions()
        {
            // These locals carry the session and subscription out of the lock, so
            // RemoveSubscription and Dispose run without holding lockObject.
            SubscriptionViewModel serviceLevelSubscription = null;
            SessionViewModel ownerSession = null;
            lock (lockObject)
            {
                if (ServiceLevelObserver != null)
                {
                    ServiceLevelObserver.Dispose();
                    ServiceLevelObserver = null;
                }
                // Without a session the service-level subscription is left in its field and is not
                // released.
                if (session != null && ServiceLevelSubscription != null)
                {
                    ownerSession = session;
                    serviceLevelSubscription = ServiceLevelSubscription;
                    ServiceLevelSubscription = null;
                }
            }
            // Only the observer was released when there was no session or no subscription.
            if (ownerSession == null)
            {
                return;
            }
            if (serviceLevelSubscription != null)
            {
                ownerSession.RemoveSubscription(serviceLevelSubscription);
                serviceLevelSubscription.Dispose();
            }
        }

        /// <summary>
        /// 服务级别属性变换
        /// </summary>
        private void OnServiceLevelChanged(MonitoredItemViewModel item)
        {
            try
            {
                // This is an unboxing cast: a null or non-byte value throws, the catch swallows
                // it, and ServiceLevel keeps its last value with no notification.
                serviceLevel = (byte)item.DataValue.Value;
                OnPropertyChanged(nameof(ServiceLevel));
            }
            catch (Exception)
            {
            }
        }



        private bool HasNameUsage(string name)
        {
            // True only when the stored count for this name is above zero.
            return CountsByName[name] > 0;
        }

        private bool HasNodeUsage(NodeId node)
        {
            // True only when the stored count for this node is above zero.
            return CountsByNodeId[node] > 0;
        }

        private bool HasAppNameKey(KeyValuePair<string, AppNameSettings> entry)
        {
            // String == is an ordinal, case-sensitive test, so "App" does not match "app". This is
            // the same test as IsAppNameMatch.
            return entry.Key == this.AppName;
        }

        private bool IsAppNameMatch(KeyValuePair<string, AppNameSettings> entry)
        {
            // Used as the filter in ReadRedundancyState. The key must equal AppName exactly,
            // including case.
            return entry.Key == this.AppName;
        }
        #endregion
    }
}
