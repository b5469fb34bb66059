/*
 * Holds the scheduled actions, folders and general settings of one XPO data store as a child
 * document under a document manager. The static factories FromFile and FromConnectionString first
 * set the connection string, and for files the file path. They then build a data layer and a
 * UnitOfWork that lives as long as the document, and FromFile goes on to check emptiness and
 * protection and to seed default settings. A file-backed store is loaded into an in-memory store,
 * either as plain XML or as Base64 text decrypted through RijndaelCipher, and SaveToFile writes it
 * back in the form the existing file had. Query helpers read through the shared session, OPC UA
 * reference builders combine node ids, display paths, the application name and a base address, and
 * most document properties defer to the parent when one is set.
 */
namespace MSSchedulerSettings.Document
{
    using Encryption;
    using DevExpress.Xpo;
    using DevExpress.Xpo.DB.Helpers;
    using DevExpress.Xpo.Metadata;
    using MSModel;
    using MSSchedulerSettings.ComponentService;
    using Opc.Ua;
    using OPCUAViewModel;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Xml;

    public class SchedulerEditorDocument : ViewModelLib.ViewModelBase, ICloneable, DocumentManager.ComponentService.IDocument
    {
        /// <summary>
        /// Long-lived session used by most query helpers; null until NewDataLayerDesignerModel runs
        /// and again after OnDispose.
        /// </summary>
        private UnitOfWork xpoSession;
        /// <summary>
        /// Filled once from filePath and then reused, so every later GetDataLayer call on this
        /// document wraps the same data.
        /// </summary>
        private DevExpress.Xpo.DB.InMemoryDataStore inMemoryDataStore;
        /// <summary>
        /// Layer behind xpoSession; GetAplicationName and GetBaseAddressUrl open their own short
        /// UnitOfWork on it.
        /// </summary>
        private IDataLayer xpoLayer;
        /// <summary>
        /// Set by SetDispAplicationName and handed to EnsureDefaultSettings when settings must be
        /// created.
        /// </summary>
        private string dispAplicationName;
        private string connectionString;
        private string filePath;
        internal static readonly log4net.ILog log = log4net.LogManager.GetLogger(Assembly.GetEntryAssembly(), MSSchedulerSettings.Properties.Resources.GeneralLog);
        private static readonly string FileBaseConst = MSSchedulerSettings.Properties.Settings.Default.RuntimeDBFiledBase;
        private static readonly string ConnStringConst = MSSchedulerSettings.Properties.Settings.Default.RuntimeDBConnString;
        private ISchedulerEditorManager editorManagerComponent;
        /// <summary>
        /// Lazy cache for the ConfigurationId getter; Guid.Empty means not read yet.
        /// </summary>
        private Guid configurationId;
        private DocumentManager.ComponentService.IDocument parent;
        /// <summary>
        /// Set on the first OnDispose so cleanup and the Disposing event happen once.
        /// </summary>
        protected bool bObjectDisposed;

        /// <summary>
        /// GetDataLayer reads connectionString and filePath, so the factories set those fields
        /// before calling this.
        /// </summary>
        private void NewDataLayerDesignerModel()
        {
            this.xpoLayer = this.GetDataLayer();
            this.xpoSession = new UnitOfWork(this.xpoLayer);
        }

        /// <summary>
        /// Reads a protection code from the store: Guid.Empty means the data is unprotected and any
        /// caller passes; otherwise the code must equal document.Id. A null document with a
        /// non-empty code throws here, which FromFile's catch turns into a logged read error.
        /// </summary>
        private bool ProtectedDataAccess(DocumentManager.ComponentService.IDocument document)
        {
            Guid code = XpoHelpers.XpoHelper.GetProtectionCode((Session) this.xpoSession);
            if (code != Guid.Empty)
            {
                return (code == document.Id);
            }
            return true;
        }

        public UnitOfWork GetSession()
        {
            return this.xpoSession;
        }

        /// <summary>
        /// Example: pre "Plant" with suffix S gives "Plant_S_0"; the settings check then runs so
        /// the store holds defaults under that name.
        /// </summary>
        private void SetDispAplicationName(string pre)
        {
            this.dispAplicationName = string.Format("{0}_{1}_0", pre, MSSchedulerSettings.Properties.Settings.Default.AppNameSuffix);
            this.CheckEmptyDocument();
        }

        /// <summary>
        /// GetConfiguration returns the first settings row or a new one created in the session, so
        /// EnsureDefaultSettings always has an object to fill.
        /// </summary>
        private void CheckEmptyDocument()
        {
            UFUAModel.ConfigurationBase configuration = this.GetConfiguration();
            configuration.EnsureDefaultSettings(this.dispAplicationName);
        }

        /// <summary>
        /// Changes made in the nested unit go into the main session only when it is committed, so
        /// callers can stage or drop edits.
        /// </summary>
        public NestedUnitOfWork BeginNestedUnitOfWork()
        {
            return this.xpoSession.BeginNestedUnitOfWork();
        }

        private static string GetConnectionFromFile(string _path)
        {
            // The file name is GetFile's, "<path>/<TypeLabel>/<DefaultProjectName><DefaultFileExt>",
            // so the file checked is the file loaded.
            string str = GetFile(_path);
            // The connection string is only used afterwards for the title through
            // GetDataSourceTitle; because FromFile also sets filePath, loading goes through the
            // in-memory branch of GetDataLayer.
            return DevExpress.Xpo.DB.InMemoryDataStore.GetConnectionString(string.Format("{0}", str));
        }

