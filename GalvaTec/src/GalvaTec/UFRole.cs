using System;
using DevExpress.Xpo;

namespace GalvaTec
{
    /// <summary>
    /// A role of the user manager: users that belong to it, and the Windows or system groups of
    /// the same name, take its access level, mask and auto-logout time.
    /// </summary>
    public class UFRole : XPObject
    {
        private string name;
        private Guid nodeId = Guid.NewGuid();
        private int accessLevel;
        private int? accessMask;
        private int autoLogoutSeconds;

        public UFRole(Session session) : base(session)
        {
        }

        public string Name
        {
            get { return name; }
            set { SetPropertyValue(nameof(Name), ref name, value); }
        }

        /// <summary>The identity of the role as a recipient (alarm and report mail).</summary>
        public Guid NodeId
        {
            get { return nodeId; }
            set { SetPropertyValue(nameof(NodeId), ref nodeId, value); }
        }

        public int AccessLevel
        {
            get { return accessLevel; }
            set { SetPropertyValue(nameof(AccessLevel), ref accessLevel, value); }
        }

        /// <summary>The access mask of the role; null when the role sets none.</summary>
        public int? AccessMask
        {
            get { return accessMask; }
            set { SetPropertyValue(nameof(AccessMask), ref accessMask, value); }
        }

        /// <summary>Seconds of inactivity before its users are logged out; 0 for never.</summary>
        public int AutoLogoutSeconds
        {
            get { return autoLogoutSeconds; }
            set { SetPropertyValue(nameof(AutoLogoutSeconds), ref autoLogoutSeconds, value); }
        }

        [Association("UFRole-UFUsers")]
        public XPCollection<UFUser> UFUsers
        {
            get { return GetCollection<UFUser>(nameof(UFUsers)); }
        }
    }
}
