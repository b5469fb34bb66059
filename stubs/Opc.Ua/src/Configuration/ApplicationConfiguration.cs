// Stand-in for the OPC UA .NET stack: the application configuration (ApplicationConfiguration,
// ServerConfiguration, SecurityConfiguration), read from the stack's XML configuration file
// (root element ApplicationConfiguration, elements matched by name).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Opc.Ua
{
    public enum UserTokenType
    {
        Anonymous = 0,
        UserName = 1,
        Certificate = 2,
        IssuedToken = 3
    }

    public class ApplicationConfiguration
    {
        private string applicationUri;

        public string ApplicationName { get; set; }
        public string ProductUri { get; set; }

        /// <summary>The configured URI, else "urn:host:ApplicationName".</summary>
        public string ApplicationUri
        {
            get => string.IsNullOrEmpty(applicationUri) ? "urn:" + Environment.MachineName + ":" + ApplicationName : applicationUri;
            set => applicationUri = value;
        }

        public ApplicationType ApplicationType { get; set; }
        public TransportQuotas TransportQuotas { get; set; } = new TransportQuotas();
        public ClientConfiguration ClientConfiguration { get; set; } = new ClientConfiguration();
        public CertificateValidator CertificateValidator { get; set; } = new CertificateValidator();

        /// <summary>Checks that the configuration can serve the application type (a server needs base addresses).</summary>
        public Task Validate(ApplicationType applicationType)
        {
            if (string.IsNullOrEmpty(ApplicationName))
                throw new ServiceResultException(StatusCodes.BadConfigurationError, "ApplicationName must be set.");
            if (applicationType != ApplicationType.Client && (ServerConfiguration == null || ServerConfiguration.BaseAddresses.Count == 0))
                throw new ServiceResultException(StatusCodes.BadConfigurationError, "A server configuration with base addresses is required.");
            return CertificateValidator.Update(SecurityConfiguration);
        }
        public SecurityConfiguration SecurityConfiguration { get; set; } = new SecurityConfiguration();
        public ServerConfiguration ServerConfiguration { get; set; }

        /// <summary>Reads the configuration file; elements it does not know are skipped.</summary>
        public static ApplicationConfiguration Load(string filePath)
        {
            XElement root = XDocument.Load(filePath).Root;
            if (root == null || root.Name.LocalName != "ApplicationConfiguration")
                throw new ServiceResultException(StatusCodes.BadDecodingError, "Not an ApplicationConfiguration file: " + filePath);
            var configuration = new ApplicationConfiguration
            {
                ApplicationName = Xml.Text(root, "ApplicationName"),
                ApplicationUri = Xml.Text(root, "ApplicationUri"),
                ProductUri = Xml.Text(root, "ProductUri"),
                ApplicationType = Xml.Enum(root, "ApplicationType", ApplicationType.Server)
            };
            XElement quotas = Xml.Child(root, "TransportQuotas");
            if (quotas != null)
            {
                configuration.TransportQuotas.OperationTimeout = Xml.Int(quotas, "OperationTimeout", configuration.TransportQuotas.OperationTimeout);
                configuration.TransportQuotas.MaxMessageSize = Xml.Int(quotas, "MaxMessageSize", configuration.TransportQuotas.MaxMessageSize);
            }
            XElement client = Xml.Child(root, "ClientConfiguration");
            if (client != null)
                configuration.ClientConfiguration.DefaultSessionTimeout = Xml.Int(client, "DefaultSessionTimeout", configuration.ClientConfiguration.DefaultSessionTimeout);
            XElement security = Xml.Child(root, "SecurityConfiguration");
            if (security != null)
                configuration.SecurityConfiguration = SecurityConfiguration.Read(security);
            XElement server = Xml.Child(root, "ServerConfiguration");
            if (server != null)
                configuration.ServerConfiguration = ServerConfiguration.Read(server);
            return configuration;
        }
    }

    public class ServerConfiguration
    {
        public StringCollection BaseAddresses { get; set; } = new StringCollection();
        public UserTokenPolicyCollection UserTokenPolicies { get; set; } = new UserTokenPolicyCollection();

        internal static ServerConfiguration Read(XElement element)
        {
            var configuration = new ServerConfiguration();
            configuration.BaseAddresses.AddRange(Xml.Items(element, "BaseAddresses").Select(e => e.Value.Trim()));
            foreach (XElement policy in Xml.Items(element, "UserTokenPolicies"))
            {
                configuration.UserTokenPolicies.Add(new UserTokenPolicy { TokenType = Xml.Enum(policy, "TokenType", UserTokenType.Anonymous) });
            }
            return configuration;
        }
    }

    public class UserTokenPolicy
    {
        public UserTokenPolicy() { }
        public UserTokenPolicy(UserTokenType tokenType) { TokenType = tokenType; }

        public string PolicyId { get; set; }
        public UserTokenType TokenType { get; set; }
    }

    public class TransportQuotas
    {
        public int OperationTimeout { get; set; } = 120000;
        public int MaxMessageSize { get; set; } = 4194304;
    }

    public class ClientConfiguration
    {
        public int DefaultSessionTimeout { get; set; } = 60000;
    }

    /// <summary>The message limits of a service channel.</summary>
    public class ServiceMessageContext
    {
        public int MaxMessageSize { get; set; } = 4194304;
        public int MaxArrayLength { get; set; } = 65535;
        public int MaxStringLength { get; set; } = 1048576;
    }

    public class UserTokenPolicyCollection : List<UserTokenPolicy>
    {
        public UserTokenPolicyCollection() { }
        public UserTokenPolicyCollection(IEnumerable<UserTokenPolicy> collection) : base(collection) { }
    }

    public class SecurityConfiguration
    {
        public CertificateStoreIdentifier RejectedCertificateStore { get; set; }
        public CertificateTrustList UserIssuerCertificates { get; set; }
        public CertificateTrustList TrustedUserCertificates { get; set; }

        internal static SecurityConfiguration Read(XElement element)
        {
            return new SecurityConfiguration
            {
                RejectedCertificateStore = Store<CertificateStoreIdentifier>(element, "RejectedCertificateStore"),
                UserIssuerCertificates = Store<CertificateTrustList>(element, "UserIssuerCertificates"),
                TrustedUserCertificates = Store<CertificateTrustList>(element, "TrustedUserCertificates")
            };
        }

        private static T Store<T>(XElement parent, string name) where T : CertificateStoreIdentifier, new()
        {
            XElement element = Xml.Child(parent, name);
            return element == null ? null : new T { StoreType = Xml.Text(element, "StoreType"), StorePath = Xml.Text(element, "StorePath") };
        }
    }

    /// <summary>Where certificates are kept: a store type ("Directory", "X509Store") and its path.</summary>
    public class CertificateStoreIdentifier
    {
        public string StoreType { get; set; }
        public string StorePath { get; set; }
    }

    public class CertificateTrustList : CertificateStoreIdentifier { }

    /// <summary>Reads configuration elements by local name, whatever their XML namespace.</summary>
    internal static class Xml
    {
        public static XElement Child(XElement parent, string name) => parent.Elements().FirstOrDefault(e => e.Name.LocalName == name);

        public static string Text(XElement parent, string name) => Child(parent, name)?.Value.Trim();

        public static int Int(XElement parent, string name, int defaultValue)
        {
            int value;
            return int.TryParse(Text(parent, name), out value) ? value : defaultValue;
        }

        public static IEnumerable<XElement> Items(XElement parent, string name) => Child(parent, name)?.Elements() ?? Enumerable.Empty<XElement>();

        /// <summary>Enum values are written as "Name_Number" (e.g. "Server_0").</summary>
        public static T Enum<T>(XElement parent, string name, T defaultValue) where T : struct
        {
            string text = Text(parent, name);
            if (string.IsNullOrEmpty(text))
                return defaultValue;
            int underscore = text.LastIndexOf('_');
            T value;
            return System.Enum.TryParse(underscore > 0 ? text.Substring(0, underscore) : text, out value) ? value : defaultValue;
        }
    }
}
