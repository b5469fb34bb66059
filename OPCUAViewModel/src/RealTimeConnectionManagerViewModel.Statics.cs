/*
 * Static helpers shared by all connection managers: they resolve which host a session's server
 * name points to, tell whether that host is remote, publish changes of the host name in use and of
 * the connection error state to a data sink, and keep per-session user identities and locales. The
 * dictionaries ActiveConnectionsByName, AliasesByName, userIdentities and PreferredLocalesByName
 * and the list listActiveRealTimeConnectionManagers are shared state, and their readers and
 * writers here lock ActiveConnectionsByName. Connection keys come from FormatSessionName, and the
 * prefix matches below depend on its "session_" form.
 */
using Opc.Ua;
using Opc.Ua.Client;
using OPCUAUtilities;
using OPCUAViewModel.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using UFInterfaces;
using ViewModelLib;

namespace OPCUAViewModel
{
    public partial class RealTimeConnectionManagerViewModel : TreeViewItemViewModel, IEntityReference
    {
#region Static Members

#region SessionSettingsProps

        /// <summary>
        /// Gets the host in two stages: first a renamed host from the app-name map of the session
        /// or its parent, then a redundancy override that, when it applies, replaces that result
        /// with the best-ranked connected app.
        /// </summary>
        public static string GetSessionServerRenamed(string sessionName, string server)
        {
            string sRedirectedHostName = server;
            SessionSettings sessionSettings = GetSession(sessionName);
            Dictionary<string, AppNameSettings> mapAppNameSetting = sessionSettings.MapAppNameSettings;
            // The parent's map is used only when the session's own map is empty and a ParentTitle
            // is set; a missing parent leaves the empty map.
            if (mapAppNameSetting.Count == 0 && !string.IsNullOrEmpty(sessionSettings.ParentTitle))
            {
                SessionSettings parentSettings = GetSession(sessionSettings.ParentTitle);
                if (parentSettings != null)
                    mapAppNameSetting = parentSettings.MapAppNameSettings;
            }
            List<AppNameSettings> source;
            // A key matches when it equals the server or starts with it, so "PLC" also matches
            // "PLC1"; dictionary enumeration order decides which match comes first.
            source = mapAppNameSetting
                .Where(kp => kp.Key == server || kp.Key.StartsWith(server)).Select(kp => kp.Value)
                .DefaultIfEmpty(new AppNameSettings(sessionSettings)).ToList();
            // DefaultIfEmpty guarantees one element, so source[0] exists even when nothing
            // matched; a default entry built from the session settings then gives the renamed
            // host, if any.
            if (!string.IsNullOrEmpty(source[0].HostNameRenamed))
            {
                sRedirectedHostName = source[0].HostNameRenamed;
            }
            lock (ActiveConnectionsByName)
            {
                // Keys start with the session name and "_" (FormatSessionName), so "Main" does not
                // take in connections of "Main2".
                List<RealTimeConnectionManagerViewModel> connectedManagers = ActiveConnectionsByName
                    .Where(kp => kp.Key.StartsWith(sessionName + "_") && kp.Value.SessionViewModel != null &&
                            kp.Value.SessionViewModel.Connected).Select(kp => kp.Value).ToList();
                // The override runs only when at least one manager of the session is connected and
                // every connected manager has a non-empty AppName.
                if (connectedManagers.Where(ctx => string.IsNullOrEmpty(ctx.AppName)).ToList().Count == 0 &&
                    connectedManagers.Count > 0)
                {
                    // The ServerUriArray of the first connected manager alone defines which
                    // AppNames may be chosen; if it is null, the renamed host stays.
                    string[] serverUris = connectedManagers[0].ServerUriArray;
                    if (serverUris != null)
                    {
                        List<string> allowedHosts = serverUris.ToList();
                        // The candidate with the highest ServiceLevel wins. The filter takes
                        // disconnected managers as well, so a host can be picked while its link is
                        // down.
                        var lstAppnames = ActiveConnectionsByName
                            .Where(kp => kp.Key.StartsWith(sessionName + "_") && allowedHosts.Contains(kp.Value.AppName))
                            .OrderByDescending(kp => kp.Value.ServiceLevel).Select(kp => kp.Value.AppName).ToList();
                        if (lstAppnames.Count > 0)
                        {
                            sRedirectedHostName = lstAppnames[0];
                        }
                    }
                }
            }
            return sRedirectedHostName;
        }