        /// <summary>
        /// Example: path "C:/p" with TypeLabel T, project name N and extension ".x" gives
        /// "C:/p/T/N.x"; separators are always forward slashes.
        /// </summary>
        private static string GetFile(string _path)
        {
            return string.Format("{0}/{1}/{2}{3}", new object[] { _path, MSSchedulerSettings.Properties.Settings.Default.TypeLabel, MSSchedulerSettings.Properties.Settings.Default.DefaultProjectName, MSSchedulerSettings.Properties.Settings.Default.DefaultFileExt });
        }

        /// <summary>
        /// Returns null for an empty string, for a store that has no actions, or on any exception.
        /// No filePath is set, so GetDataLayer builds an XPO layer straight from the connection
        /// string.
        /// </summary>
        public static SchedulerEditorDocument FromConnectionString(string conn, DocumentManager.ComponentService.IDocument parent)
        {
            SchedulerEditorDocument document;
            try
            {
                if (string.IsNullOrEmpty(conn))
                {
                    document = null;
                }
                else
                {
                    SchedulerEditorDocument document2 = new SchedulerEditorDocument(null) {
                        connectionString = conn
                    };
                    document2.NewDataLayerDesignerModel();
                    // IsEmpty counts only scheduled actions, so a store with settings but no
                    // actions is disposed and rejected.
                    document = !document2.IsEmpty ? document2 : null;
                    if (document == null)
                    {
                        document2.Dispose();
                    }
                }
            }
            catch
            {
                document = null;
            }
            return document;
        }

