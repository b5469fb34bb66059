// Stand-in for the OPC UA .NET stack (client side): the client session. Session.Create opens the
// stand-in's loopback connection to the endpoint (BadNotConnected when nothing listens there),
// creates and activates a session with the user identity, and reads the server's namespace
// table. A keep-alive timer reads the server state and raises KeepAlive (a bad status once the
// server is gone). Notifications the server pushes are handed to the subscriptions in order on
// a worker thread of their own.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Opc.Ua.Client
{
    public class KeepAliveEventArgs : EventArgs
    {
        public KeepAliveEventArgs(ServiceResult status, ServerState currentState, DateTime currentTime)
        {
            Status = status;
            CurrentState = currentState;
            CurrentTime = currentTime;
        }

        public ServiceResult Status { get; }
        public ServerState CurrentState { get; }
        public DateTime CurrentTime { get; }
        public bool CancelKeepAlive { get; set; }
    }

    public delegate void KeepAliveEventHandler(Session session, KeepAliveEventArgs e);

    public class Session : IDisposable
    {
        private readonly ClientChannel channel;
        private readonly List<Subscription> subscriptions = new List<Subscription>();
        private readonly BlockingCollection<KeyValuePair<uint, NotificationMessage>> notifications = new BlockingCollection<KeyValuePair<uint, NotificationMessage>>();
        private readonly object keepAliveLock = new object();
        private Timer keepAliveTimer;
        private int keepAliveInterval = 5000;
        private NodeId authenticationToken;
        private bool closed;
        private bool lostReported;

        private Session(ConfiguredEndpoint endpoint, string sessionName, ClientChannel channel)
        {
            ConfiguredEndpoint = endpoint;
            SessionName = sessionName;
            this.channel = channel;
            OperationTimeout = endpoint.Configuration.OperationTimeout;
            channel.Notification += (id, message) => notifications.Add(new KeyValuePair<uint, NotificationMessage>(id, message));
            channel.Closed += OnChannelClosed;
            var worker = new Thread(DeliverNotifications) { IsBackground = true, Name = "Opc.Ua session " + sessionName };
            worker.Start();
        }

        public string SessionName { get; }
        public ConfiguredEndpoint ConfiguredEndpoint { get; }
        public EndpointDescription Endpoint => ConfiguredEndpoint.Description;
        public NodeId SessionId { get; private set; }
        public NamespaceTable NamespaceUris { get; private set; } = new NamespaceTable();
        public IUserIdentity Identity { get; private set; }
        public StringCollection PreferredLocales { get; private set; } = new StringCollection();
        public double SessionTimeout { get; private set; }
        public int OperationTimeout { get => channel.OperationTimeout; set => channel.OperationTimeout = value; }
        public bool Connected => !closed && channel.IsOpen;
        public object Handle { get; set; }

        public int KeepAliveInterval
        {
            get => keepAliveInterval;
            set
            {
                keepAliveInterval = value;
                lock (keepAliveLock)
                    keepAliveTimer?.Change(value, value);
            }
        }

        public event KeepAliveEventHandler KeepAlive;

        public IEnumerable<Subscription> Subscriptions
        {
            get
            {
                lock (subscriptions)
                    return subscriptions.ToList();
            }
        }

        #region Create, close
        /// <summary>
        /// Connects to the endpoint and opens an activated session for the identity (anonymous
        /// when null); a refused identity or an unreachable endpoint throws ServiceResultException.
        /// </summary>
        public static Session Create(ApplicationConfiguration configuration, ConfiguredEndpoint endpoint, bool updateBeforeConnect, string sessionName, uint sessionTimeout, IUserIdentity identity, IList<string> preferredLocales)
        {
            return Create(configuration, endpoint, updateBeforeConnect, false, sessionName, sessionTimeout, identity, preferredLocales);
        }

        public static Session Create(ApplicationConfiguration configuration, ConfiguredEndpoint endpoint, bool updateBeforeConnect, bool checkDomain, string sessionName, uint sessionTimeout, IUserIdentity identity, IList<string> preferredLocales)
        {
            if (endpoint == null)
                throw new ArgumentNullException(nameof(endpoint));
            var channel = new ClientChannel(endpoint.Description.EndpointUrl, endpoint.Configuration.OperationTimeout);
            var session = new Session(endpoint, sessionName, channel);
            try
            {
                session.Open(configuration, sessionTimeout, identity, preferredLocales);
            }
            catch (Exception)
            {
                session.closed = true;
                session.Dispose();
                throw;
            }
            return session;
        }

        private void Open(ApplicationConfiguration configuration, uint sessionTimeout, IUserIdentity identity, IList<string> preferredLocales)
        {
            var client = new ApplicationDescription
            {
                ApplicationName = new LocalizedText(configuration?.ApplicationName ?? SessionName),
                ApplicationUri = configuration?.ApplicationUri ?? "urn:" + Environment.MachineName + ":" + SessionName,
                ProductUri = configuration?.ProductUri,
                ApplicationType = ApplicationType.Client
            };
            object[] created = channel.Call("CreateSession", new RequestHeader(), client, Endpoint.Server?.ApplicationUri, Endpoint.EndpointUrl, SessionName, (double)sessionTimeout);
            SessionId = (NodeId)created[0];
            authenticationToken = (NodeId)created[1];
            SessionTimeout = (double)created[2];
            Activate(identity, preferredLocales == null ? null : new StringCollection(preferredLocales));
            FetchNamespaceTables();
            lock (keepAliveLock)
                keepAliveTimer = new Timer(_ => SendKeepAlive(), null, keepAliveInterval, keepAliveInterval);
        }

        private void Activate(IUserIdentity identity, StringCollection preferredLocales)
        {
            identity = identity ?? new UserIdentity();
            channel.Call("ActivateSession", Header(), preferredLocales ?? new StringCollection(), new ExtensionObject(identity.GetIdentityToken()));
            Identity = identity;
            PreferredLocales = preferredLocales ?? new StringCollection();
        }

        /// <summary>Activates the session again with another user (the server decides on it).</summary>
        public void UpdateSession(IUserIdentity identity, StringCollection preferredLocales)
        {
            Activate(identity, preferredLocales ?? PreferredLocales);
        }

        /// <summary>Reads the server's namespace array into NamespaceUris.</summary>
        public void FetchNamespaceTables()
        {
            DataValue value = ReadValue(VariableIds.Server_NamespaceArray);
            if (value.Value is string[] uris)
                NamespaceUris = new NamespaceTable(uris);
        }

        public StatusCode Close() => Close(OperationTimeout);

        public StatusCode Close(int timeout)
        {
            if (closed)
                return StatusCodes.Good;
            StopKeepAlive();
            StatusCode result = StatusCodes.Good;
            try
            {
                if (channel.IsOpen)
                    channel.Call("CloseSession", Header(), true);
            }
            catch (ServiceResultException e)
            {
                result = e.StatusCode;
            }
            closed = true;
            channel.Dispose();
            return result;
        }

        private void StopKeepAlive()
        {
            lock (keepAliveLock)
            {
                keepAliveTimer?.Dispose();
                keepAliveTimer = null;
            }
        }

        private void SendKeepAlive()
        {
            if (closed)
                return;
            try
            {
                var nodes = new ReadValueIdCollection
                {
                    new ReadValueId { NodeId = VariableIds.Server_ServerStatus_State },
                    new ReadValueId { NodeId = VariableIds.Server_ServerStatus_CurrentTime }
                };
                DataValueCollection values;
                DiagnosticInfoCollection diagnostics;
                Read(null, 0, TimestampsToReturn.Neither, nodes, out values, out diagnostics);
                ServerState state = values[0].Value is int number ? (ServerState)number : ServerState.Unknown;
                RaiseKeepAlive(new KeepAliveEventArgs(ServiceResult.Good, state, values[1].Value is DateTime time ? time : DateTime.MinValue));
            }
            catch (ServiceResultException e)
            {
                if (!channel.IsOpen)
                    return;
                RaiseKeepAlive(new KeepAliveEventArgs(e.Result, ServerState.Unknown, DateTime.MinValue));
            }
            catch (Exception e)
            {
                Utils.Trace(e, "Keep alive failed.");
            }
        }

        private void RaiseKeepAlive(KeepAliveEventArgs e)
        {
            KeepAlive?.Invoke(this, e);
            if (e.CancelKeepAlive)
                StopKeepAlive();
        }

        /// <summary>A lost connection is reported once through KeepAlive with a bad status.</summary>
        private void OnChannelClosed()
        {
            StopKeepAlive();
            notifications.CompleteAdding();
            if (closed || lostReported)
                return;
            lostReported = true;
            ThreadPool.QueueUserWorkItem(_ => RaiseKeepAlive(new KeepAliveEventArgs(
                new ServiceResult(StatusCodes.BadConnectionClosed, new LocalizedText("The connection to " + Endpoint.EndpointUrl + " was lost.")),
                ServerState.Unknown, DateTime.MinValue)));
        }

        public void Dispose()
        {
            if (!closed)
            {
                try { Close(); }
                catch (Exception) { }
            }
            StopKeepAlive();
            channel.Dispose();
        }
        #endregion

        #region Services
        private RequestHeader Header(RequestHeader header = null)
        {
            header = header ?? new RequestHeader();
            header.AuthenticationToken = authenticationToken;
            header.Timestamp = DateTime.UtcNow;
            return header;
        }

        private ResponseHeader Response(RequestHeader header) => new ResponseHeader { Timestamp = DateTime.UtcNow, RequestHandle = header?.RequestHandle ?? 0 };

        /// <summary>Calls a service of the session (used by the subscriptions).</summary>
        internal object[] CallService(string service, params object[] args)
        {
            var all = new object[args.Length + 1];
            all[0] = Header();
            Array.Copy(args, 0, all, 1, args.Length);
            return channel.Call(service, all);
        }

        public ResponseHeader Read(RequestHeader requestHeader, double maxAge, TimestampsToReturn timestampsToReturn, ReadValueIdCollection nodesToRead, out DataValueCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            results = (DataValueCollection)channel.Call("Read", Header(requestHeader), maxAge, timestampsToReturn, nodesToRead)[0];
            diagnosticInfos = new DiagnosticInfoCollection();
            return Response(requestHeader);
        }

        public DataValue ReadValue(NodeId nodeId)
        {
            DataValueCollection values;
            DiagnosticInfoCollection diagnostics;
            Read(null, 0, TimestampsToReturn.Both, new ReadValueIdCollection { new ReadValueId { NodeId = nodeId } }, out values, out diagnostics);
            if (StatusCode.IsBad(values[0].StatusCode))
                throw new ServiceResultException(values[0].StatusCode.Code, "Read of " + nodeId + " failed: " + values[0].StatusCode);
            return values[0];
        }

        /// <summary>The values of the variables; a bad status or a value of another type than expected is an error.</summary>
        public void ReadValues(IList<NodeId> variableIds, IList<Type> expectedTypes, out List<object> values, out List<ServiceResult> errors)
        {
            var nodes = new ReadValueIdCollection(variableIds.Select(id => new ReadValueId { NodeId = id }));
            DataValueCollection results;
            DiagnosticInfoCollection diagnostics;
            Read(null, 0, TimestampsToReturn.Both, nodes, out results, out diagnostics);
            values = new List<object>();
            errors = new List<ServiceResult>();
            for (int i = 0; i < results.Count; i++)
            {
                object value = results[i].Value;
                Type expected = expectedTypes != null && i < expectedTypes.Count ? expectedTypes[i] : null;
                if (StatusCode.IsBad(results[i].StatusCode))
                {
                    values.Add(null);
                    errors.Add(new ServiceResult(results[i].StatusCode));
                }
                else if (expected != null && value != null && !expected.IsInstanceOfType(value))
                {
                    values.Add(null);
                    errors.Add(new ServiceResult(StatusCodes.BadTypeMismatch));
                }
                else
                {
                    values.Add(value);
                    errors.Add(ServiceResult.Good);
                }
            }
        }

        /// <summary>The node's attributes by its class; BadNodeIdUnknown for a node the server does not have.</summary>
        public Node ReadNode(NodeId nodeId)
        {
            uint[] common = { Attributes.NodeClass, Attributes.BrowseName, Attributes.DisplayName, Attributes.Description, Attributes.WriteMask, Attributes.UserWriteMask };
            DataValueCollection values = ReadAttributes(nodeId, common);
            if (StatusCode.IsBad(values[0].StatusCode))
                throw new ServiceResultException(values[0].StatusCode.Code, "Cannot read node " + nodeId + ": " + values[0].StatusCode);
            var nodeClass = (NodeClass)Convert.ToInt32(values[0].Value);
            Node node;
            switch (nodeClass)
            {
                case NodeClass.Variable:
                    DataValueCollection v = ReadAttributes(nodeId, new[] { Attributes.DataType, Attributes.ValueRank, Attributes.ArrayDimensions, Attributes.AccessLevel, Attributes.UserAccessLevel, Attributes.MinimumSamplingInterval, Attributes.Historizing });
                    node = new VariableNode
                    {
                        DataType = v[0].Value as NodeId,
                        ValueRank = v[1].Value is int rank ? rank : ValueRanks.Any,
                        ArrayDimensions = v[2].Value is uint[] dimensions ? new UInt32Collection(dimensions) : null,
                        AccessLevel = v[3].Value is byte access ? access : (byte)0,
                        UserAccessLevel = v[4].Value is byte userAccess ? userAccess : (byte)0,
                        MinimumSamplingInterval = v[5].Value is double interval ? interval : 0,
                        Historizing = v[6].Value is bool historizing && historizing
                    };
                    break;
                case NodeClass.Object:
                    DataValueCollection o = ReadAttributes(nodeId, new[] { Attributes.EventNotifier });
                    node = new ObjectNode { EventNotifier = o[0].Value is byte notifier ? notifier : (byte)0 };
                    break;
                case NodeClass.Method:
                    DataValueCollection m = ReadAttributes(nodeId, new[] { Attributes.Executable, Attributes.UserExecutable });
                    node = new MethodNode { Executable = m[0].Value is bool executable && executable, UserExecutable = m[1].Value is bool userExecutable && userExecutable };
                    break;
                case NodeClass.View:
                    DataValueCollection w = ReadAttributes(nodeId, new[] { Attributes.EventNotifier, Attributes.ContainsNoLoops });
                    node = new ViewNode { EventNotifier = w[0].Value is byte viewNotifier ? viewNotifier : (byte)0, ContainsNoLoops = w[1].Value is bool noLoops && noLoops };
                    break;
                default:
                    node = new Node();
                    break;
            }
            node.NodeId = nodeId;
            node.NodeClass = nodeClass;
            node.BrowseName = values[1].Value as QualifiedName;
            node.DisplayName = values[2].Value as LocalizedText;
            node.Description = values[3].Value as LocalizedText;
            node.WriteMask = values[4].Value is uint writeMask ? writeMask : 0;
            node.UserWriteMask = values[5].Value is uint userWriteMask ? userWriteMask : 0;
            return node;
        }

        private DataValueCollection ReadAttributes(NodeId nodeId, IEnumerable<uint> attributes)
        {
            DataValueCollection values;
            DiagnosticInfoCollection diagnostics;
            Read(null, 0, TimestampsToReturn.Neither, new ReadValueIdCollection(attributes.Select(a => new ReadValueId { NodeId = nodeId, AttributeId = a })), out values, out diagnostics);
            return values;
        }

        public ResponseHeader Write(RequestHeader requestHeader, WriteValueCollection nodesToWrite, out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            results = (StatusCodeCollection)channel.Call("Write", Header(requestHeader), nodesToWrite)[0];
            diagnosticInfos = new DiagnosticInfoCollection();
            return Response(requestHeader);
        }

        public ResponseHeader Browse(RequestHeader requestHeader, ViewDescription view, uint requestedMaxReferencesPerNode, BrowseDescriptionCollection nodesToBrowse, out BrowseResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            results = (BrowseResultCollection)channel.Call("Browse", Header(requestHeader), view, requestedMaxReferencesPerNode, nodesToBrowse)[0];
            diagnosticInfos = new DiagnosticInfoCollection();
            return Response(requestHeader);
        }

        public ResponseHeader Browse(RequestHeader requestHeader, ViewDescription view, NodeId nodeToBrowse, uint maxResultsToReturn, BrowseDirection browseDirection, NodeId referenceTypeId, bool includeSubtypes, uint nodeClassMask, out byte[] continuationPoint, out ReferenceDescriptionCollection references)
        {
            var description = new BrowseDescription
            {
                NodeId = nodeToBrowse,
                BrowseDirection = browseDirection,
                ReferenceTypeId = referenceTypeId,
                IncludeSubtypes = includeSubtypes,
                NodeClassMask = nodeClassMask
            };
            BrowseResultCollection results;
            DiagnosticInfoCollection diagnostics;
            ResponseHeader response = Browse(requestHeader, view, maxResultsToReturn, new BrowseDescriptionCollection { description }, out results, out diagnostics);
            if (StatusCode.IsBad(results[0].StatusCode))
                throw new ServiceResultException(results[0].StatusCode.Code, "Browse of " + nodeToBrowse + " failed: " + results[0].StatusCode);
            continuationPoint = results[0].ContinuationPoint;
            references = results[0].References;
            return response;
        }

        /// <summary>The node's hierarchical references in both directions.</summary>
        public ReferenceDescriptionCollection FetchReferences(NodeId nodeId)
        {
            byte[] continuationPoint;
            ReferenceDescriptionCollection references;
            Browse(null, null, nodeId, 0, BrowseDirection.Both, ReferenceTypeIds.HierarchicalReferences, true, 0, out continuationPoint, out references);
            return references;
        }

        public ResponseHeader TranslateBrowsePathsToNodeIds(RequestHeader requestHeader, BrowsePathCollection browsePaths, out BrowsePathResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            results = (BrowsePathResultCollection)channel.Call("TranslateBrowsePathsToNodeIds", Header(requestHeader), browsePaths)[0];
            diagnosticInfos = new DiagnosticInfoCollection();
            return Response(requestHeader);
        }

        public ResponseHeader Call(RequestHeader requestHeader, CallMethodRequestCollection methodsToCall, out CallMethodResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            results = (CallMethodResultCollection)channel.Call("Call", Header(requestHeader), methodsToCall)[0];
            diagnosticInfos = new DiagnosticInfoCollection();
            return Response(requestHeader);
        }

        /// <summary>Calls a method; a bad result throws, the output arguments are returned.</summary>
        public IList<object> Call(NodeId objectId, NodeId methodId, params object[] args)
        {
            var request = new CallMethodRequest { ObjectId = objectId, MethodId = methodId };
            foreach (object arg in args ?? new object[0])
                request.InputArguments.Add(new Variant(arg));
            CallMethodResultCollection results;
            DiagnosticInfoCollection diagnostics;
            Call(null, new CallMethodRequestCollection { request }, out results, out diagnostics);
            if (StatusCode.IsBad(results[0].StatusCode))
                throw new ServiceResultException(results[0].StatusCode.Code, "Call of " + methodId + " failed: " + results[0].StatusCode);
            return results[0].OutputArguments.Select(v => v.Value).ToList();
        }

        public ResponseHeader HistoryRead(RequestHeader requestHeader, ExtensionObject historyReadDetails, TimestampsToReturn timestampsToReturn, bool releaseContinuationPoints, HistoryReadValueIdCollection nodesToRead, out HistoryReadResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            results = (HistoryReadResultCollection)channel.Call("HistoryRead", Header(requestHeader), historyReadDetails, timestampsToReturn, releaseContinuationPoints, nodesToRead)[0];
            diagnosticInfos = new DiagnosticInfoCollection();
            return Response(requestHeader);
        }

        public ResponseHeader HistoryUpdate(RequestHeader requestHeader, ExtensionObjectCollection historyUpdateDetails, out HistoryUpdateResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            results = (HistoryUpdateResultCollection)channel.Call("HistoryUpdate", Header(requestHeader), historyUpdateDetails)[0];
            diagnosticInfos = new DiagnosticInfoCollection();
            return Response(requestHeader);
        }
        #endregion

        #region Subscriptions
        public bool AddSubscription(Subscription subscription)
        {
            lock (subscriptions)
            {
                if (subscriptions.Contains(subscription))
                    return false;
                subscriptions.Add(subscription);
            }
            subscription.Session = this;
            return true;
        }

        /// <summary>Deletes the subscription on the server (when created) and forgets it.</summary>
        public bool RemoveSubscription(Subscription subscription)
        {
            lock (subscriptions)
            {
                if (!subscriptions.Remove(subscription))
                    return false;
            }
            if (subscription.Created && Connected)
                subscription.Delete(true);
            subscription.Session = null;
            return true;
        }

        private void DeliverNotifications()
        {
            try
            {
                foreach (KeyValuePair<uint, NotificationMessage> item in notifications.GetConsumingEnumerable())
                {
                    Subscription target = null;
                    // The server may publish before the CreateSubscription response has given the client its id.
                    for (int attempt = 0; attempt < 50 && target == null; attempt++)
                    {
                        lock (subscriptions)
                            target = subscriptions.FirstOrDefault(s => s.Id == item.Key);
                        if (target == null)
                            Thread.Sleep(20);
                    }
                    try
                    {
                        target?.OnNotification(item.Value);
                    }
                    catch (Exception e)
                    {
                        Utils.Trace(e, "Notification handler failed.");
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }
        #endregion
    }
}
