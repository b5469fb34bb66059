// Stand-in for the OPC UA .NET stack: user identities and the identity tokens a client sends
// when it activates a session (anonymous, user name, X509), and the certificate validator that
// checks user certificates against the trusted and issuer stores of the configuration.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace Opc.Ua
{
    public class UserIdentityToken
    {
        public string PolicyId { get; set; }
    }

    public class AnonymousIdentityToken : UserIdentityToken { }

    public class UserNameIdentityToken : UserIdentityToken
    {
        private string decryptedPassword;

        public string UserName { get; set; }
        /// <summary>The password as sent (UTF-8 bytes; the stand-in's channel does not encrypt).</summary>
        public byte[] Password { get; set; }
        public string EncryptionAlgorithm { get; set; }

        public string DecryptedPassword
        {
            get => decryptedPassword ?? (Password == null ? null : Encoding.UTF8.GetString(Password));
            set
            {
                decryptedPassword = value;
                Password = value == null ? null : Encoding.UTF8.GetBytes(value);
            }
        }
    }

    public class X509IdentityToken : UserIdentityToken
    {
        public byte[] CertificateData { get; set; }

        public X509Certificate2 Certificate
        {
            get => CertificateData == null ? null : new X509Certificate2(CertificateData);
            set => CertificateData = value?.RawData;
        }
    }

    public class IssuedIdentityToken : UserIdentityToken
    {
        public byte[] TokenData { get; set; }
        public byte[] DecryptedTokenData { get => TokenData; set => TokenData = value; }
    }

    public interface IUserIdentity
    {
        string DisplayName { get; }
        UserTokenType TokenType { get; }
        UserIdentityToken GetIdentityToken();
    }

    public class UserIdentity : IUserIdentity
    {
        private readonly UserIdentityToken token;

        public UserIdentity() : this(new AnonymousIdentityToken()) { }
        public UserIdentity(string username, string password) : this(new UserNameIdentityToken { UserName = username, DecryptedPassword = password }) { }
        public UserIdentity(X509Certificate2 certificate) : this(new X509IdentityToken { Certificate = certificate }) { }
        public UserIdentity(AnonymousIdentityToken token) : this((UserIdentityToken)token) { }
        public UserIdentity(UserNameIdentityToken token) : this((UserIdentityToken)token) { }
        public UserIdentity(X509IdentityToken token) : this((UserIdentityToken)token) { }

        public UserIdentity(UserIdentityToken token)
        {
            this.token = token ?? new AnonymousIdentityToken();
            TokenType = TokenTypeOf(this.token);
            switch (this.token)
            {
                case UserNameIdentityToken userName:
                    DisplayName = userName.UserName;
                    break;
                case X509IdentityToken x509:
                    DisplayName = x509.CertificateData == null ? null : x509.Certificate.Subject;
                    break;
                case IssuedIdentityToken _:
                    DisplayName = "IssuedToken";
                    break;
                default:
                    DisplayName = "Anonymous";
                    break;
            }
        }

        /// <summary>The token type of an identity token (Anonymous for null or another token).</summary>
        internal static UserTokenType TokenTypeOf(UserIdentityToken token) =>
            token is UserNameIdentityToken ? UserTokenType.UserName
            : token is X509IdentityToken ? UserTokenType.Certificate
            : token is IssuedIdentityToken ? UserTokenType.IssuedToken : UserTokenType.Anonymous;

        public string DisplayName { get; protected set; }
        public UserTokenType TokenType { get; }
        public UserIdentityToken GetIdentityToken() => token;

        public override string ToString() => DisplayName;
    }

    /// <summary>
    /// Checks certificates: one is accepted when it is in its validity period and either itself
    /// trusted or issued by a trusted or issuer certificate ("Directory" stores: .der/.cer files).
    /// A rejected certificate is copied to the rejected store.
    /// </summary>
    public class CertificateValidator
    {
        private readonly List<X509Certificate2> trusted = new List<X509Certificate2>();
        private readonly List<X509Certificate2> issuers = new List<X509Certificate2>();
        private CertificateStoreIdentifier rejectedStore;

        public Task Update(SecurityConfiguration configuration)
        {
            if (configuration != null)
                Update(configuration.UserIssuerCertificates, configuration.TrustedUserCertificates, configuration.RejectedCertificateStore);
            return Task.FromResult(0);
        }

        public void Update(CertificateTrustList issuerStore, CertificateTrustList trustedStore, CertificateStoreIdentifier rejectedCertificateStore)
        {
            lock (trusted)
            {
                issuers.Clear();
                issuers.AddRange(Load(issuerStore));
                trusted.Clear();
                trusted.AddRange(Load(trustedStore));
                rejectedStore = rejectedCertificateStore;
            }
        }

        private static IEnumerable<X509Certificate2> Load(CertificateStoreIdentifier store)
        {
            if (store == null || string.IsNullOrEmpty(store.StorePath) || !Directory.Exists(store.StorePath))
                return Enumerable.Empty<X509Certificate2>();
            string folder = Directory.Exists(Path.Combine(store.StorePath, "certs")) ? Path.Combine(store.StorePath, "certs") : store.StorePath;
            var result = new List<X509Certificate2>();
            foreach (string file in Directory.GetFiles(folder))
            {
                string extension = Path.GetExtension(file).ToLowerInvariant();
                if (extension == ".der" || extension == ".cer" || extension == ".crt")
                {
                    try { result.Add(new X509Certificate2(file)); }
                    catch (Exception) { }
                }
            }
            return result;
        }

        public void Validate(X509Certificate2 certificate)
        {
            if (certificate == null)
                throw new ServiceResultException(StatusCodes.BadCertificateInvalid, "No certificate.");
            DateTime now = DateTime.Now;
            if (now < certificate.NotBefore || now > certificate.NotAfter)
                throw new ServiceResultException(StatusCodes.BadCertificateTimeInvalid, "Certificate is outside its validity period: " + certificate.Subject);
            bool accepted;
            lock (trusted)
            {
                accepted = trusted.Any(c => c.Thumbprint == certificate.Thumbprint)
                    || trusted.Concat(issuers).Any(c => c.Subject == certificate.Issuer && c.Thumbprint != certificate.Thumbprint);
            }
            if (accepted)
                return;
            Reject(certificate);
            throw new ServiceResultException(StatusCodes.BadCertificateUntrusted, "Certificate is not trusted: " + certificate.Subject);
        }

        private void Reject(X509Certificate2 certificate)
        {
            try
            {
                if (rejectedStore != null && !string.IsNullOrEmpty(rejectedStore.StorePath))
                {
                    Directory.CreateDirectory(rejectedStore.StorePath);
                    File.WriteAllBytes(Path.Combine(rejectedStore.StorePath, certificate.Thumbprint + ".der"), certificate.RawData);
                }
            }
            catch (Exception) { }
        }

#if NETFRAMEWORK
        /// <summary>The validator in the form WCF-style callers take.</summary>
        public System.IdentityModel.Selectors.X509CertificateValidator GetChannelValidator() => new ChannelValidator(this);

        private sealed class ChannelValidator : System.IdentityModel.Selectors.X509CertificateValidator
        {
            private readonly CertificateValidator owner;

            public ChannelValidator(CertificateValidator owner) { this.owner = owner; }

            public override void Validate(X509Certificate2 certificate) => owner.Validate(certificate);
        }
#endif
    }
}
