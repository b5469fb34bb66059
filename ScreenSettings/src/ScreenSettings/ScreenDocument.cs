/*
 * Holds the settings that go with one XAML screen: window and display options, subscription
 * intervals for the real-time connection, and a map of per-element entity settings keyed by
 * element name. FromFile finds the settings file beside the XAML, reads it as binary XML, plain
 * XML or encrypted Base64, checks an encrypted one against the parent's Id, and then loads the
 * XAML text. SaveToFile writes the same forms back. Services, protection, Id, theme and URI
 * resolution all come from Parent, so most members need a parent attached before use. Several
 * queries over the entity map run under lockObject, which OnDispose also takes.
 */
using DocumentManager.ComponentService;
using Encryption;
using log4net;
using ScreenSettings.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Xml;
using UFInterfaces;
using Utilities;
using ViewModelLib;
using OPCUAViewModel;
using System.Dynamic;
using ScreenSettings.Properties;

namespace ScreenSettings
{
    /// <summary>
    /// Only fields marked DataMember are persisted; the XAML text, path, cached session and runtime
    /// flag are not, so they are rebuilt after every load.
    /// </summary>
    [DataContract(Name = "ScreenDocument", Namespace = "http://zalsabex.com")]
    public class ScreenDocument : ViewModelBase, IDocument, IEntityReference
    {
        /// <summary>
        /// Keeps the XAML source text. PreInitialize and the constructor set it to the default
        /// XAML, and FromFile replaces it with one bound to the screen's path.
        /// </summary>
        private XamlDocument xamlDocument;
        private ILog syslog;

        /// <summary>
        /// Per-element settings keyed by element name; the Get*List queries and the dynamic-map
        /// methods below all read it through MapScreenEntities.
        /// </summary>
        [DataMember]
        private ScreenObjectsSettingsMap mapScreenEntities;

        [DataMember]
        private List<string> listResources;

        [DataMember]
        private List<string> listAssemblies;

        [DataMember]
        private bool showInTaskbar;

        [DataMember]
        private double top;

        [DataMember]
        private double left;

        [DataMember]
        private uint delayUnloadSecs;

        [DataMember]
        private bool scanChildrenElements;

        [DataMember]
        private bool showNavigation;

        [DataMember]
        private bool showHeader;

        [DataMember]
        private bool showTabStrip;

        [DataMember]
        private byte monitorNumber;

        [DataMember]
        private bool resizeControlsOnFit;

        [DataMember]
        private bool fitInWindow;

        [DataMember]
        private bool keepAspectRatio;

        [DataMember]
        private bool toolbarVisible;

        [DataMember]
        private bool layoutView;

        [DataMember]
        private bool layoutViewEditable;

        [DataMember]
        private bool requireUserLogin;

        [DataMember]
        private double width;

        [DataMember]
        private double height;

        [DataMember]
        private bool keepAlwaysInMemory;

        [DataMember]
        private int delayLoadSymbols;

        [DataMember]
        private string sessionName;

        [DataMember]
        private int removeDisabledItemAfterSecs;

        [DataMember]
        private int maxCleanCount;

        [DataMember]
        private bool useAlwaysSecureConnections;

        [DataMember]
        private int slowSamplingInterval;

        [DataMember]
        private bool disableWhenNotUsed;

        [DataMember]
        private int publishingInterval;

        [DataMember]
        private int fastSamplingInterval;

        [DataMember]
        private bool loadFromRepositorySynchro;

        [DataMember]
        private bool hideScrollBars;

        [DataMember]
        private bool disableZoom;

        [DataMember]
        private double zoomLevelCacheModeX;

        [DataMember]
        private double zoomLevelCacheModeY;

        /// <summary>
        /// Has no default in either the constructor or PreInitialize, so MapAlias returns null
        /// unless a loaded file supplied it.
        /// </summary>
        [DataMember]
        private Dictionary<string, string> mapAlias;

        /// <summary>
        /// Read once from application settings when the type is first used; the file-name helpers
        /// compare them without regard to case.
        /// </summary>
        private static readonly string settingsExt = ScreenSettings.Properties.Settings.Default.SettingsExt;
        private static readonly string styleExt = ScreenSettings.Properties.Settings.Default.StyleExt;
        private static readonly string layoutExt = ScreenSettings.Properties.Settings.Default.LayoutExt;
        private static readonly string tagBackground = ScreenSettings.Properties.Settings.Default.BackgroundTag;
        /// <summary>
        /// Caches the session name that SessionString derives when sessionName is empty, so the
        /// parent chain is walked only once.
        /// </summary>
        private string lastSession;

        /// <summary>
        /// Owner Id compared by IsBelongFromParent when an encrypted settings file is loaded;
        /// Guid.Empty accepts any parent.
        /// </summary>
        [DataMember]
        private Guid id;

