// Stand-in for the OPC UA .NET stack (server side): sessions. CreateSession opens a session on
// the client's connection; ActivateSession checks the identity token against the configured
// user token policies, raises ImpersonateUser (whose handler decides, and may refuse by
// throwing or by setting IdentityValidationError) and then SessionActivated; CloseSession and a
// lost connection raise SessionClosing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Opc.Ua.Server
{
    public enum SessionEventReason
    {
        Created = 0,
        Activated = 1,
        Impersonating = 2,
        Closing = 3
    }

    public class ImpersonateEventArgs : EventArgs
    {
        public ImpersonateEventArgs(UserIdentityToken newIdentity, UserTokenPolicy userTokenPolicy)
        {
            NewIdentity = newIdentity;
            UserTokenPolicy = userTokenPolicy;
        }

        public UserIdentityToken NewIdentity { get; }
        public UserTokenPolicy UserTokenPolicy { get; }
        public ServiceResult IdentityValidationError { get; set; }
        public IUserIdentity Identity { get; set; }
        public IUserIdentity EffectiveIdentity { get; set; }
    }

    public delegate void SessionEventHandler(Session session, SessionEventReason reason);
    public delegate void ImpersonateEventHandler(Session session, ImpersonateEventArgs args);

    public class Session
    {
        internal Session(IServerInternal server, NodeId id, NodeId authenticationToken, string sessionName, ApplicationDescription clientDescription, string endpointUrl, double timeout)
        {
            Server = server;
            Id = id;
            AuthenticationToken = authenticationToken;
            SessionDiagnostics = new SessionDiagnosticsDataType
            {
                SessionId = id,
                SessionName = sessionName,
                ClientDescription = clientDescription ?? new ApplicationDescription(),
                ServerUri = server.Configuration.ApplicationUri,
                EndpointUrl = endpointUrl,
                ActualSessionTimeout = timeout,
                ClientConnectionTime = DateTime.UtcNow,
                ClientLastContactTime = DateTime.UtcNow
            };
        }

        public IServerInternal Server { get; }
        public NodeId Id { get; }
        public NodeId AuthenticationToken { get; }
        public string SessionName => SessionDiagnostics.SessionName;
        public SessionDiagnosticsDataType SessionDiagnostics { get; }
        public object DiagnosticsLock { get; } = new object();
        public bool Activated { get; internal set; }
        public UserIdentityToken IdentityToken { get; internal set; }
        public IUserIdentity Identity { get; internal set; }
        public IUserIdentity EffectiveIdentity { get; internal set; }
        public IList<string> PreferredLocales { get; internal set; } = new List<string>();
        internal WireChannel Channel { get; set; }

        private readonly Dictionary<Guid, object> historyContinuationPoints = new Dictionary<Guid, object>();

        /// <summary>Keeps the state of a history read under the id whose bytes the client gets as continuation point.</summary>
        public void SaveHistoryContinuationPoint(Guid id, object continuationPoint)
        {
            lock (historyContinuationPoints)
                historyContinuationPoints[id] = continuationPoint;
        }

        /// <summary>The state saved under the continuation point (once: it is removed); null when unknown.</summary>
        public object RestoreHistoryContinuationPoint(byte[] continuationPoint)
        {
            if (continuationPoint == null || continuationPoint.Length != 16)
                return null;
            var id = new Guid(continuationPoint);
            lock (historyContinuationPoints)
            {
                object state;
                if (!historyContinuationPoints.TryGetValue(id, out state))
                    return null;
                historyContinuationPoints.Remove(id);
                return state;
            }
        }

        /// <summary>Sends a pushed message to the client of this session; false when it is gone.</summary>
        internal bool Push(params object[] message)
        {
            WireChannel channel = Channel;
            if (channel == null || !channel.IsOpen)
                return false;
            try
            {
                channel.Send(message);
                return true;
            }
            catch (ServiceResultException)
            {
                return false;
            }
        }

        public override string ToString() => SessionName + " (" + Id + ")";
    }

    public class SessionManager : IDisposable
    {
        private readonly IServerInternal server;
        private readonly Dictionary<NodeId, Session> sessions = new Dictionary<NodeId, Session>();
        private uint lastSessionId;

        public SessionManager(IServerInternal server, ApplicationConfiguration configuration)
        {
            this.server = server;
        }

        public event SessionEventHandler SessionCreated;
        public event SessionEventHandler SessionActivated;
        public event SessionEventHandler SessionClosing;
        public event ImpersonateEventHandler ImpersonateUser;

        public IList<Session> GetSessions()
        {
            lock (sessions)
                return sessions.Values.ToList();
        }

        /// <summary>The session an authentication token belongs to; BadSessionIdInvalid when none.</summary>
        public Session GetSession(NodeId authenticationToken)
        {
            Session session;
            lock (sessions)
            {
                if (NodeId.IsNull(authenticationToken) || !sessions.TryGetValue(authenticationToken, out session))
                    throw new ServiceResultException(StatusCodes.BadSessionIdInvalid, "No such session.");
            }
            session.SessionDiagnostics.ClientLastContactTime = DateTime.UtcNow;
            return session;
        }

        public virtual Session CreateSession(OperationContext context, string sessionName, ApplicationDescription clientDescription, string endpointUrl, double requestedSessionTimeout, out NodeId sessionId, out NodeId authenticationToken, out double revisedSessionTimeout)
        {
            if (server.CurrentState == ServerState.Shutdown && server.IsRunning == false)
                throw new ServiceResultException(StatusCodes.BadServerHalted, "The server is not running.");
            lock (sessions)
            {
                sessionId = new NodeId(++lastSessionId + 10000u, 1);
                authenticationToken = new NodeId(Guid.NewGuid(), 0);
            }
            revisedSessionTimeout = requestedSessionTimeout <= 0 ? 60000 : Math.Min(requestedSessionTimeout, 3600000);
            var session = new Session(server, sessionId, authenticationToken, sessionName, clientDescription, endpointUrl, revisedSessionTimeout);
            lock (sessions)
                sessions[authenticationToken] = session;
            lock (server.ServerDiagnostics)
            {
                server.ServerDiagnostics.CurrentSessionCount++;
                server.ServerDiagnostics.CumulatedSessionCount++;
            }
            SessionCreated?.Invoke(session, SessionEventReason.Created);
            return session;
        }

        /// <summary>
        /// Activates the session with the identity token: the token's type must be one the
        /// server offers; ImpersonateUser then decides on the identity.
        /// </summary>
        public virtual bool ActivateSession(OperationContext context, NodeId authenticationToken, UserIdentityToken identityToken, StringCollection localeIds)
        {
            Session session = GetSession(authenticationToken);
            identityToken = identityToken ?? new AnonymousIdentityToken();
            UserTokenPolicy policy = FindPolicy(identityToken);
            if (policy == null)
                throw new ServiceResultException(StatusCodes.BadIdentityTokenInvalid, "The server does not accept " + identityToken.GetType().Name + ".");

            var args = new ImpersonateEventArgs(identityToken, policy);
            ImpersonateUser?.Invoke(session, args);
            if (ServiceResult.IsBad(args.IdentityValidationError))
                throw new ServiceResultException(args.IdentityValidationError);

            IUserIdentity identity = args.Identity ?? new UserIdentity(identityToken);
            lock (session.DiagnosticsLock)
            {
                session.IdentityToken = identityToken;
                session.Identity = identity;
                session.EffectiveIdentity = args.EffectiveIdentity ?? identity;
                if (localeIds != null && localeIds.Count > 0)
                    session.PreferredLocales = new List<string>(localeIds);
                session.SessionDiagnostics.LocaleIds = new StringCollection(session.PreferredLocales);
                session.Activated = true;
            }
            SessionActivated?.Invoke(session, SessionEventReason.Activated);
            return true;
        }

        private UserTokenPolicy FindPolicy(UserIdentityToken token)
        {
            UserTokenType type = UserIdentity.TokenTypeOf(token);
            UserTokenPolicyCollection policies = server.Configuration.ServerConfiguration?.UserTokenPolicies;
            if (policies == null || policies.Count == 0)
                return type == UserTokenType.Anonymous || type == UserTokenType.UserName ? new UserTokenPolicy { TokenType = type } : null;
            return policies.FirstOrDefault(p => p.TokenType == type);
        }

        public virtual void CloseSession(NodeId sessionId)
        {
            Session session;
            lock (sessions)
            {
                session = sessions.Values.FirstOrDefault(s => s.Id == sessionId);
                if (session == null)
                    return;
                sessions.Remove(session.AuthenticationToken);
            }
            lock (server.ServerDiagnostics)
                server.ServerDiagnostics.CurrentSessionCount--;
            try
            {
                SessionClosing?.Invoke(session, SessionEventReason.Closing);
            }
            finally
            {
                server.SubscriptionManager?.SessionClosing(session);
                session.Channel = null;
            }
        }

        /// <summary>The sessions of a lost connection are closed.</summary>
        internal void ChannelClosed(WireChannel channel)
        {
            foreach (Session session in GetSessions().Where(s => s.Channel == channel))
                CloseSession(session.Id);
        }

        public void Shutdown()
        {
            foreach (Session session in GetSessions())
                CloseSession(session.Id);
        }

        public void Dispose() => Shutdown();
    }
}
