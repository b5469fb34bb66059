/*
 * Wraps a temporary-variables data store as a child document. FromFile derives a connection string
 * and a store file path from a path, then builds an instance. It opens a UnitOfWork over the data
 * layer and accepts the instance only when the store's protection code is empty or matches the
 * parent's Id. The dataLayer getter chooses between a connection-provider store and an in-memory
 * store, which it loads from plain XML or from an encrypted Base64 payload. CreateUnitOfWork must
 * run before any query, because GetAllVariables, GetVariablesInFolder and Validate all read
 * Session. Most IDocument members forward to Parent and fall back to fixed values when there is
 * none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.IO;
using System.Xml;
using System.ComponentModel;
using DocumentManager.ComponentService;
using DevExpress.Xpo;
using TempVariablesManager.Properties;
using TempVariablesModel;
using DevExpress.Xpo.DB;
using Utilities.IO;
using log4net;
using XpoHelpers;
using TempVariablesManager.Document;
using ViewModelLib;
using log4net.Config;
using System.Reflection;
using Encryption;

namespace TempVariablesManager.Document
{
    public class TempVariablesPersistence : ViewModelBase, IDocument, ICloneable
    {
        #region Field definitions
        /// <summary>
        /// Set by CreateUnitOfWork and cleared on dispose; every query here reads it, so it is null
        /// until CreateUnitOfWork has run.
        /// </summary>
        internal UnitOfWork Session;
        /// <summary>
        /// Filled lazily under the lock in dataLayer when sDataStoreFile is set, and kept across
        /// reads so the file is parsed once.
        /// </summary>
        InMemoryDataStore _memoryDataStore = null;
        /// <summary>
        /// The data layer this instance owns, kept so OnDispose can dispose it after the session.
        /// </summary>
        IDataLayer _dataLayer = null;
        static readonly ILog _log = LogManager.GetLogger(Assembly.GetEntryAssembly(), Resources.GeneralLog);

        string sConnectionString = null;
        /// <summary>
        /// Assigned only through FromFile's object initializer; a null or empty value sends
        /// dataLayer down the connection-provider path.
        /// </summary>
        string sDataStoreFile = null;

        IDocument _parent = null;
        protected bool bObjectDisposed;
        #endregion

        #region Private Mehods
        /// <summary>
        /// Each read builds a new ReflectionDictionary and a new ThreadSafeDataLayer, so callers
        /// should read it once; CreateUnitOfWork does so and keeps the result.
        /// </summary>
        IDataLayer dataLayer
        {
            get
            {
                // Get Database Schema
                DevExpress.Xpo.Metadata.XPDictionary dictionary = null;
                dictionary = new DevExpress.Xpo.Metadata.ReflectionDictionary();
                // Registers every persistent class in the model assembly, plus ProtectionFile
                // explicitly.
                dictionary.GetDataStoreSchema(typeof(Variable).Assembly);
                dictionary.GetDataStoreSchema(typeof(ProtectionFile));

                if (string.IsNullOrEmpty(sDataStoreFile))
                {
                    // DatabaseAndSchema lets XPO create the database and its tables when they are
                    // missing.
                    IDataStore dataStore = DevExpress.Xpo.XpoDefault.GetConnectionProvider(sConnectionString, AutoCreateOption.DatabaseAndSchema);

                    // Create a ThreadSafeDataLayer based on a ReflectionDictionary ensuring a valid database schema exists or will be created.
                    return new ThreadSafeDataLayer(dictionary, dataStore);
                }

                // Create an in-memory data store
                lock (lockObject)
                {
                    // The in-memory store is built and loaded only once per instance; later reads
                    // of dataLayer wrap the same store in a new ThreadSafeDataLayer. A failed load
                    // discards the store so the next read tries again.
                    if (_memoryDataStore == null)
                    {
                        _memoryDataStore = new InMemoryDataStore(DevExpress.Xpo.DB.AutoCreateOption.DatabaseAndSchema, true);

                        // A missing file leaves the new store empty, which is how a freshly
                        // created document starts.
                        if (File.Exists(sDataStoreFile))
                        {
                            // Load an Xml file
                            if (!Protected && Utilities.IO.FileSystem.IsXmlFile(sDataStoreFile))
                            {
                                try
                                {
                                    // A malformed XML file discards the store and the error
                                    // reaches the caller of dataLayer.
                                    _memoryDataStore.ReadXml(sDataStoreFile);
                                }
                                catch (Exception)
                                {
                                    _memoryDataStore = null;
                                    throw;
                                }
                            }
                            // Load Old Style Encrypted File
                            else
                            {
                                // Decrypts the whole file text, passing null as the second
                                // argument, then Base64-decodes the result to get the XML bytes.
                                byte[] encodedDataText = Convert.FromBase64String(RijndaelCipher.DecryptString(File.ReadAllText(sDataStoreFile), null));
                                MemoryStream stream = new MemoryStream(encodedDataText);
                                try
                                {
                                    XmlReader reader = XmlReader.Create(stream);
                                    try
                                    {
                                        // As with the plain file, a read error after decryption
                                        // discards the store and fails the load.
                                        _memoryDataStore.ReadXml(reader);
                                    }
                                    catch (Exception)
                                    {
                                        _memoryDataStore = null;
                                        throw;
                                    }
                                }
                                finally
                                {
                                    // Disposes the stream whether the read succeeded or failed.
                                    if (stream != null)
                                        stream.Dispose();
                                }
                            }
                        }
                    }
                }

                // Reached both after a fresh load and when the store was already loaded by an
                // earlier read.
                return new ThreadSafeDataLayer(dictionary, _memoryDataStore);
            }
        }
        #endregion

        /// <summary>
        /// Keeps the data layer so OnDispose can release it, then opens the session every query
        /// uses; FromFile calls this right after construction, which is where loading actually
        /// happens.
        /// </summary>
        void CreateUnitOfWork()
        {
            
            _dataLayer = dataLayer;

            Session = new UnitOfWork(_dataLayer);
        }

        /// <summary>
        /// A store with no protection code (Guid.Empty) is accepted by any parent. Otherwise the
        /// code must equal parent.Id, so a store stamped with one parent's Guid opens only under
        /// that parent. This reads Session, so CreateUnitOfWork must come first.
        /// </summary>
        bool Validate(IDocument parent)
        {
            Guid protectionCode = XpoHelpers.XpoHelper.GetProtectionCode(Session);

            if (protectionCode == Guid.Empty)
                return true;

            return protectionCode == parent.Id;
        }

        internal IList<Variable> GetAllVariables()
        {
            // The true argument runs the query in transaction mode, so objects changed but not yet
            // committed in this UnitOfWork are included.
            var variableQuery = new XPQuery<Variable>(Session, true);

            return variableQuery.OrderBy(xcm => xcm.Oid).ToList();
        }

        /// <summary>
        /// With no folder, returns the root-level variables (Folder null) sorted by Name. With a
        /// folder, it matches folders by NodeId rather than by object identity. If several folders
        /// share that NodeId, the first by Name wins; if none match, the result is an empty list.
        /// </summary>
        internal IList<Variable> GetVariablesInFolder(Folder folder = null)
        {
            if (folder == null)
            {
                var variableQuery = new XPQuery<Variable>(Session, true);
                return variableQuery.Where(variable => variable.Folder == null).OrderBy(variable => variable.Name).ToList();
            }

            var folderQuery = new XPQuery<Folder>(Session, true);

            // AsParallel switches to in-memory LINQ, so every folder is loaded and then filtered
            // on the client rather than in the store.
            List<Folder> folders = folderQuery.AsParallel().Where(folder1 => folder1.NodeId == folder.NodeId).OrderBy(folder2 => folder2.Name).ToList();
            if(folders.Count == 0) return new List<Variable>();

            return folders[0].Variables.OrderBy(variable => variable.Name).ToList();
        }

        /// <summary>
        /// Builds the store file path from fullName and three Settings values and wraps it into an
        /// in-memory connection string. With createPath it also creates the file's directory;
        /// FromFile calls it without that option.
        /// </summary>
        static string GetConnectionString(string fullName, bool createPath = false)
        {
            string dataStoreFile = string.Format("[2067554046926438579][5060]", fullName, Settings.Default.TypeScheme, Settings.Default.DefaultProjectName, Settings.Default.DefaultFileExt);
             var connectionString = InMemoryDataStore.GetConnectionString(string.Format("[2067554046926438579][5396]", dataStoreFile));

            if(createPath) Directory.CreateDirectory(Path.GetDirectoryName(dataStoreFile));

            return connectionString;
        }

        /// <summary>
        /// Formats the path from the same four arguments as GetConnectionString; FilePath, Title
        /// and rootBase without a parent all derive from this value.
        /// </summary>
        static string GetDataStoreFile(string fullName)
        {
            return string.Format("[2067554046926438579][5830]", fullName, Settings.Default.TypeScheme, Settings.Default.DefaultProjectName, Settings.Default.DefaultFileExt);
        }

        internal UnitOfWork GetSession()
        {
            return Session;
        }

        /// <summary>
        /// Returns null for an empty path, and for a missing store file when bCreateNew is false.
        /// It also returns null for an empty store when bCreateNew is false and bCheckEmpty is
        /// true. A store that fails Validate or throws while loading gives null too, unless
        /// bThrowExceptions is set; then those two cases throw instead of logging.
        /// </summary>
        public static TempVariablesPersistence FromFile(string path, IDocument parent, bool bCreateNew = true , bool bCheckEmpty = true, bool bThrowExceptions = false)
        {
            TempVariablesPersistence document = null;
            string connectionString = null;
            string dataStoreFile = null;

            try
            {
                if (string.IsNullOrEmpty(path)) return null;

                connectionString = GetConnectionString(path);
                dataStoreFile = GetDataStoreFile(path);

                // With bCreateNew true a missing file is allowed, and dataLayer starts an empty
                // store.
                if (!bCreateNew && !string.IsNullOrEmpty(dataStoreFile) && !File.Exists(dataStoreFile)) return null;

                // Create Persistence Manager
                document = new TempVariablesPersistence(null) {sConnectionString = connectionString, sDataStoreFile = dataStoreFile, Parent = parent }  ; 
                // A malformed or undecryptable file throws here and lands in the catch below.
                document.CreateUnitOfWork(); 

                if (!bCreateNew && bCheckEmpty && document.IsEmpty)
                {
                    document.Dispose();
                    return null;
                }

                if (document.Validate(parent)) return document;

                document.Dispose();

                // With bThrowExceptions set, this exception is caught by the catch below and
                // rethrown unchanged.
                if(bThrowExceptions)
                    throw new UnauthorizedAccessException(String.Format(Resources.ErrorValidatingDocument, dataStoreFile ?? connectionString));
                else
                    _log.ErrorFormat(Resources.ErrorValidatingDocument, dataStoreFile ?? connectionString);

            }
            catch
            {
                // The log message names the store file, or the connection string when no file path
                // was derived.
                if (bThrowExceptions)
                    throw;
                else
                    _log.ErrorFormat(Resources.ErrorReadingDocument, dataStoreFile ?? connectionString);

            }

            return null;
        }
        #region Implementation of IDocument

        #region Public Property

        #region IDisposable
        [Browsable(false)]
        public bool IsDisposed
        {
            get { return bObjectDisposed; }
        }

        public event EventHandler Disposing;

        public virtual void OnDisposing(object sender)
        {
            // Copies the handler to a local, so an unsubscribe on another thread cannot null it
            // between the check and the call.
            EventHandler handler = this.Disposing;
            if (handler != null)
                handler(sender, EventArgs.Empty);
        }
        #endregion

        [Browsable(false)]
        public IDocument Parent
        {
            get { return _parent; }
            set
            {
                _parent = value;
            }
        }

        [Browsable(false)]
        public IList<IDocument> Childs
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Like most members below, this forwards to Parent and falls back to an empty or neutral
        /// value when there is none.
        /// </summary>
        [Browsable(false)]
        public string ProjectType
        {
            get
            {
                if (this.Parent != null)
                {
                    return this.Parent.ProjectType;
                }
                return string.Empty;
            }
        }

        [Browsable(false)]
        public string Theme
        {
            get
            {
                if (this.Parent != null)
                {
                    return this.Parent.Theme;
                }
                return string.Empty;
            }
        }


        public Uri GetSpecialFolder(SpecialFolders specialFolder)
        {
            if (this.Parent != null)
            {
                return this.Parent.GetSpecialFolder(specialFolder);
            }
            return null;
        }

        /// <summary>
        /// Without a parent, only an already-absolute URI is returned; a relative one gives null
        /// because there is no base to resolve it against.
        /// </summary>
        public Uri MakeAbosoluteUri(Uri relative)
        {
            if (relative == null) return null;

                if (this.Parent != null)
            {
                return this.Parent.MakeAbosoluteUri(relative);
            }
            if (relative.IsAbsoluteUri)
            {
                return relative;
            }
            return null;
        }

        /// <summary>
        /// Without a parent, this document is itself the one to update, so it returns itself.
        /// </summary>
        public IDocument UpdateParentFromUri(Uri relative)
        {
            if (this.Parent != null)
            {
                return this.Parent.UpdateParentFromUri(relative);
            }
            return this;
        }

        /// <summary>
        /// This is the mirror of MakeAbosoluteUri without a parent: an absolute URI gives null and
        /// a relative one passes through.
        /// </summary>
        public Uri MakeRelativeUri(Uri absolute)
        {
            if (absolute == null) return null;

            if (this.Parent != null)
            {
                return this.Parent.MakeRelativeUri(absolute);
            }
            if (absolute.IsAbsoluteUri)
            {
                return null;
            }
            return absolute;
        }

        [Browsable(false)]
        public string rootBase
        {
            get
            {
                if (this.Parent != null)
                {
                    return this.Parent.rootBase;
                }

                // Without a parent, this is the store file's directory; Path.GetDirectoryName
                // returns null when sDataStoreFile is null.
                return Path.GetDirectoryName(sDataStoreFile);
            }
        }

        [Browsable(false)]
        public string rootBaseDB
        {
            get
            {
                if (this.Parent != null)
                {
                    return this.Parent.rootBaseDB;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// dataLayer reads this to pick the encrypted loading branch, which is why FromFile sets
        /// Parent in the initializer before CreateUnitOfWork.
        /// </summary>
        [Browsable(false)]
        public bool Protected
        {
            get
            {
                if (this.Parent != null)
                {
                    return this.Parent.Protected;
                }
                return false;
            }
        }

        /// <summary>
        /// Without a parent this is Guid.Empty, the same value Validate treats as unprotected.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid Id
        {
            get
            {
                if (this.Parent != null)
                {
                    return this.Parent.Id;
                }
                return Guid.Empty;
            }
        }

        public string Title
        {
            get
            {
                return System.IO.Path.GetFileNameWithoutExtension(sDataStoreFile);
            }
        }

        [Browsable(false)]
        public string FilePath
        {
            get
            {
                return sDataStoreFile;
            }
        }

        [Browsable(false)]
        public bool IsEmpty
        {
            get
            {
               return true;
            }
        }

        [Browsable(false)]
        public bool IsRoot
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region Public Method
        public object GetService(Type type)
        {
            if (this.Parent != null)
            {
                return this.Parent.GetService(type);
            }
            return null;
        }
        #endregion

        #endregion

        #region ICloneable members
        public object Clone()
        {
            return new TempVariablesPersistence(this);
        }
        private TempVariablesPersistence(TempVariablesPersistence template)
        {
        }
        #endregion

        #region Implementation of ViewModelBase

        /// <summary>
        /// The flag makes repeat calls no-ops. Disposing subscribers are notified before teardown,
        /// and the session is disconnected and disposed before the data layer it runs on.
        /// </summary>
        protected override void OnDispose()
        {
            if (this.bObjectDisposed) return;

            this.bObjectDisposed = true;

            OnDisposing(this);

            base.OnDispose();

            if (Session != null) {
                Session.Disconnect();
                Session.Dispose();
                Session = null;
            }

            if (_dataLayer != null) {
                _dataLayer.Dispose();
                _dataLayer = null;
            }
        }

        #endregion
    }
}
