using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Document;
using DocumentManager.ComponentService;
using log4net;
using log4net.Appender;
using OPCUAViewModel;
using UFProjectManager.ComponentService;
using Utilities;
using ViewModelLib;

namespace UFProjectManager
{
    /// <summary>
    /// A project (.UFProject): a data-contract file in the project folder that names the screens the
    /// HMI shows, the logics started with the project and its child projects. The other documents
    /// of the folder (server configuration, users, screens, ...) take this one as their root: they
    /// resolve relative paths against the folder and find services through the project manager.
    /// </summary>
    [DataContract(Name = "UFProject", Namespace = "http://vendor.example")]
    public class UFProjectDocument : ViewModelBase, IDocument
    {
        static readonly ILog log = LogManager.GetLogger(Assembly.GetEntryAssembly(), Properties.Resources.GeneralLog);

        [DataMember] Guid id;
        [DataMember] bool isProtected;
        [DataMember] string version;
        [DataMember] string projectType;
        [DataMember] string theme;
        [DataMember] string culture;
        [DataMember] int startType;
        [DataMember] string startupScreen;
        [DataMember] string mainPageName;
        [DataMember] string topScreen;
        [DataMember] string bottomScreen;
        [DataMember] string leftScreen;
        [DataMember] string rightScreen;
        [DataMember] string appBarTopScreen;
        [DataMember] string appBarBottomScreen;
        [DataMember] string appBarLeftScreen;
        [DataMember] string appBarRightScreen;
        [DataMember] List<StartupLogic> startupLogics;
        /// <summary>The child projects: the path of each .UFProject, relative to this folder.</summary>
        [DataMember] Dictionary<string, UFChildProjectData> childProjects;
        /// <summary>What the project keeps about its screens, by path relative to its folder.</summary>
        [DataMember] Dictionary<string, UFControllerData> controllerData;

        string filePath;
        UFProjectManagerComponent manager;
        ProjectStatus projectStatus;
        Dictionary<FileAppender, string> savedLogFiles;

        [OnDeserialized]
        void PostInitialize(StreamingContext context)
        {
            startupLogics = startupLogics ?? new List<StartupLogic>();
            childProjects = childProjects ?? new Dictionary<string, UFChildProjectData>();
            controllerData = controllerData ?? new Dictionary<string, UFControllerData>();
        }

        /// <summary>
        /// Reads a project file; null (logged) when it cannot be read.
        /// </summary>
        public static UFProjectDocument FromFile(string path, UFProjectManagerComponent manager)
        {
            try
            {
                UFProjectDocument project;
                using (FileStream stream = File.OpenRead(path))
                    project = (UFProjectDocument)new DataContractSerializer(typeof(UFProjectDocument)).ReadObject(stream);
                project.filePath = Path.GetFullPath(path);
                project.manager = manager;
                project.projectStatus = new ProjectStatus(project);
                return project;
            }
            catch (Exception ex)
            {
                log.Error(string.Format(Properties.Resources.ErrorOpeningDocument, path), ex);
                return null;
            }
        }

        public ProjectStatus ProjectStatus => projectStatus;

        /// <summary>The file system the project's files are kept in; null for a project in a folder.</summary>
        public VFS.FileSystemProviderBase fileSystemProviderBase;

        /// <summary>Set when the project holds changes not saved yet.</summary>
        public bool NeedsSave { get; set; }

        public string ProjectFolder => Path.GetDirectoryName(filePath);

        public string FolderPath => ProjectFolder;

        public string FileName => Path.GetFileName(filePath);

        public int StartType => startType;

        public string GetProjectCulture() => culture;

        public IList<StartupLogic> ListStartupLogics => startupLogics;

        /// <summary>The absolute uris of the child projects' files.</summary>
        public List<Uri> ListChildProjectPaths => childProjects.Keys.Select(path => MakeAbosoluteUri(new Uri(path, UriKind.Relative))).ToList();

        /// <summary>
        /// The data this project keeps about a child project; a child it does not list gets the
        /// defaults (added to the list when create is set).
        /// </summary>
        public UFChildProjectData GetChildProjectData(Uri childProject, bool create)
        {
            string key = MakeRelativeUri(childProject).GetPathString();
            if (childProjects.TryGetValue(key, out UFChildProjectData data))
                return data;
            data = new UFChildProjectData();
            if (create)
                childProjects.Add(key, data);
            return data;
        }

