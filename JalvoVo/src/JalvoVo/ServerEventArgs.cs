using System;
using Opc.Ua;
using Opc.Ua.Server;

namespace JalvoVo
{
    /// <summary>Raised by UAServer when its state changes (e.g. Shutdown to Running).</summary>
    public class ServerStateChangedEventArgs : EventArgs
    {
        public string ServerName { get; set; }
        public ServerState OldState { get; set; }
        public ServerState NewState { get; set; }
    }

    /// <summary>Raised by UAServer when a session is activated, impersonated or closed, with
    /// the user signed in before and after.</summary>
    public class SessionStateEventArgs : EventArgs
    {
        public string SessionName { get; set; }
        public string SessionIdentity { get; set; }
        public string ClientName { get; set; }
        public string ClientIdentity { get; set; }
        public string OldUserNameIndentity { get; set; }
        public string NewUserNameIndentity { get; set; }
        public SessionEventReason SessionState { get; set; }
    }

    /// <summary>Who may read and write a tag's variable, and the audit rules of its writes.</summary>
    public class AccessSettings
    {
        public int UserAccessLevel { get; set; }
        public int UserReadAccessMask { get; set; }
        public int UserWriteAccessMask { get; set; }
        public bool IsAuditTraceEnabled { get; set; }
        public bool IsCommentRequiredOnAudit { get; set; }
        public bool IsPasswordRequiredOnAudit { get; set; }
        public int MinAccessLevelRequiredOnAudit { get; set; }
        /// <summary>User and comment of the last audited write.</summary>
        public string LastUserNameOnAudit { get; set; }
        public string LastCommentOnAudit { get; set; }
    }
}
