using System;
using System.Collections.Generic;
using System.Linq;
using Opc.Ua;
using Opc.Ua.Client;
using ViewModelLib;

namespace OPCUAViewModel
{
    /// <summary>
    /// One client session to a server, shared by the connections of the same session, host and
    /// application. It finds the server's endpoint (given, or discovered on the host by application
    /// name), connects from its idle loop while AutoConnect is set, and reports Connected.
    /// </summary>
    public class SessionViewModel : TreeViewItemViewModel
    {
        /// <summary>The port of the discovery endpoint asked when a host names none.</summary>
        private const int DefaultDiscoveryPort = 4840;

        private const uint SessionTimeout = 60000;

        private static readonly Dictionary<string, SessionViewModel> SessionsByName = new Dictionary<string, SessionViewModel>();

        private static readonly ApplicationConfiguration ClientConfiguration = new ApplicationConfiguration { ApplicationName = typeof(SessionViewModel).Assembly.GetName().Name };

        private readonly string key;
        private EndpointDescription endpoint;
        private Session session;
        private bool connected;
        private IUserIdentity identity;
        private StringCollection preferredLocales;

        private SessionViewModel(string key, string sessionName)
            : base(null, false)
        {
            this.key = key;
            SessionName = sessionName;
            Title = key;
        }

        public string SessionName { get; }

        /// <summary>The stack's session; null until the first connect.</summary>
        public Session Session => session;

        public bool AutoConnect { get; set; }

        /// <summary>Set once a connect has read the server's namespace and type tables.</summary>
        public bool DataTypeFetched { get; private set; }

        public NamespaceTable NamespaceUris => session?.NamespaceUris;

        public bool Connected
        {
            get => connected;
            private set
            {
                if (value == connected)
                    return;
                connected = value;
                OnPropertyChanged("Connected");
            }
        }

        /// <summary>
        /// The session of this name, host and application that is connected; otherwise one whose
        /// endpoint was found just now (a new one, or the idle one of that name). Null when no
        /// server answers at the endpoint URL, or, without a URL, when the host has no server of
        /// that application. With connect set, it connects before returning.
        /// </summary>
        public static SessionViewModel FindOrCreate(string sessionName, string hostName, string appName, string endpointUrl, bool useSecurity, bool connect)
        {
            string key = string.Format("{0}|{1}|{2}", sessionName, hostName, appName);
            SessionViewModel found;
            lock (SessionsByName)
            {
                if (SessionsByName.TryGetValue(key, out found) && found.Connected)
                    return found;
            }

            EndpointDescription selected = SelectEndpoint(hostName, appName, endpointUrl, useSecurity);
            if (selected == null)
            {
                // An idle session whose server no longer answers stops retrying it.
                if (found != null)
                    found.AutoConnect = false;
                return null;
            }

            lock (SessionsByName)
            {
                if (!SessionsByName.TryGetValue(key, out found))
                {
                    found = new SessionViewModel(key, sessionName);
                    SessionsByName.Add(key, found);
                }
                found.endpoint = selected;
            }
            if (connect)
                found.Connect();
            return found;
        }