        /// <summary>
        /// The constructor does not set this, so a new document has Guid.Empty until it goes
        /// through a save and load, when PostInitialize gives it a fresh Guid.
        /// </summary>
        [DataMember]
        private Guid idDocument;

        #region Serialized members

        /// <summary>
        /// Runs after every member has been read, so an idDocument missing from the file or stored
        /// as empty gets a new value here and keeps it on later saves.
        /// </summary>
        [OnDeserialized]
        private void PostInitialize(StreamingContext context)
        {
            idDocument = (idDocument == Guid.Empty) ? Guid.NewGuid() : idDocument;
        }

        /// <summary>
        /// DataContractSerializer does not run the constructor, so defaults are set here before
        /// reading, and any member missing from the stream keeps these values.
        /// </summary>
        [OnDeserializing]
        private void PreInitialize(StreamingContext context)
        {
            showInTaskbar = true;
            scanChildrenElements = true;
            toolbarVisible = true;
            delayUnloadSecs = 5;
            removeDisabledItemAfterSecs = 30;
            maxCleanCount = 2;
            useAlwaysSecureConnections = false;
            slowSamplingInterval = 5000;
            disableWhenNotUsed = true;
            // A deserialized document that lacks this member gets 250, while a new one from the
            // constructor gets 1000.
            publishingInterval = 250;
            fastSamplingInterval = 500;
            keepAlwaysInMemory = false;
            delayLoadSymbols = 500;
            hideScrollBars = false;
            disableZoom = false;
            showNavigation = true;
            showHeader = true;
            showTabStrip = true;
            zoomLevelCacheModeX = 2;
            zoomLevelCacheModeY = 2;
            // xamlDocument is not serialized and would stay null after reading, so it is recreated
            // with the default XAML here.
            xamlDocument = new XamlDocument("");
            xamlDocument.InitializeSourceText(ScreenSettings.Properties.Settings.Default.WPFDefaultXAML);
        }

        #endregion Serialized members

        #region Construction

        /// <summary>
        /// Constructs a new Document object to edit a Xaml string
        /// </summary>
        public ScreenDocument()
        {
            // Fields not set here keep CLR defaults: delayUnloadSecs, delayLoadSymbols and the
            // show flags for navigation, header and tab strip start at 0 or false, unlike the
            // values PreInitialize sets for a deserialized document.
            mapScreenEntities = new ScreenObjectsSettingsMap();
            showInTaskbar = true;
            scanChildrenElements = true;
            toolbarVisible = true;
            removeDisabledItemAfterSecs = 30;
            maxCleanCount = 2;
            slowSamplingInterval = 5000;
            disableWhenNotUsed = true;
            publishingInterval = 1000;
            fastSamplingInterval = 500;
            zoomLevelCacheModeX = 2;
            zoomLevelCacheModeY = 2;
            xamlDocument = new XamlDocument("");
            xamlDocument.InitializeSourceText(ScreenSettings.Properties.Settings.Default.WPFDefaultXAML);
        }

        #endregion Construction

        /// <summary>
        /// Maps a settings path back to its XAML path; for example Screen.xaml followed by
        /// settingsExt gives Screen.xaml, and any other path comes back unchanged.
        /// </summary>
        public static string GetXamlFileName(string fullPath)
        {
            // The extension test ignores case, but Replace is case-sensitive and removes every
            // occurrence of settingsExt in the path.
            return Path.GetExtension(fullPath).ToLower() == settingsExt.ToLower() ? fullPath.Replace(settingsExt, "") : fullPath;
        }

        /// <summary>
        /// Turns a XAML path into its settings path by appending settingsExt, unless the path
        /// already ends with that extension.
        /// </summary>
        public static string GetSettingsFileName(string fullPath)
        {
            return Path.GetExtension(fullPath).ToLower() == settingsExt.ToLower() ? fullPath : string.Format("{0}{1}", fullPath, settingsExt);
        }

        /// <summary>
        /// Returns the path unchanged when its extension equals settingsExt; otherwise it appends
        /// styleExt.
        /// </summary>
        public static string GetStyleFileName(string fullPath)
        {
            return Path.GetExtension(fullPath).ToLower() == settingsExt.ToLower() ? fullPath : string.Format("{0}{1}", fullPath, styleExt);
        }

        /// <summary>
        /// Gives the same name as GetSettingsFileName, so FromFile's binary attempt and its XML
        /// fallback open one file. A text file fails the binary reader, which yields null, and the
        /// fallback reads it.
        /// </summary>
        public static string GetSettingsBinaryFileName(string fullPath)
        {
            return Path.GetExtension(fullPath).ToLower() == settingsExt.ToLower() || Path.GetExtension(fullPath).ToLower() == settingsExt.ToLower() ? fullPath : string.Format("{0}{1}", fullPath, settingsExt);
        }

