/*
 * Holds process-wide static state for one open project: the host component, the project document,
 * per-project settings dictionaries, data-layer caches and tile lists, all shared by every caller.
 * Init registers the internal component before the configuration components that depend on it.
 * OpenProject then creates the project document through ScreenComponent, loads its screen folders
 * and settings, and walks its screen controllers to fill mapTiles before the tiles. The remaining
 * helpers turn screen names and URIs into project-relative paths, and the GetConfiguration methods
 * read the start, top, bottom and left screen links of the open project, so they need a successful
 * OpenProject first.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Runtime.Loader;
using Mindscape.Raygun4Net.AspNetCore;
using UFInterfaces;
using UFProjectManager;
using UFProjectManager.ComponentService;
using LanroTix.ComponentService;
using UFUserEditor.ComponentService;
using StringManager.ComponentService;
using MSEditor.ComponentService;
using DevExpress.Xpo;
using System.Linq;
using System.Text.Json;
using ScreenManager.ComponentService;
using Newtonsoft.Json;
using System.Net.Http;
using ReportManager.ComponentService;
using Utilities;

namespace WebNExTHMI.PlatformComponents
{
    public abstract partial class PlatformComponents
    {
        /// <summary>
        /// Host that Init registers components into; LoadAllScreens also reads the LanroTix manager
        /// through it.
        /// </summary>
        static private UFInterfaces.CoreHostComponents.ComponentHost coreHostComponent;
        static private PluginServices pluginServices;
        static private UFProjectDocument projectDocument;

        /// <summary>
        /// The four settings dictionaries are keyed by project title and written in LoadAllScreens,
        /// so loading a project with the same title overwrites the earlier entry.
        /// </summary>
        static public Dictionary<string, string> historiansettings;
        static public Dictionary<string, string> eventsettings;
        static public Dictionary<string, string> serverentitysettings;
        static public Dictionary<string, string> schedulersettings;
        /// <summary>
        /// Both layer caches are readonly references whose contents LoadAllScreens clears on each
        /// project load, so layers built for an earlier project are dropped.
        /// </summary>
        static readonly Dictionary<string, IDataLayer> dataLayers = new Dictionary<string, IDataLayer>();
        static readonly Dictionary<string, IDataLayer> publicDataLayers = new Dictionary<string, IDataLayer>(); 


        /// <summary>
        /// Reset to null on each project load so stale settings from a previous project are not
        /// reused.
        /// </summary>
        static private IDictionary<string, string> cachedSettings = null;
        public static bool LogingRequired { get; set; } = false;
        public static bool ShowDebugWindow { get; set; } = false;
        public static bool ForceMainPageAR { get; set; } = false;
        public static int ScreenDelayUnloadMSecs { get; set; } = 0;
        public static string MapProvider { get; set; } = null;
        public static string MapProviderKey { get; set; } = null;
        public static string MapJsonSource { get; set; } = null;

        public static string TensorFlowConnectTo { get; set; } = null;
        public static string TensorFlowBindTo { get; set; } = null;
        public static int TensorFlowTimeoutSec { get; set; } = 0;
        public static bool IsMobile { get; set; } = false;
        public static int CacheDelay { get; set; } = 0;
        static UFProjectManagerComponent _UFProjectManagerComponent = null;
        static UFUserEditorManagerComponent _UFUserEditorComponent = null;
        static StringEditorManagerComponent _StringEditorComponent = null;
        static LanroTixManagerComponent _LanroTixComponent = null;
        static SchedulerEditorManagerComponent _SchedulerComponent = null;
        static ScreenManagerComponent _ScreenComponent = null;
        static ReportManagerComponent _ReportComponent = null;

        /// <summary>
        /// Tile collections filled from the screen controllers during OpenProject; mapTiles is
        /// keyed by string and is filled in the map pass before the tile pass reads it.
        /// </summary>
        public static List<TileInfo> listTiles = new List<TileInfo>();
        public static List<TileInfo> listTilesFlat = new List<TileInfo>();
        public static List<TileInfo> listMapPinsFlat = new List<TileInfo>();
        public static Dictionary<string, IList<TileInfo>> mapTiles = new Dictionary<string, IList<TileInfo>>();
        
        public static void Init()
        {
            // it is important to add internal component FIRST.
            // since our component depend on internal component, 
            // if it is not, then it may cause serious problem of
            // null pointer instance during Init() && Destroy()
            coreHostComponent.InternalComponents.Add(LanroTixComponent);
            // Temp variables are initialized after the internal component is added and before any
            // configuration component is registered.
            TempVariablesManager.TempVariables.GetTempVariables().Initialize();

            // register all configuration components we have
            //
            // NOTE : orders of component might be important, because some of the component might depend on others
            // to call their function, therefore, it is important to initialize in correct order
            coreHostComponent.Components.Add(SchedulerComponent);
            coreHostComponent.Components.Add(ScreenComponent);
            // At this point Components holds the scheduler and screen components but not yet the
            // report component.
            coreHostComponent.GetServerExplorerComponent().Initialize();

            coreHostComponent.Components.Add(ReportComponent);

            // System variables are initialized last, after every component has been registered.
            SysVariablesManager.SysVariables.GetCurrentSysVariables().Initialize();
        }

        /// <summary>
        /// Open a project from filename
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static bool OpenProject(string filename)
        {
            // A direct cast, so a document of another type throws InvalidCastException; a null
            // result skips loading and leads to the exception below.
            projectDocument = ((UFProjectDocument)CreateDocument(filename, ScreenComponent));
            if (projectDocument != null)
            {
                LoadAllScreens(projectDocument);

                // The map pass fills mapTiles before the tile pass looks its sections up there.
                projectDocument.GetScreenControllers(ScreenComponent).ForEach(GetMapStateForScreenController);
                IterateScreenControllers();
            }



            // The method either returns true or throws, so callers never see false.
            if (projectDocument == null)
            {
                throw new ArgumentNullException("Error: Cannot open project!");
            }

            return true;
        }

        static public bool OpenARMappingProject(string filename)
        {
            return true;
        }

        /// <summary>
        /// Removes current folder from start of [string] potential URL 
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private static string StripCurrentPathFromUrl(object url)
        {
            // Replace removes the folder path wherever it occurs; for example folder "C:/proj/"
            // and url "C:/proj/Screens/a" give "Screens/a". Needs an open project, and url must be
            // a string or the cast throws.
            string folderPath = projectDocument.FolderPath;

            if (!string.IsNullOrEmpty(folderPath))
                return ((string)url).Replace(folderPath, "");
            else
                return (string)url;

        }

        /// <summary>
        /// Puts a screen name without the screen type label into the default screens directory
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string PrependScreenTypeLabel(string name)
        {
            // With a type label of "X", "Main" becomes "Screens/X/Main", while "X/Main" is
            // returned unchanged.
            if (!name.StartsWith(string.Format("{0}/", ScreenComponent.TypeLabel)))
                name = "Screens/" + ScreenComponent.TypeLabel + "/" + name;

            return name;
        }

        /// <summary>
        /// Ensure full-filename is fully qualified with the _Screen.uico extension
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static string CompleteWithExtensionScreen(string file)
        {
            // The extension is searched anywhere in the name, so "Main" gets it appended but a
            // name already containing it is returned as is.
            if (file.IndexOf(ScreenComponent.DocumentExtension) == -1)
            {
                return string.Format("{0}{1}", file, ScreenComponent.DocumentExtension);
            }


            return file;
        }
        /// <summary>
        /// Ensure full-filename is fully qualified with the _Reports.uico extension
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static string CompleteWithExtensionReport(string file)
        {
            // Same rule as the screen variant, using the report component's extension.
            if (file.IndexOf(ReportComponent.DocumentExtension) == -1)
            {
                return string.Concat(file, ReportComponent.DocumentExtension);
            }


            return file;
        }

        /// <summary>
        /// Make Absolute URI - whether its got wrong path, or has RELATIVE 
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Tuple<string, DocumentManager.ComponentService.IDocument> MakeAbsolute(string name, string callerScreenName = null)
        {
            //
            // if we knew the caller - e.g. a screen that is being created by
            // its MakeAbsolute URI, then that screen's parent is used instead.
            //
            {   // convert to absolute URI

                // A bare name such as "Main" has no separator and becomes the type label, the
                // platform separator and "Main", placing it in the default screen folder.
                if (name.IndexOfAny(new[] { '\\', '/' }) == -1)
                {
                    // in that case, use default screen dir
                    name = string.Format("{0}{1}{2}", ScreenComponent.TypeLabel, System.IO.Path.DirectorySeparatorChar, name);
                }

                UFProjectDocument parent = null;
                // When a caller screen is given, its parent document becomes the base; a null
                // result or a non-project document falls back to the open project.
                if (callerScreenName != null)
                {
                    parent = projectDocument.UpdateParentFromUri(new Uri(callerScreenName, UriKind.RelativeOrAbsolute), ScreenComponent) as UFProjectDocument;
                }

                if (parent == null)
                    parent = projectDocument;

                // FixValidAbsoluteUri adds the screen extension before the name is resolved
                // against the chosen parent, and the document is then looked up from the resolved
                // URI.
                var uri = parent.MakeAbosoluteUri(new Uri(FixValidAbsoluteUri(name), UriKind.RelativeOrAbsolute), ScreenComponent);
                var document = parent.UpdateParentFromUri(uri, ScreenComponent);

                // The returned name has the project folder stripped, paired with the document that
                // owns the URI.
                name = StripCurrentPathFromUrl(uri.OriginalString);
                return new Tuple<string, DocumentManager.ComponentService.IDocument>(name, document); // absolute uri
            };

        }


        private static string FixValidAbsoluteUri(object name)
        {
            {
                {   // converting relative url to absolute URI...
                    string file = (string)name;

                    // Without an open project the name is returned untouched, which also keeps
                    // StripCurrentPathFromUrl from reading a null project.
                    if (projectDocument != null)
                    {
                        file = CompleteWithExtensionScreen(file);

                        Uri uri = new Uri(file, UriKind.RelativeOrAbsolute);
                        // Absolute URIs are reduced to their path and made project-relative;
                        // relative ones keep only the added extension.
                        if (uri.IsAbsoluteUri)
                        {
                            return StripCurrentPathFromUrl(uri.AbsolutePath);
                        }
                        else
                        {
                            return file;
                        }
                    }
                    else
                    {
                        // no project file...
                        return file;
                    }
                }

            }
        }

        #region "Documents"
        private static void LoadAllScreens(object document, UFProjectDocument caller = null)
        {
            UFProjectDocument project = (UFProjectDocument)document;

            // Cleared so folder names from a previously loaded project do not remain.
            screenFolderNames.Clear();
            project.ListChildProjectPaths.ForEach(currPath =>
            {
                
                // Only a child path whose entry is still null is formatted from its AbsolutePath
                // and stored, so a repeated path is formatted once.
                string path = (string)screenFolderNames[currPath];
                if (path == null)
                {
                    path = FormatFilename(path: currPath.AbsolutePath);
                    screenFolderNames[currPath] = path;
                }
            });

            // Connection, entity and scheduler settings are read from the managers for this
            // project and stored under its title.
            eventsettings[project.Title] = coreHostComponent.GetLanroTixManagerComponent().GetEventDefaultConnection(project);
            serverentitysettings[project.Title] = coreHostComponent.GetLanroTixManagerComponent().GetServerEntityReference(project);
            historiansettings[project.Title] = coreHostComponent.GetLanroTixManagerComponent().GetHistorianDefaultConnection(project);
            schedulersettings[project.Title] = SchedulerComponent.LoadConfiguration(project);
            // Caches are reset after the new settings are stored and before session settings are
            // updated.
            cachedSettings = null;
            publicDataLayers.Clear();
            dataLayers.Clear();

            project.UpdateSessionSettings();
        }
        public static string GetProjectTitle()
        {
            // These getters dereference projectDocument, so they throw if no project has been
            // opened.
            return projectDocument.Title;
        }

        public static DocumentManager.ComponentService.IDocument GetProjectDocument()
        {
            return projectDocument;
        }

        public static string GetSessionString()
        {
            return projectDocument.FilePath;
        }
        #endregion
        public static int GetConfigurationStartType()
        {
            // Returns the numeric value of the project's start type.
            return (int)projectDocument.StartType;
        }

        public static string GetConfigurationDetectedScreen(string className)
        {
            {
                // A null name yields null instead of a path.
                if ((className == null))
                {
                    return null;
                }


                {
                    // Relative and absolute names take the same resolution: made absolute against
                    // the project and formatted.
                    Uri name = new Uri(className, UriKind.RelativeOrAbsolute);
                    if (!name.IsAbsoluteUri)
                    {
                        return FormatUriString(projectDocument.MakeAbosoluteUri(name, ScreenComponent).AbsolutePath);
                    }


                    return FormatUriString(projectDocument.MakeAbosoluteUri(name, ScreenComponent).AbsolutePath);
                }

            };
        }

        public static string GetConfigurationStartupScreen()
        {
            {
                // The pop-up name stored in preferences selects which main page is returned; null
                // means no startup screen.
                Uri popup = projectDocument.GetMainPageUri(ScreenComponent, projectDocument.GetPopUpNameFromPrefs());
                if (popup != null)
                {
                    return FormatUriString(projectDocument.MakeAbosoluteUri(popup, ScreenComponent).AbsolutePath);
                }


                return null;
            };
        }

        public static string GetConfigurationTopScreen()
        {
            Uri topscreen = projectDocument.GetProjectScreenLink(ScreenComponent);
            if (topscreen != null)
            {
                return FormatUriString(projectDocument.MakeAbosoluteUri(topscreen, ScreenComponent).AbsolutePath);
            }


            return null;
        }
        public static double GetConfigurationTopScreenHeight()
        {
            {
                Uri topscreen = projectDocument.GetProjectScreenLink(ScreenComponent);
                if (topscreen != null)
                {
                    // The height comes from loading the screen document from the link's path,
                    // which is not passed through MakeAbosoluteUri; the document is disposed once
                    // read. No top screen gives 0.0.
                    using (var doc = ScreenSettings.ScreenDocument.FromFile(FormatUriString(topscreen.AbsolutePath), projectDocument))
                    {
                        return doc.Height;
                    }
                }

                return 0.0;
            };
        }
        public static string GetConfigurationBottomScreen()
        {
            // The bottom screen is the project's pop-up screen link; null when the project has
            // none.
            Uri popup = projectDocument.GetPopUpScreenLink(ScreenComponent);
            if ((popup == null))
            {
                return null;
            }

            return FormatUriString(projectDocument.MakeAbosoluteUri(popup, ScreenComponent).AbsolutePath);
        }
        public static double GetConfigurationBottomScreenHeight()
        {
            Uri popup = projectDocument.GetPopUpScreenLink(ScreenComponent);
            if ((popup == null))
            {
                return 0.0;
            }

            // Loads the pop-up screen document only to read its height, disposing it afterwards.
            using (var doc = ScreenSettings.ScreenDocument.
                FromFile(FormatUriString(popup.AbsolutePath),
                projectDocument))
            {
                return doc.Height;
            }
        }
        public static string GetConfigurationLeftScreen()
        {
            Uri leftLink = projectDocument.GetLeftScreenLink(ScreenComponent);
            if (leftLink == null)
            {
                return null;
            }

            // Unlike the other screen getters, the path is taken with GetPathString rather than
            // FormatUriString.
            return projectDocument.MakeAbosoluteUri(leftLink,
                ScreenComponent).GetPathString();
        }
    }
}