        private static EndpointDescription SelectEndpoint(string hostName, string appName, string endpointUrl, bool useSecurity)
        {
            bool discover = string.IsNullOrEmpty(endpointUrl);
            string url = discover ? GetDiscoveryUrl(hostName) : endpointUrl;
            try
            {
                using (DiscoveryClient client = DiscoveryClient.Create(new Uri(url)))
                {
                    // A discovered server must carry the application's name; an explicit URL is
                    // taken whatever server answers there.
                    return client.GetEndpoints(null)
                        .Where(e => !discover || string.IsNullOrEmpty(appName) || (e.Server != null && e.Server.ApplicationName != null && e.Server.ApplicationName.Text == appName))
                        .OrderBy(e => useSecurity == (e.SecurityMode != MessageSecurityMode.None) ? 0 : 1)
                        .FirstOrDefault();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// "opc.tcp://host:4840", or "opc.tcp://host:port" for a host given with its port.
        /// </summary>
        private static string GetDiscoveryUrl(string hostName)
        {
            if (string.IsNullOrEmpty(hostName))
                hostName = "localhost";
            return hostName.IndexOf(':') >= 0 ? "opc.tcp://" + hostName : string.Format("opc.tcp://{0}:{1}", hostName, DefaultDiscoveryPort);
        }

        private void Connect()
        {
            EndpointDescription target = endpoint;
            if (target == null || Connected)
                return;
            try
            {
                ConfiguredEndpoint configured = new ConfiguredEndpoint(null, target, EndpointConfiguration.Create(ClientConfiguration));
                Session created = Session.Create(ClientConfiguration, configured, false, SessionName, SessionTimeout, identity, preferredLocales);
                created.KeepAlive += OnKeepAlive;
                lock (lockObject)
                    session = created;
                LastMessage = null;
                DataTypeFetched = true;
                Connected = true;
            }
            catch (Exception ex)
            {
                LastMessage = ex.Message;
            }
        }

        private void OnKeepAlive(Session sender, KeepAliveEventArgs e)
        {
            if (sender != session || !ServiceResult.IsBad(e.Status))
                return;
            // A lost server drops the session; its subscriptions go with it.
            LastMessage = e.Status.ToString();
            CloseSession();
            Connected = false;
            if (AutoConnect)
                PromoteIdleExecution(1000, false);
        }

        private void CloseSession()
        {
            Session closing;
            lock (lockObject)
            {
                closing = session;
                session = null;
            }
            if (closing == null)
                return;
            closing.KeepAlive -= OnKeepAlive;
            try
            {
                closing.Close();
            }
            catch (Exception)
            {
            }
            closing.Dispose();
        }

        protected override void IdleExecution()
        {
            if (!AutoConnect || Connected)
                return;
            Connect();
            if (!Connected)
                PromoteIdleExecution(2000, false);
        }

        /// <summary>
        /// A new subscription on this session; null while it is not connected or when the server
        /// refuses it.
        /// </summary>
        public SubscriptionViewModel CreateSubscription(string name, bool createdFromServer)
        {
            Session current = session;
            if (current == null || !Connected)
                return null;
            try
            {
                Subscription created = new Subscription { DisplayName = name, PublishingEnabled = true };
                current.AddSubscription(created);
                created.Create();
                return new SubscriptionViewModel(this, created);
            }
            catch (Exception ex)
            {
                LastMessage = ex.Message;
                return null;
            }
        }

        public void RemoveSubscription(SubscriptionViewModel subscription)
        {
            Session current = session;
            try
            {
                subscription.subscription.Delete(true);
                if (current != null)
                    current.RemoveSubscription(subscription.subscription);
            }
            catch (Exception ex)
            {
                LastMessage = ex.Message;
            }
        }

        /// <summary>
        /// The nodes the given browse paths ("Folder/Item") lead to from the start node, by browse
        /// name. A path that leads nowhere is left out.
        /// </summary>
        public Dictionary<string, ExpandedNodeId> GetNodeIds(ExpandedNodeId start, NamespaceTable namespaceUris, string[] names)
        {
            Dictionary<string, ExpandedNodeId> found = new Dictionary<string, ExpandedNodeId>();
            Session current = session;
            if (current == null)
                return found;
            foreach (string name in names)
            {
                ExpandedNodeId node = start;
                try
                {
                    foreach (string part in name.Split('/'))
                    {
                        if (node == null || part.Length == 0)
                            continue;
                        node = current.FetchReferences((NodeId)node)
                            .Where(r => r.IsForward && r.BrowseName != null && r.BrowseName.Name == part)
                            .Select(r => r.NodeId).FirstOrDefault();
                    }
                }
                catch (ServiceResultException)
                {
                    node = null;
                }
                if (node != null)
                    found[name] = node;
            }
            return found;
        }

        /// <summary>
        /// Keeps the identity and locales for later connects and hands them to a live session.
        /// </summary>
        public void RenewUserIdentity(IUserIdentity userIdentity, StringCollection localeIds)
        {
            identity = userIdentity;
            preferredLocales = localeIds;
            Session current = session;
            if (current != null && Connected)
                current.UpdateSession(userIdentity, localeIds);
        }

        protected override void OnDispose()
        {
            AutoConnect = false;
            lock (SessionsByName)
            {
                if (SessionsByName.TryGetValue(key, out SessionViewModel registered) && registered == this)
                    SessionsByName.Remove(key);
            }
            CloseSession();
            Connected = false;
        }
    }
}