        /// <summary>
        /// Appends layoutExt unless the path already has it, ignoring case.
        /// </summary>
        public static string GetLayoutFileName(string fullPath)
        {
            return (Path.GetExtension(fullPath).ToLower() == layoutExt.ToLower() || Path.GetExtension(fullPath).ToLower() == layoutExt.ToLower()) ? fullPath : string.Format("{0}{1}", fullPath, layoutExt);
        }

        /// <summary>
        /// Any exception while deserializing gives null, and callers treat null as an unreadable
        /// settings file rather than an error.
        /// </summary>
        private static ScreenDocument ReadFromStream(Stream reader)
        {
            ScreenDocument returnValue = null;
            try
            {
                returnValue = new DataContractSerializer(typeof(ScreenDocument)).ReadObject(reader) as ScreenDocument;
            }
            catch (Exception)
            {
                returnValue = null;
            }
            return returnValue;
        }

        private static ScreenDocument ReadBinaryFromStream(Stream stream)
        {
            ScreenDocument returnValue = null;

            // Reads the binary XML encoding with maximum quotas so large entity maps are not cut
            // off by the default reader limits; it returns null on failure like ReadFromStream.
            using (XmlDictionaryReader reader = XmlDictionaryReader.CreateBinaryReader(stream, XmlDictionaryReaderQuotas.Max))
            {
                try
                {
                    returnValue = new DataContractSerializer(typeof(ScreenDocument)).ReadObject(reader) as ScreenDocument;
                }
                catch (Exception)
                {
                    returnValue = null;
                }
            }

            return returnValue;
        }

        public static bool ExistFile(string fullPath)
        {
            return File.Exists(fullPath);
        }

