// Stand-in for the OPC UA .NET stack (server side): ServerBase and StandardServer. Start runs
// OnServerStarting, then (StartApplication) LoadServerProperties, CreateResourceManager, the
// session and subscription managers, CreateMasterNodeManager and the node managers'
// CreateAddressSpace, sets the state Running and calls OnServerStarted; it then listens on the
// configured opc.tcp base addresses (loopback protocol). Stop runs OnServerStopping, which
// closes the sessions and the address spaces. Each service is a virtual method with the
// stack's signature, called by the dispatcher for the requests that arrive.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Opc.Ua.Server
{
    public abstract class ServerBase : IDisposable
    {
        private readonly List<TcpListener> listeners = new List<TcpListener>();
        private readonly List<WireChannel> channels = new List<WireChannel>();
        private readonly EndpointDescriptionCollection endpoints = new EndpointDescriptionCollection();
        [ThreadStatic]
        private static WireChannel currentChannel;

        public ApplicationConfiguration Configuration { get; private set; }
        protected ServiceMessageContext MessageContext { get; private set; }

        /// <summary>The endpoints the server listens on (with the ports actually bound).</summary>
        public EndpointDescriptionCollection GetEndpoints()
        {
            lock (endpoints)
                return new EndpointDescriptionCollection(endpoints);
        }

        /// <summary>The connection the request being served came on.</summary>
        internal static WireChannel CurrentChannel => currentChannel;

        public void Start(ApplicationConfiguration configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));
            Configuration = configuration;
            MessageContext = new ServiceMessageContext { MaxMessageSize = configuration.TransportQuotas.MaxMessageSize };
            OnServerStarting(configuration);
            StartApplication(configuration);
            StartListening(configuration);
        }

        protected virtual void OnServerStarting(ApplicationConfiguration configuration) { }

        protected virtual void StartApplication(ApplicationConfiguration configuration) { }

        /// <summary>Binds each opc.tcp base address (port 0 takes a free port).</summary>
        private void StartListening(ApplicationConfiguration configuration)
        {
            IEnumerable<string> addresses = configuration.ServerConfiguration?.BaseAddresses ?? new StringCollection();
            foreach (string address in addresses.Where(a => a.StartsWith(Utils.UriSchemeOpcTcp + ":", StringComparison.OrdinalIgnoreCase)))
            {
                string host, path;
                int port;
                EndpointAddress.Parse(address, out host, out port, out path);
                IPAddress ip = EndpointAddress.Resolve(host).FirstOrDefault() ?? IPAddress.Loopback;
                var listener = new TcpListener(ip, port);
                listener.Start();
                int bound = ((IPEndPoint)listener.LocalEndpoint).Port;
                // the base address with the port actually bound
                string url = Utils.UriSchemeOpcTcp + "://" + (host.Contains(":") ? "[" + host + "]" : host) + ":" + bound + path;
                lock (listeners)
                    listeners.Add(listener);
                lock (endpoints)
                    endpoints.Add(CreateEndpoint(url));
                var thread = new Thread(() => AcceptLoop(listener)) { IsBackground = true, Name = "Opc.Ua listener " + bound };
                thread.Start();
            }
        }

        protected virtual EndpointDescription CreateEndpoint(string url)
        {
            var endpoint = new EndpointDescription(url)
            {
                Server = new ApplicationDescription
                {
                    ApplicationUri = Configuration.ApplicationUri,
                    ApplicationName = new LocalizedText(Configuration.ApplicationName),
                    ProductUri = Configuration.ProductUri,
                    ApplicationType = ApplicationType.Server,
                    DiscoveryUrls = new StringCollection { url }
                }
            };
            foreach (UserTokenPolicy policy in Configuration.ServerConfiguration?.UserTokenPolicies ?? new UserTokenPolicyCollection())
                endpoint.UserIdentityTokens.Add(policy);
            if (endpoint.UserIdentityTokens.Count == 0)
                endpoint.UserIdentityTokens.Add(new UserTokenPolicy { TokenType = UserTokenType.Anonymous });
            return endpoint;
        }

        private void AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                var channel = new WireChannel(client);
                lock (channels)
                    channels.Add(channel);
                channel.MessageReceived += message => ThreadPool.QueueUserWorkItem(_ => Dispatch(channel, message));
                channel.Closed += OnChannelClosed;
                channel.Start();
            }
        }

        private void OnChannelClosed(WireChannel channel)
        {
            lock (channels)
                channels.Remove(channel);
            OnChannelClosing(channel);
        }

        internal virtual void OnChannelClosing(WireChannel channel) { }

        private void Dispatch(WireChannel channel, object[] message)
        {
            if (message.Length < 4 || !"Request".Equals(message[0]))
                return;
            uint id = (uint)message[1];
            string service = (string)message[2];
            object[] args = (object[])message[3] ?? new object[0];
            object[] results = null;
            StatusCode status = StatusCodes.Good;
            string text = null;
            try
            {
                currentChannel = channel;
                results = Process(service, args);
            }
            catch (ServiceResultException e)
            {
                status = e.StatusCode;
                text = e.LocalizedText?.Text ?? e.Message;
            }
            catch (Exception e)
            {
                Utils.Trace(e, "Service {0} failed.", service);
                status = StatusCodes.BadInternalError;
                text = e.Message;
            }
            finally
            {
                currentChannel = null;
            }
            try
            {
                channel.Send("Response", id, status, text, results);
            }
            catch (ServiceResultException)
            {
                // the client is gone
            }
        }

        /// <summary>Serves one request; the results go back in the response.</summary>
        internal abstract object[] Process(string service, object[] args);

        public virtual void Stop()
        {
            OnServerStopping();
            StopListening();
        }

        protected void StopListening()
        {
            lock (listeners)
            {
                foreach (TcpListener listener in listeners)
                    listener.Stop();
                listeners.Clear();
            }
            List<WireChannel> open;
            lock (channels)
                open = channels.ToList();
            foreach (WireChannel channel in open)
                channel.Close();
            lock (endpoints)
                endpoints.Clear();
        }

        protected virtual void OnServerStopping() { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                StopListening();
        }
    }

    public class StandardServer : ServerBase
    {
        private readonly object startLock = new object();
        private ServerInternalData serverInternal;

        /// <summary>The server's shared state; BadServerHalted before Start.</summary>
        protected IServerInternal ServerInternal
        {
            get
            {
                if (serverInternal == null)
                    throw new ServiceResultException(StatusCodes.BadServerHalted, "The server is not started.");
                return serverInternal;
            }
        }

        public IServerInternal CurrentInstance => ServerInternal;
        public ServerState CurrentState => serverInternal?.CurrentState ?? ServerState.Shutdown;

        #region Life cycle
        protected override void StartApplication(ApplicationConfiguration configuration)
        {
            lock (startLock)
            {
                ServerProperties properties = LoadServerProperties();
                var data = new ServerInternalData(properties, configuration);
                serverInternal = data;
                data.ResourceManager = CreateResourceManager(data, configuration);
                data.SessionManager = CreateSessionManager(data, configuration);
                data.SubscriptionManager = CreateSubscriptionManager(data, configuration);
                MasterNodeManager master = CreateMasterNodeManager(data, configuration);
                data.NodeManager = master;
                master.Startup();
                data.CurrentState = ServerState.Running;
                data.IsRunning = true;
                OnServerStarted(data);
            }
        }

        protected virtual ServerProperties LoadServerProperties()
        {
            return new ServerProperties
            {
                ManufacturerName = "OPC UA stand-in",
                ProductName = Configuration.ApplicationName,
                ProductUri = Configuration.ProductUri,
                SoftwareVersion = "1.0",
                BuildNumber = "1",
                BuildDate = DateTime.UtcNow.Date
            };
        }

        protected virtual ResourceManager CreateResourceManager(IServerInternal server, ApplicationConfiguration configuration)
        {
            return new ResourceManager(server, configuration);
        }

        protected virtual SessionManager CreateSessionManager(IServerInternal server, ApplicationConfiguration configuration)
        {
            return new SessionManager(server, configuration);
        }

        protected virtual SubscriptionManager CreateSubscriptionManager(IServerInternal server, ApplicationConfiguration configuration)
        {
            return new SubscriptionManager(server, configuration);
        }

        /// <summary>The master node manager with the diagnostics manager alone.</summary>
        protected virtual MasterNodeManager CreateMasterNodeManager(IServerInternal server, ApplicationConfiguration configuration)
        {
            return new MasterNodeManager(server, configuration, null);
        }

        protected virtual void OnServerStarted(IServerInternal server) { }

        /// <summary>Sets the state Shutdown, closes the sessions and the address spaces.</summary>
        protected override void OnServerStopping()
        {
            ServerInternalData data = serverInternal;
            if (data == null || !data.IsRunning)
                return;
            data.CurrentState = ServerState.Shutdown;
            data.IsRunning = false;
            data.SessionManager?.Shutdown();
            data.SubscriptionManager?.Dispose();
            data.NodeManager?.Shutdown();
        }

        internal override void OnChannelClosing(WireChannel channel)
        {
            serverInternal?.SessionManager?.ChannelClosed(channel);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (serverInternal != null && serverInternal.IsRunning)
                    Stop();
                serverInternal?.NodeManager?.Dispose();
                serverInternal?.ResourceManager?.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Helpers
        protected ResponseHeader CreateResponse(RequestHeader requestHeader, uint statusCode)
        {
            return new ResponseHeader
            {
                Timestamp = DateTime.UtcNow,
                RequestHandle = requestHeader?.RequestHandle ?? 0,
                ServiceResult = statusCode
            };
        }

        /// <summary>The operation context of a request in an activated session.</summary>
        protected virtual OperationContext ValidateRequest(RequestHeader requestHeader)
        {
            if (serverInternal == null || !serverInternal.IsRunning)
                throw new ServiceResultException(StatusCodes.BadServerHalted, "The server is not running.");
            Session session = ServerInternal.SessionManager.GetSession(requestHeader?.AuthenticationToken);
            if (!session.Activated)
                throw new ServiceResultException(StatusCodes.BadSessionNotActivated, "The session is not activated.");
            return new OperationContext(requestHeader, session);
        }

        private static void Check(ResponseHeader response)
        {
            if (response != null && StatusCode.IsBad(response.ServiceResult))
                throw new ServiceResultException(response.ServiceResult);
        }
        #endregion

        #region Services
        public virtual ResponseHeader CreateSession(
            RequestHeader requestHeader,
            ApplicationDescription clientDescription,
            string serverUri,
            string endpointUrl,
            string sessionName,
            byte[] clientNonce,
            byte[] clientCertificate,
            double requestedSessionTimeout,
            uint maxResponseMessageSize,
            out NodeId sessionId,
            out NodeId authenticationToken,
            out double revisedSessionTimeout,
            out byte[] serverNonce,
            out byte[] serverCertificate,
            out EndpointDescriptionCollection serverEndpoints,
            out SignedSoftwareCertificateCollection serverSoftwareCertificates,
            out SignatureData serverSignature,
            out uint maxRequestMessageSize)
        {
            if (serverInternal == null || !serverInternal.IsRunning)
                throw new ServiceResultException(StatusCodes.BadServerHalted, "The server is not running.");
            Session session = ServerInternal.SessionManager.CreateSession(new OperationContext(requestHeader, null), sessionName, clientDescription, endpointUrl, requestedSessionTimeout, out sessionId, out authenticationToken, out revisedSessionTimeout);
            session.Channel = CurrentChannel;
            serverNonce = Guid.NewGuid().ToByteArray();
            serverCertificate = null;
            serverEndpoints = GetEndpoints();
            serverSoftwareCertificates = new SignedSoftwareCertificateCollection();
            serverSignature = new SignatureData();
            maxRequestMessageSize = (uint)MessageContext.MaxMessageSize;
            return CreateResponse(requestHeader, StatusCodes.Good);
        }

        public virtual ResponseHeader ActivateSession(
            RequestHeader requestHeader,
            SignatureData clientSignature,
            SignedSoftwareCertificateCollection clientSoftwareCertificates,
            StringCollection localeIds,
            ExtensionObject userIdentityToken,
            SignatureData userTokenSignature,
            out byte[] serverNonce,
            out StatusCodeCollection results,
            out DiagnosticInfoCollection diagnosticInfos)
        {
            if (serverInternal == null || !serverInternal.IsRunning)
                throw new ServiceResultException(StatusCodes.BadServerHalted, "The server is not running.");
            ServerInternal.SessionManager.ActivateSession(new OperationContext(requestHeader, null), requestHeader?.AuthenticationToken, userIdentityToken?.Body as UserIdentityToken, localeIds);
            serverNonce = Guid.NewGuid().ToByteArray();
            results = new StatusCodeCollection();
            diagnosticInfos = new DiagnosticInfoCollection();
            return CreateResponse(requestHeader, StatusCodes.Good);
        }

        public virtual ResponseHeader CloseSession(RequestHeader requestHeader, bool deleteSubscriptions)
        {
            Session session = ServerInternal.SessionManager.GetSession(requestHeader?.AuthenticationToken);
            ServerInternal.SessionManager.CloseSession(session.Id);
            return CreateResponse(requestHeader, StatusCodes.Good);
        }

        public virtual ResponseHeader Read(RequestHeader requestHeader, double maxAge, TimestampsToReturn timestampsToReturn, ReadValueIdCollection nodesToRead, out DataValueCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            OperationContext context = ValidateRequest(requestHeader);
            if (nodesToRead == null || nodesToRead.Count == 0)
                throw new ServiceResultException(StatusCodes.BadNothingToDo);
            ServerInternal.NodeManager.Read(context, maxAge, timestampsToReturn, nodesToRead, out results);
            diagnosticInfos = new DiagnosticInfoCollection();
            return CreateResponse(requestHeader, StatusCodes.Good);
        }

        public virtual ResponseHeader Write(RequestHeader requestHeader, WriteValueCollection nodesToWrite, out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            OperationContext context = ValidateRequest(requestHeader);
            if (nodesToWrite == null || nodesToWrite.Count == 0)
                throw new ServiceResultException(StatusCodes.BadNothingToDo);
            ServerInternal.NodeManager.Write(context, nodesToWrite, out results);
            diagnosticInfos = new DiagnosticInfoCollection();
            return CreateResponse(requestHeader, StatusCodes.Good);
        }

        public virtual ResponseHeader Browse(RequestHeader requestHeader, ViewDescription view, uint requestedMaxReferencesPerNode, BrowseDescriptionCollection nodesToBrowse, out BrowseResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            OperationContext context = ValidateRequest(requestHeader);
            ServerInternal.NodeManager.Browse(context, view, nodesToBrowse ?? new BrowseDescriptionCollection(), out results);
            diagnosticInfos = new DiagnosticInfoCollection();
            return CreateResponse(requestHeader, StatusCodes.Good);
        }

        public virtual ResponseHeader TranslateBrowsePathsToNodeIds(RequestHeader requestHeader, BrowsePathCollection browsePaths, out BrowsePathResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            OperationContext context = ValidateRequest(requestHeader);
            ServerInternal.NodeManager.TranslateBrowsePathsToNodeIds(context, browsePaths ?? new BrowsePathCollection(), out results);
            diagnosticInfos = new DiagnosticInfoCollection();
            return CreateResponse(requestHeader, StatusCodes.Good);
        }

        public virtual ResponseHeader Call(RequestHeader requestHeader, CallMethodRequestCollection methodsToCall, out CallMethodResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            OperationContext context = ValidateRequest(requestHeader);
            ServerInternal.NodeManager.Call(context, methodsToCall ?? new CallMethodRequestCollection(), out results);
            diagnosticInfos = new DiagnosticInfoCollection();
            return CreateResponse(requestHeader, StatusCodes.Good);
        }

        public virtual ResponseHeader HistoryRead(RequestHeader requestHeader, ExtensionObject historyReadDetails, TimestampsToReturn timestampsToReturn, bool releaseContinuationPoints, HistoryReadValueIdCollection nodesToRead, out HistoryReadResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            OperationContext context = ValidateRequest(requestHeader);
            ServerInternal.NodeManager.HistoryRead(context, historyReadDetails?.Body as HistoryReadDetails, timestampsToReturn, releaseContinuationPoints, nodesToRead ?? new HistoryReadValueIdCollection(), out results);
            diagnosticInfos = new DiagnosticInfoCollection();
            return CreateResponse(requestHeader, StatusCodes.Good);
        }

        public virtual ResponseHeader HistoryUpdate(RequestHeader requestHeader, ExtensionObjectCollection historyUpdateDetails, out HistoryUpdateResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            OperationContext context = ValidateRequest(requestHeader);
            IList<HistoryUpdateDetails> details = (historyUpdateDetails ?? new ExtensionObjectCollection()).Select(e => e?.Body as HistoryUpdateDetails).ToList();
            ServerInternal.NodeManager.HistoryUpdate(context, details, out results);
            diagnosticInfos = new DiagnosticInfoCollection();
            return CreateResponse(requestHeader, StatusCodes.Good);
        }

        public virtual ResponseHeader CreateSubscription(RequestHeader requestHeader, double requestedPublishingInterval, uint requestedLifetimeCount, uint requestedMaxKeepAliveCount, uint maxNotificationsPerPublish, bool publishingEnabled, byte priority, out uint subscriptionId, out double revisedPublishingInterval, out uint revisedLifetimeCount, out uint revisedMaxKeepAliveCount)
        {
            OperationContext context = ValidateRequest(requestHeader);
            Subscription subscription = ServerInternal.SubscriptionManager.CreateSubscription(context.Session, requestedPublishingInterval, requestedLifetimeCount, requestedMaxKeepAliveCount, priority, publishingEnabled);
            subscriptionId = subscription.Id;
            revisedPublishingInterval = subscription.PublishingInterval;
            revisedLifetimeCount = subscription.LifetimeCount;
            revisedMaxKeepAliveCount = subscription.KeepAliveCount;
            return CreateResponse(requestHeader, StatusCodes.Good);
        }

        public virtual ResponseHeader ModifySubscription(RequestHeader requestHeader, uint subscriptionId, double requestedPublishingInterval, uint requestedLifetimeCount, uint requestedMaxKeepAliveCount, uint maxNotificationsPerPublish, byte priority, out double revisedPublishingInterval, out uint revisedLifetimeCount, out uint revisedMaxKeepAliveCount)
        {
            OperationContext context = ValidateRequest(requestHeader);
            Subscription subscription = ServerInternal.SubscriptionManager.GetSubscription(context.Session, subscriptionId);
            subscription.Modify(requestedPublishingInterval, requestedMaxKeepAliveCount, requestedLifetimeCount, priority);
            revisedPublishingInterval = subscription.PublishingInterval;
            revisedLifetimeCount = subscription.LifetimeCount;
            revisedMaxKeepAliveCount = subscription.KeepAliveCount;
            return CreateResponse(requestHeader, StatusCodes.Good);
        }

        public virtual ResponseHeader SetPublishingMode(RequestHeader requestHeader, bool publishingEnabled, UInt32Collection subscriptionIds, out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            OperationContext context = ValidateRequest(requestHeader);
            results = new StatusCodeCollection();
            foreach (uint id in subscriptionIds ?? new UInt32Collection())
            {
                try
                {
                    ServerInternal.SubscriptionManager.GetSubscription(context.Session, id).PublishingEnabled = publishingEnabled;
                    results.Add(StatusCodes.Good);
                }
                catch (ServiceResultException e)
                {
                    results.Add(e.StatusCode);
                }
            }
            diagnosticInfos = new DiagnosticInfoCollection();
            return CreateResponse(requestHeader, StatusCodes.Good);
        }

        public virtual ResponseHeader DeleteSubscriptions(RequestHeader requestHeader, UInt32Collection subscriptionIds, out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            OperationContext context = ValidateRequest(requestHeader);
            results = new StatusCodeCollection((subscriptionIds ?? new UInt32Collection()).Select(id => ServerInternal.SubscriptionManager.DeleteSubscription(context.Session, id)));
            diagnosticInfos = new DiagnosticInfoCollection();
            return CreateResponse(requestHeader, StatusCodes.Good);
        }

        public virtual ResponseHeader CreateMonitoredItems(RequestHeader requestHeader, uint subscriptionId, TimestampsToReturn timestampsToReturn, MonitoredItemCreateRequestCollection itemsToCreate, out MonitoredItemCreateResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            OperationContext context = ValidateRequest(requestHeader);
            Subscription subscription = ServerInternal.SubscriptionManager.GetSubscription(context.Session, subscriptionId);
            List<MonitoredItemCreateResult> created;
            ServerInternal.NodeManager.CreateMonitoredItems(context, subscription, timestampsToReturn, itemsToCreate ?? new MonitoredItemCreateRequestCollection(), out created);
            results = new MonitoredItemCreateResultCollection(created);
            diagnosticInfos = new DiagnosticInfoCollection();
            return CreateResponse(requestHeader, StatusCodes.Good);
        }

        public virtual ResponseHeader ModifyMonitoredItems(RequestHeader requestHeader, uint subscriptionId, TimestampsToReturn timestampsToReturn, MonitoredItemModifyRequestCollection itemsToModify, out MonitoredItemModifyResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            OperationContext context = ValidateRequest(requestHeader);
            Subscription subscription = ServerInternal.SubscriptionManager.GetSubscription(context.Session, subscriptionId);
            itemsToModify = itemsToModify ?? new MonitoredItemModifyRequestCollection();
            var items = itemsToModify.Select(r => subscription.Find(r.MonitoredItemId)).ToList();
            var errors = new ServiceResult[items.Count];
            ServerInternal.NodeManager.ModifyMonitoredItems(context, items, itemsToModify, errors);
            results = new MonitoredItemModifyResultCollection();
            for (int i = 0; i < items.Count; i++)
            {
                results.Add(items[i] == null
                    ? new MonitoredItemModifyResult { StatusCode = StatusCodes.BadMonitoredItemIdInvalid }
                    : new MonitoredItemModifyResult { StatusCode = errors[i]?.StatusCode ?? StatusCodes.Good, RevisedSamplingInterval = items[i].SamplingInterval, RevisedQueueSize = items[i].QueueSize });
            }
            diagnosticInfos = new DiagnosticInfoCollection();
            return CreateResponse(requestHeader, StatusCodes.Good);
        }

        public virtual ResponseHeader SetMonitoringMode(RequestHeader requestHeader, uint subscriptionId, MonitoringMode monitoringMode, UInt32Collection monitoredItemIds, out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            OperationContext context = ValidateRequest(requestHeader);
            Subscription subscription = ServerInternal.SubscriptionManager.GetSubscription(context.Session, subscriptionId);
            var items = (monitoredItemIds ?? new UInt32Collection()).Select(subscription.Find).ToList();
            var processed = new bool[items.Count];
            ServerInternal.NodeManager.SetMonitoringMode(context, monitoringMode, items, processed);
            results = new StatusCodeCollection(items.Select(i => i == null ? new StatusCode(StatusCodes.BadMonitoredItemIdInvalid) : new StatusCode(StatusCodes.Good)));
            diagnosticInfos = new DiagnosticInfoCollection();
            return CreateResponse(requestHeader, StatusCodes.Good);
        }

        public virtual ResponseHeader DeleteMonitoredItems(RequestHeader requestHeader, uint subscriptionId, UInt32Collection monitoredItemIds, out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            OperationContext context = ValidateRequest(requestHeader);
            Subscription subscription = ServerInternal.SubscriptionManager.GetSubscription(context.Session, subscriptionId);
            var items = (monitoredItemIds ?? new UInt32Collection()).Select(subscription.Find).ToList();
            ServerInternal.NodeManager.DeleteMonitoredItems(context, items.Where(i => i != null).ToList(), null);
            foreach (MonitoredItem item in items.Where(i => i != null))
                subscription.Remove(item.Id);
            results = new StatusCodeCollection(items.Select(i => i == null ? new StatusCode(StatusCodes.BadMonitoredItemIdInvalid) : new StatusCode(StatusCodes.Good)));
            diagnosticInfos = new DiagnosticInfoCollection();
            return CreateResponse(requestHeader, StatusCodes.Good);
        }
        #endregion

        #region Dispatch
        internal override object[] Process(string service, object[] a)
        {
            RequestHeader header = a.Length > 0 ? a[0] as RequestHeader : null;
            DiagnosticInfoCollection diagnostics;
            StatusCodeCollection statuses;
            switch (service)
            {
                case "GetEndpoints":
                    return new object[] { GetEndpoints() };
                case "CreateSession":
                {
                    NodeId sessionId, token;
                    double timeout;
                    byte[] nonce, certificate;
                    EndpointDescriptionCollection serverEndpoints;
                    SignedSoftwareCertificateCollection softwareCertificates;
                    SignatureData signature;
                    uint maxRequest;
                    ResponseHeader response = CreateSession(header, (ApplicationDescription)a[1], (string)a[2], (string)a[3], (string)a[4], null, null, (double)a[5], 0,
                        out sessionId, out token, out timeout, out nonce, out certificate, out serverEndpoints, out softwareCertificates, out signature, out maxRequest);
                    Check(response);
                    return new object[] { sessionId, token, timeout, serverEndpoints };
                }
                case "ActivateSession":
                {
                    byte[] nonce;
                    Check(ActivateSession(header, null, null, (StringCollection)a[1], (ExtensionObject)a[2], null, out nonce, out statuses, out diagnostics));
                    return new object[0];
                }
                case "CloseSession":
                    Check(CloseSession(header, (bool)a[1]));
                    return new object[0];
                case "Read":
                {
                    DataValueCollection values;
                    Check(Read(header, (double)a[1], (TimestampsToReturn)a[2], (ReadValueIdCollection)a[3], out values, out diagnostics));
                    return new object[] { values };
                }
                case "Write":
                    Check(Write(header, (WriteValueCollection)a[1], out statuses, out diagnostics));
                    return new object[] { statuses };
                case "Browse":
                {
                    BrowseResultCollection results;
                    Check(Browse(header, (ViewDescription)a[1], (uint)a[2], (BrowseDescriptionCollection)a[3], out results, out diagnostics));
                    return new object[] { results };
                }
                case "TranslateBrowsePathsToNodeIds":
                {
                    BrowsePathResultCollection results;
                    Check(TranslateBrowsePathsToNodeIds(header, (BrowsePathCollection)a[1], out results, out diagnostics));
                    return new object[] { results };
                }
                case "Call":
                {
                    CallMethodResultCollection results;
                    Check(Call(header, (CallMethodRequestCollection)a[1], out results, out diagnostics));
                    return new object[] { results };
                }
                case "HistoryRead":
                {
                    HistoryReadResultCollection results;
                    Check(HistoryRead(header, (ExtensionObject)a[1], (TimestampsToReturn)a[2], (bool)a[3], (HistoryReadValueIdCollection)a[4], out results, out diagnostics));
                    return new object[] { results };
                }
                case "HistoryUpdate":
                {
                    HistoryUpdateResultCollection results;
                    Check(HistoryUpdate(header, (ExtensionObjectCollection)a[1], out results, out diagnostics));
                    return new object[] { results };
                }
                case "CreateSubscription":
                {
                    uint id, lifetime, keepAlive;
                    double interval;
                    Check(CreateSubscription(header, (double)a[1], (uint)a[2], (uint)a[3], (uint)a[4], (bool)a[5], (byte)a[6], out id, out interval, out lifetime, out keepAlive));
                    return new object[] { id, interval, lifetime, keepAlive };
                }
                case "ModifySubscription":
                {
                    uint lifetime, keepAlive;
                    double interval;
                    Check(ModifySubscription(header, (uint)a[1], (double)a[2], (uint)a[3], (uint)a[4], (uint)a[5], (byte)a[6], out interval, out lifetime, out keepAlive));
                    return new object[] { interval, lifetime, keepAlive };
                }
                case "SetPublishingMode":
                    Check(SetPublishingMode(header, (bool)a[1], (UInt32Collection)a[2], out statuses, out diagnostics));
                    return new object[] { statuses };
                case "DeleteSubscriptions":
                    Check(DeleteSubscriptions(header, (UInt32Collection)a[1], out statuses, out diagnostics));
                    return new object[] { statuses };
                case "CreateMonitoredItems":
                {
                    MonitoredItemCreateResultCollection results;
                    Check(CreateMonitoredItems(header, (uint)a[1], (TimestampsToReturn)a[2], (MonitoredItemCreateRequestCollection)a[3], out results, out diagnostics));
                    return new object[] { results };
                }
                case "ModifyMonitoredItems":
                {
                    MonitoredItemModifyResultCollection results;
                    Check(ModifyMonitoredItems(header, (uint)a[1], (TimestampsToReturn)a[2], (MonitoredItemModifyRequestCollection)a[3], out results, out diagnostics));
                    return new object[] { results };
                }
                case "SetMonitoringMode":
                    Check(SetMonitoringMode(header, (uint)a[1], (MonitoringMode)a[2], (UInt32Collection)a[3], out statuses, out diagnostics));
                    return new object[] { statuses };
                case "DeleteMonitoredItems":
                    Check(DeleteMonitoredItems(header, (uint)a[1], (UInt32Collection)a[2], out statuses, out diagnostics));
                    return new object[] { statuses };
            }
            throw new ServiceResultException(StatusCodes.BadServiceUnsupported, "Unknown service: " + service);
        }
        #endregion
    }
}