        /// <summary>
        /// True only when the mapped entry has a non-blank renamed host that is not
        /// "unresolved-host-name" and differs, ignoring case, from Dns.GetHostName(); every other
        /// path returns false.
        /// </summary>
        public static bool IsSessionServerRemote(string sessionname, string appname)
        {
            string sLocalHostName = System.Net.Dns.GetHostName();
            SessionSettings sessionSettings = GetSession(sessionname);
            Dictionary<string, AppNameSettings> mapAppNameSetting = sessionSettings.MapAppNameSettings;
            if (mapAppNameSetting.Count == 0)
            {
                if (string.IsNullOrEmpty(sessionSettings.ParentTitle))
                    return false;
                SessionSettings parentSettings = GetSession(sessionSettings.ParentTitle);
                if (parentSettings == null)
                    return false;
                mapAppNameSetting = parentSettings.MapAppNameSettings;
            }
            // Unlike GetSessionServerRenamed, only an exact key match counts here; no prefix match
            // and no default entry.
            AppNameSettings redirectedAppNameSettings = mapAppNameSetting.Where(kp => kp.Key == appname).Select(kp => kp.Value).FirstOrDefault();
            if (redirectedAppNameSettings != null && !string.IsNullOrWhiteSpace(redirectedAppNameSettings.HostNameRenamed) &&
                string.Compare(redirectedAppNameSettings.HostNameRenamed, "unresolved-host-name", StringComparison.OrdinalIgnoreCase) != 0)
            {
                return string.Compare(redirectedAppNameSettings.HostNameRenamed, sLocalHostName, StringComparison.OrdinalIgnoreCase) != 0;
            }
            return false;
        }
        /// <summary>
        /// Publishes LastHostNameUsed only on change. LastHostName is stored before the empty
        /// check, so an empty name is recorded without being sent, and the next non-empty name is
        /// sent even if it equals the one before.
        /// </summary>
        public static void NotifyRedundancyHostNameUsed(string hostName)
        {
            if (LastHostName == hostName)
                return;
            LastHostName = hostName;
            if (string.IsNullOrEmpty(hostName))
                return;
            // With no sink, the new name is still recorded, so the same name is not sent later
            // once a sink exists.
            DataSinkInterface dataSynkInterface = OPCUAEntityReference.GetDataSinkInterface(SysVariables.SysNames.dataSynkName);
            if (dataSynkInterface == null)
                return;
            dataSynkInterface.UpdateVariable(SysVariables.SysNames.LastHostNameUsed, new DataValue(new Variant(hostName)));
        }
        /// <summary>
        /// HasServerConnectionError holds the last error state sent. Only changes are published. The
        /// state is recorded even when no sink exists, so it is not sent again later.
        /// </summary>
        private static void SetServerConnectionError(bool bNoConnection)
        {
            if (HasServerConnectionError == bNoConnection)
                return;
            HasServerConnectionError = bNoConnection;
            DataSinkInterface dataSynkInterface = OPCUAEntityReference.GetDataSinkInterface(SysVariables.SysNames.dataSynkName);
            if (dataSynkInterface == null)
                return;
            dataSynkInterface.UpdateVariable(SysVariables.SysNames.ServerConnectionError, new DataValue(new Variant(bNoConnection)));
        }
        /// <summary>
        /// Copies the manager list under the lock and checks Connected on the copy after releasing
        /// it, so the lock is held only for the copy.
        /// </summary>
        static bool HasActiveConnections()
        {
            List<RealTimeConnectionManagerViewModel> lstValid = new List<RealTimeConnectionManagerViewModel>();
            bool gotLock = false;
            try
            {
                Monitor.Enter(ActiveConnectionsByName, ref gotLock);
                lstValid.AddRange(listActiveRealTimeConnectionManagers);

            }
            finally
            {
                if (gotLock) Monitor.Exit(ActiveConnectionsByName);

            }
            return lstValid.Where(ctx => ctx.SessionViewModel != null &&
                                                ctx.SessionViewModel.Connected).FirstOrDefault() != null;
        }
        /// <summary>
        /// Returns a copy taken under the lock; entries may be null or empty where a manager has no
        /// AppName.
        /// </summary>
        public static List<string> GetActiveAppNames()
        {
            lock (ActiveConnectionsByName)
            {
                return listActiveRealTimeConnectionManagers.Select(ctx => ctx.AppName).ToList();
            }
        }
        /// <summary>
        /// Example: ("Main", "localhost", "App") gives "Main_App", and ("Main", "host1", "App")
        /// gives "Main_host1_App"; an empty session name becomes the default session name. Local
        /// names are compared ignoring case.
        /// </summary>
        private static string FormatSessionName(string sessionName, string hostName, string appName)
        {
            if (string.IsNullOrEmpty(sessionName))
                sessionName = OPCUAViewModel.Properties.Resource.DefaultSessionName;
            if (string.IsNullOrEmpty(hostName) ||
                string.Compare(hostName, OPCUAViewModel.Properties.Resource.localhost, true) == 0 ||
                string.Compare(hostName, OPCUAViewModel.Properties.Resource.localhostip, true) == 0)
            {
                return string.Format("{0}_{1}", sessionName, appName);
            }
            return string.Format("{0}_{1}_{2}", sessionName, hostName, appName);
        }
        /// <summary>
        /// Stores the identity and locales under the session name and under each matching
        /// connection key, then refreshes the sink variables after the lock is released.
        /// </summary>
        public static void SetUserIdentity(string sessionname, IUserIdentity identity, StringCollection localeIds, bool bIgnoreConnection = false)
        {
            if (string.IsNullOrEmpty(sessionname))
            {
                sessionname = OPCUAViewModel.Properties.Resource.DefaultSessionName;
            }

            bool gotLock = false;
            string suserName;
            try
            {
                Monitor.Enter(ActiveConnectionsByName, ref gotLock);

                if (identity != null)
                {
                    suserName = identity.DisplayName;
                }
                else
                    suserName = null;


                // If the stored alias already equals the new display name, the method returns at
                // once: identities, locales and the refresh are skipped, and finally still
                // releases the lock.
                if (AliasesByName.ContainsKey(sessionname))
                {
                    if (AliasesByName[sessionname] == suserName)
                        return;
                    AliasesByName.Remove(sessionname);
                }
                // A null identity or empty display name leaves no alias, so a later call with a
                // named identity never takes the early return.
                if (!string.IsNullOrEmpty(suserName))
                {
                    AliasesByName.Add(sessionname, suserName);
                }

                // The session-level entries are cleared first and re-added only for a non-null
                // identity, so passing null removes them.
                if (userIdentities.ContainsKey(sessionname))
                    userIdentities.Remove(sessionname);
                if (PreferredLocalesByName.ContainsKey(sessionname))
                    PreferredLocalesByName.Remove(sessionname);
                if (identity != null)
                {
                    userIdentities.Add(sessionname, identity);
                    PreferredLocalesByName.Add(sessionname, localeIds);
                }

                // Every key of the session (its name and "_", see FormatSessionName) is updated.
                // With bIgnoreConnection set, disconnected managers are updated too.
                List<string> connectionKeys = ActiveConnectionsByName.Where(kp => kp.Key.StartsWith(sessionname + "_") &&
                                                (bIgnoreConnection || (kp.Value.SessionViewModel != null &&
                                                kp.Value.SessionViewModel.Connected))).Select(kp => kp.Key).ToList();

                // now check the identity of the active sessions
                List<Exception> listExceptions = new List<Exception>();
                // For each key, the identity is replaced only when the stored reference differs;
                // the locales are always replaced. With a null identity, null is stored as the
                // key's identity.
                connectionKeys.ForEach(connectionKey =>
                {
                    try
                    {
                        if (userIdentities.ContainsKey(connectionKey))
                        {
                            if (userIdentities[connectionKey] != identity)//If connected with different identity
                            {
                                // remove old data from prev creation
                                userIdentities.Remove(connectionKey);
                                PreferredLocalesByName.Remove(connectionKey);

                                userIdentities.Add(connectionKey, identity);

                            }
                        }
                        else
                        {
                            userIdentities.Add(connectionKey, identity);
                        }

                        if (PreferredLocalesByName.ContainsKey(connectionKey))
                        {
                            PreferredLocalesByName.Remove(connectionKey);
                        }

                        PreferredLocalesByName.Add(connectionKey, localeIds);

                    }
                    catch (Exception ex)
                    {
                        listExceptions.Add(ex);
                    }
                });

                // Errors are collected so every key is tried; then the first one is thrown and the
                // rest are dropped. A throw here skips RefreshAllDataSinkVariables.
                listExceptions.ForEach(exception => throw exception);
            }
            finally
            {
                if (gotLock) Monitor.Exit(ActiveConnectionsByName);

            }

            // Runs outside the lock, only after all updates succeeded.
            OPCUAEntityReference.RefreshAllDataSinkVariables();
        }
        #endregion
        #endregion Static Members

    }
}
