/*
 * Keeps a static registry of real-time connection managers, keyed by the formatted session, host
 * and app names, and ties each manager to a shared OPC UA session. FindOrCreate returns a
 * registered manager or builds one, then either defers setup through idle execution or calls
 * EnsureSession at once. EnsureSession works out app settings, renames and security, gets a
 * session, and on failure retries once with backup app or host names. The cleanup methods drop
 * entries whose managers report IsEmpty, or force cleanup of all of them. Registry access locks
 * ActiveConnectionsByName, while IsEmpty locks lockObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Opc.Ua;
using UFInterfaces;
using Utilities;
using OPCUAUtilities;
using ViewModelLib;

namespace OPCUAViewModel
{
    public partial class RealTimeConnectionManagerViewModel : TreeViewItemViewModel, IEntityReference
    {
        /// <summary>
        /// Runs only when both an identity and preferred locales are stored for this session name.
        /// Any exception from the renewal is swallowed, so a failed renewal does not stop
        /// EnsureSession's connected path.
        /// </summary>
        private void RenewIdentity()
        {
            lock (ActiveConnectionsByName)
            {
                if (userIdentities.ContainsKey(sessionName) && PreferredLocalesByName.ContainsKey(sessionName))
                {
                    try
                    {
                        session.RenewUserIdentity(userIdentities[sessionName], PreferredLocalesByName[sessionName]);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// endpointUrl is not used in the lookup. The key comes only from session, host and app
        /// names, so callers that differ only by endpoint get the same manager, or null if none is
        /// registered.
        /// </summary>
        public static RealTimeConnectionManagerViewModel Find(string sessionname, string hostname, string appname, string endpointUrl)
        {
            lock (ActiveConnectionsByName)
            {
                if (ActiveConnectionsByName.TryGetValue(FormatSessionName(sessionname, hostname, appname), out RealTimeConnectionManagerViewModel rtmanager))
                {
                    return rtmanager;
                }
            }
            return null;
        }

        public static RealTimeConnectionManagerViewModel FindOrCreate(string sessionname, string hostname, string appname, string endpointUrl, bool bDelayed = true, bool bPublishEnabled = true)
        {
            RealTimeConnectionManagerViewModel rtmanager;
            // The lookup and the construction both run inside the registry lock, so two threads
            // asking for the same key are serialized.
            lock (ActiveConnectionsByName)
            {
                if (ActiveConnectionsByName.TryGetValue(FormatSessionName(sessionname, hostname, appname), out rtmanager))
                {
                    return rtmanager;
                }
                rtmanager = new RealTimeConnectionManagerViewModel(sessionname, hostname, appname, endpointUrl, bPublishEnabled);
                if (bDelayed)
                {
                    // With bDelayed the session is not set up here but through idle execution, so
                    // the caller returns without waiting on a connection.
                    rtmanager.PromoteIdleExecution(250, false);
                }
                else
                {
                    rtmanager.EnsureSession();
                }
                return rtmanager;
            }
        }

        public static void CleanDeadConnections(bool bForce = false)
        {
            lock (ActiveConnectionsByName)
            {
                if (bForce)
                {
                    // The values are copied into a list first, so the loop does not depend on the
                    // dictionary staying unchanged while each item is cleaned.
                    List<RealTimeConnectionManagerViewModel> items = ActiveConnectionsByName.Values.ToList();
                    items.ForEach(item => { CleanSessionAndSubscriptions(item, true); });
                }
                else
                {
                    // ToList fixes the matching keys before any Remove, because removing from a
                    // Dictionary while enumerating its Keys throws InvalidOperationException.
                    ActiveConnectionsByName.Keys.Where(k => ActiveConnectionsByName[k].IsEmpty()).ToList().ForEach(k => ActiveConnectionsByName.Remove(k));
                }
            }
        }
        /// <summary>
        /// Matches any registry key that contains the given text, so one name can remove several
        /// connections. Like the other registry methods, this one takes the registry
        /// lock.
        /// </summary>
        public static void CleanSpecificDeadConnection(string name)
        {
            lock (ActiveConnectionsByName)
            {
                // IndexOf(string) is case-sensitive, so a name that appears inside a longer key
                // also matches it. Entries removed here are not passed to
                // CleanSessionAndSubscriptions.
                ActiveConnectionsByName.Keys.Where(k => k.IndexOf(name) >= 0).ToList().ForEach(k => ActiveConnectionsByName.Remove(k));
            }
        }

        /// <summary>
        /// A manager is empty only when all of these hold: it was registered more than 60 seconds
        /// ago, it is not reconnecting, no name or node id passes its usage check, and
        /// NodeIdsByName is empty.
        /// </summary>
        public bool IsEmpty()
        {
            lock (lockObject)
            {
                // Grace period on local time: a manager registered 30 seconds ago always reports
                // false, even with no usage.
                if (LastRegisteredTime.AddSeconds(60) > DateTime.Now)
                    return false;

                if (IsReconnecting)
                {
                    return false;
                }

                List<string> namesInUse = CountsByName.Keys.Where(HasNameUsage).ToList();
                List<NodeId> nodeIdsInUse = CountsByNodeId.Keys.Where(HasNodeUsage).ToList();
                if (namesInUse.Count != 0 || nodeIdsInUse.Count != 0)
                    return false;

                return NodeIdsByName.Count == 0;
            }
        }

        /// <summary>
        /// Works on local copies of app, host and endpoint, and writes them back to the properties
        /// only after a session is obtained.
        /// </summary>
        private bool EnsureSession()
        {
            string appname = AppName;
            string endpointurl = EndpointUrl;
            string hostname = HostName;
            SessionSettings sessionconfig = GetSession(sessionName);
            Dictionary<string, AppNameSettings> dictappname = sessionconfig.MapAppNameSettings;
            // The parent session's app map is used only when this session's own map is empty and a
            // parent title is set.
            if (dictappname.Count == 0 && !string.IsNullOrEmpty(sessionconfig.ParentTitle))
            {
                SessionSettings parentconfig = GetSession(sessionconfig.ParentTitle);
                if (parentconfig != null)
                    dictappname = parentconfig.MapAppNameSettings;
            }

            // With no entry for the app name, default settings are built from the session config.
            // Single cannot fail, because dictionary keys are unique.
            AppNameSettings appsettings = dictappname.Where(kv => kv.Key == appname).Select(kv => kv.Value).DefaultIfEmpty(new AppNameSettings(sessionconfig)).Single();

            if (appsettings.AlwaysDiscoverEndpoint || appsettings.UseAlwaysSecureConnections)
                endpointurl = string.Empty;
            if (!string.IsNullOrEmpty(appsettings.EndpointRenamed))
                endpointurl = appsettings.EndpointRenamed;
            // Order matters: an endpoint set from EndpointRenamed is cleared again if an app
            // rename or host rename applies afterwards.
            if (!string.IsNullOrEmpty(appsettings.AppNameRenamed))
            {
                appname = appsettings.AppNameRenamed;
                endpointurl = string.Empty;
            }
            // A host rename is ignored when it equals the local machine name, compared
            // case-insensitively.
            if (!string.IsNullOrEmpty(appsettings.HostNameRenamed) && string.Compare(Dns.GetHostName(), appsettings.HostNameRenamed, true) != 0)
            {
                hostname = appsettings.HostNameRenamed;
                endpointurl = string.Empty;
            }
            if (!PublishEnabled)
                endpointurl = string.Empty;

            bool bUseSecurity = sessionconfig.UseAlwaysSecureConnections;
            // This checks the app name after any rename, while appsettings was chosen by the
            // original name.
            if (dictappname.ContainsKey(appname))
                bUseSecurity = appsettings.UseAlwaysSecureConnections;
            // A host outside the LAN turns security on when the settings ask for that.
            if (!bUseSecurity && !string.IsNullOrEmpty(hostname) && appsettings.UseSecurityWhenNotLocal && !LanExtensions.IsLanIP(hostname))
                bUseSecurity = true;

            try
            {
                session = SessionViewModel.FindOrCreate(sessionName, hostname, appname, endpointurl, bUseSecurity, false);
                if (session == null)
                    throw new Exception(string.Format(StringLookup.DiagnosticsLog.Rxy4bEMnad(2972), hostname));
                EndpointUrl = endpointurl;
                AppName = appname;
                HostName = hostname;
                OnPropertyChanged(StringLookup.DiagnosticsLog.Rxy4bEMnad(3026));
                // IsReconnecting is cleared only on this primary path, not after a backup success.
                IsReconnecting = false;
            }
            catch (Exception ex)
            {
                // Falls back to the backup app name, the backup host, or both. With neither
                // configured, the error is kept in LastMessage and a retry is scheduled after
                // 2000.
                if (!string.IsNullOrEmpty(appsettings.BackupAppName))
                {
                    appname = appsettings.BackupAppName;
                }
                else if (string.IsNullOrEmpty(appsettings.BackupHostName))
                {
                    LastMessage = ex.Message;
                    PromoteIdleExecution(2000, false);
                    return false;
                }
                if (!string.IsNullOrEmpty(appsettings.BackupHostName))
                    hostname = appsettings.BackupHostName;
                // The backup attempt always drops the endpoint URL and checks the LAN-based
                // security rule again for the new host.
                endpointurl = string.Empty;
                if (!bUseSecurity && !string.IsNullOrEmpty(hostname) && appsettings.UseSecurityWhenNotLocal && !LanExtensions.IsLanIP(hostname))
                    bUseSecurity = true;

                try
                {
                    session = SessionViewModel.FindOrCreate(sessionName, hostname, appname, endpointurl, bUseSecurity, false);
                    if (session == null)
                        throw new Exception(string.Format(StringLookup.DiagnosticsLog.Rxy4bEMnad(2972), hostname));
                    EndpointUrl = endpointurl;
                    AppName = appname;
                    HostName = hostname;
                    OnPropertyChanged(StringLookup.DiagnosticsLog.Rxy4bEMnad(3026));
                }
                catch (Exception exbackup)
                {
                    LastMessage = exbackup.Message;
                    PromoteIdleExecution(2000, false);
                    return false;
                }
            }

            if (session == null)
            {
                PromoteIdleExecution(2000, false);
                return false;
            }

            // An already connected session is used at once: both objects are scheduled, then
            // identity is renewed and the shutdown subscription is configured.
            if (session.Connected)
            {
                session.PromoteIdleExecution(500, false);
                PromoteIdleExecution(1000, false);
                RenewIdentity();
                ConfigureShutdownSubscription();
                return true;
            }

            // The previous observer is disposed so that only one handler watches Connected. The
            // method returns true before the session has connected, and OnSessionConnectionChanged
            // handles the connection once it happens.
            if (SessionObserver != null)
                SessionObserver.Dispose();
            SessionObserver = new PropertyObserver<SessionViewModel>(session).RegisterHandler(m => m.Connected, OnSessionConnectionChanged);
            session.AutoConnect = true;
            session.PromoteIdleExecution(500, false);
            PromoteIdleExecution(1000, false);
            return true;
        }
    }
}
