using DevExpress.Xpo;
using DriverCodeBase;
using IEC61850.Properties;
using IpDriverCodeBase;

namespace IEC61850
{
    /// <summary>The driver's settings row (one per project); it owns the channels' settings.</summary>
    public class IEC61850DriverSettings : DriverSettings
    {
        public IEC61850DriverSettings(Session session) : base(session)
        {
        }

        protected IEC61850DriverSettings()
        {
        }
    }

    /// <summary>
    /// The ISO-on-TCP connection to one IED (port 102) and the client's own addresses in the
    /// association: its AP title (ClientApplicationID, e.g. "1,1,1,999"), AE qualifier and session
    /// and presentation selectors (hex bytes, e.g. "00 01").
    /// </summary>
    public class IEC61850ChannelSettings : TcpChannelSettings
    {
        public const int DefaultPort = 102;
        private string clientApplicationID = "1,1,1,999";
        private uint clientAEQualifier = 12;
        private string clientSessionSelector = "00 01";
        private string clientPresentationSelector = "00 00 00 01";

        public IEC61850ChannelSettings(Session session) : base(session)
        {
            Port = DefaultPort;
        }

        protected IEC61850ChannelSettings()
        {
        }

        public string ClientApplicationID
        {
            get { return clientApplicationID; }
            set { SetPropertyValue(nameof(ClientApplicationID), ref clientApplicationID, value); }
        }

        public uint ClientAEQualifier
        {
            get { return clientAEQualifier; }
            set { SetPropertyValue(nameof(ClientAEQualifier), ref clientAEQualifier, value); }
        }

        public string ClientSessionSelector
        {
            get { return clientSessionSelector; }
            set { SetPropertyValue(nameof(ClientSessionSelector), ref clientSessionSelector, value); }
        }

        public string ClientPresentationSelector
        {
            get { return clientPresentationSelector; }
            set { SetPropertyValue(nameof(ClientPresentationSelector), ref clientPresentationSelector, value); }
        }

        protected override string PerformValidation(string propertyName)
        {
            return IEC61850StationSettings.ValidateAddress(propertyName, nameof(ClientApplicationID), ClientApplicationID,
                nameof(ClientSessionSelector), ClientSessionSelector, nameof(ClientPresentationSelector), ClientPresentationSelector, null, null);
        }
    }

    /// <summary>
    /// An IED's server on a channel and its addresses in the association: AP title
    /// (ApplicationID), AE qualifier, transport, session and presentation selectors, and the
    /// password when authentication is on.
    /// </summary>
    public class IEC61850StationSettings : StationSettings
    {
        private string applicationID = "1,1,1,999,1";
        private uint aeQualifier = 12;
        private string transportSelector = "00 01";
        private string sessionSelector = "00 01";
        private string presentationSelector = "00 00 00 01";
        private bool authenticationEnabled;
        private string authenticationPassword = string.Empty;

        public IEC61850StationSettings(Session session) : base(session)
        {
        }

        protected IEC61850StationSettings()
        {
        }

        public string ApplicationID
        {
            get { return applicationID; }
            set { SetPropertyValue(nameof(ApplicationID), ref applicationID, value); }
        }

        public uint AEQualifier
        {
            get { return aeQualifier; }
            set { SetPropertyValue(nameof(AEQualifier), ref aeQualifier, value); }
        }

        public string TransportSelector
        {
            get { return transportSelector; }
            set { SetPropertyValue(nameof(TransportSelector), ref transportSelector, value); }
        }

        public string SessionSelector
        {
            get { return sessionSelector; }
            set { SetPropertyValue(nameof(SessionSelector), ref sessionSelector, value); }
        }

        public string PresentationSelector
        {
            get { return presentationSelector; }
            set { SetPropertyValue(nameof(PresentationSelector), ref presentationSelector, value); }
        }

        public bool AuthenticationEnabled
        {
            get { return authenticationEnabled; }
            set { SetPropertyValue(nameof(AuthenticationEnabled), ref authenticationEnabled, value); }
        }

        public string AuthenticationPassword
        {
            get { return authenticationPassword; }
            set { SetPropertyValue(nameof(AuthenticationPassword), ref authenticationPassword, value); }
        }

        protected override string PerformValidation(string propertyName)
        {
            return ValidateAddress(propertyName, nameof(ApplicationID), ApplicationID, nameof(SessionSelector), SessionSelector,
                nameof(PresentationSelector), PresentationSelector, nameof(TransportSelector), TransportSelector);
        }

        /// <summary>
        /// The error of an AP title (numbers and commas, IEC61850Protocol.CheckAPTitleString) or of a
        /// selector (hex bytes, CheckSelectorString, at most MAX_SELECTOR_BYTE_SIZE bytes), or null.
        /// </summary>
        internal static string ValidateAddress(string propertyName, string apTitleName, string apTitle, string sessionName, string session,
            string presentationName, string presentation, string transportName, string transport)
        {
            string selector = null;
            uint maxLength = 2u * IEC61850Protocol.MAX_SELECTOR_BYTE_SIZE;
            if (propertyName == apTitleName && !IEC61850Protocol.CheckAPTitleString(apTitle))
                return string.Format(Resources.IEC61850InvalidApplicationID, propertyName, apTitle);
            if (propertyName == sessionName && !IEC61850Protocol.CheckSelectorString(session, ref selector, maxLength))
                return string.Format(Resources.IEC61850InvalidSessionSelector, propertyName, session);
            if (propertyName == presentationName && !IEC61850Protocol.CheckSelectorString(presentation, ref selector, maxLength))
                return string.Format(Resources.IEC61850InvalidPresentationSelector, propertyName, presentation);
            if (propertyName == transportName && !IEC61850Protocol.CheckSelectorString(transport, ref selector, maxLength))
                return string.Format(Resources.IEC61850InvalidTransportSelector, propertyName, transport);
            return null;
        }
    }

    /// <summary>A stored protocol change of a tag (LoadChangeSettings).</summary>
    public class IEC61850ChangeTag : ChangeTag
    {
        public IEC61850ChangeTag(Session session) : base(session)
        {
        }

        protected IEC61850ChangeTag()
        {
        }
    }
}
