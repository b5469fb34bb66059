// Stand-in for the OPC UA .NET stack (server side): what a running server shares with its node
// managers (IServerInternal: namespaces, type tree, status, state, node managers, sessions,
// resource and aggregate managers, event reporting), the operation context of a request, and
// the server's system context.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Opc.Ua.Server
{
    public class ServerProperties
    {
        public string ManufacturerName { get; set; } = string.Empty;
        public string ProductName { get; set; } = string.Empty;
        public string ProductUri { get; set; } = string.Empty;
        public string SoftwareVersion { get; set; } = string.Empty;
        public string BuildNumber { get; set; } = string.Empty;
        public DateTime BuildDate { get; set; }
    }

    public interface IOperationContext
    {
        NodeId SessionId { get; }
        IUserIdentity UserIdentity { get; }
        IList<string> PreferredLocales { get; }
        string AuditEntryId { get; }
    }

    /// <summary>The context of one request: its session, user and locales.</summary>
    public class OperationContext : IOperationContext
    {
        public OperationContext(RequestHeader requestHeader, Session session)
        {
            Session = session;
            RequestHeader = requestHeader;
            AuditEntryId = requestHeader?.AuditEntryId;
        }

        public OperationContext(Session session) : this(null, session) { }

        public RequestHeader RequestHeader { get; }
        public Session Session { get; }
        public NodeId SessionId => Session?.Id;
        public IUserIdentity UserIdentity => Session?.EffectiveIdentity;
        public IList<string> PreferredLocales => Session?.PreferredLocales ?? new List<string>();
        public string AuditEntryId { get; }
    }

    /// <summary>The system context of a node manager; a copy carries one request's operation context.</summary>
    public class ServerSystemContext : SystemContext
    {
        public ServerSystemContext(IServerInternal server)
        {
            Server = server;
            NamespaceUris = server.NamespaceUris;
            ServerUris = server.ServerUris;
            TypeTable = server.TypeTree;
            SystemHandle = server;
        }

        public ServerSystemContext(IServerInternal server, OperationContext context) : this(server)
        {
            OperationContext = context;
            SessionId = context?.SessionId;
            UserIdentity = context?.UserIdentity;
            PreferredLocales = context?.PreferredLocales;
            AuditEntryId = context?.AuditEntryId;
        }

        public IServerInternal Server { get; }
        public OperationContext OperationContext { get; private set; }

        /// <summary>A copy of this context for a request (the node id factory is kept).</summary>
        public ServerSystemContext Copy(OperationContext context)
        {
            var copy = new ServerSystemContext(Server, context) { NodeIdFactory = NodeIdFactory };
            return copy;
        }

        public ServerSystemContext Copy() => Copy(OperationContext);
    }

    public interface IServerInternal
    {
        NamespaceTable NamespaceUris { get; }
        StringTable ServerUris { get; }
        TypeTable TypeTree { get; }
        ServerSystemContext DefaultSystemContext { get; }
        ServerStatusValue Status { get; }
        ServerState CurrentState { get; set; }
        bool IsRunning { get; }
        MasterNodeManager NodeManager { get; }
        DiagnosticsNodeManager DiagnosticsNodeManager { get; }
        SessionManager SessionManager { get; }
        SubscriptionManager SubscriptionManager { get; }
        ResourceManager ResourceManager { get; }
        AggregateManager AggregateManager { get; }
        ServerDiagnosticsSummaryDataType ServerDiagnostics { get; }
        ApplicationConfiguration Configuration { get; }
        ServerProperties ServerProperties { get; }
        void ReportEvent(IFilterTarget e);
        void ReportEvent(ISystemContext context, IFilterTarget e);
    }

    /// <summary>The server status object shared by the Server node's ServerStatus variables.</summary>
    public class ServerStatusValue
    {
        public ServerStatusValue(ServerStatusDataType value) { Value = value; }

        public ServerStatusDataType Value { get; }
        public ServerStatusState Variable { get; internal set; }
        public object Lock { get; } = new object();
    }

    public class ServerInternalData : IServerInternal
    {
        private ServerState currentState = ServerState.Shutdown;

        public ServerInternalData(ServerProperties serverProperties, ApplicationConfiguration configuration)
        {
            ServerProperties = serverProperties ?? new ServerProperties();
            Configuration = configuration;
            NamespaceUris = new NamespaceTable();
            NamespaceUris.Append(configuration.ApplicationUri);
            ServerUris = new StringTable();
            ServerUris.Append(configuration.ApplicationUri);
            TypeTree = new TypeTable(NamespaceUris);
            DefaultSystemContext = new ServerSystemContext(this);
            Status = new ServerStatusValue(new ServerStatusDataType
            {
                StartTime = DateTime.UtcNow,
                State = ServerState.Shutdown,
                BuildInfo = new BuildInfo
                {
                    ProductUri = ServerProperties.ProductUri,
                    ManufacturerName = ServerProperties.ManufacturerName,
                    ProductName = ServerProperties.ProductName,
                    SoftwareVersion = ServerProperties.SoftwareVersion,
                    BuildNumber = ServerProperties.BuildNumber,
                    BuildDate = ServerProperties.BuildDate
                }
            });
            AggregateManager = new AggregateManager(this);
            ServerDiagnostics = new ServerDiagnosticsSummaryDataType();
        }

        public NamespaceTable NamespaceUris { get; }
        public StringTable ServerUris { get; }
        public TypeTable TypeTree { get; }
        public ServerSystemContext DefaultSystemContext { get; }
        public ServerStatusValue Status { get; }
        public bool IsRunning { get; internal set; }
        public MasterNodeManager NodeManager { get; internal set; }
        public DiagnosticsNodeManager DiagnosticsNodeManager => NodeManager?.DiagnosticsNodeManager;
        public SessionManager SessionManager { get; internal set; }
        public SubscriptionManager SubscriptionManager { get; internal set; }
        public ResourceManager ResourceManager { get; internal set; }
        public AggregateManager AggregateManager { get; }
        public ServerDiagnosticsSummaryDataType ServerDiagnostics { get; }
        public ApplicationConfiguration Configuration { get; }
        public ServerProperties ServerProperties { get; }

        /// <summary>Setting the state updates the status object and the ServerStatus/State variable.</summary>
        public ServerState CurrentState
        {
            get
            {
                lock (Status.Lock)
                    return currentState;
            }
            set
            {
                lock (Status.Lock)
                {
                    currentState = value;
                    Status.Value.State = value;
                }
                BaseDataVariableState<ServerState> state = Status.Variable?.State;
                if (state != null)
                {
                    state.Value = value;
                    state.Timestamp = DateTime.UtcNow;
                }
            }
        }

        /// <summary>Sends the event to the event monitored items of every subscription (Server is the root notifier).</summary>
        public void ReportEvent(IFilterTarget e) => ReportEvent(DefaultSystemContext, e);

        public void ReportEvent(ISystemContext context, IFilterTarget e)
        {
            NodeState serverNode = DiagnosticsNodeManager?.FindPredefinedNode(ObjectIds.Server, typeof(NodeState));
            if (serverNode != null)
                serverNode.ReportEvent(context, e);
        }
    }

    /// <summary>
    /// The server's localized strings: texts by key and locale. Translate picks the first
    /// preferred locale (or its language) that has a text for the key.
    /// </summary>
    public class ResourceManager : IDisposable
    {
        private readonly Dictionary<string, Dictionary<string, string>> texts = new Dictionary<string, Dictionary<string, string>>();

        public ResourceManager(IServerInternal server, ApplicationConfiguration configuration)
        {
            Server = server;
        }

        public IServerInternal Server { get; }

        public void Add(string key, string locale, string text)
        {
            if (key == null || locale == null)
                throw new ArgumentNullException(key == null ? "key" : "locale");
            lock (texts)
            {
                Dictionary<string, string> byLocale;
                if (!texts.TryGetValue(key, out byLocale))
                    texts[key] = byLocale = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                byLocale[locale] = text;
            }
        }

        public LocalizedText Translate(IList<string> preferredLocales, LocalizedText text)
        {
            if (text == null || preferredLocales == null || preferredLocales.Count == 0)
                return text;
            string key = text.Key ?? text.Text;
            if (key == null)
                return text;
            Dictionary<string, string> byLocale;
            lock (texts)
            {
                if (!texts.TryGetValue(key, out byLocale))
                    return text;
                byLocale = new Dictionary<string, string>(byLocale, StringComparer.OrdinalIgnoreCase);
            }
            foreach (string locale in preferredLocales)
            {
                if (string.IsNullOrEmpty(locale))
                    continue;
                string language = locale.Split('-')[0];
                string found = byLocale.ContainsKey(locale) ? locale : byLocale.Keys.FirstOrDefault(l => l.Split('-')[0].Equals(language, StringComparison.OrdinalIgnoreCase));
                if (found == null)
                    continue;
                object[] args = text.TranslationInfo?.Args;
                string translated = byLocale[found];
                if (args != null && args.Length > 0)
                    translated = string.Format(CultureInfo.InvariantCulture, translated, args);
                return new LocalizedText(key, found, translated);
            }
            return text;
        }

        public string Translate(IList<string> preferredLocales, string key, string text, params object[] args)
        {
            return Translate(preferredLocales, new LocalizedText(key, null, text, args))?.Text;
        }

        public void Dispose() { }
    }
}
