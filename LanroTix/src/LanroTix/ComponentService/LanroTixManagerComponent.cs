namespace LanroTix.ComponentService
{
  using DataLoggerModel;
  using DataLoggerModel.Helpers;
  using DevExpress.Xpo.DB.Exceptions;
  using DocumentManager.ComponentService;
  using DocumentManager.ComponentService.Helpers;
  using OPCUAViewModel;
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Reflection;
  using LanroTix.Document;
  using LanroTix.Properties;
  using UFInterfaces;
  using UFInterfaces.CoreHostComponents;
  using UFUAHistorianModel;
  using UFUAHistorianModel.Helpers;
  using UriResolver.ComponentService;
  using UFUAModel;
  using Utilities;

  public class LanroTixManagerComponent : ComponentBase<ILanroTixManager>, ILanroTixManager, IUFInterfaceBase, IDocumentManager, IDisposable
  {
    private readonly object lockobj = new object();
    /// <summary>
    /// The top files
    /// </summary>
    private readonly Dictionary<string, UFUAServerDocument> TopFiles = new Dictionary<string, UFUAServerDocument>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// The child files
    /// </summary>
    private readonly Dictionary<string, UFUAServerDocument> ChildFiles = new Dictionary<string, UFUAServerDocument>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// The active docs
    /// </summary>
    private readonly List<UFUAServerDocument> ActiveDocs = new List<UFUAServerDocument>();
    /// <summary>
    /// The reversed files
    /// </summary>
    private readonly Dictionary<UFUAServerDocument, string> ReversedFiles = new Dictionary<UFUAServerDocument, string>();
    /// <summary>
    /// The local resolver cache
    /// </summary>
    private readonly Dictionary<string, string> LocalResolverCache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// The file cache
    /// </summary>
    private readonly Dictionary<string, UFUAServerDocument> FileCache = new Dictionary<string, UFUAServerDocument>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// The log
    /// </summary>
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(Assembly.GetEntryAssembly(), Resources.GeneralLog);
    /// <summary>
    /// The cached uri resolver
    /// </summary>
    private IUriRisolver uriRisolver;
    /// <summary>
    /// The documents pending release
    /// </summary>
    private readonly List<UFUAServerDocument> PendingDocs = new List<UFUAServerDocument>();
    /// <summary>
    /// The alarm commands cache, by root document
    /// </summary>
    private Dictionary<IDocument, IDictionary<string, string>> AlarmCommandsCache = new Dictionary<IDocument, IDictionary<string, string>>();
    /// <summary>
    /// The tag entity reference cache, by root document
    /// </summary>
    private Dictionary<IDocument, Dictionary<string, string>> TagReferenceCache = new Dictionary<IDocument, Dictionary<string, string>>();

    /// <summary>
    /// Gets or sets the ufua editor manager component.
    /// </summary>
    /// <value>
    /// The ufua editor manager component.
    /// </value>
    public static LanroTixManagerComponent lanroTixManagerComponent { get; protected set; }

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    void IUFInterfaceBase.Initialize()
    {
      // Only the first instance to initialise becomes the static instance. Later instances keep
      // working but are not reachable through lanroTixManagerComponent.
      if (lanroTixManagerComponent == null)
      {
        lanroTixManagerComponent = this;
      }

      this.OnInitialize();
    }

    /// <summary>
    /// Called when the component is initialized.
    /// </summary>
    private void OnInitialize()
    {
    }

    /// <summary>
    /// Removes the document from the caches and disposes it.
    /// </summary>
    /// <param name="document">The document.</param>
    private void CleanUp(UFUAServerDocument document)
    {
      // The caches are cleared before the null check, so a null document reaches RemoveFromCaches.
      // Dictionary.TryGetValue throws ArgumentNullException for a null key.
      this.RemoveFromCaches(document);

      if (document == null)
      {
        return;
      }

      document.Dispose();
    }

    /// <summary>
    /// Removes the document from the caches.
    /// </summary>
    /// <param name="document">The document.</param>
    private void RemoveFromCaches(UFUAServerDocument document)
    {
      // ReversedFiles gives a direct path lookup. When the document is not in it, every TopFiles
      // entry holding this document is removed, which also covers a document stored under more
      // than one key.
      if (this.ReversedFiles.TryGetValue(document, out string path))
      {
        this.ReversedFiles.Remove(document);
        this.TopFiles.Remove(path);
        this.LocalResolverCache.Remove(path);
      }
      else
      {
        // The keys are copied with ToList before removal, because removing from a Dictionary while
        // enumerating it throws.
        this.TopFiles.Where(kv => kv.Value == document).Select(kv => kv.Key).ToList().ForEach(key => { this.TopFiles.Remove(key); this.LocalResolverCache.Remove(key); });
      }
    }

    /// <summary>
    /// Gets the uri risolver.
    /// </summary>
    /// <value>
    /// The uri risolver.
    /// </value>
    public IUriRisolver UriRisolver {
      get {
        // The resolver is looked up once and then reused. A null result is not stored, so the
        // lookup is retried on every access until the service is found.
        if (this.uriRisolver == null) {
          this.uriRisolver = this.GetService(typeof(IUriRisolver)) as IUriRisolver;
        }

        return this.uriRisolver;
      }
    }

    /// <summary>
    /// Pres the terminate.
    /// </summary>
    /// <param name="uri">The uri.</param>
    /// <param name="parent">The parent.</param>
    public void PreTerminate(Uri uri, IDocument parent) {
    }

    /// <summary>
    /// Terminates the specified uri.
    /// </summary>
    /// <param name="uri">The uri.</param>
    /// <param name="parent">The parent.</param>
    public void Terminate(Uri uri, IDocument parent)
    {
      // FileCache holds only documents opened through Execute. Top-level documents from
      // GetServerDocument stay in TopFiles and are not disposed here.
      if (this.FileCache.TryGetValue(Utilities.UriExtension.GetPathString(uri), out UFUAServerDocument document)) {
        if (this.PendingDocs.Contains(document)) {
          this.PendingDocs.Remove(document);
        }

        this.FileCache.Remove(Utilities.UriExtension.GetPathString(uri));
        document.Dispose();
      }

      // The per-root alarm and tag caches are dropped even when no file was cached for this uri,
      // so later lookups under this root rebuild them from the document.
      IDocument root = DocumentHelper.GetRootParent(parent, false);

      // These caches are locked on the dictionary object itself, not on lockobj. Every access to
      // them must take the same lock.
      lock (this.AlarmCommandsCache) {
        if (this.AlarmCommandsCache.ContainsKey(root)) {
          this.AlarmCommandsCache.Remove(root);
        }
      }

      lock (this.TagReferenceCache) {
        if (this.TagReferenceCache.ContainsKey(root)) {
          this.TagReferenceCache.Remove(root);
        }
      }
    }

    /// <summary>
    /// Executes the specified uri.
    /// </summary>
    /// <param name="uri">The uri.</param>
    /// <param name="parent">The parent.</param>
    /// <param name="mode">The mode.</param>
    /// <param name="Context">The context.</param>
    public void Execute(Uri uri, IDocument parent, ExecutionMode mode, object Context)
    {
      if (!this.FileCache.TryGetValue(Utilities.UriExtension.GetPathString(uri), out UFUAServerDocument document))
      {
        // A document opened here is cached only on success. A null result leaves nothing cached,
        // so the next Execute for this uri tries to load it again.
        document = UFUAServerDocument.FromFile(Utilities.UriExtension.GetPathString(uri), this, parent, false, true, false);

        if (document == null) {
          return;
        }

        document.Parent = parent;
        this.FileCache.Add(Utilities.UriExtension.GetPathString(uri), document);
        return;
      }

      // On a cache hit the document is not reloaded. The only effect is reading IsEmpty, so any
      // work that getter does happens on each later Execute.
      _ = document.IsEmpty;
    }

    /// <summary>
    /// Gets the document.
    /// </summary>
    /// <param name="uri">The uri.</param>
    /// <returns></returns>
    public IDocument GetDocument(Uri uri)
    {
      if (this.TopFiles.ContainsKey(Utilities.UriExtension.GetPathString(uri)))
      {
        return this.TopFiles[Utilities.UriExtension.GetPathString(uri)];
      }

      return null;
    }

    /// <summary>
    /// Gets the child document.
    /// </summary>
    /// <param name="uri">The uri.</param>
    /// <returns></returns>
    public IDocument GetChildDocument(Uri uri)
    {
      // Child documents are never served, since this always returns null.
      return null;
    }

    /// <summary>
    /// Gets the type title.
    /// </summary>
    /// <value>
    /// The type title.
    /// </value>
    public string TypeTitle => Resources.TypeTitle;

    /// <summary>
    /// Gets the type label.
    /// </summary>
    /// <value>
    /// The type label.
    /// </value>
    public string TypeLabel => Settings.Default.TypeLabel;

    /// <summary>
    /// Gets the type scheme.
    /// </summary>
    /// <value>
    /// The type scheme.
    /// </value>
    public string TypeScheme => Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);

    /// <summary>
    /// Gets the type of the file.
    /// </summary>
    /// <value>
    /// The type of the file.
    /// </value>
    public string FileType => Settings.Default.DefaultFileExt;

    /// <summary>
    /// Gets the name of the file.
    /// </summary>
    /// <value>
    /// The name of the file.
    /// </value>
    public string FileName => Settings.Default.DefaultProjectName;

    /// <summary>
    /// Gets the save as file extensions.
    /// </summary>
    /// <value>
    /// The save as file extensions.
    /// </value>
    public string[] SaveAsFileExtensions
    {
      get
      {
        if (!string.IsNullOrWhiteSpace(Settings.Default.SaveAsFileExtensions))
        {
          // Extensions are lower-cased and split on ';'. For example "UFUA;Bak" gives ["ufua",
          // "bak"]. An empty or whitespace setting returns null, not an empty array.
          return Settings.Default.SaveAsFileExtensions.ToLower().Split(';');
        }

        return null;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is multiple resource.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is multiple resource; otherwise, <c>false</c>.
    /// </value>
    public bool isMultipleResource
    {
      get { return false; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is startup controller aware.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is startup controller aware; otherwise, <c>false</c>.
    /// </value>
    public bool IsStartupControllerAware
    {
      get { return false; }
    }

    /// <summary>
    /// Gets the type of the document.
    /// </summary>
    /// <value>
    /// The type of the document.
    /// </value>
    public Type DocumentType => typeof(UFUAServerDocument);

    /// <summary>
    /// Lifetime management.
    /// </summary>
    void IDisposable.Dispose()
    {
      // Only FileCache documents are disposed here. TopFiles and ReversedFiles are just cleared,
      // and the other caches are left as they are.
      TopFiles.Clear();

      ReversedFiles.Clear();

      foreach (var document in FileCache.Values)
      {
        document.Dispose();
      }

      FileCache.Clear();
    }

    /// <summary>
    /// Loads the document of the root parent.
    /// </summary>
    /// <returns></returns>
    internal UFUAServerDocument LoadRootDocument(IDocument parent)
    {
      IDocument root = DocumentHelper.GetRootParent(parent, false);

      // The document is read from the root's rootBase, not the parent's, so any child resolves to
      // its project file. Unlike GetServerDocument, this always loads from file and caches
      // nothing.
      UFUAServerDocument document = UFUAServerDocument.FromFile(Utilities.UriExtension.GetPathString(new Uri(root.rootBase, UriKind.RelativeOrAbsolute)), this, parent, true, true, false);

      if (document != null)
      {
        document.Parent = root;
      }

      return document;
    }

    /// <summary>
    /// Gets the server document, from the cache or from file.
    /// </summary>
    /// <returns></returns>
    internal UFUAServerDocument GetServerDocument(
      IDocument parent,
      bool reload = false,
      bool useChildFiles = true)
    {
      // This lock serialises lookup and loading, so two callers asking for the same path do not
      // both add it to the file dictionaries.
      lock (this.lockobj)
      {
        // Both flags are overwritten here, so every caller reads from TopFiles and gets the cached
        // document when one exists, whatever it passes for reload or useChildFiles.
        useChildFiles = false;
        reload = false;

        IDocument root = DocumentHelper.GetRootParent(parent, false);
        Uri resourceUri = new Uri(parent.rootBase, UriKind.RelativeOrAbsolute);
        string path = Utilities.UriExtension.GetPathString(resourceUri);

        // With useChildFiles forced to false, this always picks TopFiles, and the ChildFiles
        // branches below never run.
        Dictionary<string, UFUAServerDocument> files = useChildFiles ? this.ChildFiles : this.TopFiles;
        // Keys are compared with ordinal, case-sensitive equality here, unlike the dictionary's
        // own case-insensitive lookup. A path cached under different casing is not found, and
        // FromFile then loads it again.
        List<UFUAServerDocument> found = files.Where(kv => kv.Key == Utilities.UriExtension.GetPathString(resourceUri)).Select(kv => kv.Value).ToList();

        if (useChildFiles && found.Count > 0 && this.ActiveDocs.Contains(found[0]))
        {
          this.ActiveDocs.Remove(found[0]);
          this.ChildFiles.Remove(path);
          this.CleanUp(found[0]);
          found.Clear();
        }

        if (found.Count > 0 && !reload)
        {
          return found[0];
        }

        if (useChildFiles && found.Count > 0)
        {
          found.ForEach(document => this.CleanUp(document));
          this.ChildFiles.Remove(path);
        }

        UFUAServerDocument serverDocument = UFUAServerDocument.FromFile(path, this, parent, true, true, false);

        if (serverDocument == null)
        {
          return null;
        }

        // The cached document hangs off the root document, not the parent that was passed in.
        // Documents reached through different children of one project therefore share a single
        // root.
        serverDocument.Parent = root;

        // If the same path is already present under any casing (the dictionary ignores case), the
        // first cached document stays. The freshly loaded one is still returned to the caller but
        // is not cached.
        if (!files.ContainsKey(path))
        {
          files.Add(path, serverDocument);
        }

        return serverDocument;
      }
    }

    /// <summary>
    /// Gets the server entity reference.
    /// </summary>
    /// <returns></returns>
    public string GetServerEntityReference(IDocument parent, bool bCheckEmpty = false)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null)
      {
        return null;
      }

      if (bCheckEmpty && document.IsEmpty)
      {
        return null;
      }

      // Only UnableToOpenDatabaseException is caught and logged, and null is returned instead. Any
      // other exception reaches the caller.
      try
      {
        return Utilities.XmlHelper.ToXml(document.GetServerOPCUAEntityReference());
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Gets the alarms source entity reference.
    /// </summary>
    public string GetAlarmsSourceEntityReference(IDocument parent, string sourcePath)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null)
      {
        return null;
      }

      try
      {
        var reference = document.GetAlarmsSourceOPCUAEntityReference(sourcePath);
        // A missing alarm source returns null instead of serialising a null reference.
        return (reference != null) ? Utilities.XmlHelper.ToXml(reference) : null;
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Is the event data protection enabled.
    /// </summary>
    public bool IsEventDataProtectionEnabled(IDocument parent)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null)
      {
        return false;
      }

      try
      {
        return document.GetConfiguration(true).EnableEventDataProtection;
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return false;
      }
    }

    /// <summary>
    /// Is the historian data protection enabled.
    /// </summary>
    public bool IsHistorianDataProtectionEnabled(IDocument parent, string historian)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null)
      {
        return false;
      }

      try
      {
        UFUAHistorianSettings settings = document.GetHistoricalSettings(historian, true);
        // A historian that has no settings counts as not protected.
        return settings != null ? settings.EnableDataProtection : false;
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return false;
      }
    }

    /// <summary>
    /// Determines whether [is at least one audit trace enabled] [the specified parent].
    /// </summary>
    public bool IsAtLeastOneAuditTraceEnabled(IDocument parent)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null)
      {
        return false;
      }

      try
      {
        return document.HasTags();
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return false;
      }
    }

    /// <summary>
    /// Gets the historian default connection.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="createTable">if set to <c>true</c> [create table].</param>
    public string GetHistorianDefaultConnection(
      IDocument parent,
      bool createTable = false)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null)
      {
        // Connection getters return an empty string, not null, when no document can be loaded or
        // opened, so callers can test with string.IsNullOrEmpty.
        return string.Empty;
      }

      try
      {
        string connection = document.GetHistorianConnection();
        // The schema is updated only when asked and only for a non-empty connection string, so an
        // unconfigured historian gets no table created.
        if (createTable && !string.IsNullOrEmpty(connection))
        {
          // The historian schema is updated for the audit log type, with the audit item type
          // added. The event and audit-trace defaults below pass only the log type.
          HistorianHelper.TryUpdateSchema<UFUAAuditDataLog>(connection, typeof(UFUAAuditDataItem));
        }

        return connection;
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return string.Empty;
      }
    }

    /// <summary>
    /// Gets the historian connection.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="historian">The historian.</param>
    /// <returns></returns>
    public string GetHistorianConnection(
      IDocument parent,
      string historian)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null)
      {
        return string.Empty;
      }

      try
      {
        return document.GetHistorianConnectionFor(historian);
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return string.Empty;
      }
    }

    /// <summary>
    /// Gets the data logger connection.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="datalogger">The datalogger.</param>
    /// <returns></returns>
    public string GetDataLoggerConnection(
      IDocument parent,
      string datalogger) {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null) {
        return string.Empty;
      }

      try {
        return document.GetConnectionStringByName(datalogger);
      }
      catch (UnableToOpenDatabaseException ex) {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return string.Empty;
      }
    }

    /// <summary>
    /// Gets the event default connection.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="createTable">if set to <c>true</c> [create table].</param>
    public string GetEventDefaultConnection(
      IDocument parent,
      bool createTable = false)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null)
      {
        return string.Empty;
      }

      try
      {
        string connection = document.GetEventConnection();
        if (createTable && !string.IsNullOrEmpty(connection))
        {
          HistorianHelper.TryUpdateSchema<UFUAAuditDataLog>(connection);
        }

        return connection;
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return string.Empty;
      }
    }

    /// <summary>
    /// Gets the audit trace default connection.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="createTable">if set to <c>true</c> [create table].</param>
    /// <returns></returns>
    public string GetAuditTraceDefaultConnection(IDocument parent, bool createTable = false)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null)
      {
        return string.Empty;
      }

      try
      {
        string connection = document.GetAuditTraceConnection();
        if (createTable && !string.IsNullOrEmpty(connection))
        {
          HistorianHelper.TryUpdateSchema<UFUAAuditDataLog>(connection);
        }

        return connection;
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return string.Empty;
      }
    }

    /// <summary>
    /// Gets the historian connections.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <returns></returns>
    public IDictionary<string, string> GetHistorianConnections(IDocument parent, bool usedefault = true)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null)
      {
        return null;
      }

      try
      {
        return document.GetHistorianConnections(usedefault);
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Gets the server uri array.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <returns></returns>
    public string[] GetServerUriArray(IDocument parent)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null)
      {
        return null;
      }

      try
      {
        return document.GetRedundancyServers();
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Gets the project's texts: each culture's texts by key (null without a server document).
    /// </summary>
    public IDictionary<string, IDictionary<string, string>> GetStringLocales(IDocument parent)
    {
      return this.GetServerDocument(parent, false, true)?.GetStringLocales();
    }

    /// <summary>
    /// Gets the data logger connections.
    /// </summary>
    public IDictionary<string, string> GetDataLoggerConnections(IDocument parent, bool usedefault = true)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null)
      {
        return null;
      }

      try
      {
        return document.GetConnectionStrings(usedefault);
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Gets the name of the data logger table.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="name">The name.</param>
    /// <returns></returns>
    public string GetDataLoggerTableName(
      IDocument parent,
      string name) {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null) {
        return string.Empty;
      }

      try {
        return document.GetUniqueConnectionString(name);
      }
      catch (UnableToOpenDatabaseException ex) {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return string.Empty;
      }
    }

    /// <summary>
    /// Gets the flat list tags.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <returns></returns>
    public IEnumerable<string> GetFlatListTags(IDocument parent)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null)
      {
        return null;
      }

      try
      {
        return document.GetTagNames();
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Gets the flat list prototypes.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <returns></returns>
    public IDictionary<string, IList<string>> GetFlatListPrototypes(
      IDocument parent) {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null) {
        return null;
      }

      try {
        return document.GetPrototypeTagNames();
      }
      catch (UnableToOpenDatabaseException ex) {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Gets the flat list prototype instances.
    /// </summary>
    public IDictionary<string, string> GetFlatListPrototypeInstances(IDocument parent)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null)
      {
        return null;
      }

      try
      {
        return document.GetTagPathMap();
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Gets the alarm commands on db click.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <returns></returns>
    public IDictionary<string, string> GetAlarmCommandsOnDbClick(IDocument parent)
    {
      // Results are cached per root document, so every child of one project shares one command map
      // until Terminate removes it for that root.
      IDocument root = DocumentHelper.GetRootParent(parent, false);
      lock (this.AlarmCommandsCache)
      {
        if (AlarmCommandsCache.ContainsKey(root))
        {
          return AlarmCommandsCache[root];
        }
      }

      // The cache is checked and filled under two separate locks, with the document read between
      // them. Two callers may both build the map, and only the first is stored while each returns
      // its own.
      UFUAServerDocument document = this.GetServerDocument(root, false, true);
      if (document == null)
      {
        return null;
      }

      try
      {
        IDictionary<string, string> commands = document.GetAlarmThresholdMap();
        lock (this.AlarmCommandsCache)
        {
          if (!AlarmCommandsCache.ContainsKey(root))
          {
            AlarmCommandsCache.Add(root, commands);
          }
        }

        return commands;
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Gets the tag entity reference.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="tagName">Name of the tag.</param>
    /// <param name="instance">The instance.</param>
    /// <returns></returns>
    public string GetTagEntityReference(
      IDocument parent,
      string tagName,
      string instance,
      bool inExecution = false,
      bool useCachedUow = false) {
      IDocument root = DocumentHelper.GetRootParent(parent, false);
      // The cache key combines tag name and instance through a resource format string, so the same
      // tag under a different instance gets its own entry.
      string key = string.Format(Resources.NodeClassTag, tagName, instance);

      // the reference is invariant over the selected tag. Lookup from the cache
      if (inExecution)
      {
        lock (this.TagReferenceCache)
        {
          if (this.TagReferenceCache.TryGetValue(root, out Dictionary<string, string> references) && references.TryGetValue(key, out string cached))
          {
            return cached;
          }
        }
      }

      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null)
      {
        return null;
      }

      try
      {
        // A cached unit of work is requested when in execution or when asked for explicitly.
        OPCUAEntityReference reference = document.GetTagOPCUAEntityReference(tagName, instance, inExecution || useCachedUow);
        if (reference == null)
        {
          return null;
        }

        string xml = Utilities.XmlHelper.ToXml(reference);
        if (inExecution)
        {
          lock (this.TagReferenceCache)
          {
            if (!this.TagReferenceCache.ContainsKey(root))
            {
              this.TagReferenceCache.Add(root, new Dictionary<string, string>());
            }

            // Remove before Add replaces any entry another caller stored between the lookup above
            // and here, since Add throws on a duplicate key.
            this.TagReferenceCache[root].Remove(key);
            this.TagReferenceCache[root].Add(key, xml);
          }
        }

        return xml;
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Gets the node identifier entity reference.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="tagName">Name of the tag.</param>
    /// <param name="nodeID">The node identifier.</param>
    /// <returns></returns>
    public string GetNodeIdEntityReference(
      IDocument parent,
      string tagName,
      string nodeID) {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null) {
        return null;
      }

      try {
        return Utilities.XmlHelper.ToXml(document.CreateEntityReference(tagName, nodeID));
      }
      catch (UnableToOpenDatabaseException ex) {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Gets the write values entity reference.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="driverName">Name of the driver.</param>
    /// <returns></returns>
    public string GetWriteValuesEntityReference(
      IDocument parent,
      string driverName)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null)
      {
        return null;
      }

      try
      {
        return Utilities.XmlHelper.ToXml(document.CreateEntityReference(driverName));
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Gets the read values entity reference.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="driverName">Name of the driver.</param>
    /// <returns></returns>
    public string GetReadValuesEntityReference(
      IDocument parent,
      string driverName)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null)
      {
        return null;
      }

      try
      {
        return Utilities.XmlHelper.ToXml(document.CreateNamedEntityReference(driverName));
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Gets the name of the datalogger settings.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <returns></returns>
    public IList<string> GetDataLoggerSettingsNameList(
      IDocument parent,
      bool bReloadDocument = true,
      bool inExecution = false) {
      // The default is to ask for a reload, but GetServerDocument ignores that flag, so the cached
      // document is used.
      UFUAServerDocument document = this.GetServerDocument(parent, bReloadDocument, true);
      if (document == null) {
        return null;
      }

      try {
        return document.GetDataLoggerNames(inExecution);
      }
      catch (UnableToOpenDatabaseException ex) {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Gets the name of the historical settings.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <returns></returns>
    public IList<string> GetHistoricalSettingsNameList(
      IDocument parent,
      bool bReloadDocument = true,
      bool inExecution = false) {
      UFUAServerDocument document = this.GetServerDocument(parent, bReloadDocument, true);
      if (document == null) {
        return null;
      }

      try {
        return document.GetHistoricalSettingsNameList(inExecution);
      }
      catch (UnableToOpenDatabaseException ex) {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Gets the name of the audit trace tag.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <returns></returns>
    public IList<string> GetAuditTraceTagNameList(
      IDocument parent,
      bool bReloadDocument = true,
      bool inExecution = false)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, bReloadDocument, true);
      if (document == null)
      {
        return null;
      }

      try
      {
        return document.GetTagNames(inExecution);
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Gets the data logger settings.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <returns></returns>
    public IList<List<string>> GetDataLoggerSettings(IDocument parent)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null)
      {
        return null;
      }

      try
      {
        return document.GetDataLoggerSettingNames();
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Gets the data logger data table.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="DataLoggerName">Name of the data logger.</param>
    /// <returns></returns>
    public string GetDataLoggerDataTable(
      IDocument parent,
      string DataLoggerName,
      bool inExecution = false) {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null) {
        return null;
      }

      try {
        DataLoggerSettings settings = document.GetDataLogger(DataLoggerName, inExecution);
        // The settings are wrapped in a DataLoggerTable before serialising. A missing data logger
        // returns null.
        return (settings != null) ? Utilities.XmlHelper.ToXml(new DataLoggerTable(settings)) : null;
      }
      catch (UnableToOpenDatabaseException ex) {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Gets the data logger column list.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="rootName">Name of the root.</param>
    /// <returns></returns>
    public IList<string> GetDataLoggerColumnList(
      IDocument parent,
      string rootName)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null)
      {
        return null;
      }

      try
      {
        return document.GetDataLoggerColumnNames(rootName);
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Uses the aggreagated tables.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="rootName">Name of the root.</param>
    /// <returns></returns>
    public bool UsesAggreagatedTables(IDocument parent, string rootName)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null)
      {
        return false;
      }

      try
      {
        return document.GetUseAggregatedTables(rootName);
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return false;
      }
    }

    /// <summary>
    /// Removes the list tags.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="resolvedNodeIds">The resolved node ids.</param>
    /// <returns></returns>
    public bool RemoveListTags(IDocument parent, List<string> resolvedNodeIds)
    {
      // No tags are ever removed here, and false is always returned.
      return false;
    }

    /// <summary>
    /// Gets the tag engineering unit.
    /// </summary>
    public string GetTagEngineeringUnit(IDocument parent, string nodeid)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null)
      {
        return string.Empty;
      }

      try
      {
        return document.GetTagEngineeringUnit(nodeid);
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return string.Empty;
      }
    }

    /// <summary>
    /// Gets the tags engineering unit.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <returns></returns>
    public Dictionary<string, string> GetTagsEngineeringUnit(IDocument parent)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null)
      {
        // This returns an empty dictionary, never null, both when no document is found and when
        // opening fails.
        return new Dictionary<string, string>();
      }

      try
      {
        return document.GetTagsEngineeringUnit();
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return new Dictionary<string, string>();
      }
    }

    /// <summary>
    /// Gets the data logger column setting list.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="rootName">Name of the root.</param>
    /// <returns></returns>
    public IList<List<string>> GetDataLoggerColumnSettingList(
      IDocument parent,
      string rootName)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null)
      {
        return null;
      }

      try
      {
        return document.GetDataLoggerColumnGroups(rootName);
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Gets the DEF name of the aplication.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <returns></returns>
    public string GetDefApplicationName(IDocument parent)
    {
      string applicationName = string.Empty;

      // Reload is requested, but GetServerDocument ignores it and returns the cached document when
      // present.
      UFUAServerDocument document = this.GetServerDocument(parent, true, true);
      if (document == null)
      {
        return string.Empty;
      }

      try
      {
        return document.GetApplicationName(false);
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return applicationName;
      }
    }

    /// <summary>
    /// Gets the name of the service.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <returns></returns>
    public string GetServiceName(IDocument parent)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, true, true);
      if (document == null)
      {
        return string.Empty;
      }

      try
      {
        return document.GetServerDisplayName();
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return string.Empty;
      }
    }

    /// <summary>
    /// Gets the name of the historian description.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="resolvednodeid">The resolvednodeid.</param>
    /// <returns></returns>
    public string GetHistorianName(IDocument parent, object resolvednodeid)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null)
      {
        return string.Empty;
      }

      try
      {
        return document.GetHistorianSettings(resolvednodeid);
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return string.Empty;
      }
    }

    /// <summary>
    /// Gets the server configuration identifier.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <returns></returns>
    public string GetServerConfigurationId(IDocument parent)
    {
      UFUAServerDocument document = this.GetServerDocument(parent, false, true);
      if (document == null)
      {
        return string.Empty;
      }

      try
      {
        // GetConfiguration(false) is used here, while IsEventDataProtectionEnabled passes true.
        return document.GetConfiguration(false).ConfigurationId.ToString();
      }
      catch (UnableToOpenDatabaseException ex)
      {
        Log.ErrorFormat(
          Resources.ErrorOpeningDocument,
          TypeTitle,
          ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        return string.Empty;
      }
    }
  }
}
