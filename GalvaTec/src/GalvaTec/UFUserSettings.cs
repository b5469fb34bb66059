using DevExpress.Xpo;

namespace GalvaTec
{
    /// <summary>
    /// The settings of the user manager (one row): whether it is on, password rules, the shared
    /// user repository that replaces the project's file, and the SMTP account for mail.
    /// </summary>
    public class UFUserSettings : XPObject
    {
        private bool enableUserManager;
        private bool enableValidationOnOS;
        private int minRequiredPasswordLength;
        private string sharedConnectionRepository;
        private string staticFromAddress;
        private string serverAddress;
        private int portNumber = 25;
        private bool enableSSLTLS;
        private bool enAutentication;
        private string userName;
        private string password;

        public UFUserSettings(Session session) : base(session)
        {
        }

        public bool EnableUserManager
        {
            get { return enableUserManager; }
            set { SetPropertyValue(nameof(EnableUserManager), ref enableUserManager, value); }
        }

        /// <summary>Users unknown to the manager are checked against the system accounts.</summary>
        public bool EnableValidationOnOS
        {
            get { return enableValidationOnOS; }
            set { SetPropertyValue(nameof(EnableValidationOnOS), ref enableValidationOnOS, value); }
        }

        public int MinRequiredPasswordLength
        {
            get { return minRequiredPasswordLength; }
            set { SetPropertyValue(nameof(MinRequiredPasswordLength), ref minRequiredPasswordLength, value); }
        }

        /// <summary>The XPO connection string of a shared user repository, or null.</summary>
        [Size(SizeAttribute.Unlimited)]
        public string SharedConnectionRepository
        {
            get { return sharedConnectionRepository; }
            set { SetPropertyValue(nameof(SharedConnectionRepository), ref sharedConnectionRepository, value); }
        }

        public string StaticFromAddress
        {
            get { return staticFromAddress; }
            set { SetPropertyValue(nameof(StaticFromAddress), ref staticFromAddress, value); }
        }

        public string ServerAddress
        {
            get { return serverAddress; }
            set { SetPropertyValue(nameof(ServerAddress), ref serverAddress, value); }
        }

        public int PortNumber
        {
            get { return portNumber; }
            set { SetPropertyValue(nameof(PortNumber), ref portNumber, value); }
        }

        public bool EnableSSLTLS
        {
            get { return enableSSLTLS; }
            set { SetPropertyValue(nameof(EnableSSLTLS), ref enableSSLTLS, value); }
        }

        public bool EnAutentication
        {
            get { return enAutentication; }
            set { SetPropertyValue(nameof(EnAutentication), ref enAutentication, value); }
        }

        public string UserName
        {
            get { return userName; }
            set { SetPropertyValue(nameof(UserName), ref userName, value); }
        }

        [ValueConverter(typeof(EncryptedValueConverter))]
        public string Password
        {
            get { return password; }
            set { SetPropertyValue(nameof(Password), ref password, value); }
        }
    }
}