        /// <summary>
        /// With bCreateNew true a missing file is accepted and yields a new empty in-memory store.
        /// With bCreateNew false a missing file returns null, and bCheckEmpty also rejects a loaded
        /// store with no actions. Every failure path disposes the half-built document or lands in
        /// the catch.
        /// </summary>
        public static SchedulerEditorDocument FromFile(string path, DocumentManager.ComponentService.IDocumentManager manager, DocumentManager.ComponentService.IDocument parent, bool bCreateNew = true, bool bCheckEmpty = true)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    return null;
                }
                string str2 = GetConnectionFromFile(path);
                string str = GetFile(path);
                // GetFile always inserts separators, so str is never empty and the test rests on
                // File.Exists.
                if (!bCreateNew && !string.IsNullOrEmpty(str) && !File.Exists(str))
                {
                    return null;
                }
                // Parent is set before the session exists, so its setter skips syncing
                // ParentApplicationName here (it checks xpoSession for null).
                SchedulerEditorDocument document2 = new SchedulerEditorDocument(null) {
                    connectionString = str2,
                    EditorManagerComponent = manager as ISchedulerEditorManager,
                    filePath = str,
                    Parent = parent
                };
                document2.NewDataLayerDesignerModel();
                if (!bCreateNew && bCheckEmpty && document2.IsEmpty)
                {
                    document2.Dispose();
                    return null;
                }
                // The protection code lives in the loaded data, so this check can only run after
                // the layer is built.
                if (!document2.ProtectedDataAccess(parent))
                {
                    document2.Dispose();
                    log.Error(string.Format(MSSchedulerSettings.Properties.Resources.ErrorValidatingDocument, path));
                    return null;
                }
                string title = System.IO.Path.GetFileNameWithoutExtension(path);
                // The title used for the display name comes from the connection string through
                // GetDataSourceTitle, replacing the file-name value.
                title = XpoHelpers.XpoHelper.GetDataSourceTitle(str2, true);
                document2.SetDispAplicationName(title);
                return document2;
            }
            catch
            {
                // Reached for any exception, including decryption, Base64 or XML parse failures
                // raised while loading the file.
                log.Error(string.Format(MSSchedulerSettings.Properties.Resources.ErrorReadingDocument, path));
                return null;
            }
        }

        /// <summary>
        /// A new MSGeneralSettings joins the main session when none exists, and is stored only if
        /// that session is later committed.
        /// </summary>
        public MSGeneralSettings GetConfiguration()
        {
            List<MSGeneralSettings> list = (from tag in new XPQuery<MSGeneralSettings>(this.xpoSession, true).AsParallel<MSGeneralSettings>() select tag).ToList<MSGeneralSettings>();
            if (list.Count > 0)
            {
                return list[0];
            }
            return new MSGeneralSettings(this.xpoSession);
        }

        /// <summary>
        /// The dictionary holds every persistent type in MSScheduledAction's assembly plus
        /// ProtectionFile. Without a file path a new XPO layer is made from the connection string
        /// on every call; with one, the shared in-memory store is created and loaded once under the
        /// lock, and each call wraps it in a new ThreadSafeDataLayer.
        /// </summary>
        private IDataLayer GetDataLayer()
        {
            XPDictionary dictionary = new ReflectionDictionary();
            dictionary.GetDataStoreSchema(new Assembly[] { typeof(MSScheduledAction).Assembly });
            dictionary.GetDataStoreSchema(new Type[] { typeof(XpoHelpers.ProtectionFile) });
            if (string.IsNullOrEmpty(this.filePath))
            {
                return XpoDefault.GetDataLayer(this.connectionString, DevExpress.Xpo.DB.AutoCreateOption.DatabaseAndSchema);
            }
            lock (lockObject)
            {
                if (this.inMemoryDataStore == null)
                {
                    // The store is created with schema auto-creation, so a missing file leaves an
                    // empty store that still accepts the model's tables.
                    this.inMemoryDataStore = new DevExpress.Xpo.DB.InMemoryDataStore(DevExpress.Xpo.DB.AutoCreateOption.DatabaseAndSchema, true);
                    if (File.Exists(this.filePath))
                    {
                        // When the parent reports Protected, or the file is not XML, the whole
                        // file text is decrypted, Base64-decoded and parsed as XML from memory;
                        // otherwise the file is read directly as XML.
                        if (this.Protected || !Utilities.IO.FileSystem.IsXmlFile(this.filePath))
                        {
                            MemoryStream stream = new MemoryStream(Convert.FromBase64String(RijndaelCipher.DecryptString(File.ReadAllText(this.filePath), null)));
                            try
                            {
                                XmlReader inReader = XmlReader.Create(stream);
                                try
                                {
                                    // Read errors are rethrown to the caller, which in FromFile
                                    // becomes a logged error and a null result.
                                    this.inMemoryDataStore.ReadXml(inReader);
                                }
                                catch (Exception)
                                {
                                    throw;
                                }
                            }
                            finally
                            {
                                if (stream != null)
                                {
                                    stream.Dispose();
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                this.inMemoryDataStore.ReadXml(this.filePath);
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                        }
                    }
                }
                return new ThreadSafeDataLayer(dictionary, this.inMemoryDataStore);
            }
        }

        /// <summary>
        /// Builds the reference on a separate layer that is disposed in the finally block; the
        /// application name and base address still come from xpoLayer.
        /// </summary>
        public OPCUAEntityReference GetNodeIdOPCUAEntityReference(string tagName, string nodeID, bool member = false)
        {
            IDataLayer dataLayer = this.GetDataLayer();
            try
            {
                using (new UnitOfWork(dataLayer))
                {
                    string display = null;
                    // The index is one more than the entry count of a freshly built
                    // NamespaceTable, and the same formula is used in every reference builder
                    // here.
                    ushort namespaceIndex = (ushort) (new NamespaceTable().Count + 2 - 1);
                    string browseName = null;
                    NodeId nodeId = null;
                    // A path tag with member set gets the string id "<nodeID>!<last segment>",
                    // e.g. "n!B" for "A/B"; otherwise nodeID must parse as a Guid or the
                    // constructor throws FormatException. browseName stays null on this branch, so
                    // the browse text starts with ".outDataSetOf.".
                    if (tagName.Contains<char>('/'))
                    {
                        if (member)
                        {
                            nodeId = new NodeId(string.Format("{0}!{1}", nodeID, tagName.Split(new char[] { '/' }).Last<string>()), namespaceIndex);
                        }
                        else
                        {
                            nodeId = new NodeId(new Guid(nodeID), namespaceIndex);
                        }
                        StringBuilder builder = new StringBuilder();
                        foreach (string str4 in tagName.Split(new char[] { '/' }).ToList<string>())
                        {
                            if (builder.Length == 0)
                            {
                                builder.AppendFormat("{0}", str4);
                            }
                            else
                            {
                                // Only {0} is used by the format, so segments are joined with '/'
                                // and the index appears once at the end, e.g. "A/B" gives
                                // "/A/B[i]".
                                builder.AppendFormat("/{0}", str4, namespaceIndex);
                            }
                        }
                        display = string.Format("/{0}[{1}]", builder.ToString(), namespaceIndex);
                    }
                    else
                    {
                        // A flat tag "T" with nodeID "n" gives the id "n!T" and the display
                        // "T[i]".
                        browseName = tagName;
                        nodeId = new NodeId(string.Format("{0}!{1}", nodeID, tagName), namespaceIndex);
                        display = string.Format("{0}[{1}]", tagName, namespaceIndex);
                    }
                    string applicationName = this.GetAplicationName();
                    // The browse text is "<browseName>.outDataSetOf.<ApplicationName>", with the
                    // name read through the main session's settings.
                    return new OPCUAEntityReference(null, applicationName, this.GetBaseAddressUrl(), display, nodeId, string.Format("{0}.outDataSetOf.{1}", browseName, this.GetConfiguration().ApplicationName), null, display, true);
                }
            }
            finally
            {
                if (dataLayer != null)
                {
                    dataLayer.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns null when nodeId is not a Guid or when no action in the session has that NodeId.
        /// </summary>
        public OPCUAEntityReference GetSchedulerEntityReference(string nodeId)
        {
            Guid _guid;
            if (!Guid.TryParse(nodeId, out _guid))
            {
                return null;
            }
            MSScheduledAction action = this.FindActionByNodeId(_guid);
            if (action == null)
            {
                return null;
            }
            ushort namespaceIndex = (ushort) (new NamespaceTable().Count + 2 - 1);
            string display = null;
            NodeId nodeId2 = new NodeId(_guid, namespaceIndex);
            string guid = action.GetRelativeName();
            // The browse name swaps '/' for '\', e.g. "F/Act" becomes "F\Act", while the display
            // keeps forward slashes.
            string browseName = action.GetRelativeName().Replace('/', '\\');
            if (guid.Contains<char>('/'))
            {
                StringBuilder builder = new StringBuilder();
                foreach (string str4 in guid.Split(new char[] { '/' }).ToList<string>())
                {
                    // Every segment gets its own leading '/', and the format on the next step adds
                    // one more before the joined text, followed by the tag root name and the
                    // index.
                    builder.AppendFormat("/{0}", str4, namespaceIndex);
                }
                display = string.Format("/{0}{1}[{2}]", builder.ToString(), UFUAServerInfo.UFUAServerInfo.GetTagRootName(), namespaceIndex);
            }
            else
            {
                display = string.Format("{0}{1}[{2}]", guid, UFUAServerInfo.UFUAServerInfo.GetTagRootName(), namespaceIndex);
            }
            string endpointurl = this.GetAplicationName();
            // The application name fills both the second constructor argument and the browse text
            // "<browseName>.<applicationName>".
            return new OPCUAEntityReference(null, endpointurl, this.GetBaseAddressUrl(), display, nodeId2, string.Format("{0}.{1}", browseName, endpointurl), null, display, true);
        }

        /// <summary>
        /// runtime keeps only RuntimeSelectable actions and asc picks ascending or descending
        /// FullName order; the four branches cover those combinations and return full names only.
        /// </summary>
        public IList<string> GetFlatEventsList(bool runtime = false, bool asc = true)
        {
            if (runtime)
            {
                if (!asc)
                {
                    return (from tag in new XPQuery<MSScheduledAction>(this.xpoSession, true).AsParallel<MSScheduledAction>()
                            where tag.RuntimeSelectable
                            orderby tag.FullName descending
                            select tag.FullName).ToList<string>();
                }
                return (from tag in new XPQuery<MSScheduledAction>(this.xpoSession, true).AsParallel<MSScheduledAction>()
                        where tag.RuntimeSelectable
                        orderby tag.FullName
                        select tag.FullName).ToList<string>();
            }
            if (!asc)
            {
                return (from tag in new XPQuery<MSScheduledAction>(this.xpoSession, true).AsParallel<MSScheduledAction>()
                        orderby tag.FullName descending
                        select tag.FullName).ToList<string>();
            }
            return (from tag in new XPQuery<MSScheduledAction>(this.xpoSession, true).AsParallel<MSScheduledAction>()
                    orderby tag.FullName
                    select tag.FullName).ToList<string>();
        }

        /// <summary>
        /// Works in a throwaway UnitOfWork, so a default settings object created when the store has
        /// none is dropped on dispose and never reaches the main session.
        /// </summary>
        public string GetAplicationName()
        {
            UnitOfWork unitOfWork = new UnitOfWork(this.xpoLayer);
            try
            {
                ParallelQuery<MSGeneralSettings> query = new XPQuery<MSGeneralSettings>(unitOfWork, true).AsParallel<MSGeneralSettings>();
                List<MSGeneralSettings> list = (from tag in query select tag).ToList<MSGeneralSettings>();
                if (list.Count > 0)
                {
                    return list[0].ApplicationName;
                }
                MSGeneralSettings settings2 = new MSGeneralSettings(unitOfWork);
                settings2.EnsureDefaultSettings(this.dispAplicationName);
                return settings2.ApplicationName;
            }
            finally
            {
                if (unitOfWork != null)
                {
                    unitOfWork.Dispose();
                }
            }
        }

        /// <summary>
        /// Takes the enabled base addresses of the first settings row and walks
        /// transportOrderByRelevance, returning the first address whose Transport matches; with no
        /// match it returns the first enabled address. Example: enabled [http, tcp] with order
        /// [tcp, http] yields the tcp path. With no settings or nothing enabled it falls back to
        /// the server's current addresses, then to an empty string.
        /// </summary>
        internal string GetBaseAddressUrl()
        {
            UnitOfWork unitOfWork = new UnitOfWork(this.xpoLayer);
            try
            {
                List<MSGeneralSettings> configurations = (from tag in new XPQuery<MSGeneralSettings>(unitOfWork, true).AsParallel<MSGeneralSettings>() select tag).ToList<MSGeneralSettings>();
                if (configurations.Count > 0)
                {
                    List<UFUAModel.AddressBase> source2 = (from ba in configurations[0].BaseAddresses.AsParallel<UFUAModel.AddressBase>()
                                                           where ba.Enabled
                                                           select ba).ToList<UFUAModel.AddressBase>();
                    if (source2.Count > 0)
                    {
                        foreach (string transport in UFInterfaces.Constants.TransportOrder.transportOrderByRelevance)
                        {
                            List<UFUAModel.AddressBase> matching = source2.Where<UFUAModel.AddressBase>(ba => ba.Transport == transport).ToList<UFUAModel.AddressBase>();
                            if (matching.Count > 0)
                            {
                                return matching[0].Path;
                            }
                        }
                        return source2[0].Path;
                    }
                }
                IList<string> source = UFUAServerInfo.UFUAServerInfo.GetCurrentApplicationBaseAddresses();
                if ((source != null) && (source.Count > 0))
                {
                    return source[0];
                }
                return string.Empty;
            }
            finally
            {
                if (unitOfWork != null)
                {
                    unitOfWork.Dispose();
                }
            }
        }

        /// <summary>
        /// Uses the same id and display rules as GetNodeIdOPCUAEntityReference, but the browse text
        /// is "&lt;human&gt;/&lt;applicationName&gt;" and both names are supplied by the caller.
        /// </summary>
        public static OPCUAEntityReference GetGeneralOPCUAEntityReference(string applicationName, string endpointurl, string tagName, string nodeID, string human, bool member = false)
        {
            ushort namespaceIndex = (ushort) (new NamespaceTable().Count + 2 - 1);
            string display = null;
            NodeId nodeId = null;
            if (tagName.Contains<char>('/'))
            {
                if (member)
                {
                    nodeId = new NodeId(string.Format("{0}!{1}", nodeID, tagName.Split(new char[] { '/' }).Last<string>()), namespaceIndex);
                }
                else
                {
                    nodeId = new NodeId(new Guid(nodeID), namespaceIndex);
                }
                StringBuilder builder = new StringBuilder();
                foreach (string str2 in tagName.Split(new char[] { '/' }).ToList<string>())
                {
                    if (builder.Length == 0)
                    {
                        builder.AppendFormat("{0}", str2);
                    }
                    else
                    {
                        builder.AppendFormat("/{0}", str2, namespaceIndex);
                    }
                }
                display = string.Format("/{0}[{1}]", builder.ToString(), namespaceIndex);
            }
            else
            {
                nodeId = new NodeId(string.Format("{0}!{1}", nodeID, tagName), namespaceIndex);
                display = string.Format("{0}[{1}]", tagName, namespaceIndex);
            }
            return new OPCUAEntityReference(null, applicationName, endpointurl, display, nodeId, string.Format("{0}/{1}", human, applicationName), null, display, true);
        }

        /// <summary>
        /// Fills the application name from this document's settings, then defers to the static
        /// overload.
        /// </summary>
        public OPCUAEntityReference GetGeneralOPCUAEntityReference(string endpointurl, string tagName, string nodeID, string human, bool member = false)
        {
            return GetGeneralOPCUAEntityReference(this.GetAplicationName(), endpointurl, tagName, nodeID, human, member);
        }

        public OPCUAEntityReference GetServerOPCUAEntityReference()
        {
            string applicationName = this.GetAplicationName();
            // Points at the standard Server object node and leaves both display fields null.
            return new OPCUAEntityReference(null, applicationName, this.GetBaseAddressUrl(), null, ObjectIds.Server, ObjectIds.Server.ToString(), null, null, true);
        }

        public MSGeneralSettings GetGeneralSettings()
        {
            List<MSGeneralSettings> list = (from tag in new XPQuery<MSGeneralSettings>(this.xpoSession, true).AsParallel<MSGeneralSettings>() select tag).ToList<MSGeneralSettings>();
            if (list.Count == 0)
            {
                return new MSGeneralSettings(this.xpoSession);
            }
            return list[0];
        }

        /// <summary>
        /// Gives "&lt;server&gt;/&lt;ApplicationName&gt;" while a session exists, and only the
        /// server name before loading or after disposal.
        /// </summary>
        public string GetServiceName()
        {
            string currentServerName = UFUAServerInfo.UFUAServerInfo.GetServerName();
            if (this.xpoSession != null)
            {
                return string.Format("{0}/{1}", currentServerName, this.GetGeneralSettings().ApplicationName);
            }
            return currentServerName;
        }

        internal IList<MSScheduledAction> GetActionsOrderedById()
        {
            return (from tag in new XPQuery<MSScheduledAction>(this.xpoSession, true).AsParallel<MSScheduledAction>()
                    orderby tag.Oid
                    select tag).ToList<MSScheduledAction>();
        }

        /// <summary>
        /// A null root selects top-level folders, meaning those with no parent folder; otherwise
        /// only the direct children of root, ordered by Oid.
        /// </summary>
        public IList<MSFolder> GetFolderCollection(MSFolder root = null)
        {
            return (from folder in new XPQuery<MSFolder>(this.xpoSession, true).AsParallel<MSFolder>()
                    where folder.MSFolderAss == root
                    orderby folder.Oid
                    select folder).ToList<MSFolder>();
        }

        public IList<MSScheduledAction> GetEventsCollection(MSFolder root = null)
        {
            if (root == null)
            {
                return (from tag in new XPQuery<MSScheduledAction>(this.xpoSession, true).AsParallel<MSScheduledAction>()
                        where tag.MSFolderAss == null
                        orderby tag.Oid
                        select tag).ToList<MSScheduledAction>();
            }
            // The root is matched by NodeId inside this session, so a folder object from another
            // session still resolves; an unknown folder yields an empty list.
            List<MSFolder> list = (from folder in new XPQuery<MSFolder>(this.xpoSession, true).AsParallel<MSFolder>()
                                   where folder.NodeId == root.NodeId
                                   select folder).ToList<MSFolder>();
            if (list.Count == 0)
            {
                return new List<MSScheduledAction>();
            }
            return list[0].MSScheduledActions;
        }

        /// <summary>
        /// Returns the first folder with that NodeId, or null when none matches.
        /// </summary>
        public MSFolder FindFolderByNodeId(Guid nodeId)
        {
            List<MSFolder> list = (from folder in new XPQuery<MSFolder>(this.xpoSession, true).AsParallel<MSFolder>()
                                   where folder.NodeId == nodeId
                                   select folder).ToList<MSFolder>();
            if (list.Count <= 0)
            {
                return null;
            }
            return list[0];
        }

        public MSScheduledAction FindActionByNodeId(Guid nodeId)
        {
            List<MSScheduledAction> list = (from folder in new XPQuery<MSScheduledAction>(this.xpoSession, true).AsParallel<MSScheduledAction>()
                                            where folder.NodeId == nodeId
                                            select folder).ToList<MSScheduledAction>();
            if (list.Count > 0)
            {
                return list[0];
            }
            return null;
        }

        /// <summary>
        /// Same filter and ordering as GetFlatEventsList, but returns the action objects instead of
        /// their names.
        /// </summary>
        public IList<MSScheduledAction> GetCompleteEventsListOrdered(bool runtime = false, bool asc = true)
        {
            if (runtime)
            {
                if (!asc)
                {
                    return (from tag in new XPQuery<MSScheduledAction>(this.xpoSession, true).AsParallel<MSScheduledAction>()
                            where tag.RuntimeSelectable
                            orderby tag.FullName descending
                            select tag).ToList<MSScheduledAction>();
                }
                return (from tag in new XPQuery<MSScheduledAction>(this.xpoSession, true).AsParallel<MSScheduledAction>()
                        where tag.RuntimeSelectable
                        orderby tag.FullName
                        select tag).ToList<MSScheduledAction>();
            }
            if (!asc)
            {
                return (from tag in new XPQuery<MSScheduledAction>(this.xpoSession, true).AsParallel<MSScheduledAction>()
                        orderby tag.FullName descending
                        select tag).ToList<MSScheduledAction>();
            }
            return (from tag in new XPQuery<MSScheduledAction>(this.xpoSession, true).AsParallel<MSScheduledAction>()
                    orderby tag.FullName
                    select tag).ToList<MSScheduledAction>();
        }

        /// <summary>
        /// No ordering is applied; runtime keeps only RuntimeSelectable actions.
        /// </summary>
        public IList<MSScheduledAction> GetCompleteEventsList(bool runtime = false)
        {
            if (runtime)
            {
                return (from tag in new XPQuery<MSScheduledAction>(this.xpoSession, true).AsParallel<MSScheduledAction>()
                        where tag.RuntimeSelectable
                        select tag).ToList<MSScheduledAction>();
            }
            return (from tag in new XPQuery<MSScheduledAction>(this.xpoSession, true).AsParallel<MSScheduledAction>()
                    select tag).ToList<MSScheduledAction>();
        }

        /// <summary>
        /// Looks by name among top-level actions when folder is null, otherwise in that folder's
        /// own action collection; returns the first match or null.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public MSScheduledAction GetEvent(string name, MSFolder folder = null)
        {
            List<MSScheduledAction> list;
            if (folder == null)
            {
                list = (from tag in new XPQuery<MSScheduledAction>(this.xpoSession, true).AsParallel<MSScheduledAction>()
                        where (tag.MSFolderAss == null) && (tag.Name == name)
                        select tag).ToList<MSScheduledAction>();
            }
            else
            {
                list = (from tag in folder.MSScheduledActions.AsParallel<MSScheduledAction>()
                        where tag.Name == name
                        select tag).ToList<MSScheduledAction>();
            }
            if (list.Count <= 0)
            {
                return null;
            }
            return list[0];
        }

        private IList<string> GetFlatEventsNamesList()
        {
            return (from tag in new XPQuery<MSScheduledAction>(this.xpoSession, true).AsParallel<MSScheduledAction>()
                    select tag.NodeId.ToString()).ToList<string>();
        }

        /// <summary>
        /// A null root lists the names of top-level actions, otherwise the names of root's direct
        /// actions.
        /// </summary>
        public IList<string> GetEventsNameList(MSFolder root)
        {
            if (root == null)
            {
                return (from tag in new XPQuery<MSScheduledAction>(this.xpoSession, true).AsParallel<MSScheduledAction>()
                        where tag.MSFolderAss == null
                        select tag.Name).ToList<string>();
            }
            return (from c in root.MSScheduledActions.AsParallel<MSScheduledAction>() select c.Name).ToList<string>();
        }

        private IList<string> GetFoldersIds()
        {
            return (from tag in new XPQuery<MSFolder>(this.xpoSession, true).AsParallel<MSFolder>() select tag.NodeId.ToString()).ToList<string>();
        }

        public IList<string> GetFoldersNameList(MSFolder root)
        {
            if (root == null)
            {
                return (from tag in new XPQuery<MSFolder>(this.xpoSession, true).AsParallel<MSFolder>()
                        where tag.MSFolderAss == null
                        select tag.Name).ToList<string>();
            }
            return (from c in root.MSFolders.AsParallel<MSFolder>() select c.Name).ToList<string>();
        }

        /// <summary>
        /// flag is passed inverted as the second argument to GetListRoleNames; the list stays empty
        /// when no editor manager or user editor is present, or when it returns null.
        /// </summary>
        internal IList<string> GetRoleNames(bool flag = false)
        {
            List<string> list = new List<string>();
            if ((this.EditorManagerComponent != null) && (this.EditorManagerComponent.UserEditor != null))
            {
                IEnumerable<string> listRoleNames = this.EditorManagerComponent.UserEditor.GetListRoleNames(this, !flag, true);
                if (listRoleNames != null)
                {
                    list.AddRange(listRoleNames);
                }
            }
            return list;
        }

        /// <summary>
        /// Throws when the active connection or RuntimeDBExt is empty. For XmlDataStore the
        /// file-base part gets backslashes and the extension appended, e.g. "C:/d/app" with ".rt"
        /// becomes "C:\d\app.rt". For InMemoryDataStore a non-empty part becomes
        /// "&lt;part&gt;_&lt;ext&gt;_0"; any other provider's string comes back re-serialized by
        /// the parser.
        /// </summary>
        public static string GetRuntimeConnectionString(string activeconnection)
        {
            string path = MSSchedulerSettings.Properties.Settings.Default.RuntimeDBExt;
            if (string.IsNullOrEmpty(activeconnection) || string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("parameter null");
            }
            ConnectionStringParser parser = new ConnectionStringParser(activeconnection);
            string url = parser.GetPartByName("XpoProvider");
            if (url == "XmlDataStore")
            {
                string part = parser.GetPartByName(FileBaseConst);
                part = part.Replace('/', '\\');
                part = string.Format("{0}{1}", part, path);
                parser.UpdatePartByName(FileBaseConst, part);
                return parser.GetConnectionString();
            }
            if (url != "InMemoryDataStore")
            {
                return parser.GetConnectionString();
            }
            string str = parser.GetPartByName(ConnStringConst);
            if (!string.IsNullOrEmpty(str))
            {
                str = string.Format("{0}_{1}_0", str, path);
            }
            parser.UpdatePartByName(ConnStringConst, str);
            return parser.GetConnectionString();
        }

        /// <summary>
        /// Reads the file-base part from the derived runtime connection string, so the same
        /// argument checks apply.
        /// </summary>
        public static string GetFileBase(string activeConnection)
        {
            ConnectionStringParser parser = new ConnectionStringParser(GetRuntimeConnectionString(activeConnection));
            return parser.GetPartByName(FileBaseConst);
        }

        /// <summary>
        /// Non-XmlDataStore providers get a plain XPO layer and ds stays null; XmlDataStore with
        /// xml false returns null for both. Otherwise the file base is loaded, decrypted when it is
        /// not XML, into a new store; read errors are ignored, and the store is still wrapped and
        /// returned through ds.
        /// </summary>
        public static IDataLayer GetSpecificDataLayer(string conn, out DevExpress.Xpo.DB.InMemoryDataStore ds, bool xml = true)
        {
            IDataLayer layer;
            DevExpress.Xpo.DB.InMemoryDataStore store;
            XPDictionary dictionary = new ReflectionDictionary();
            // The schema here comes from MSScheduledActionRuntime's assembly rather than
            // MSScheduledAction's.
            dictionary.GetDataStoreSchema(new Assembly[] { typeof(MSScheduledActionRuntime).Assembly });
            dictionary.GetDataStoreSchema(new Type[] { typeof(XpoHelpers.ProtectionFile) });
            ds = null;
            layer = null;
            ConnectionStringParser parser = new ConnectionStringParser(conn);
            if (parser.GetPartByName("XpoProvider") != "XmlDataStore")
            {
                return XpoDefault.GetDataLayer(conn, DevExpress.Xpo.DB.AutoCreateOption.DatabaseAndSchema);
            }
            if (!xml)
            {
                return layer;
            }
            string filebase = parser.GetPartByName(FileBaseConst);
            store = new DevExpress.Xpo.DB.InMemoryDataStore(DevExpress.Xpo.DB.AutoCreateOption.DatabaseAndSchema, true);
            if (File.Exists(filebase))
            {
                if (Utilities.IO.FileSystem.IsXmlFile(filebase))
                {
                    try
                    {
                        store.ReadXml(filebase);
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(RijndaelCipher.DecryptString(File.ReadAllText(filebase), null)));
                    try
                    {
                        XmlReader inReader = XmlReader.Create(stream);
                        try
                        {
                            store.ReadXml(inReader);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    finally
                    {
                        if (stream != null)
                        {
                            stream.Dispose();
                        }
                    }
                }
            }
            layer = new ThreadSafeDataLayer(dictionary, store);
            ds = store;
            return layer;
        }

        /// <summary>
        /// Follows the same loading rules as GetSpecificDataLayer, with read errors ignored; a
        /// missing file gives an empty store.
        /// </summary>
        public static DevExpress.Xpo.DB.InMemoryDataStore GetDataStore(string filebase)
        {
            DevExpress.Xpo.DB.InMemoryDataStore store = new DevExpress.Xpo.DB.InMemoryDataStore(DevExpress.Xpo.DB.AutoCreateOption.DatabaseAndSchema, true);
            if (File.Exists(filebase))
            {
                if (!Utilities.IO.FileSystem.IsXmlFile(filebase))
                {
                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(RijndaelCipher.DecryptString(File.ReadAllText(filebase), null)));
                    try
                    {
                        XmlReader inReader = XmlReader.Create(stream);
                        try
                        {
                            store.ReadXml(inReader);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    finally
                    {
                        if (stream != null)
                        {
                            stream.Dispose();
                        }
                    }
                    return store;
                }
                try
                {
                    store.ReadXml(filebase);
                }
                catch (Exception)
                {
                }
            }
            return store;
        }

        /// <summary>
        /// An empty fileBase does nothing. The output form follows the existing file: a non-XML
        /// file is rewritten encrypted, while a missing or XML file is written as plain XML. The
        /// old file is deleted first, and a failed delete is ignored.
        /// </summary>
        public static void SaveToFile(string fileBase, DevExpress.Xpo.DB.InMemoryDataStore inMemory)
        {
            if (string.IsNullOrEmpty(fileBase))
            {
                return;
            }
            bool flag = false;
            if (System.IO.File.Exists(fileBase))
            {
                flag = !Utilities.IO.FileSystem.IsXmlFile(fileBase);
                try
                {
                    File.Delete(fileBase);
                }
                catch (Exception)
                {
                }
            }
            if (flag)
            {
                MemoryStream stream = new MemoryStream();
                try
                {
                    XmlWriter outWriter = System.Xml.XmlWriter.Create(stream);
                    inMemory.WriteXml(outWriter);
                    // Flushing and closing before ToArray puts the whole XML document in the
                    // stream before it is Base64-encoded and encrypted, the reverse of the loading
                    // path.
                    outWriter.Flush();
                    outWriter.Close();
                    string location = RijndaelCipher.EncryptString(Convert.ToBase64String(stream.ToArray()), null);
                    System.IO.File.WriteAllText(fileBase, location);
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Dispose();
                    }
                }
            }
            else
            {
                inMemory.WriteXml(fileBase);
            }
        }

        [Browsable(false)]
        public bool IsDisposed
        {
            get
            {
                return this.bObjectDisposed;
            }
        }

        [Browsable(false)]
        public ISchedulerEditorManager EditorManagerComponent
        {
            get
            {
                return this.editorManagerComponent;
            }
            private set
            {
                this.editorManagerComponent = value;
            }
        }

        public string ConnectionString
        {
            get
            {
                return this.connectionString;
            }
        }

        /// <summary>
        /// The getter reads through a separate layer and unit and caches the id; when no settings
        /// row exists it returns Guid.Empty without caching, so the next call queries again.
        /// </summary>
        [Browsable(false)]
        public Guid ConfigurationId
        {
            get
            {
                if (this.configurationId == Guid.Empty)
                {
                    using (IDataLayer layer = this.GetDataLayer())
                    using (UnitOfWork work = new UnitOfWork(layer))
                    {
                        ParallelQuery<MSGeneralSettings> query = new XPQuery<MSGeneralSettings>(work, true).AsParallel<MSGeneralSettings>();
                        List<MSGeneralSettings> list = (from tag in query select tag).ToList<MSGeneralSettings>();
                        if (list.Count == 0)
                        {
                            return Guid.Empty;
                        }
                        this.configurationId = list[0].ConfigurationId;
                    }
                }
                return this.configurationId;
            }
            // The id changes only when the value differs and a settings row exists; the change
            // sits in the main session until it is committed.
            private set
            {
                if (this.configurationId != value)
                {
                    ParallelQuery<MSGeneralSettings> query = new XPQuery<MSGeneralSettings>(this.xpoSession, true).AsParallel<MSGeneralSettings>();
                    List<MSGeneralSettings> list = (from tag in query select tag).ToList<MSGeneralSettings>();
                    if (list.Count > 0)
                    {
                        list[0].ConfigurationId = value;
                        this.configurationId = value;
                    }
                }
            }
        }

        /// <summary>
        /// The factories pass null here and then set the fields themselves; the template argument
        /// is not read.
        /// </summary>
        private SchedulerEditorDocument(SchedulerEditorDocument template)
        {
        }

        public object Clone()
        {
            return new SchedulerEditorDocument(this);
        }

        public event EventHandler Disposing;

        /// <summary>
        /// The handler is copied to a local first so an unsubscription between the null check and
        /// the call cannot leave a null delegate.
        /// </summary>
        public virtual void OnDisposing(object sender)
        {
            EventHandler disposing = this.Disposing;
            if (disposing != null)
            {
                disposing(sender, EventArgs.Empty);
            }
        }

        [Browsable(false)]
        public DocumentManager.ComponentService.IDocument Parent
        {
            get
            {
                return this.parent;
            }
            // ParentApplicationName is synced to the parent's Title on every set once a session
            // exists, even when the same parent is assigned again.
            set
            {
                if (this.parent != value)
                {
                    this.parent = value;
                }
                if ((this.parent != null) && (this.xpoSession != null))
                {
                    if (this.GetConfiguration().ParentApplicationName != this.parent.Title)
                    {
                        this.GetConfiguration().ParentApplicationName = this.parent.Title;
                    }
                }
            }
        }

        [Browsable(false)]
        public IList<DocumentManager.ComponentService.IDocument> Childs
        {
            get
            {
                return null;
            }
        }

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

        public Uri GetSpecialFolder(DocumentManager.ComponentService.SpecialFolders specialFolder)
        {
            if (this.Parent != null)
            {
                return this.Parent.GetSpecialFolder(specialFolder);
            }
            return null;
        }

        /// <summary>
        /// Without a parent an absolute URI is returned unchanged and a relative one gives null.
        /// </summary>
        public Uri MakeAbosoluteUri(Uri relative)
        {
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

        public DocumentManager.ComponentService.IDocument UpdateParentFromUri(Uri relative)
        {
            if (this.Parent != null)
            {
                return this.Parent.UpdateParentFromUri(relative);
            }
            return this;
        }

        /// <summary>
        /// Without a parent only a relative URI is returned as is; absolute or null input gives
        /// null.
        /// </summary>
        public Uri MakeRelativeUri(Uri absolute)
        {
            if (absolute != null)
            {
                if (this.Parent != null)
                {
                    return this.Parent.MakeRelativeUri(absolute);
                }
                if (!absolute.IsAbsoluteUri)
                {
                    return absolute;
                }
            }
            return null;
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
                // Without a parent this is the directory of the file path, and
                // Path.GetDirectoryName returns null when filePath is null.
                return System.IO.Path.GetDirectoryName(this.filePath);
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
        /// Without a parent this is false, so GetDataLayer chooses between decryption and plain XML
        /// from IsXmlFile alone.
        /// </summary>
        [Browsable(false)]
        public bool Protected
        {
            get
            {
                if (this.Parent == null)
                {
                    return false;
                }
                return this.Parent.Protected;
            }
        }

        /// <summary>
        /// Guid.Empty without a parent; ProtectedDataAccess compares a store's protection code
        /// against this value of the document it is given.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public Guid Id
        {
            get
            {
                if (this.Parent == null)
                {
                    return Guid.Empty;
                }
                return this.Parent.Id;
            }
        }

        public string Title
        {
            get
            {
                return System.IO.Path.GetFileNameWithoutExtension(this.filePath);
            }
        }

        [Browsable(false)]
        public string FilePath
        {
            get
            {
                return this.filePath;
            }
        }

        /// <summary>
        /// Runs a full query on each access and counts only actions, not folders or settings.
        /// </summary>
        [Browsable(false)]
        public bool IsEmpty
        {
            get
            {
                return (this.GetCompleteEventsList(false).Count == 0);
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

        public object GetService(Type type)
        {
            if (this.Parent != null)
            {
                return this.Parent.GetService(type);
            }
            return null;
        }

        /// <summary>
        /// Disposing is raised before the session is torn down so handlers can still read data; the
        /// session is disconnected and disposed before the layer it runs on.
        /// </summary>
        protected override void OnDispose()
        {
            if (this.bObjectDisposed)
            {
                return;
            }
            this.bObjectDisposed = true;
            this.OnDisposing(this);
            base.OnDispose();
            if (this.xpoSession != null)
            {
                this.xpoSession.Disconnect();
                this.xpoSession.Dispose();
                this.xpoSession = null;
            }
            if (this.xpoLayer != null)
            {
                this.xpoLayer.Dispose();
                this.xpoLayer = null;
            }
        }

        /// <summary>
        /// The new address is enabled, uses Server "None" and takes the configuration's default
        /// port for the transport; it is added in the main session and not committed here.
        /// </summary>
        public MSBaseAddress AddNewBaseAddress(string transport)
        {
            MSBaseAddress address = new MSBaseAddress(this.xpoSession) {
                Enabled = true,
                Transport = transport,
                Server = "None",
                Port = new int?(this.GetConfiguration().GetDefaultPort(transport))
            };
            this.GetConfiguration().BaseAddresses.Add(address);
            return address;
        }

        /// <summary>
        /// SingleOrDefault returns null when no address has the transport and throws when more than
        /// one does.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public MSBaseAddress GetBaseAddress(string transport)
        {
            return new XPQuery<MSBaseAddress>(this.xpoSession, true).Where<MSBaseAddress>(tag => tag.Transport == transport).SingleOrDefault<MSBaseAddress>();
        }
    }
}
