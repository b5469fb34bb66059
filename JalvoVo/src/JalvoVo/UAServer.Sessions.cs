/*
 * Handles OPC UA session creation and activation for the server, adding license gating and user
 * identity checks. CreateSession asks LicenseView about two modules and inspects the client's
 * application URI and name, answering with a Bad status unless an allowed combination holds, and
 * only then lets StandardServer create the session. SessionManager_ImpersonateUser checks user
 * name tokens against the UFUser table through AuthenticateUser and attaches access settings, or
 * checks X.509 user tokens through ValidateCertificate. ValidateCertificate uses the
 * certificateValidator field, which CreateCertificateValidator assigns. The fields
 * credentialsValid, certificateValidator and isLicenceChecked are shared with the rest of the
 * partial class.
 */
using DataLoggerManager;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Opc.Ua;
using Opc.Ua.Server;
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using UFUAServerInfo;
using System.DirectoryServices.AccountManagement;
using GalvaTec;
using Utilities.Logger;
using Utilities;
using System.Diagnostics;
using Encryption;
using LicensingModule;
using JalvoVo.Properties;
namespace JalvoVo
{
    public partial class UAServer : StandardServer
    {
        /// <summary>
        /// Forwards subscriptions to SessionStateChanged, so handlers added under this name are the
        /// ones OnSessionChangedEvent invokes.
        /// </summary>
        public event EventHandler<SessionStateEventArgs> SessionChangedEvent
        {
            add { SessionStateChanged += value; }
            remove { SessionStateChanged -= value; }
        }
        public void OnSessionChangedEvent(SessionStateEventArgs e)
        {
            // Copying the delegate to a local first means an unsubscribe on another thread cannot
            // null it between the check and the call.
            var handler = SessionStateChanged;

            handler?.Invoke(this, e);

        }
        /// <summary>
        /// Sets credentialsValid to true only when the current Windows account name, without its
        /// prefix, equals the configured name and the principal context accepts it with the
        /// decrypted stored password; any exception leaves it false and is traced and logged.
        /// </summary>
        void ValidateUserCredentials()
        {
            try
            {
                string userName = WindowsIdentity.GetCurrent().Name;
                string machineName = null;
                // Example: "HOST\op" on machine HOST gives machineName null and userName "op", so
                // a Machine context is used; "CORP\op" keeps machineName "CORP" and uses a Domain
                // context named CORP.
                int index = userName.IndexOf('\\');
                if (index != -1)
                {
                    machineName = userName.Substring(0, index);
                    // The third argument makes the comparison ignore case, so a prefix equal to
                    // the local machine name counts as local.
                    if (string.Compare(machineName, Environment.MachineName, true) == 0)
                        machineName = null;
                    userName = userName.Substring(index + 1);
                }
                // The != operator compares ordinally and is case-sensitive, unlike the machine
                // name check above.
                if (userName != UFUAServerInfo.UFUAServerInfo.GetCFR21UserName())
                {
                    credentialsValid = false;
                    return;
                }
                ContextType ct = ContextType.Machine;
                if (machineName!=null)
                {
                    ct = ContextType.Domain;
                }
                // For a local account the context is named after this machine; otherwise it is
                // named after the account's prefix.
                using (var context = new PrincipalContext(ct, machineName != null ? machineName : Environment.MachineName))
                {
                    credentialsValid = context.ValidateCredentials(userName, RijndaelCipher.DecryptFromBase64("ENCRYPTED_PASSWORD_PLACEHOLDER", null));
                }
            }
            catch (Exception e)
            {
                // Errors are recorded only at Information level and never rethrown, so callers see
                // just a false flag.
                credentialsValid = false;
                Utils.Trace(e.Message);
                Logger.WriteToEventLog(Resources.LoggerSource, e.Message, EventLogEntryType.Information, LoggerDestination.EventLogFile);
            }
        }
        /// <summary>
        /// For each user token policy of certificate type, when both the user issuer and trusted
        /// user stores are configured, builds a validator and stores its channel validator; with
        /// several such policies the last one built wins, and with none certificateValidator is
        /// left as it was.
        /// </summary>
        void CreateCertificateValidator(ApplicationConfiguration conf)
        {
            for (int i=0;i<conf.ServerConfiguration.UserTokenPolicies.Count;i++)
            {
                if (conf.ServerConfiguration.UserTokenPolicies[i].TokenType == UserTokenType.Certificate)
                {
                    if (conf.SecurityConfiguration.UserIssuerCertificates != null)
                    {
                        if (conf.SecurityConfiguration.TrustedUserCertificates != null)
                        {
                            CertificateValidator userCertificateValidator = new CertificateValidator();
                            // The first Update loads the general security settings and blocks
                            // until done; the second replaces the issuer and trusted lists with
                            // the user-specific ones, so user certificates are judged against
                            // those stores.
                            userCertificateValidator.Update(conf.SecurityConfiguration).Wait();
                            userCertificateValidator.Update(
                                conf.SecurityConfiguration.UserIssuerCertificates,
                                conf.SecurityConfiguration.TrustedUserCertificates,
                                conf.SecurityConfiguration.RejectedCertificateStore);
                            certificateValidator = userCertificateValidator.GetChannelValidator();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// User name tokens are handled first and X.509 tokens second; any other token type leaves
        /// args.Identity unchanged.
        /// </summary>
        void SessionManager_ImpersonateUser(Opc.Ua.Server.Session sender, ImpersonateEventArgs args)
        {
            UserNameIdentityToken userNameIdentityToken = args.NewIdentity as UserNameIdentityToken;
            if (userNameIdentityToken != null)
            {
                // AuthenticateUser throws on a blank or unknown login, so the identity below is
                // only built for a user found in the database.
                AuthenticateUser(userNameIdentityToken.UserName, userNameIdentityToken.DecryptedPassword);
                // Start from the defaults; TryLoadUserAccess may overwrite either value through
                // ref.
                int accessMask = defaultAccessMask;
                int accessLevel = defaultAccessLevel;
                TryLoadUserAccess(userNameIdentityToken.UserName, ref accessMask, ref accessLevel);
                args.Identity = new UserIdentityEx(userNameIdentityToken.UserName, userNameIdentityToken.DecryptedPassword)
                {
                    AccessLevel = accessLevel,
                    AccessMask = accessMask
                };
                // The display name is supplied as a format argument to the trace text.
                Utils.Trace(Encoding.UTF8.GetString(new byte[] { 85, 115, 101, 114, 32, 119, 105, 116, 104, 32, 108, 111, 103, 105, 110, 32, 76, 60, 157, 155, 103, 111, 110, 32, 105, 100, 60, 125, 105, 94, 95, 125, 73, 125, 106, 102, 106, 101, 187, 209, 187, 209, 227, 193, 227, 29, 85, 86, 83, 101, 114, 79, 142, 209, 227, 5, 8, 5, 19, 18, 69, 160, 209, 160, 58, 80 }), args.Identity.DisplayName);
                // raise an audit event for user's sucessfully opening session
                Logger.WriteToEventLog(Resources.LoggerSource, string.Format(Resources.UserNameTokenAccepted, args.Identity.DisplayName), EventLogEntryType.Information, LoggerDestination.EventLogFile);
                // Returning here keeps a user name token from also going through the certificate
                // branch.
                return;
            }
            X509IdentityToken x509IdentityToken = args.NewIdentity as X509IdentityToken;
            if (x509IdentityToken != null)
            {
                // ValidateCertificate throws when the certificate is rejected, so args.Identity is
                // only set for an accepted certificate.
                ValidateCertificate(x509IdentityToken.Certificate);
                args.Identity = new UserIdentity(x509IdentityToken);
                Utils.Trace(Encoding.UTF8.GetString(new byte[] { 85, 115, 101, 114, 32, 119, 105, 116, 104, 32, 88, 53, 48, 57, 32, 73, 108, 60, 125, 105, 94, 95, 125, 73, 125, 106, 102, 106, 101, 187, 209, 187, 209, 227, 193, 227, 29, 85, 86, 83, 101, 114, 79, 142, 209, 227, 5, 8, 5, 19, 18, 69, 160, 209, 129, 85, 172, 0 }), args.Identity.DisplayName);
                // raise an audit event for user's sucessfully opening session
                Logger.WriteToEventLog(Resources.LoggerSource, string.Format(Resources.X509TokenAccepted, args.Identity.DisplayName), EventLogEntryType.Information, LoggerDestination.EventLogFile);
            }
        }
        /// <summary>
        /// Rejects a null, empty or whitespace login with BadIdentityTokenInvalid, then looks for a
        /// UFUser row whose name and password both equal the inputs exactly; if none is found,
        /// including when no data layer is available, it throws BadUserAccessDenied.
        /// </summary>
        internal void AuthenticateUser(string login,string password)
        {
            if (string.IsNullOrWhiteSpace(login))
            {
                TranslationInfo emptyNameInfo = new TranslationInfo(Encoding.UTF8.GetString(new byte[] { 85, 115, 101, 114 }),
                    Encoding.UTF8.GetString(new byte[] { 87, 101, 98, 66, 114, 111, 119, 115, 101 }),
                    Encoding.UTF8.GetString(new byte[] { 67, 66, 111, 115, 101, 104, 60, 125, 105, 94, 95, 125, 73, 125, 106, 102, 106, 101, 187, 209, 187, 209, 227, 193, 227, 29, 85, 86, 83, 101, 114, 70, 175, 209, 227, 5, 2, 12 }));
                throw new ServiceResultException(new ServiceResult(
                    StatusCodes.BadIdentityTokenInvalid,
                    Encoding.UTF8.GetString(new byte[] { 85, 115, 101, 114 }),
                    LocaleIndependantLookups.EmptyString,
                    new LocalizedText(emptyNameInfo)));
            }
            bool userFound = false;
            // A null data layer skips the query, leaving userFound false and producing the
            // access-denied error.
            IDataLayer dataLayerUsers = CreateUserModelDataLayer();
            if (dataLayerUsers != null)
            {
                using (UnitOfWork uow = new UnitOfWork(dataLayerUsers))
                {
                    // Any number of matching rows above zero counts as found, so duplicate user
                    // rows are accepted.
                    userFound = uow.Query<UFUser>().Where(u => u.Name == login && u.Password == password).ToList().Count > 0;
                }
            }
            if (!userFound)
            {
                TranslationInfo accessDeniedInfo = new TranslationInfo(Encoding.UTF8.GetString(new byte[] { 85, 115, 101, 114 }),
                    Encoding.UTF8.GetString(new byte[] { 87, 101, 98, 66, 114, 111, 119, 115, 101 }),
                    Encoding.UTF8.GetString(new byte[] { 67, 70, 82, 50, 49, 32, 85, 115, 101, 114, 32, 68, 66, 32, 110, 111, 116, 60, 125, 105, 94, 95, 125, 73, 125, 106, 102, 106, 101, 187, 209, 187, 209, 227, 193, 227, 29, 85, 86, 83, 101, 114, 70, 175, 209, 227, 5, 2, 12, 33, 206, 209, 227, 24, 206, 209, 12, 241, 209, 12 }),
                    new object[] { login });
                throw new ServiceResultException(new ServiceResult(StatusCodes.BadUserAccessDenied,
                    Encoding.UTF8.GetString(new byte[] { 85, 115, 101, 114 }),
                    LocaleIndependantLookups.EmptyString,
                    new LocalizedText(accessDeniedInfo)));
            }
        }
        /// <summary>
        /// Any exception from the validator, including a NullReferenceException if
        /// certificateValidator was never assigned, is turned into BadIdentityTokenRejected with
        /// the original exception kept inside and the certificate subject as the message argument.
        /// </summary>
        void ValidateCertificate(X509Certificate2 certificate)
        {
            try
            {
                certificateValidator.Validate(certificate);
            }
            catch (Exception e)
            {
                TranslationInfo translationInfo = new TranslationInfo(Encoding.UTF8.GetString(new byte[] { 69, 114, 114, 111, 114, 80, 97, 114, 115, 105, 110, 103, 85, 115, 101, 114, 78, 97, 109, 101 }),
                    Encoding.UTF8.GetString(new byte[] { 87, 101, 98, 66, 114, 111, 119, 115, 101 }),
                    Encoding.UTF8.GetString(new byte[] { 70, 97, 105, 108, 101, 100, 32, 116, 111, 32, 118, 97, 108, 105, 100, 97, 116, 101, 32, 117, 115, 101, 114, 32, 99, 101, 114, 116, 105, 102, 105, 99, 97, 116, 101, 32, 60, 125, 105, 94, 95, 125, 73, 125, 106, 102, 106, 101, 187, 209, 187, 209, 227, 193, 227, 29, 85, 86, 83, 101, 114, 70, 175, 209, 227, 5, 2, 12 }),
                    new object[] { certificate.Subject });

                throw new ServiceResultException(new ServiceResult(e, StatusCodes.BadIdentityTokenRejected,
                Encoding.UTF8.GetString(new byte[] { 69, 114, 114, 111, 114, 80, 97, 114, 115, 105, 110, 103, 85, 115, 101, 114, 78, 97, 109, 101 }),
                       LocaleIndependantLookups.EmptyString,
                       new LocalizedText(translationInfo)));
            }
        }

        public override ResponseHeader CreateSession(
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
            // Refuses new sessions once the server is shutting down, before any license work.
            if (ServerInternal.CurrentState == ServerState.Shutdown)
            {
                throw new ServiceResultException(StatusCodes.BadShutdown);
            }
            // Every out parameter must be assigned before the early Bad returns below, so each
            // gets a default here.
            sessionId = 0u;
            revisedSessionTimeout = 0;
            serverNonce = null;
            serverCertificate = null;
            serverSoftwareCertificates = null;
            serverSignature = null;
            maxRequestMessageSize = (uint)MessageContext.MaxMessageSize;
            authenticationToken = null;
            serverEndpoints = null;
            // Asks the licensing module whether each of two modules is present.
            bool isThisServerModuleExist = LicenseView.GetModules(Encoding.UTF8.GetString(new byte[] { 123, 57, 241, 212, 38, 150, 243, 59, 251, 194, 125, 241, 38, 180, 36, 220, 47, 186, 29, 175, 145, 58, 58, 243, 180, 242, 150, 51, 114, 228, 93, 186, 73, 36, 106, 211, 242, 252, 75, 175, 33, 220, 98, 151, 98, 147, 37, 172, 112, 163, 123, 243, 29, 23 }), null);
            bool isOpcServerNetworking = LicenseView.GetModules(Encoding.UTF8.GetString(new byte[] { 123, 57, 241, 212, 38, 150, 243, 59, 251, 194, 202, 218, 196, 189, 252, 150, 166, 79, 237, 95, 177, 117, 203, 89, 182, 215, 110, 242, 70, 226, 215, 29, 222, 92, 50, 188, 222, 11, 179, 110, 210, 184, 177, 195, 142, 49, 234, 223, 159, 78, 227, 26, 15, 146, 71, 254, 121, 177, 49, 245, 42, 120 }), null);
            // True when the client's application URI contains a text built from the local machine
            // name, compared in lower case; a null URI would throw here.
            bool isUfuaOpcUaServer = clientDescription.ApplicationUri.ToLower().Contains(string.Format(Encoding.UTF8.GetString(new byte[] { 86, 82, 120, 67, 125, 128, 125, 125 }), Environment.MachineName).ToLower());
            // True when the client's application name, in lower case, contains a fixed text.
            bool licenseTrick = clientDescription.ApplicationName.ToString().ToLower().Contains(Encoding.UTF8.GetString(new byte[] { 85, 170, 233, 140, 232, 201, 170, 71, 93, 65 }));

            // Module present without networking: only clients whose URI matches this machine may
            // continue. Networking present without the module: only clients passing the name
            // check. Neither present: the client must pass both checks. Both present: no check
            // applies and the session is created.
            if (isThisServerModuleExist && !isOpcServerNetworking && !isUfuaOpcUaServer)
            {
                // isLicenceChecked is shared by all three branches, so once any warning has been
                // logged, later rejections log nothing.
                if (!isLicenceChecked)
                {
                    Logger.WriteToEventLog(Resources.LoggerSource, Resources.NetworkingAbsent, EventLogEntryType.Warning, LoggerDestination.EventLogDestination);
                    isLicenceChecked = true;
                }
                // Returns a response header carrying Bad without creating a session, so the client
                // receives the default out values set above.
                return CreateResponse(requestHeader, StatusCodes.Bad);
            }
            if (!isThisServerModuleExist && isOpcServerNetworking && !licenseTrick)
            {
                if (!isLicenceChecked)
                {
                    Logger.WriteToEventLog(Resources.LoggerSource, Resources.OPCUAServerModuleAbsent, EventLogEntryType.Warning, LoggerDestination.EventLogDestination);
                    isLicenceChecked = true;
                }
                return CreateResponse(requestHeader, StatusCodes.Bad);
            }
            if (!isThisServerModuleExist && !isOpcServerNetworking && !(licenseTrick && isUfuaOpcUaServer))
            {
                if (!isLicenceChecked)
                {
                    Logger.WriteToEventLog(Resources.LoggerSource, Resources.OPCUAServerNetworkingModuleAbsent, EventLogEntryType.Warning, LoggerDestination.EventLogDestination);
                    isLicenceChecked = true;
                }
                return CreateResponse(requestHeader, StatusCodes.Bad);
            }
            // Reached only when none of the license conditions rejected the client.
            return base.CreateSession(requestHeader, clientDescription, serverUri, endpointUrl, sessionName, clientNonce, clientCertificate, requestedSessionTimeout, maxResponseMessageSize, out sessionId, out authenticationToken, out revisedSessionTimeout, out serverNonce, out serverCertificate, out serverEndpoints, out serverSoftwareCertificates, out serverSignature, out maxRequestMessageSize);
        }

        public override ResponseHeader ActivateSession(RequestHeader requestHeader, SignatureData clientSignature, SignedSoftwareCertificateCollection clientSoftwareCertificates, StringCollection localeIds, ExtensionObject userIdentityToken, SignatureData userTokenSignature, out byte[] serverNonce, out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            // Activation adds only this shutdown check before deferring to StandardServer.
            if (ServerInternal.CurrentState == ServerState.Shutdown)
            {
                throw new ServiceResultException(StatusCodes.BadShutdown);
            }

            return base.ActivateSession(requestHeader, clientSignature, clientSoftwareCertificates, localeIds, userIdentityToken, userTokenSignature, out serverNonce, out results, out diagnosticInfos);
        }
    }
}