        /// <summary>The uri of a folder of the project (one of ResidentDefinitions, DirectoryNames), or of a subfolder of it.</summary>
        public object GetResourcePath(string folder, string subfolder)
        {
            string path = Path.Combine(ProjectFolder, folder);
            return new Uri(string.IsNullOrEmpty(subfolder) ? path : Path.Combine(path, subfolder));
        }

        string ScreenKey(Uri screen) => MakeRelativeUri(MakeAbosoluteUri(screen)).GetPathString().Replace('\\', '/');

        public bool ControllerDataExist(Uri screen) => controllerData.ContainsKey(ScreenKey(screen));

        /// <summary>
        /// What the project keeps about a screen; a screen with none gets a new entry, or null when
        /// existingOnly is set.
        /// </summary>
        public UFControllerData GetControllerData(Uri screen, bool existingOnly)
        {
            string key = ScreenKey(screen);
            if (controllerData.TryGetValue(key, out UFControllerData data) || existingOnly)
                return data;
            data = new UFControllerData();
            controllerData.Add(key, data);
            return data;
        }

        /// <summary>False for a screen hidden from the start page and the map.</summary>
        public bool IsVisible(Uri screen) => !(GetControllerData(screen, true)?.Hidden ?? false);

        /// <summary>The child projects, as sections below this project on the start page and the map.</summary>
        public List<IScreenController> GetScreenControllers(IDocumentManager screenManager)
        {
            return ListChildProjectPaths.Select(child => manager?.GetDocument(child) as UFProjectDocument).Where(child => child != null)
                .Select(child => (IScreenController)new UFProjectScreenController(child)).ToList();
        }

        /// <summary>True when a newer version of the product saved the project.</summary>
        public bool IsComeFromHigherVersion()
        {
            return Version.TryParse(version, out Version saved) && saved > typeof(UFProjectDocument).Assembly.GetName().Version;
        }

        /// <summary>
        /// Registers the project's default OPC UA session (the one screens without a session name
        /// of their own use, named after the project).
        /// </summary>
        public void UpdateSessionSettings()
        {
            RealTimeConnectionManagerViewModel.AddSessionSettings(Title, new SessionSettings() { ParentTitle = Title });
        }

        /// <summary>
        /// While the project runs, the file logs are written in its Log folder (same file names).
        /// </summary>
        public void SetCurrentLogFileName()
        {
            if (savedLogFiles != null)
                return;
            savedLogFiles = new Dictionary<FileAppender, string>();
            foreach (FileAppender appender in LogManager.GetAllRepositories().SelectMany(r => r.GetAppenders()).OfType<FileAppender>())
            {
                savedLogFiles[appender] = appender.File;
                appender.File = Path.Combine(ProjectFolder, "Log", Path.GetFileName(appender.File));
                appender.ActivateOptions();
            }
        }

        public void RestoreCurrentLogFileName()
        {
            if (savedLogFiles == null)
                return;
            foreach (KeyValuePair<FileAppender, string> saved in savedLogFiles)
            {
                saved.Key.File = saved.Value;
                saved.Key.ActivateOptions();
            }
            savedLogFiles = null;
        }

        /// <summary>
        /// Called when the project has stopped: entity references no longer resolve against it.
        /// </summary>
        public void Terminate()
        {
            OPCUAEntityReference.SetDocumentParent(null);
        }

        #region Screens

        Uri ScreenUri(string path) => string.IsNullOrEmpty(path) ? null : new Uri(path, UriKind.RelativeOrAbsolute);

        /// <summary>The absolute uri of the screen the project starts with, or null.</summary>
        public Uri GetStartupScreen()
        {
            Uri screen = GetMainPageUri(null, GetPopUpNameFromPrefs());
            return screen == null ? null : MakeAbosoluteUri(screen);
        }

        /// <summary>The name of the main page chosen in the preferences, or null for the startup screen.</summary>
        public string GetPopUpNameFromPrefs() => mainPageName;

        /// <summary>The main page: the named screen, or the startup screen when no name is given.</summary>
        public Uri GetMainPageUri(IDocumentManager screenManager, string name) => ScreenUri(string.IsNullOrEmpty(name) ? startupScreen : name);

        public Uri GetProjectScreenLink(IDocumentManager screenManager) => ScreenUri(topScreen);