        /// <summary>
        /// Loads a screen from its XAML path. It returns null when the XAML file is missing, when
        /// an encrypted settings file names another parent, or on any exception, which is logged.
        /// It returns a default-settings document when no settings file can be read. parent must
        /// not be null, since it is used throughout.
        /// </summary>
        public static ScreenDocument FromFile(string fullPath, IDocument parent)
        {
            ScreenDocument returnValue = null;
            string settingsPath = GetSettingsFileName(fullPath);
            string settingsBinaryPath = GetSettingsBinaryFileName(fullPath);
            try
            {
                // Binary settings are tried only for an unprotected parent; a protected parent
                // always goes through decryption below.
                if (!parent.Protected && File.Exists(settingsBinaryPath))
                {
                    using (FileStream stream = new FileStream(settingsBinaryPath, FileMode.Open, FileAccess.Read))
                        returnValue = ReadBinaryFromStream(stream);
                }
                // The fallback runs when the binary read was skipped or failed.
                if (returnValue == null && File.Exists(settingsPath))
                {
                    // Plain XML is accepted only when the parent is not protected; otherwise the
                    // file is taken as encrypted whatever its content.
                    if (!parent.Protected && Utilities.IO.FileSystem.IsXmlFile(settingsPath))
                    {
                        using (FileStream stream = new FileStream(settingsPath, FileMode.Open, FileAccess.Read))
                            returnValue = ReadFromStream(stream);
                        // An unreadable plain file is logged, but loading goes on with default
                        // settings, which are created further down.
                        if (returnValue == null)
                            log4net.LogManager.GetLogger(Assembly.GetEntryAssembly(), parent.Title).ErrorFormat(Resources.ErrorReadingDocument, fullPath);
                    }
                    else
                    {
                        // Reverses SaveToFile's encrypted form: the file text is decrypted through
                        // RijndaelCipher to a Base64 string, which is decoded to the serialized
                        // XML bytes.
                        using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(RijndaelCipher.DecryptFromBase64(File.ReadAllText(settingsPath), null))))
                        {
                            returnValue = ReadFromStream(stream);
                            // Only the encrypted path checks ownership, and a settings file with
                            // an empty id passes.
                            if (returnValue == null)
                                log4net.LogManager.GetLogger(Assembly.GetEntryAssembly(), parent.Title).ErrorFormat(Resources.ErrorReadingDocument, fullPath);
                            else if (!returnValue.IsBelongFromParent(parent))
                            {
                                // The rejected document is disposed so its Disposing subscribers
                                // run before null is returned.
                                returnValue.Dispose();
                                log4net.LogManager.GetLogger(Assembly.GetEntryAssembly(), parent.Title).ErrorFormat(Resources.ErrorValidatingDocument, fullPath);
                                return null;
                            }
                        }
                    }
                }
                // The XAML file is checked after the settings, so settings without their XAML
                // never produce a document.
                if (!File.Exists(fullPath))
                    return null;
                if (returnValue == null)
                    returnValue = new ScreenDocument();
                // The path is set on both the document and the new XamlDocument so FullPath and
                // Title reflect the loaded file.
                returnValue.fullPath = fullPath;
                returnValue.xamlDocument = new XamlDocument(fullPath);
                returnValue.xamlDocument.InitializeSourceText(File.ReadAllText(fullPath));
                return returnValue;
            }
            catch (Exception)
            {
                // Any exception, including Base64 or decryption failures, is logged once here and
                // turned into null.
                log4net.LogManager.GetLogger(Assembly.GetEntryAssembly(), parent.Title).ErrorFormat(Resources.ErrorReadingDocument, fullPath);
            }
            return null;
        }

        /// <summary>
        /// Returns true for an unbound file (empty id) or when the stored id equals the parent's
        /// Id.
        /// </summary>
        private bool IsBelongFromParent(IDocument parent)
        {
            if (id == Guid.Empty)
                return true;
            else
                return id == parent.Id;
        }

        /// <summary>
        /// Registers this screen's subscription settings under its session with
        /// RealTimeConnectionManagerViewModel. It does nothing without an explicit session name, so
        /// SessionString here always equals SessionName. It reads Parent.Title, so a parent must be
        /// set.
        /// </summary>
        public void UpdateSessionSettings()
        {
            if (string.IsNullOrEmpty(SessionName))
                return;
            // The manager is found through the parent's services; when it is absent, ServerArray
            // is passed as null.
            LanroTix.ComponentService.ILanroTixManager uaManager = GetService(typeof(LanroTix.ComponentService.ILanroTixManager)) as LanroTix.ComponentService.ILanroTixManager;
            string[] serverArray = uaManager != null ? uaManager.GetServerUriArray(this) : null;

            RealTimeConnectionManagerViewModel.AddSessionSettings(SessionString, new SessionSettings()
            {
                ParentTitle = Parent.Title,
                RemoveDisabledItemAfterSecs = RemoveDisabledItemAfterSecs,
                MaxCleanCount = MaxCleanCount,
                UseAlwaysSecureConnections = UseAlwaysSecureConnections,
                SlowSamplingInterval = SlowSamplingInterval,
                DisableWhenNotUsed = DisableWhenNotUsed,
                PublishingInterval = PublishingInterval,
                ServerArray = serverArray,
                FastSamplingInterval = FastSamplingInterval,
            });
        }

        /// <summary>
        /// This function retrieves the names of the entities with manipulation enabled
        /// </summary>
        public List<string> GetEnableManipulationList()
        {
            // AsParallel does not keep the map's order, so callers must not rely on the order of
            // the returned names.
            return MapScreenEntities.AsParallel().Where(entry => entry.Value.EnableManipulation == true).Select(entry => entry.Key).ToList();
        }

        public List<string> GetContextMenuList()
        {
            // Selects elements that have a MenuName set, whatever its value.
            return MapScreenEntities.AsParallel().Where(entry => entry.Value.MenuName != null).Select(entry => entry.Key).ToList();
        }

        public List<string> GetEnableMouseOverList()
        {
            return MapScreenEntities.AsParallel().Where(entry => entry.Value.EnableMouseOver == true).Select(entry => entry.Key).ToList();
        }

        public List<string> GetListElementsUsingProviderPath(string SourceSymbolProvider, string SourceSymbolPath)
        {
            // Filters the keys and looks each one up again to match both provider and path
            // exactly; the order of the result is not kept.
            return MapScreenEntities.Keys.AsParallel().Where((c) => { return MapScreenEntities[c].SourceSymbolProvider == SourceSymbolProvider && MapScreenEntities[c].SourceSymbolPath == SourceSymbolPath; }).ToList();
        }

        public string GetCurrentXamlSourceText()
        {
            return xamlDocument.SourceText;
        }

        public void SetCurrentXamlSourceText(string xaml)
        {
            xamlDocument.InitializeSourceText(xaml);
        }

        /// <summary>Set when the screen holds changes not saved yet.</summary>
        [Browsable(false)]
        public bool NeedsSave { get; set; }

        /// <summary>
        /// Writes the XAML text to FullPath and the settings beside it in the forms FromFile reads:
        /// binary XML, encrypted Base64, or plain XML.
        /// </summary>
        public void SaveToFile(bool encrypt, bool binary)
        {
            // The XAML is written first, so a failure in the settings step leaves a new XAML
            // beside old settings and NeedsSave still true.
            File.WriteAllText(FullPath, GetCurrentXamlSourceText());
            DataContractSerializer serializer = new DataContractSerializer(typeof(ScreenDocument));
            using (MemoryStream stream = new MemoryStream())
            {
                // The binary form is used only without encryption; asking for both writes the
                // encrypted text form.
                if (binary && !encrypt)
                {
                    using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateBinaryWriter(stream))
                        serializer.WriteObject(writer, this);
                    // GetSettingsBinaryFileName gives the same name as the text form, so this
                    // overwrites any text settings file.
                    File.WriteAllBytes(GetSettingsBinaryFileName(FullPath), stream.ToArray());
                }
                else
                {
                    serializer.WriteObject(stream, this);
                    // Encrypted output is Base64 of the serialized bytes, passed to RijndaelCipher
                    // and written as text; FromFile undoes these steps in reverse order.
                    if (encrypt)
                        File.WriteAllText(GetSettingsFileName(FullPath), RijndaelCipher.EncryptToBase64(Convert.ToBase64String(stream.ToArray()), null));
                    else
                        File.WriteAllBytes(GetSettingsFileName(FullPath), stream.ToArray());
                }
            }
            // Reached only when every write succeeded, because an exception leaves the flag set.
            NeedsSave = false;
        }

        public int GetCurrentXamlDocumentHash()
        {
            // string.GetHashCode is not guaranteed to stay the same across processes or runtime
            // versions, so compare these values only within one run.
            return xamlDocument.SourceText.GetHashCode();
        }

        /// This method provide a list of args for element "element"
        public List<OPCUAEntityReference> GetDynamicMapForElement(string element)
        {
            // Shares lockObject with GetDynamicMapForElementAndChilds and OnDispose, so these
            // reads do not overlap with each other or with disposal.
            lock (lockObject)
            {
                List<OPCUAEntityReference> returnValue = new List<OPCUAEntityReference>();
                // An unknown element gives an empty list, never null.
                if (!MapScreenEntities.ContainsKey(element))
                    return returnValue;
                List<OPCUAEntityReference> entityArgsList = MapScreenEntities[element].GetAllSourceEntityReferences().AsParallel().Select((p) => p).ToList();
                if (entityArgsList.Count() > 0)
                    returnValue.AddRange(entityArgsList);
                return returnValue;
            }
        }

        /// This method provide a list of args for element "name"
        public List<string> GetDynamicEntriesAndInners(string name)
        {
            // Returns at most one entry, the name itself, and only when that element is marked as
            // dynamic.
            List<string> returnValue = new List<string>();
            if (MapScreenEntities.ContainsKey(name) && MapScreenEntities[name].IsDynamicEntity())
                returnValue.Add(name);
            return returnValue;
        }

        /// This method provide a map of args for doc element and his inners(child)
        public Dictionary<string, IEnumerable<OPCUAEntityReference>> GetDynamicMapForElementAndChilds()
        {
            lock (lockObject)
            {
                Dictionary<string, IEnumerable<OPCUAEntityReference>> returnValue = new Dictionary<string, IEnumerable<OPCUAEntityReference>>();
                foreach (string element in MapScreenEntities.Keys)
                {
                    List<OPCUAEntityReference> entityArgsList = MapScreenEntities[element].GetAllSourceEntityReferences().Select((p) => p).ToList();
                    // Elements without any source reference are left out, so the dictionary holds
                    // only dynamic elements, each with a non-empty list.
                    if (entityArgsList.Count() > 0)
                        returnValue.Add(element, entityArgsList);
                }
                return returnValue;
            }
        }

        public IEnumerable<string> DynamicElements()
        {
            // Returns the map's live key collection, not a copy, so changing the map while
            // enumerating it will fail.
            return MapScreenEntities.Keys;
        }

        /// Load parameters stored on a file in a dictionary of <string,string>
        /// <returns>Returns null is loading has failed</returns>
        public Dictionary<string, string> LoadParameterFile(string parameterFile)
        {
            // Reads key/value pairs from the attributes of the file's Dictionary elements. It
            // returns null on any failure: missing file, bad decryption, a duplicate key across
            // dictionaries, or a null value.
            Dictionary<string, string> returnValue = new Dictionary<string, string>();
            string finalUrl = parameterFile;
            if (Parent != null)
            {
                // A relative name is resolved against the parent's base before reading; without a
                // parent the string is used as given.
                Uri oldUri = new Uri(finalUrl, UriKind.RelativeOrAbsolute);
                oldUri = Parent.MakeAbosoluteUri(oldUri);
                finalUrl = oldUri.GetPathString();
            }
            try
            {
                string xamlSourceText = string.Empty;
                // Decrypts when the parent is protected or the file is not XML, the same rule
                // FromFile uses for settings.
                if ((Parent != null && Parent.Protected) || !Utilities.IO.FileSystem.IsXmlFile(finalUrl))
                {
                    using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(RijndaelCipher.DecryptFromBase64(File.ReadAllText(finalUrl), null))))
                    {
                        using (StreamReader reader = new StreamReader(ms))
                            xamlSourceText = reader.ReadToEnd();
                    }
                }
                else
                    xamlSourceText = File.ReadAllText(finalUrl);
                returnValue = new Dictionary<string, string>();
                var expandoDictionaryCollection = XmlHelper.GetExpandoAttributeFromXml(xamlSourceText, "Dictionary", true);
                if (expandoDictionaryCollection.Count() != 0)
                    expandoDictionaryCollection.ToList().ForEach(
                    e =>
                    {
                        var dictCapture = e as IDictionary<string, object>;
                        var entriesToBeImported = dictCapture.ToList();
                        // Dictionary.Add throws on a repeated key, so one duplicate anywhere makes
                        // the whole load return null.
                        entriesToBeImported.ForEach(r => returnValue.Add(r.Key.ToString(), r.Value.ToString()));
                    });
            }
            catch (Exception)
            {
                return null;
            }
            return returnValue;
        }

        #region Public Property

        /// <summary>
        /// Picks the session key: the explicit sessionName, else the cached lastSession, else the
        /// title of the root parent, or this screen's own Title when there is no parent. For
        /// example, with no name and a root titled Plant, it returns and caches Plant. Later
        /// changes to the parent are not reflected.
        /// </summary>
        [Browsable(false)]
        public string SessionString
        {
            get
            {
                DocumentManager.ComponentService.IDocument parent=null;
                if (string.IsNullOrEmpty(sessionName))
                {
                    if (!string.IsNullOrEmpty(lastSession))
                        return lastSession;
                    else
                    {
                        parent = Parent;
                        if (parent != null)
                            parent = DocumentManager.ComponentService.Helpers.DocumentHelper.GetRootParent(Parent, false);
                        return lastSession = parent != null ? parent.Title : Title;
                    }
                }
                else
                    return sessionName;
            }
        }

        public string SessionName { get { return sessionName; } }

        public int RemoveDisabledItemAfterSecs { get { return removeDisabledItemAfterSecs; } }

        public int MaxCleanCount { get { return maxCleanCount; } }

        public bool UseAlwaysSecureConnections { get { return useAlwaysSecureConnections; } }

        public int FastSamplingInterval { get { return fastSamplingInterval; } }

        public int SlowSamplingInterval { get { return slowSamplingInterval; } }

        public bool DisableWhenNotUsed { get { return disableWhenNotUsed; } }

        public int PublishingInterval { get { return publishingInterval; } }

        public bool LoadFromRepositorySynchro { get { return loadFromRepositorySynchro; } }

        public Guid IdDocument { get { return idDocument; } }



        #endregion Public Property

        /// <summary>
        /// Runtime-only flag, not serialized; the setter raises change notification.
        /// </summary>
        private bool inRuntime;

        /// <summary>
        /// Enabling the Document to perform or bypass any license or security check (when in run-time or not)
        /// </summary>
        [Browsable(false)]
        public bool InRuntime
        {
            get { return inRuntime; }
            set
            {
                // Skipping equal values avoids raising PropertyChanged when nothing changed.
                if (value == inRuntime)
                    return;
                inRuntime = value;
                OnPropertyChanged("InRuntime");
            }
        }

        public static string DefaultXaml
        {
            get { return ScreenSettings.Properties.Settings.Default.WPFDefaultXAML; }
        }

        private string fullPath;

        /// <summary>
        /// Public fields without DataMember, so preview sizes are neither saved nor loaded.
        /// </summary>
        public double PreviewWidth;
        public double PreviewHeight;

        /// <summary>
        /// Document full path
        /// </summary>
        [ReadOnly(true)]
        public string FullPath
        {
            get
            {
                // An explicitly set path wins; otherwise it falls back to the XamlDocument's path,
                // which is empty for a document built with the constructor.
                return !string.IsNullOrEmpty(this.fullPath) ? this.fullPath : (this.xamlDocument != null ? xamlDocument.FullPath : string.Empty);
            }
            set { this.fullPath = value; }
        }

        /// <summary>
        /// Object Settings entries
        /// i.e.: Layout with unique name x with change Settings and inner element recursively
        /// </summary>
        [Browsable(false)]
        public ScreenObjectsSettingsMap MapScreenEntities
        {
            get
            {
                // Created lazily because a deserialized file may lack the member and the
                // serializer would then leave it null.
                if (mapScreenEntities == null)
                    mapScreenEntities = new ScreenObjectsSettingsMap();
                return mapScreenEntities;
            }
            set
            {
                if (this.mapScreenEntities == value)
                    return;
                mapScreenEntities = value;
            }
        }

        // Global symbol table
        [Browsable(false)]
        public List<string> ListResources
        {
            get
            {
                // Lazily created for the same reason as the entity map, so callers never get null.
                if (listResources == null)
                    listResources = new List<string>();
                return listResources;
            }
            set
            {
                if (listResources == value)
                    return;
                listResources = value;
            }
        }

        // Load assembly list
        [Browsable(false)]
        public List<string> ListAssemblies
        {
            get
            {
                // Same lazy creation, so a file without this member still gives an empty list.
                if (listAssemblies == null)
                    listAssemblies = new List<string>();
                return listAssemblies;
            }
            set
            {
                if (listAssemblies == value)
                    return;
                listAssemblies = value;
            }
        }

        public bool ShowInTaskbar
        {
            get { return showInTaskbar; }
        }

        public double Top
        {
            get { return top; }
        }

        public double Left
        {
            get { return left; }
        }

        public double Width
        {
            get { return width; }
        }

        public double Height
        {
            get { return height; }
        }

        public uint DelayUnloadSecs
        {
            get { return delayUnloadSecs; }
        }

        [Category("GeoScada")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool GeoScada { get { return false; } }

        public bool ScanChildrenElements { get { return scanChildrenElements; } }

        public bool KeepAlwaysInMemory { get { return keepAlwaysInMemory; } }

        public int DelayLoadSymbols { get { return delayLoadSymbols; } }

        public bool HideScrollBars { get { return hideScrollBars; } }

        public double ZoomLevelCacheModeX { get { return zoomLevelCacheModeX; } }

        public double ZoomLevelCacheModeY { get { return zoomLevelCacheModeY; } }

        public bool DisableZoom { get { return disableZoom; } }

        public bool ShowNavigation { get { return showNavigation; } }

        public bool ShowHeader { get { return showHeader; } }

        public bool ShowTabStrip { get { return showTabStrip; } }

        /// <summary>
        /// Preferred monitor for visualization
        /// </summary>
        public byte MonitorNumber
        {
            get { return monitorNumber; }
        }

        public bool ResizeControlsOnFit { get { return resizeControlsOnFit; } }

        public bool FitInWindow
        {
            get { return fitInWindow; }
        }

        public bool KeepAspectRatio
        {
            get { return keepAspectRatio; }
        }

        public bool ToolbarVisible
        {
            get { return toolbarVisible; }
        }

        public bool LayoutView
        {
            get { return layoutView; }
        }

        public bool LayoutViewEditable
        {
            get { return layoutViewEditable; }
        }

        public bool RequireUserLogin
        {
            get { return requireUserLogin; }
        }

        [Browsable(false)]
        public Dictionary<string, string> MapAlias
        {
            get
            {
                // No lazy creation here, unlike the lists above, so callers must handle null.
                return mapAlias;
            }
        }

        #region IDocument

        private EventHandler disposingHandler;

        /// <summary>
        /// Adds a handler without locking: it combines with the current delegate and retries when
        /// another thread changed the field between the read and CompareExchange.
        /// </summary>
        public event EventHandler Disposing
        {
            add
            {
                EventHandler oldEvent;
                EventHandler currentEvent = this.disposingHandler;
                do
                {
                    oldEvent = currentEvent;
                    EventHandler newEvent = (EventHandler)Delegate.Combine(oldEvent, value);
                    currentEvent = System.Threading.Interlocked.CompareExchange(ref this.disposingHandler, newEvent, oldEvent);
                } while (currentEvent != oldEvent);
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove; removing a handler that was never
                // added leaves the list unchanged.
                EventHandler oldEvent;
                EventHandler currentEvent = this.disposingHandler;
                do
                {
                    oldEvent = currentEvent;
                    EventHandler newEvent = (EventHandler)Delegate.Remove(oldEvent, value);
                    currentEvent = System.Threading.Interlocked.CompareExchange(ref this.disposingHandler, newEvent, oldEvent);
                } while (currentEvent != oldEvent);

            }
        }

        public virtual void OnDisposing(object sender)
        {
            // The handler is copied to a local first, so a concurrent remove cannot make it null
            // between the check and the call.
            var onClose = this.disposingHandler;

            if (onClose == null)
                return;

            onClose(sender, EventArgs.Empty);
            
        }

        /// <summary>
        /// Parent Document
        /// </summary>
        [Browsable(false)]
        public IDocument Parent
        {
            get { return parent; }
            set
            {
                if (this.parent == value)
                    return;
                this.parent = value;
            }
        }

        /// <summary>
        /// Childs Document
        /// </summary>
        [Browsable(false)]
        public IList<IDocument> Childs
        {
            // A screen has no child documents; callers get null rather than an empty list.
            get { return null; }
        }

        [Browsable(false)]
        public string ProjectType
        {
            get { return Parent != null ? Parent.ProjectType : string.Empty; }
        }

        [Browsable(false)]
        public string Theme
        {
            get { return Parent != null ? Parent.Theme : string.Empty; }
        }

        public Uri GetSpecialFolder(SpecialFolders specialFolder)
        {
            return Parent != null ? Parent.GetSpecialFolder(specialFolder) : null;
        }

        /// <summary>
        /// Delegates to the parent when there is one. Without a parent, an absolute URI is returned
        /// as is, and a relative one is resolved against the folder of FullPath. For example,
        /// C:\Screens\Main.xaml with img\a.png gives C:\Screens\img\a.png.
        /// </summary>
        public Uri MakeAbosoluteUri(Uri relative)
        {
            if (relative == null)
                return null;
            if (Parent != null)
                return Parent.MakeAbosoluteUri(relative);
            else if (relative.IsAbsoluteUri)
                return relative;
            // The trailing backslash makes the base URI a folder; without it the last path segment
            // would be replaced instead of extended.
            return new Uri(new Uri(Path.GetDirectoryName(FullPath)+@"\"), relative);
        }

        /// <summary>
        /// Without a parent this document answers for itself.
        /// </summary>
        public IDocument UpdateParentFromUri(Uri relative)
        {
            if (Parent != null)
                return Parent.UpdateParentFromUri(relative);
            return this;
        }
        /// <summary>
        /// Mirrors MakeAbosoluteUri: a URI that is already relative is returned unchanged when
        /// there is no parent.
        /// </summary>
        public Uri MakeRelativeUri(Uri absolute)
        {
            if (absolute == null)
                return null;
            if (Parent != null)
                return Parent.MakeRelativeUri(absolute);
            else if (absolute.IsAbsoluteUri)
                return new Uri(Path.GetDirectoryName(FullPath) + @"\").MakeRelativeUri(absolute);
            return absolute;
        }

        [Browsable(false)]
        public string rootBase
        {
            get
            {
                // Without a parent, the base is the XAML's folder; an empty or invalid FullPath
                // throws inside, and the result is null.
                string returnValue = null;
                try
                {
                    if (Parent != null)
                        returnValue = this.Parent.rootBase;
                    else
                        returnValue = Path.GetDirectoryName(this.FullPath);
                }
                catch (Exception)
                {
                    returnValue = null;
                }

                return returnValue;
            }
        }

        [Browsable(false)]
        public string rootBaseDB
        {
            get
            {
                if (Parent != null)
                    return this.Parent.rootBaseDB;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Indicates if the document is protected
        /// </summary>
        [Browsable(false)]
        public bool Protected
        {
            // Without a parent the document counts as unprotected, which makes plain and binary
            // settings readable.
            get { return Parent != null ? Parent.Protected : false; }
        }


        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public Guid Id
        {
            // Without a parent this is Guid.Empty, the same value IsBelongFromParent treats as
            // unbound.
            get
            {
                if (Parent != null)
                    return Parent.Id;
                else
                    return Guid.Empty;
            }
        }

        /// <summary>
        /// Derived from FullPath on each call, so it changes when FullPath is set and is empty when
        /// no path is known.
        /// </summary>
        public string Title { get { return Path.GetFileNameWithoutExtension(FullPath); } }

        [Browsable(false)]
        public string FilePath
        {
            get { return FullPath; }
        }

        [Browsable(false)]
        public bool IsEmpty
        {
            get
            {
                // Empty means no per-element settings; reading it creates the map if needed.
                return MapScreenEntities.Count == 0;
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

        /// <summary>
        /// All services come from the parent chain; without a parent every lookup gives null.
        /// </summary>
        public object GetService(Type type)
        {
            if (Parent != null)
                return Parent.GetService(type);
            return null;
        }

        /// <summary>
        /// Disposes this ScreenObjectManager
        /// </summary>
        protected override void OnDispose()
        {
            // The order is: set the flag, notify Disposing subscribers while the object is still
            // usable, then dispose the base. The empty lock at the end waits for any running
            // GetDynamicMap call to finish before returning.
            bDisposed = true;

            OnDisposing(this);

            base.OnDispose();

            lock (lockObject)
            {
            }
        }

        #endregion IDocument

        private IDocument parent;
        private bool bDisposed;
        private bool isLayouEditMode;

        #region IEditor Interface

        /// <summary>
        /// The editor members below all return null, so nothing else in this class reads them.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ImageSource CollapsedImageSource
        {
            get { return null; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public ImageSource ExpandedImageSource
        {
            get { return null; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public ContextMenu contextMenu
        {
            get { return null; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public object Tooltip
        {
            get { return null; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public object ContainedObject
        {
            get { return null; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public object EntityParent
        {
            get { return null; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public string TypeDefinitionString
        {
            get { return null; }
        }

        #endregion
    }
}
