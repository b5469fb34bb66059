/*
 * Keeps a document's data in XPO: a data layer over a database named by a connection string, or
 * over one in-memory store loaded from the document file as plain XML or as decrypted Base64 XML.
 * OpenSession builds the layer and sets the main unitOfWork, which GetSession, VerifyProtection
 * and every lookup run without inExecution use, so it must run before them. Lookups with
 * inExecution instead open a short-lived unit from cachedUnitOfWorks. When such a lookup returns a
 * found persistent object, it sets KeepUnitOfWork on that unit first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DataLoggerModel;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using DocumentManager.ComponentService;
using DocumentManagerBase.Property;
using Encryption;
using log4net;
using Opc.Ua;
using UFInterfaces.UFDataItem;
using LanroTix.Helpers;
using LanroTix.Properties;
using UFUAModel;
using Utilities.IO;
using XpoHelpers;

namespace LanroTix.Document
{
    public partial class UFUAServerDocument : ViewModelLib.ViewModelBase, IDocument
    {
        /// <summary>
        /// Main session, set only by OpenSession and null before it; in cached mode it is the
        /// UnitOfWork of activeUnitOfWork.
        /// </summary>
        private UnitOfWork unitOfWork;
        private CachedUnitOfWork activeUnitOfWork;
        /// <summary>
        /// Created once and then reused by later CreateDataLayer calls, so every file-based layer
        /// works on the same loaded data.
        /// </summary>
        private InMemoryDataStore m_inMemoryDataStore;
        private IDataLayer dataLayer;
        private string defaultAppName;
        private string connectionString;
        private string documentFilePath;

        /// <summary>
        /// Source of the short-lived units that inExecution lookups open in using blocks; its
        /// cleaning event is wired in the constructor.
        /// </summary>
        private readonly CachedUnitOfWorks cachedUnitOfWorks;
        private readonly Dictionary<Thread, string> threadNames;
        private readonly Dictionary<Thread, string> threadLabels;

        private readonly Dictionary<CachedUnitOfWork, UnitOfWorkStore.UnitOfWorkState> pendingUnitOfWorks;
        private List<string> failedLookups;

        /// <summary>
        /// Logger named after the declaring type, found by reflection at type load; shared by every
        /// instance.
        /// </summary>
        internal static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private static readonly string[] defaultPathNames;

        private bool protectionEnabled;
        private Guid cachedConfigurationId;
        private EventHandler disposedHandler;
        private IDocument parentDocument;
        protected bool bObjectDisposed;

        public UFUAServerDocument()
        {
            // Required.Symbol and Required.Tag are static, so constructing any document sets them
            // for all code that reads them.
            Required.Symbol = '*';
            Required.Tag = 'r';
            this.threadNames = new Dictionary<Thread, string>();
            this.threadLabels = new Dictionary<Thread, string>();
            this.pendingUnitOfWorks = new Dictionary<CachedUnitOfWork, UnitOfWorkStore.UnitOfWorkState>();
            this.cachedUnitOfWorks = new CachedUnitOfWorks(this);
            cachedUnitOfWorks.CleaningUnitOfWorkEvent += OnCleaningUnitOfWork;
        }

        /// <summary>
        /// Builds a data layer whose dictionary knows the persistent classes, backed by either a
        /// fresh connection provider or the shared in-memory store; each call returns a new
        /// ThreadSafeDataLayer.
        /// </summary>
        internal IDataLayer CreateDataLayer()
        {
            // Registers the schema of every persistent class in the UFUATag and DataLoggerSettings
            // assemblies plus ProtectionFile, so queries for these types map to tables.
            XPDictionary dict = new ReflectionDictionary();
            dict.GetDataStoreSchema(typeof(UFUATag).Assembly, typeof(DataLoggerSettings).Assembly);
            dict.GetDataStoreSchema(typeof(ProtectionFile));
            // Without a file path the document lives in a database;
            // AutoCreateOption.DatabaseAndSchema lets XPO create the database and tables when
            // missing.
            if (string.IsNullOrEmpty(this.documentFilePath))
            {
                IDataStore provider = XpoDefault.GetConnectionProvider(this.connectionString, AutoCreateOption.DatabaseAndSchema);
                return new ThreadSafeDataLayer(dict, provider);
            }
            // The lock makes only one thread create and fill the store; a second caller finds it
            // non-null and skips loading.
            lock (lockObject)
            {
                if (m_inMemoryDataStore == null)
                {
                    m_inMemoryDataStore = new InMemoryDataStore(AutoCreateOption.DatabaseAndSchema, true);
                    var file = new FileInfo(documentFilePath);
                    // An empty file holds no document yet.
                    if (file.Exists && file.Length > 0)
                    {
                        // Only an unprotected document in XML form is read directly; a protected
                        // one, or any non-XML file, goes through decryption.
                        if (!this.Protected && FileSystem.IsXmlFile(documentFilePath))
                        {
                            try
                            {
                                m_inMemoryDataStore.ReadXml(documentFilePath);
                            }
                            catch (Exception exc)
                            {
                                // On a read failure the file is copied to its path plus "Damaged",
                                // overwriting any earlier copy, then deleted and logged, and
                                // loading goes on with the store as it stands instead of throwing.
                                File.Copy(documentFilePath, string.Format("{0}Damaged", documentFilePath), true);
                                File.Delete(documentFilePath);
                                Log.Error(string.Format(Resources.ErrorReadingDocument, documentFilePath), exc);
                            }
                        }
                        else
                        {
                            // File text is decrypted to a Base64 string, decoded to bytes and read
                            // as XML; errors in decryption or decoding fall outside the try below
                            // and propagate to the caller.
                            using (var stream = new MemoryStream(Convert.FromBase64String(RijndaelCipher.Decrypt(File.ReadAllText(documentFilePath), null))))
                            {
                                using (var xmlReader = System.Xml.XmlReader.Create(stream))
                                {
                                    try
                                    {
                                        m_inMemoryDataStore.ReadXml(xmlReader);
                                    }
                                    catch (Exception exc)
                                    {
                                        File.Copy(documentFilePath, string.Format("{0}Damaged", documentFilePath), true);
                                        File.Delete(documentFilePath);
                                        Log.Error(string.Format(Resources.ErrorReadingDocument, documentFilePath), exc);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return new ThreadSafeDataLayer(dict, m_inMemoryDataStore);
        }

        /// <summary>
        /// With useCachedUnitOfWork false the main session is a plain UnitOfWork on the new layer;
        /// otherwise it comes from the cache.
        /// </summary>
        private void OpenSession(bool useCachedUnitOfWork)
        {
            this.dataLayer = CreateDataLayer();
            if (!useCachedUnitOfWork)
            {
                this.unitOfWork = new UnitOfWork(this.dataLayer);
                return;
            }
            this.activeUnitOfWork = this.cachedUnitOfWorks.BeginUnitOfWork();
            // Marked to be kept because it stays the document's main session after this method
            // returns.
            this.activeUnitOfWork.KeepUnitOfWork = true;
            this.unitOfWork = this.activeUnitOfWork.UnitOfWork;
        }

        /// <summary>
        /// An Empty protection code means the data is unprotected and any document passes;
        /// otherwise the code must equal document.Id, so a code of A passes only for a document
        /// whose Id is A.
        /// </summary>
        private bool VerifyProtection(IDocument document)
        {
            Guid protectionCode = XpoHelper.GetProtectionCode(this.unitOfWork);
            if (protectionCode == Guid.Empty)
                return true;
            return protectionCode == document.Id;
        }

        public UnitOfWork GetSession()
        {
            return this.unitOfWork;
        }

        private void ApplyDocumentTitle(string appName)
        {
            // For appName "Server" the title becomes "Server - " followed by the settings suffix;
            // the default configuration is then checked with that title.
            defaultAppName = string.Format("{0} - {1}", appName, Settings.Default.AppNameSuffix);
            CheckRegisterDefaultUAVariable();
        }

        private void CheckRegisterDefaultUAVariable()
        {
            // Needs a session from OpenSession, since the configuration lookup and its defaults
            // work on document data.
            ConfigurationBase defaultVariable = this.GetConfiguration(false);
            defaultVariable.EnsureDefaultSettings(defaultAppName);
        }

        internal IList<UFUAHistorianSettings> GetAllHistorianSettings()
        {
            // The true flag asks XPO to include objects changed but not yet committed in this
            // session; results are sorted by Name in memory.
            return new XPQuery<UFUAHistorianSettings>(this.unitOfWork, true).AsParallel().OrderBy(o => o.Name).ToList();
        }

        internal UFUAHistorianSettings FindHistorianSettings(string name)
        {
            // Returns null when no settings carry the name.
            return new XPQuery<UFUAHistorianSettings>(this.unitOfWork, true).AsParallel().Where(o => o.Name == name).FirstOrDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public IList<string> GetHistoricalSettingsNameList(bool inExecution)
        {
            IList<string> list;
            if (inExecution)
            {
                using (var cachedUnitOfWork = cachedUnitOfWorks.BeginUnitOfWork())
                {
                    list = new XPQuery<UFUAHistorianSettings>(cachedUnitOfWork.UnitOfWork, true).AsParallel().Select(o => (o.Name)).ToList();
                }
            }
            else
            {
                list = new XPQuery<UFUAHistorianSettings>(this.unitOfWork, true).AsParallel().Select(o => (o.Name)).ToList();
            }
            return list;
        }

        /// <summary>
        /// Returns only tags whose DataType is UADataItem, read from a disposed cached unit in
        /// execution mode or from the main session otherwise.
        /// </summary>
        internal IList<string> GetTagNames(bool inExecution)
        {
            IList<string> tagNames;
            if (inExecution)
            {
                using (var cachedUnitOfWork = cachedUnitOfWorks.BeginUnitOfWork())
                {
                    tagNames = new XPQuery<UFUATag>(cachedUnitOfWork.UnitOfWork, true).AsParallel().Where(o => o.DataType == (int)OPCDataType.UADataItem).Select(o => (o.Name)).ToList();
                }
            }
            else
            {
                tagNames = new XPQuery<UFUATag>(this.unitOfWork, true).AsParallel().Where(o => o.DataType == (int)OPCDataType.UADataItem).Select(o => (o.Name)).ToList();
            }
            return tagNames;
        }

        /// <summary>
        /// Returns the first settings object with the name, or null; in execution mode
        /// KeepUnitOfWork is set only on a hit, before the unit is disposed.
        /// </summary>
        public UFUAHistorianSettings GetHistoricalSettings(string name, bool inExecution = false)
        {
            if (inExecution)
            {
                using (var cachedUnitOfWork = cachedUnitOfWorks.BeginUnitOfWork())
                {
                    var historianSettings = new XPQuery<UFUAHistorianSettings>(cachedUnitOfWork.UnitOfWork, true).AsParallel().Where(o => o.Name == name).ToList();
                    if (historianSettings.Count > 0)
                    {
                        cachedUnitOfWork.KeepUnitOfWork = true;
                        return historianSettings[0];
                    }
                    return null;
                }
            }

            {
                var historianSettings = new XPQuery<UFUAHistorianSettings>(this.unitOfWork, true).AsParallel().Where(o => o.Name == name).ToList();
                if (historianSettings.Count > 0)
                {
                    return historianSettings[0];
                }
                return null;
            }
        }

        /// <summary>
        /// Each entry is a two-item list of the Oid as text and the Name, sorted by name, for
        /// example ["5", "Logger1"]; it always reads through a cached unit.
        /// </summary>
        internal IList<List<string>> GetDataLoggerSettingNames()
        {
            using (var cachedUnitOfWork = cachedUnitOfWorks.BeginUnitOfWork())
            {
                return new XPQuery<DataLoggerSettings>(cachedUnitOfWork.UnitOfWork, true).AsParallel().OrderBy(o => o.Name)
                       .Select(o => new List<string>() { o.Oid.ToString(), o.Name }).ToList();
            }
        }

        /// <summary>
        /// Same lookup as GetHistoricalSettings but for data logger settings: first match or null,
        /// with the unit kept only when something is returned.
        /// </summary>
        public DataLoggerSettings GetDataLogger(string name, bool inExecution = false)
        {
            if (inExecution)
            {
                using (var cachedUnitOfWork = cachedUnitOfWorks.BeginUnitOfWork())
                {
                    var dataLoggerSettings = new XPQuery<DataLoggerSettings>(cachedUnitOfWork.UnitOfWork, true).AsParallel().Where(o => o.Name == name).ToList();
                    if (dataLoggerSettings.Count > 0)
                    {
                        cachedUnitOfWork.KeepUnitOfWork = true;
                        return dataLoggerSettings[0];
                    }
                    return null;
                }
            }

            {
                var dataLoggerSettings = new XPQuery<DataLoggerSettings>(this.unitOfWork, true).AsParallel().Where(o => o.Name == name).ToList();
                if (dataLoggerSettings.Count > 0)
                {
                    return dataLoggerSettings[0];
                }
                return null;
            }
        }

        /// <summary>
        /// Any nodeId that is not a NodeId gives an empty string.
        /// </summary>
        internal string GetHistorianSettings(object nodeId)
        {
            if (nodeId is NodeId)
            {
                using (var cachedUnitOfWork = this.cachedUnitOfWorks.BeginUnitOfWork())
                {
                    try
                    {
                        UFUATag tag;
                        // The tag set through the out argument wins; the returned object is only
                        // used when no tag comes back.
                        var result = FindTagByNodeId(nodeId as NodeId, cachedUnitOfWork.UnitOfWork, out tag);
                        if (tag != null)
                        {
                            return tag.HistorianSettings;
                        }

                        if (result != null)
                        {
                            return result.HistorianSettings;
                        }
                    }
                    catch
                    { }
                }
            }

            return string.Empty;
        }
    }
}
