#region Directives

using DevExpress.Xpo;
using Opc.Ua;
using OPCUAUtilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using UFInterfaces;
using Utilities;
using ViewModelLib;
using Opc.Ua.Client;
using Opc.Ua.Configuration;
using OPCUAViewModel.Properties;
using System.Runtime.Serialization;
#endregion

namespace OPCUAViewModel
{
    public partial class RealTimeConnectionManagerViewModel : TreeViewItemViewModel, IEntityReference
    {

        #region Private members


        /// <summary>
        /// The connected client if any
        /// </summary>
        private SessionViewModel session;
        private SubscriptionViewModel subscription;
        /// <summary>
        /// The name of this connection
        /// </summary>
        private readonly string sessionName;

        /// <summary>
        /// All monitored node ids users by this connection along with their corresponding view model
        /// </summary>
        private readonly Dictionary<NodeId, MonitoredItemViewModel> _monitoredNodeIdViewModels = new Dictionary<NodeId, MonitoredItemViewModel>();

        private bool IsConnected;

        private bool IsMonitoring;

        /// <summary>
        /// Tha map of node id strings to node id view models
        /// </summary>
        private readonly Dictionary<string, NodeIdViewModel> NodeIdsByText = new Dictionary<string, NodeIdViewModel>();

        /// <summary>
        /// The map of node ids to node id view models
        /// </summary>
        private readonly Dictionary<NodeId, NodeIdViewModel> NodeIdViewModelsByNodeId = new Dictionary<NodeId, NodeIdViewModel>();

        /// <summary>
        /// Node ids that are not resolved yet
        /// </summary>
        private readonly List<string> PendingNodeIds = new List<string>();

        /// <summary>
        /// The map of each node id string to its actual node id
        /// </summary>
        private readonly Dictionary<string, NodeId> NodeIdsByName = new Dictionary<string, NodeId>();

        private readonly Dictionary<string, List<IEntityReference>> ReferencesByName = new Dictionary<string, List<IEntityReference>>();

        private readonly Dictionary<string, List<IEntityReference>> ReleasedReferencesByName = new Dictionary<string, List<IEntityReference>>();

        private readonly Dictionary<string, int> CountsByName = new Dictionary<string, int>();

        private readonly Dictionary<NodeId, List<IEntityReference>> ReferencesByNodeId = new Dictionary<NodeId, List<IEntityReference>>();

        private readonly Dictionary<NodeId, List<IEntityReference>> ReleasedReferencesByNodeId = new Dictionary<NodeId, List<IEntityReference>>();

        private readonly Dictionary<NodeId, int> CountsByNodeId = new Dictionary<NodeId, int>();

        /// <summary>
        /// A blacklist of all node ids that cannot be found on the server
        /// </summary>
        private readonly List<string> BlackList = new List<string>();

        private readonly List<string> ExcludedNodeIds = new List<string>();



        #endregion

        #region Statics

        /// <summary>
        /// Holds the map for qualified session name to connection manager
        /// </summary>
        private static readonly Dictionary<string, RealTimeConnectionManagerViewModel> ActiveConnectionsByName = new Dictionary<string, RealTimeConnectionManagerViewModel>();
        public static SafeObservableCollection<RealTimeConnectionManagerViewModel> listActiveRealTimeConnectionManagers = new SafeObservableCollection<RealTimeConnectionManagerViewModel>();

        private EventHandler<MonitoreItemListChangedEventArgs> MonitoringItemListChangedHandler;
        private EventHandler<NodeIdDiscoveredEventArgs> NodeIdDiscoveredHandler;
        private EventHandler<BlackListChangedEventArgs> BlackListChangedHandler;

        public event EventHandler<MonitoreItemListChangedEventArgs> MonitoringItemListchanged
        {
            add { MonitoringItemListChangedHandler += value; }
            remove { MonitoringItemListChangedHandler -= value; }
        }
        public event EventHandler<NodeIdDiscoveredEventArgs> NodeIdDiscovered
        {
            add { NodeIdDiscoveredHandler += value; }
            remove { NodeIdDiscoveredHandler -= value; }
        }
        public event EventHandler<BlackListChangedEventArgs> BlackListChanged
        {
            add { BlackListChangedHandler += value; }
            remove { BlackListChangedHandler -= value; }
        }


        private readonly static Dictionary<string, SessionSettings> SessionSettingsByName = new Dictionary<string, SessionSettings>();
        private readonly static SessionSettings DefaultSessionSettings = new SessionSettings();