        public Uri GetTopScreen(IDocumentManager screenManager) => GetProjectScreenLink(screenManager);

        public Uri GetPopUpScreenLink(IDocumentManager screenManager) => ScreenUri(bottomScreen);

        public Uri GetBottomScreen(IDocumentManager screenManager) => GetPopUpScreenLink(screenManager);

        public Uri GetLeftScreenLink(IDocumentManager screenManager) => ScreenUri(leftScreen);

        public Uri GetLeftScreen(IDocumentManager screenManager) => GetLeftScreenLink(screenManager);

        public Uri GetRightScreen(IDocumentManager screenManager) => ScreenUri(rightScreen);

        public Uri GetAppBarTopScreen(IDocumentManager screenManager) => ScreenUri(appBarTopScreen);

        public Uri GetAppBarBottomScreen(IDocumentManager screenManager) => ScreenUri(appBarBottomScreen);

        public Uri GetAppBarLeftScreen(IDocumentManager screenManager) => ScreenUri(appBarLeftScreen);

        public Uri GetAppBarRightScreen(IDocumentManager screenManager) => ScreenUri(appBarRightScreen);

        #endregion

        #region IDocument

        public event EventHandler Disposing;

        public void OnDisposing(object sender)
        {
            Disposing?.Invoke(sender, EventArgs.Empty);
        }

        /// <summary>The project that runs this one as a child, or null.</summary>
        public IDocument Parent { get; set; }

        public IList<IDocument> Childs => null;

        public string ProjectType => projectType;

        public string Theme => theme;

        public Uri GetSpecialFolder(SpecialFolders specialFolder) => null;

        /// <summary>
        /// A relative uri resolved against the project folder (either path separator); an absolute
        /// one is returned as it is.
        /// </summary>
        public Uri MakeAbosoluteUri(Uri relative)
        {
            if (relative == null || relative.IsAbsoluteUri)
                return relative;
            string path = relative.GetPathString().Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar);
            return new Uri(Path.GetFullPath(Path.Combine(ProjectFolder, path)));
        }

        public Uri MakeAbosoluteUri(Uri relative, IDocumentManager manager) => MakeAbosoluteUri(relative);

        /// <summary>An absolute uri inside the project folder made relative to it; others are returned as they are.</summary>
        public Uri MakeRelativeUri(Uri absolute) => MakeRelativeUri(absolute, ProjectFolder);

        public Uri MakeRelativeUri(Uri absolute, IDocumentManager manager) => MakeRelativeUri(absolute);

        /// <summary>An absolute uri inside baseFolder made relative to it; others are returned as they are.</summary>
        public Uri MakeRelativeUri(Uri absolute, string baseFolder)
        {
            if (absolute == null || !absolute.IsAbsoluteUri)
                return absolute;
            string folder = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string path = absolute.GetPathString();
            return path.StartsWith(folder, StringComparison.OrdinalIgnoreCase) ? new Uri(path.Substring(folder.Length), UriKind.Relative) : absolute;
        }

        /// <summary>
        /// The project a uri belongs to: the running child project whose folder holds it, else this one.
        /// </summary>
        public IDocument UpdateParentFromUri(Uri relative)
        {
            Uri absolute = MakeAbosoluteUri(relative);
            foreach (Uri child in ListChildProjectPaths)
            {
                string folder = Path.GetDirectoryName(child.GetPathString()) + Path.DirectorySeparatorChar;
                if (absolute != null && absolute.GetPathString().StartsWith(folder, StringComparison.OrdinalIgnoreCase) && manager?.GetDocument(child) is UFProjectDocument project)
                    return project.UpdateParentFromUri(absolute);
            }
            return this;
        }

        public IDocument UpdateParentFromUri(Uri relative, IDocumentManager manager) => UpdateParentFromUri(relative);

        public string rootBase => ProjectFolder;

        public string rootBaseDB => ProjectFolder;

        public bool Protected => isProtected;

        public Guid Id => id;

        public string Title => Path.GetFileNameWithoutExtension(filePath);

        public string FilePath => filePath;

        public bool IsEmpty => false;

        public bool IsRoot => true;

        /// <summary>The services of the components hosted with the project manager.</summary>
        public object GetService(Type serviceType) => manager?.ResolveService(serviceType);

        #endregion

        protected override void OnDispose()
        {
            OnDisposing(this);
            base.OnDispose();
        }
    }
}
