/*
 * Partial OPC UA server class that keeps a per-session map of user names and raises an event with
 * the old and new user each time a session changes state. It exposes the driver maps and the
 * pending system-event list to other code in the assembly, and holds the configuration and the
 * active connection string. Setting the connection string recomputes a protection flag. The
 * retentive and safe-data connection strings are derived from it depending on whether the provider
 * is SQL. Handlers queue system events and drop the cached data layer when the configuration file
 * changes, and a nested identity type carries access mask and level integers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Helpers;
using DriverBaseInterfaces;
using Opc.Ua;
using Opc.Ua.Server;
using Session = Opc.Ua.Server.Session;
using UFInterfaces;
using UFUAModel;
using Utilities.IO;
using XpoHelpers;

namespace JalvoVo
{
    public partial class UAServer : StandardServer
    {
        #region Event handlers

        /// <summary>
        /// Copies the diagnostics while holding the session's DiagnosticsLock so all fields come
        /// from one consistent snapshot. It then updates sessionUserNames under lockObject and
        /// raises the event only after both locks are released.
        /// </summary>
        private void OnSessionStateChanged(Session session, SessionEventReason reason)
        {
            SessionDiagnosticsDataType sessionDiagnostics;

            var sessionEventArgs = new SessionStateEventArgs();

            lock (session.DiagnosticsLock)
            {
                sessionDiagnostics = session.SessionDiagnostics;
                sessionEventArgs.SessionName = sessionDiagnostics.SessionName;
                sessionEventArgs.SessionIdentity = sessionDiagnostics.SessionId.ToString();
                // ApplicationName can be null, in which case ClientName stays null instead of
                // throwing.
                sessionEventArgs.ClientName = sessionDiagnostics.ClientDescription.ApplicationName?.Text;
                sessionEventArgs.ClientIdentity = sessionDiagnostics.ClientDescription.ApplicationUri;
                // On Closing the new user is reported as the Anonymous token type name rather than
                // read from the session identity.
                sessionEventArgs.NewUserNameIndentity = reason != SessionEventReason.Closing ? session.Identity.DisplayName : UserTokenType.Anonymous.ToString();
                sessionEventArgs.SessionState = reason;
            }

            // Example sequence: the first event for a session leaves OldUserNameIndentity unset
            // and stores "A". A later change to user "B" reports old "A" and new "B". Closing then
            // reports old "B" and removes the entry.
            lock (lockObject)
            {
                // we check if session was already there
                if (sessionUserNames.ContainsKey(sessionEventArgs.SessionIdentity))
                {
                    // if so we store the old userIdentity
                    sessionEventArgs.OldUserNameIndentity = sessionUserNames[sessionEventArgs.SessionIdentity];
                }
                // we clear it if we have a session closing reason
                if (reason == SessionEventReason.Closing)
                {
                    sessionUserNames.Remove(sessionEventArgs.SessionIdentity);
                }
                else
                {
                    sessionUserNames[sessionEventArgs.SessionIdentity] = sessionEventArgs.NewUserNameIndentity;
                }
            }

            // Runs outside lockObject, so subscribers are not called while the session map is
            // locked.
            OnSessionChangedEvent(sessionEventArgs);
        }
        #endregion Event handlers

        #region Public constructors

        /// <summary>
        /// Resolves the connection-string part name from the resource table once per type, before
        /// any instance uses it.
        /// </summary>
        static UAServer()
        {
            ConnectionStringPartName = RuntimeInitializer.Strings.GetResourceString(6170);
        }

        #endregion Public constructors

        #region Public properties        

        /// <summary>
        /// returns server running state e.g.: started or stopped
        /// </summary>
        public bool IsStarted
        {
            get { return isStarted; }
        }

        internal Dictionary<string, ICommunicationDriver> CommDrivers => activeDrivers;
        internal Dictionary<string, ICommunicationDriver> CommDriversDisabled => disabledDrivers;
        internal Dictionary<string, ICommunicationDriver> CommDriversFaulted => faultedCommDriverMap;
        internal List<SystemEventArgs> PendingSystemEvents => pendingSystemEvents;

        /// <summary>
        /// property that holds configration object reference
        /// </summary>
        public UFUAModel.ConfigurationBase UFUAConfiguration
        {
            get { return configuration; }
            // Assigning the same reference does nothing. Otherwise the new configuration gets
            // default settings applied using the server's application name.
            protected set
            {
                if (configuration == value)
                    return;

                configuration = value;
                configuration.EnsureDefaultSettings(Configuration.ApplicationName);
            }
        }

        internal UANodeManager UANodeManager => uaNodeManager;

        public string ActiveConnectionString
        {
            get { return activeConnectionString; }
            // Assigning an equal string returns early, so the protection flag is only recomputed
            // on a real change.
            set
            {
                if (activeConnectionString == value)
                    return;

                activeConnectionString = value;

                var parser = new ConnectionStringParser(ActiveConnectionString);

                // When the named part does not match the expected resource value, the store is
                // treated as unprotected.
                if (parser.GetPartByName(RuntimeInitializer.Strings.GetResourceString(3866)) != RuntimeInitializer.Strings.GetResourceString(3892))
                {
                    isProtected = false;
                    return;
                }
                string file = null;

                file = parser.GetPartByName(ConnectionStringPartName);

                // If the referenced file does not exist, isProtected keeps whatever value it had
                // before.
                if (!File.Exists(file))
                    return;

                // An existing file counts as protected only when it is not an XML file.
                isProtected = !FileSystem.IsXmlFile(file);
            }
        }

        internal string RetentiveConnectionString
        {
            get
            {
                // Non-SQL providers share the active store. SQL providers use the historian
                // default connection when a configuration is loaded, and the active string
                // otherwise.
                if (!XpoHelper.IsSQlDataProvider(ActiveConnectionString))
                    return ActiveConnectionString;
                else if (UFUAConfiguration != null)
                    return UFUAConfiguration.HistorianDefaultConnection;
                else
                    return ActiveConnectionString;
            }
        }

        internal string SafeDataConnectionString
        {
            get
            {
                // Once computed, the value is returned on every later call without re-reading
                // ActiveConnectionString or the configuration.
                if (safeDataConnectionString != null)
                    return safeDataConnectionString;

                if (XpoHelper.IsSQlDataProvider(ActiveConnectionString) && UFUAConfiguration != null)
                {
                    var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    string cfgFolder;
                    // Builds
                    // LocalApplicationData/CompanyName/CommonApplicationFolder/ApplicationName/ConfigurationId
                    // using the platform's separator character.
                    cfgFolder = $"{folder}{Path.DirectorySeparatorChar}{Properties.Settings.Default.CompanyName}{Path.DirectorySeparatorChar}{Properties.Settings.Default.CommonApplicationFolder}{Path.DirectorySeparatorChar}{UFUAConfiguration.ApplicationName}{Path.DirectorySeparatorChar}{UFUAConfiguration.ConfigurationId}";

                    safeDataConnectionString = InMemoryDataStore.GetConnectionString(cfgFolder);
                }
                else
                    safeDataConnectionString = ActiveConnectionString;
                return safeDataConnectionString;
            }
        }

        internal bool IsRunningAsCFR21IdentityUser => credentialsValid;

        #endregion Properties

        #region Private methods

        /// <summary>
        /// Additions are serialized by locking on the list object itself.
        /// </summary>
        private void QueueSystemEvent(object sender, SystemEventArgs systemEvent)
        {
            lock (pendingSystemEvents)
            {
                pendingSystemEvents.Add(systemEvent);
            }
        }

        /// <summary>
        /// Disposes and clears the cached data layer under lockObject. The event details in e are
        /// not inspected, so any change to the watched file has the same effect.
        /// </summary>
        private void HandleConfigFileChanged(object sender, System.IO.FileSystemEventArgs e)
        {
            lock (lockObject)
            {
                if (dataLayer != null)
                {
                    dataLayer.Dispose();
                    dataLayer = null;
                }
            }
        }

        #endregion Private methods

        /// <summary>
        /// Username/password identity that adds two integer fields, AccessMask and AccessLevel.
        /// They are stored as given, with no validation.
        /// </summary>
        public class UserIdentityEx : UserIdentity
        {
            public UserIdentityEx(string username, string password) : base(username, password)
            {

            }
            int accessMask;
            public int AccessMask
            {
                get { return accessMask; }
                set
                {
                    accessMask = value;
                }
            }

            int accessLevel;
            public int AccessLevel
            {
                get { return accessLevel; }
                set
                {
                    accessLevel = value;
                }
            }
        }
    }
}