        private string InitialHostName;
        private string InitialAppName;
        private bool PublishEnabled = true;
        private bool IsBusy;
        private bool IsReconnecting;

        /// <summary>
        /// This single static timer runs RunCleanupLoop every 30 seconds, starting 30 seconds after
        /// the type is first used, no matter how many managers exist.
        /// </summary>
        private static readonly Timer CleanupTimer = new Timer(RunCleanupLoop, null, 30000, 30000);

        private static string LastHostName = null;

        private static bool HasServerConnectionError = false;

        private static Dictionary<string, IUserIdentity> userIdentities = new Dictionary<string, IUserIdentity>();

        private static Dictionary<string, StringCollection> PreferredLocalesByName = new Dictionary<string, StringCollection>();

        private static Dictionary<string, string> AliasesByName = new Dictionary<string, string>();

        private DateTime LastRegisteredTime;

        private PropertyObserver<SessionViewModel> SessionObserver;

        private bool IsSessionLoaded;

        private bool IsDisposeRequested;

        private bool isDisposed;

        /// <summary>
        /// The delimiter used in session names
        /// </summary>
        private static readonly char SessionNameSeparator = '@';

        private DateTime LastUpdatedTime;

        [DataMember(Name = "HostName")]
        private string _hostName;

        [DataMember(Name = "AppName")]
        private string _appName;

        [DataMember(Name = "EndpointUrl")]
        private string _endpointUrl;

        [DataMember(Name = "NamespacesUris")]
        private NamespaceTable _namespacesUris;

        private bool IsShutdownSubscribed;
        private SubscriptionViewModel ShutdownSubscription;
        private PropertyObserver<MonitoredItemViewModel> ShutdownObserver;
        private PropertyObserver<MonitoredItemViewModel> ServiceLevelObserver;
        private RedundancySupport ServerRedundancy;
        private string[] serverUris;
        /// <summary>
        /// This starts at the byte maximum of 255.
        /// </summary>
        private byte serviceLevel = 255;
        private bool AreOperationLimitsRead;
        private bool IsRedundancyStateRead;
        private SubscriptionViewModel ServiceLevelSubscription;
        #endregion

        #region Constructors


        static RealTimeConnectionManagerViewModel()
        {
        }
        /// <summary>
        ///  Creates a connection and adds it to connection managers
        /// </summary>
        /// <param name="sessionname"></param>
        /// <param name="parent"></param>
        public RealTimeConnectionManagerViewModel(string sessionname,
            TreeViewItemViewModel parent) : base(parent, false)
        {
            // A null or empty name falls back to the resource default. The fallback must happen
            // before registration, because the registry key is built from it.
            if (string.IsNullOrEmpty(sessionname))
                sessionName = OPCUAViewModel.Properties.Resource.DefaultSessionName;
            else
                sessionName = sessionname;
            // Registration happens before Title is set. The registry key here uses HostName and
            // AppName, which this constructor never assigns.
            AddToActiveConnections();
            // If Parent is not an ApplicationDescriptionViewModel, the title is taken from the
            // grandparent. That parent chain must exist, or this line throws.
            if (Parent is ApplicationDescriptionViewModel)
                Title = Parent.Title;
            else
                Title = Parent.Parent.Title;

            
        }

        /// <summary>
        /// Creates a connection for the given host and application and adds it to connection managers
        /// </summary>
        /// <param name="sessionname"></param>
        /// <param name="hostName"></param>
        /// <param name="appName"></param>
        /// <param name="endpointUrl"></param>
        /// <param name="publishEnabled"></param>
        public RealTimeConnectionManagerViewModel(string sessionname, string hostName, string appName, string endpointUrl, bool publishEnabled = true) : base(null, false) 
        {
            HostName = InitialHostName = hostName;
            sessionName = sessionname;
            PublishEnabled = publishEnabled;

            AppName = InitialAppName = appName;
            EndpointUrl = endpointUrl;
            // The default is applied after the fields are set, but still before Title and the
            // registry key are formed from sessionName.
            if (string.IsNullOrEmpty(sessionName))
                sessionName = OPCUAViewModel.Properties.Resource.DefaultSessionName;

            // Title and the registry key both come from FormatSessionName, so a manager's title
            // matches its key in ActiveConnectionsByName.
            this.Title = FormatSessionName(sessionName, HostName, AppName); 
            
            AddToActiveConnections();

        }

