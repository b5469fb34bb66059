using System;
using DevExpress.Xpo;

namespace GalvaTec
{
    /// <summary>
    /// A user of the user manager. The password is stored encrypted (EncryptedValueConverter) and
    /// compared as text once loaded; its age counts from LastDateTimeChanged (UTC).
    /// </summary>
    public class UFUser : XPObject
    {
        private string name;
        private string password;
        private string email;
        private Guid nodeId = Guid.NewGuid();
        private UFRole ufRoleAss;
        private int globalAccessLevel;
        private int globalAccessMask;
        private int autoLogoutSeconds;
        private string electronicSignature;
        private bool forcePasswordChangeFirstLogin;
        private int passwordExpiresInDays;
        private DateTime lastDateTimeChanged = DateTime.UtcNow;
        private string globalCultureName;
        private string globalConverterName;

        public UFUser(Session session) : base(session)
        {
        }

        public string Name
        {
            get { return name; }
            set { SetPropertyValue(nameof(Name), ref name, value); }
        }

        [ValueConverter(typeof(EncryptedValueConverter))]
        public string Password
        {
            get { return password; }
            set { SetPropertyValue(nameof(Password), ref password, value); }
        }

        public string Email
        {
            get { return email; }
            set { SetPropertyValue(nameof(Email), ref email, value); }
        }

        /// <summary>The identity of the user as a recipient (alarm and report mail).</summary>
        public Guid NodeId
        {
            get { return nodeId; }
            set { SetPropertyValue(nameof(NodeId), ref nodeId, value); }
        }

        /// <summary>The role the user belongs to, or null.</summary>
        [Association("UFRole-UFUsers")]
        public UFRole UFRoleAss
        {
            get { return ufRoleAss; }
            set { SetPropertyValue(nameof(UFRoleAss), ref ufRoleAss, value); }
        }

        public int GlobalAccessLevel
        {
            get { return globalAccessLevel; }
            set { SetPropertyValue(nameof(GlobalAccessLevel), ref globalAccessLevel, value); }
        }

        public int GlobalAccessMask
        {
            get { return globalAccessMask; }
            set { SetPropertyValue(nameof(GlobalAccessMask), ref globalAccessMask, value); }
        }

        /// <summary>Seconds of inactivity before logout; 0 leaves it to the role.</summary>
        public int AutoLogoutSeconds
        {
            get { return autoLogoutSeconds; }
            set { SetPropertyValue(nameof(AutoLogoutSeconds), ref autoLogoutSeconds, value); }
        }

        public string ElectronicSignature
        {
            get { return electronicSignature; }
            set { SetPropertyValue(nameof(ElectronicSignature), ref electronicSignature, value); }
        }

        /// <summary>The password must be changed at the next login.</summary>
        public bool ForcePasswordChangeFirstLogin
        {
            get { return forcePasswordChangeFirstLogin; }
            set { SetPropertyValue(nameof(ForcePasswordChangeFirstLogin), ref forcePasswordChangeFirstLogin, value); }
        }

        /// <summary>Days a password stays valid; 0 for ever.</summary>
        public int PasswordExpiresInDays
        {
            get { return passwordExpiresInDays; }
            set { SetPropertyValue(nameof(PasswordExpiresInDays), ref passwordExpiresInDays, value); }
        }

        public DateTime LastDateTimeChanged
        {
            get { return lastDateTimeChanged; }
            set { SetPropertyValue(nameof(LastDateTimeChanged), ref lastDateTimeChanged, value); }
        }

        public string GlobalCultureName
        {
            get { return globalCultureName; }
            set { SetPropertyValue(nameof(GlobalCultureName), ref globalCultureName, value); }
        }

        public string GlobalConverterName
        {
            get { return globalConverterName; }
            set { SetPropertyValue(nameof(GlobalConverterName), ref globalConverterName, value); }
        }
    }
}
