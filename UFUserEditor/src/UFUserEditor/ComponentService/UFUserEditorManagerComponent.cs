using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using DocumentManager.ComponentService;
using DocumentManager.ComponentService.Helpers;
using UFInterfaces;
using UFUserEditor.Document;
using UFUserEditor.Properties;
using Utilities;

namespace UFUserEditor.ComponentService
{
    /// <summary>
    /// The user manager of a running project: opens the project's user document when the project
    /// starts (or at the first question) and answers logins, roles, access rights and mail
    /// settings from it. Every question names a document of the project; a project without a
    /// user document gives the "unknown" answers (0, empty, false).
    /// </summary>
    public class UFUserEditorManagerComponent : ComponentBase<UFUserEditorManagerComponent>, IUFInterfaceBase, IDocumentManager, IDisposable
    {
        readonly Dictionary<string, UFUserDocument> documents = new Dictionary<string, UFUserDocument>(StringComparer.OrdinalIgnoreCase);

        void IUFInterfaceBase.Initialize()
        {
        }

        /// <summary>
        /// The user document of the project that parent belongs to, kept until the project stops.
        /// </summary>
        UFUserDocument GetUserDocument(IDocument parent)
        {
            IDocument root = DocumentHelper.GetRootParent(parent, false);
            if (root == null || string.IsNullOrEmpty(root.rootBase))
                return null;
            lock (documents)
            {
                if (!documents.TryGetValue(root.rootBase, out UFUserDocument document))
                {
                    document = UFUserDocument.FromFile(root.rootBase, this, root, false, false);
                    if (document != null)
                        documents.Add(root.rootBase, document);
                }
                return document;
            }
        }

        /// <summary>1 for a valid user and password, -1 when the password must be changed, 0 otherwise.</summary>
        public int VerifyUser(IDocument parent, string user, string password) => GetUserDocument(parent)?.GetPasswordExpiryStatus(user, password) ?? 0;

        public bool UpdateUser(IDocument parent, string user, string oldPassword, string newPassword) => GetUserDocument(parent)?.TryChangePassword(user, oldPassword, newPassword) ?? false;

        public object GetUserRole(IDocument parent, string user) => GetUserDocument(parent)?.GetUserRoleName(user) ?? string.Empty;

        public int GetUserAccessLevel(IDocument parent, string user) => GetUserDocument(parent)?.GetAccessLevel(user) ?? 0;

        public int GetUserAccessMask(IDocument parent, string user) => GetUserDocument(parent)?.GetAccessMask(user) ?? 0;

        public object GetUserElectronicSignature(IDocument parent, string user) => GetUserDocument(parent)?.GetElectronicSignature(user) ?? string.Empty;

        public int GetAutoLogoutSeconds(IDocument parent, string user) => GetUserDocument(parent)?.GetAutoLogoutSeconds(user) ?? 0;

        public bool GetEnableUserManager(IDocument parent) => GetUserDocument(parent)?.GetGeneralUserSettings(true).EnableUserManager ?? false;

        public int GetMinRequiredPasswordLength(IDocument parent) => GetUserDocument(parent)?.GetGeneralUserSettings(true).MinRequiredPasswordLength ?? 0;

        /// <summary>From address, server, port, SSL/TLS, authentication, user name and password.</summary>
        public IList<string> GetSMTPSettings(IDocument parent) => GetUserDocument(parent)?.GetSmtpSettings();

        /// <summary>Name to e-mail of the users of the role (or the user) with this node id.</summary>
        public Dictionary<string, string> GetUsersEmail(IDocument parent, string nodeId) => GetUserDocument(parent)?.GetUserEmailsByNode(nodeId);

        public IEnumerable<string> GetListRoleNames(IDocument parent, bool bReloadDocument = true, bool inExecution = false) => GetUserDocument(parent)?.GetRoleNames();

        #region IDocumentManager

        public void Execute(Uri uri, IDocument parent, ExecutionMode mode, object Context)
        {
            GetUserDocument(parent);
        }

        public void PreTerminate(Uri uri, IDocument parent)
        {
        }

        public void Terminate(Uri uri, IDocument parent)
        {
            IDocument root = DocumentHelper.GetRootParent(parent, false);
            if (root == null)
                return;
            lock (documents)
            {
                if (documents.TryGetValue(root.rootBase, out UFUserDocument document))
                {
                    documents.Remove(root.rootBase);
                    document.Dispose();
                }
            }
        }

        public IDocument GetDocument(Uri uri)
        {
            lock (documents)
                return documents.TryGetValue(uri.GetPathString(), out UFUserDocument document) ? document : null;
        }

        public IDocument GetChildDocument(Uri uri) => null;

        public string TypeTitle => Settings.Default.DefaultProjectName;

        public string TypeLabel => Settings.Default.DefaultProjectName;

        public string TypeScheme => Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);

        public string FileType => Settings.Default.DefaultFileExt;

        public string FileName => Settings.Default.DefaultProjectName;

        public string[] SaveAsFileExtensions => null;

        /// <summary>One document per running project, closed when the project stops.</summary>
        public bool isMultipleResource => true;

        public bool IsStartupControllerAware => false;

        public Type DocumentType => typeof(UFUserDocument);

        #endregion

        void IDisposable.Dispose()
        {
            lock (documents)
            {
                foreach (UFUserDocument document in documents.Values)
                    document.Dispose();
                documents.Clear();
            }
        }
    }
}