        private void AddToActiveConnections()
        {
            LastRegisteredTime = DateTime.Now;
            lock (ActiveConnectionsByName)
            {
                // When no manager is registered, the static registration state is reset so that
                // the next registration starts fresh.
                if (listActiveRealTimeConnectionManagers.Count == 0)
                {
                    LastHostName = null;
                    HasServerConnectionError = false;
                }

                // Dictionary.Add throws on a duplicate qualified name. A second manager with the
                // same session, host and application fails here, before it is added to the list
                // below, so the two collections still agree.
                ActiveConnectionsByName.Add(FormatSessionName(sessionName, HostName, AppName), this);

                // The list is checked before adding, but the name map is not, so a repeated call
                // on the same instance throws at the Add above.
                if (!listActiveRealTimeConnectionManagers.Contains(this))
                    listActiveRealTimeConnectionManagers.Add(this);
            }
        }

        #endregion

            #region Public methods

            /// <summary>
            /// This function gets the session settings for given session name
            /// </summary>
            /// <param name="name"></param>
            /// <returns></returns>
            public static SessionSettings GetSession(string name)
        {
            lock (SessionSettingsByName)
            {
                SessionSettings settings;
                // The whole lookup runs under the lock, so no settings are added or removed while
                // the partial-match scan is running.
                if (!SessionSettingsByName.ContainsKey(name))
                {
                    // An exact key wins outright. Otherwise a stored key that qualifies the same
                    // name is taken, so "Line1" matches "Line1@host" but not "Line10@host".
                    var qualifiedNameMatches = SessionSettingsByName.Where((s) => s.Key.StartsWith(name + SessionNameSeparator)).Select(s => s.Value).ToList();
                    if (qualifiedNameMatches.Count > 0)
                        settings = qualifiedNameMatches[0];
                    else
                    {
                        //might be the case that session was opened without name
                        var dashInFront=name.LastIndexOf('-');
                        if(dashInFront>=0)
                        {
                            // Only the text after the last dash is retried, as a name of its own
                            // or qualified. For "Plant-Line1", "Line1" or "Line1@host" is searched.
                            var matches = SessionSettingsByName.Where((s) => (s.Key + SessionNameSeparator).StartsWith(name.Substring(dashInFront+1) + SessionNameSeparator)).Select(s => s.Value).ToList();
                            if(matches.Count>0)
                                return matches[0];

                        }
                        // This is a single shared instance. Changes made to it by one caller are
                        // seen by every later lookup that falls through to here.
                        return DefaultSessionSettings;
                    }
                }
                else
                    settings = SessionSettingsByName[name];

                return settings;
            }
        }


        /// <summary>
        /// This function adds a new session settings to the collection
        /// </summary>
        /// <param name="name"></param>
        /// <param name="settings"></param>
        public static void AddSessionSettings(string name, SessionSettings settings)
        {
            lock (SessionSettingsByName)
            {
                // Replacing rather than adding lets callers overwrite settings for an existing
                // name without hitting a duplicate-key error.
                if (SessionSettingsByName.ContainsKey(name))
                    SessionSettingsByName.Remove(name);
                SessionSettingsByName.Add(name, settings);
            }
        }

        /// <summary>
        /// This function checks for datasource and if exists replaces it
        /// </summary>
        /// <param name="settings">The connection string</param>
        /// <returns></returns>
        public static string ReplaceServerRenamedOnDataSource(string settings, string sessionString)
        {
            string[] split;
            var server = XpoHelpers.XpoHelper.GetDataSourceServer(settings, false);
            string serverName = null;
            // With no data source in the string, the settings pass through unchanged.
            if (server != null)
            {
                // Only the part before the first backslash is the server name. An instance suffix
                // such as "SRV\SQLEXPRESS" is kept and re-appended below.
                split = server.Split('\\');
                serverName = GetSessionServerRenamed(sessionString,split[0]);                

                // Nothing is rewritten when the server was not renamed, and the connection string
                // is returned unchanged.
                if (serverName != split[0])
                {
                    for (int i = 1; i < split.Length; i++)
                        serverName = string.Format("{0}" + SessionSettings.UASchemeDelimiter + "{1}", serverName, split[i]);
                    var result = XpoHelpers.XpoHelper.SetDataSourceServer(settings, serverName, false);
                    // If SetDataSourceServer returns null, the original connection string is kept
                    // instead of losing it.
                    if (result != null)
                        settings = result;
                }
            }

            return settings;
        }
        #endregion        
    }
}
