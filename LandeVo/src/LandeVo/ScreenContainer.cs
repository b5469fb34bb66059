/*
 * Manages the screen documents of one project. It creates, finds and deletes screens through the
 * shared screen manager component, and edits their canvases: it adds symbols and toolbox items,
 * sets backgrounds, removes elements and sets geographic data. Two per-instance dictionaries, both
 * keyed by a Uri rebuilt from the screen's path string, cache each loaded ScreenDocument and its
 * working Canvas. Each edit looks for the cached canvas first, falls back to the document's
 * current XAML canvas, stores that canvas back and sets NeedsSave. Callers make edits, then call
 * Save, which writes changed documents and evicts those that had a canvas; Dispose releases
 * whatever is still cached.
 */
namespace LandeVo
{
    using DocumentManager.ComponentService;
    using ScreenManager.ComponentService;
    using ScreenSettings;
    using ScreenSettings.Entities;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Xml.Linq;
    using Toolbox.ComponentService;
    using Utilities;
    using Utilities.WPF;
    using OPCUAViewModel;
    using VFS;
    using UFProjectManager;
    using Microsoft.CSharp.RuntimeBinder;
    using UFProjectManager.ComponentService;
    using AmazedSaint.Elastic;
    using LandeVo.Properties;
    using StringCipher = global::Encryption.RijndaelCipher;
    using System.Reflection;

    public class ScreenContainer : IDisposable
    {
        /// <summary>
        /// Set by an explicit cast in the constructor, so a parent of any other IDocument type
        /// throws there. A null parent is accepted, but the first method that resolves a resource
        /// path then fails.
        /// </summary>
        private UFProjectDocument parentProject;
        private UFProjectManagerComponent parentManager;
        /// <summary>
        /// Holds the documents loaded by AddScreen and GetScreen. Because GetScreen returns the
        /// cached instance on later calls, successive edits build up on one object until Save or
        /// Dispose removes it.
        /// </summary>
        private Dictionary<Uri, ScreenDocument> mapScreenDocument = new Dictionary<Uri, ScreenDocument>();
        /// <summary>
        /// Holds the working canvas of each screen, with keys of the same form as the document
        /// cache. Save uses the presence of an entry here to choose between writing the document
        /// from the canvas and evicting it, or writing the document as it is.
        /// </summary>
        private Dictionary<Uri, Canvas> mapCanvas = new Dictionary<Uri, Canvas>();
        /// <summary>
        /// These three components are static and are shared by every container.
        /// </summary>
        private static ScreenManagerComponent screensManagerComponent = new ScreenManagerComponent();
        private static ToolboxComponent toolboxComponent = new ToolboxComponent();
        private static SymbolGalleryComponent symbolGalleryComponent = new SymbolGalleryComponent();

        public ScreenContainer(IDocument parent, UFProjectManagerComponent manager)
        {
            // A parent that is not a UFProjectDocument throws InvalidCastException here rather
            // than later.
            this.parentProject = (UFProjectDocument)parent;
            this.parentManager = manager;
        }

        public static ScreenManagerComponent ScreensManagerComponent
        {
            get
            {
                return screensManagerComponent;
            }
        }

        public static ToolboxComponent ToolboxComponent
        {
            get
            {
                return toolboxComponent;
            }
        }

        public static SymbolGalleryComponent SymbolGalleryComponent
        {
            get
            {
                return symbolGalleryComponent;
            }
        }

        public bool AddFolder(string folder)
        {
            // The folder name is appended to the Uri's original string with no separator added.
            // For example, "C:\Proj\" plus "Screens" gives "C:\Proj\Screens", so the caller
            // supplies any separator the Uri lacks.
            Uri currentUri = (Uri)this.parentProject.GetResourcePath(ResidentDefinitions.Local, null);
            string totalPath = string.Format("{0}{1}", currentUri.OriginalString, folder);

            // With a file system provider, success is judged by an existence check after
            // CreateFolder, not by a result from CreateFolder. Without a provider the local disk
            // is used.
            if (this.parentProject.fileSystemProviderBase != null)
            {
                this.parentProject.fileSystemProviderBase.CreateFolder(null, totalPath);
                return this.parentProject.fileSystemProviderBase.Exists(new FileManagerFolder(this.parentProject.fileSystemProviderBase, totalPath));
            }

            try
            {
                // Directory.CreateDirectory also succeeds when the folder already exists. Any
                // exception, such as an invalid path or denied access, gives false instead of
                // propagating.
                DirectoryInfo directoryInfo = Directory.CreateDirectory(totalPath);
                return directoryInfo != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public ScreenDocument AddScreen(string name, string modelname, string subfolder = null)
        {
            // A null subfolder is passed through, and the project decides which local folder that
            // means.
            Uri resourcePath = (Uri)this.parentProject.GetResourcePath(ResidentDefinitions.Local, subfolder);

            // modelname may be a full path to an existing template. Otherwise it is treated as a
            // template name and searched for under the versioned screen types folder. For example,
            // "Blank" becomes "Blank.xaml" and is searched for under
            // "<screenTypesFolder>\<major>.<minor>".
            if (!File.Exists(modelname))
            {
                string path = NewScreenTypesFolder();

                if (!modelname.ToLower().EndsWith(".xaml"))
                    modelname += ".xaml";

                // If the search finds nothing, modelname becomes null and is passed as is to
                // CreateNewDocument.
                modelname = SearchXamlItem(modelname, path);
            }

            Uri screenUri = screensManagerComponent.CreateNewDocument(resourcePath, this.parentProject, name, modelname);

            // A null Uri from the manager, or a null document from FromFile, returns null and
            // leaves the cache unchanged.
            if (screenUri == null)
                return null;

            ScreenDocument screen = ScreenDocument.FromFile(screenUri.GetPathString(), this.parentProject);

            if (screen == null)
                return null;

            // The parent is assigned only when FromFile left it unset, so an existing parent is
            // kept.
            if (screen.Parent == null)
                screen.Parent = this.parentProject;

            // The document is cached under the Uri exactly as CreateNewDocument returned it.
            this.mapScreenDocument[screenUri] = screen;

            return screen;
        }

        public Uri GetScreenUri(string name, string subfolder = null, bool relative = false)
        {
            Uri resourcePath = (Uri)this.parentProject.GetResourcePath(ResidentDefinitions.Local, subfolder);

            if (resourcePath == null)
                return null;

            // When relative is false, the manager's Uri is returned unchanged, including null. The
            // null check below only guards the relative conversion.
            Uri screenUri = screensManagerComponent.GetUriFromName(resourcePath, this.parentProject, name);

            if (!relative)
                return screenUri;

            if (screenUri == null)
                return null;

            // The conversion uses the project's own MakeRelativeUri, so the result is relative to
            // the project.
            return this.parentProject.MakeRelativeUri(screenUri);
        }

        public ScreenDocument GetScreen(string name, string subfolder = null)
        {
            Uri resourcePath = (Uri)this.parentProject.GetResourcePath(ResidentDefinitions.Local, subfolder);

            Uri screenUri = screensManagerComponent.GetUriFromName(resourcePath, this.parentProject, name);

            if (screenUri == null)
                return null;

            // The key is rebuilt from the path string with RelativeOrAbsolute, the same form the
            // edit methods use for mapCanvas. This lets a document and its canvas share one key.
            Uri uri = new Uri(screenUri.GetPathString(), UriKind.RelativeOrAbsolute);

            // On a cache hit the same instance is returned, so unsaved edits made by other methods
            // stay visible to the caller.
            if (this.mapScreenDocument.ContainsKey(uri))
                return this.mapScreenDocument[uri];

            // On a cache miss the document is loaded from disk; a load that returns null is not
            // cached, so the next call tries again.
            ScreenDocument screen = ScreenDocument.FromFile(uri.GetPathString(), this.parentProject);

            if (screen == null)
                return null;

            if (screen.Parent == null)
                screen.Parent = this.parentProject;
            this.mapScreenDocument[uri] = screen;
            return screen;
        }

        public bool DeleteScreen(string name, string subfolder = null)
        {
            Uri folderUri = (Uri)this.parentProject.GetResourcePath(ResidentDefinitions.Local, subfolder);
            Uri screenUri = screensManagerComponent.GetUriFromName(folderUri, this.parentProject, name);
            // Returns false only when the name does not resolve to a Uri. After Delete has been
            // called, the method returns true.
            if (screenUri == null)
                return false;
            screensManagerComponent.Delete(screenUri, this.parentProject);
            // The cached document, if any, is removed using the Uri exactly as GetUriFromName
            // returned it.
            if (this.mapScreenDocument.ContainsKey(screenUri))
                this.mapScreenDocument.Remove(screenUri);
            return true;
        }

        public string NewScreenTypesFolder()
        {
            // Reads the base folder from the "screenTypesFolder" application property.
            string screenTypesFolder = ApplicationPropertiesHelper.GetProperty<string>("screenTypesFolder");
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            string version = fileVersion.FileMajorPart + "." + fileVersion.FileMinorPart;
            return string.Format("{0}\\{1}", screenTypesFolder, version);
        }

        public string ToolboxFolder()
        {
            // Uses the same base folder and version as NewScreenTypesFolder.
            string screenTypesFolder = ApplicationPropertiesHelper.GetProperty<string>("screenTypesFolder");
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            string version = fileVersion.FileMajorPart + "." + fileVersion.FileMinorPart;

            Settings settings = Properties.Settings.Default;

            // Settings.ToolBoxFolder sits between the base and the version, and the result ends
            // with a backslash. For example, with ToolBoxFolder "Toolbox" and version 3.2 the
            // result is "D:\Types\Toolbox\3.2\".
            return string.Format(@"{0}\{1}\{2}\", screenTypesFolder, settings.ToolBoxFolder, version);
        }

        public string SearchXamlItem(string itemname, string path)
        {
            // Returns null for a missing folder, which also ends recursion into a branch that does
            // not exist.
            if (!Directory.Exists(path))
                return null;

            // The suffix is built from a resource format string applied to itemname, and ".xaml"
            // is appended if missing; that check ignores case.
            string suffix = string.Format(GetResourceString(610), itemname);

            if (!suffix.ToLower().EndsWith(".xaml"))
                suffix += ".xaml";

            // Files in the current folder that match the resource search pattern are checked
            // before any subfolder.
            var items = Directory.GetFiles(path, GetResourceString(622));

            if (items.Length != 0)
            {
                // string.EndsWith(string) compares by case and by the current culture, so a file
                // whose name differs from the suffix only in letter case is not matched.
                int index = items.ToList().FindIndex(x => x.EndsWith(suffix));

                if (index != -1)
                    return items[index];
            }

            // The search is depth-first: each subfolder is searched fully, in the order
            // GetDirectories returns them, and the first non-null result wins.
            var dirs = Directory.GetDirectories(path);

            for (int i = 0; i < dirs.Length; i++)
            {
                string searchItem = SearchXamlItem(itemname, dirs[i]);

                if (searchItem != null)
                    return searchItem;
            }

            return null;
        }

        public ScreenElement AddSymbol(string screen, string item, string name, double x, double y, double width, double height, string subfolder = null, OPCUAEntityReference tag = null, bool linkonly = true)
        {
            // Every failure returns this empty element, with neither Element nor Entity set.
            // Callers must therefore test its members rather than compare the element with null.
            ScreenElement element = new ScreenElement();

            ScreenDocument document = this.GetScreen(screen, subfolder);

            if (document == null)
                return element;

            // A name already present in the screen's entity map counts as a duplicate; the method
            // returns the empty element and changes nothing.
            if (document.MapScreenEntities.ContainsKey(name))
                return element;

            string xaml = string.Empty;

            if (!File.Exists(item))
            {
                // When item is not an existing file, the method searches a folder formatted from a
                // resource string and the screenTypesFolder property.
                string symbolsFolder = string.Format(GetResourceString(638), ApplicationPropertiesHelper.GetProperty<string>("screenTypesFolder"));

                if (!item.ToLower().EndsWith(".xaml"))
                    item += ".xaml";

                item = SearchXamlItem(item, symbolsFolder);
            }

            if (item == null)
                return element;

            // Only .xaml paths are accepted, even when item names an existing file.
            if (!item.ToLower().EndsWith(".xaml"))
                return element;

            // skipSymbol stays true unless the library check below clears it. When linkonly is
            // false, a missing or unreadable library, or one that does not pass the check, means
            // no symbol is added.
            bool skipSymbol = true;

            if (!linkonly)
            {
                string libraryPath = string.Empty;
                string libraryFolder = item;
                // The loop walks up the item's path one separator at a time, with the separator
                // taken from resource 188. At each level it tests for a library file whose path is
                // formatted from resource 664 and that folder, and the nearest existing file wins.
                // If none exists, libraryPath stays empty.
                int index = libraryFolder.LastIndexOf(GetResourceString(188));

                while (index > -1)
                {
                    libraryFolder = libraryFolder.Substring(0, index);

                    if (File.Exists(string.Format(GetResourceString(664), libraryFolder)))
                    {
                        libraryPath = string.Format(GetResourceString(664), libraryFolder);
                        break;
                    }

                    // Stops once the folder string is empty, because a further LastIndexOf would
                    // find nothing to strip.
                    if (libraryFolder.Length <= 0)
                        break;

                    index = libraryFolder.LastIndexOf(GetResourceString(188));
                }

                string libraryContent = string.Empty;

                if (this.parentProject.fileSystemProviderBase != null)
                {
                    FileManagerFile libraryFile = new FileManagerFile(this.parentProject.fileSystemProviderBase, libraryPath);

                    if (this.parentProject.fileSystemProviderBase.Exists(libraryFile))
                    {
                        byte[] data = this.parentProject.fileSystemProviderBase.ReadFile(libraryFile);
                        // The provider's bytes are decoded as UTF-16 text (Encoding.Unicode)
                        // before being passed to DecryptString.
                        libraryContent = StringCipher.DecryptString(Encoding.Unicode.GetString(data), null);
                    }
                }
                else if (File.Exists(libraryPath))
                {
                    try
                    {
                        // Marks the local library file Hidden and System before reading it. A
                        // failure to set these attributes is ignored, and the read still goes
                        // ahead.
                        File.SetAttributes(libraryPath, FileAttributes.Hidden | FileAttributes.System);
                    }
                    catch (Exception)
                    {
                    }

                    libraryContent = File.ReadAllText(libraryPath);
                }

                try
                {
                    // The content is passed through DecryptString, parsed as XML and turned into a
                    // dynamic elastic object. Any exception here or in the dynamic calls below is
                    // swallowed, which leaves skipSymbol true.
                    object library = XElement.Parse(StringCipher.DecryptString(libraryContent, null)).ToElastic();

                    // Each call site is created once, when first used, and stored in
                    // DynamicCallSites, so later calls from any instance reuse it.
                    if (DynamicCallSites.InvokeSite == null)
                    {
                        // Binds a dynamic call, with its result discarded, to a static member
                        // named by resource 694. It is called on LibraryBrowser with the library
                        // object as its only argument.
                        DynamicCallSites.InvokeSite = CallSite<Action<CallSite, Type, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(
                            CSharpBinderFlags.ResultDiscarded,
                            GetResourceString(694),
                            null,
                            typeof(ScreenContainer),
                            new CSharpArgumentInfo[]
                            {
                                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
                                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                            }));
                    }

                    DynamicCallSites.InvokeSite.Target(DynamicCallSites.InvokeSite, typeof(global::SymbolGallery.LibraryBrowser), library);

                    if (DynamicCallSites.GetMemberSite == null)
                    {
                        // Binds a read of a member, named by resource 732, on the library object.
                        DynamicCallSites.GetMemberSite = CallSite<Func<CallSite, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.GetMember(
                            CSharpBinderFlags.None,
                            GetResourceString(732),
                            typeof(ScreenContainer),
                            new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                    }

                    // The symbol is allowed only when that member is a string and the string is
                    // empty. For example, a value of "" clears skipSymbol, while "x", null or a
                    // non-string value keeps it set.
                    if (DynamicCallSites.GetMemberSite.Target(DynamicCallSites.GetMemberSite, library) is string)
                    {
                        if (DynamicCallSites.ToStringSite == null)
                        {
                            // Binds the same member name as GetMemberSite, and the member is read
                            // a second time through this site.
                            DynamicCallSites.ToStringSite = CallSite<Func<CallSite, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.GetMember(
                                CSharpBinderFlags.None,
                                GetResourceString(732),
                                typeof(ScreenContainer),
                                new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                        }

                        if (string.IsNullOrEmpty(DynamicCallSites.ToStringSite.Target(DynamicCallSites.ToStringSite, library) as string))
                            skipSymbol = false;
                    }
                }
                catch (Exception)
                {
                }

                if (skipSymbol)
                    return element;
            }

            // The item file is read and passed through DecryptString whatever the value of
            // linkonly. The provider path is the item path passed through EncryptString.
            xaml = StringCipher.DecryptString(File.ReadAllText(item), null);
            string providerpath = StringCipher.EncryptString(item, null);

            // In link mode the XAML is dropped, so the placeholder branch runs. That branch also
            // runs outside link mode when the decrypted XAML is empty.
            if (linkonly)
                xaml = string.Empty;

            if (string.IsNullOrEmpty(xaml))
            {
                // The placeholder is a ContentControl that carries the requested name and takes
                // its position from Canvas attached properties.
                ContentControl control = new ContentControl();
                control.Name = name;
                Canvas.SetLeft(control, x);
                Canvas.SetTop(control, y);

                string dropSettings = SymbolGalleryComponent.GetCurrentDropSettings(item);
                try
                {
                    // Drop settings that fail to decrypt become an empty string, and the method
                    // goes on instead of stopping.
                    dropSettings = StringCipher.DecryptString(dropSettings, null);
                }
                catch
                {
                    dropSettings = string.Empty;
                }

                string sourcePath = string.Empty;

                Uri folderUri = (Uri)this.parentProject.GetResourcePath(ResidentDefinitions.Local, subfolder);
                // The screen's Uri is resolved again to build the canvas key; if it cannot be
                // resolved, the empty element is returned.
                Uri screenUri = screensManagerComponent.GetUriFromName(folderUri, this.parentProject, screen);
                if (screenUri == null)
                    return element;

                Uri key = new Uri(screenUri.GetPathString(), UriKind.RelativeOrAbsolute);

                // The cached canvas is used when present, otherwise the document's current XAML
                // canvas. The canvas is stored back later, so further edits and Save work on this
                // same instance.
                Canvas canvas;
                if (this.mapCanvas.ContainsKey(key))
                    canvas = this.mapCanvas[key];
                else
                    canvas = document.GetCurrentXamlDocument();

                canvas.Children.Add(control);

                // sourcePath is always empty here, so the registration flag depends only on the
                // drop settings and the provider path.
                bool register = !string.IsNullOrEmpty(dropSettings) || !string.IsNullOrEmpty(sourcePath) || !string.IsNullOrEmpty(providerpath);
                IDictionary<string, string> names = DependencyObjectExtensions.RegisterName(canvas, control, register, false);
                // Merges the drop settings into the document under the control's name, using the
                // names returned by RegisterName. The entity lookup below succeeds only if this
                // merge, or an earlier state of the document, put an entry under name.
                document.MergeDocument(dropSettings, names, control.Name, null, null);
                document.SetSourceProviderPath(control, sourcePath, providerpath, false);

                control.Width = width;
                control.Height = height;
                this.mapCanvas[key] = canvas;
                element.Element = control;

                // The tag is applied only when an entity exists for name, and the return value of
                // OnDropReference is not used.
                if (document.MapScreenEntities.ContainsKey(name))
                {
                    element.Entity = document.MapScreenEntities[name];

                    if (tag != null)
                        element.Entity.OnDropReference(tag);
                }

                document.NeedsSave = true;
                return element;
            }
            else
            {
                UIElement symbol = null;
                try
                {
                    // A parse failure is swallowed and leaves symbol null, which returns the empty
                    // element.
                    symbol = (UIElement)Utilities.WPF.XmlHelper.ReadUIElement(xaml, null);
                }
                catch (Exception)
                {
                }

                if (symbol == null)
                    return element;

                symbol.IsHitTestVisible = true;
                // The position is set before the symbol joins the canvas, so it is placed at x, y
                // as soon as it is added.
                Canvas.SetTop(symbol, y);
                Canvas.SetLeft(symbol, x);

                Uri folderUri = (Uri)this.parentProject.GetResourcePath(ResidentDefinitions.Local, subfolder);
                Uri screenUri = screensManagerComponent.GetUriFromName(folderUri, this.parentProject, screen);
                if (screenUri == null)
                    return element;

                Uri key = new Uri(screenUri.GetPathString(), UriKind.RelativeOrAbsolute);

                Canvas canvas;
                if (this.mapCanvas.ContainsKey(key))
                    canvas = this.mapCanvas[key];
                else
                    canvas = document.GetCurrentXamlDocument();

                canvas.Children.Add(symbol);

                string dropSettings = SymbolGalleryComponent.GetCurrentDropSettings(item);
                try
                {
                    dropSettings = StringCipher.DecryptString(dropSettings, null);
                }
                catch
                {
                    dropSettings = string.Empty;
                }

                string sourcePath = string.Empty;

                // The renaming below needs Name, which only a FrameworkElement provides.
                FrameworkElement frameworkElement = symbol as FrameworkElement;
                if (frameworkElement == null)
                    return element;

                // The drop settings are deserialized into a ScreenDocument only so that their
                // entity keys can be renamed.
                ScreenDocument symbolDocument = Utilities.XmlHelper.FromXml<ScreenDocument>(dropSettings);
                List<string> keys = symbolDocument.MapScreenEntities.Keys.ToList();
                ScreenObjectsSettingsMap renamedEntities = new ScreenObjectsSettingsMap();
                string newKey = string.Empty;

                // Each key that starts, by ordinal comparison, with the symbol's original name has
                // that prefix replaced by the new name, and other keys are kept. For example, with
                // original name "Pump", keys "Pump" and "PumpValve" and new name "P1", the keys
                // become "P1" and "P1Valve". An empty original name prefixes every key with the
                // new name.
                while (keys.Count > 0)
                {
                    string oldKey = keys[0];
                    keys.Remove(oldKey);
                    newKey = oldKey;

                    if (oldKey.StartsWith(frameworkElement.Name, StringComparison.Ordinal))
                        newKey = string.Format("{0}{1}", name, oldKey.Length > frameworkElement.Name.Length ? oldKey.Substring(frameworkElement.Name.Length) : string.Empty);

                    renamedEntities.Add(newKey, symbolDocument.MapScreenEntities[oldKey]);
                }

                // The entity map is rebuilt only when there were keys, so an empty map is left as
                // it is.
                if (renamedEntities.Count > 0)
                {
                    symbolDocument.MapScreenEntities.Clear();

                    foreach (KeyValuePair<string, ScreenEntity> entity in renamedEntities)
                    {
                        symbolDocument.MapScreenEntities.Add(entity.Key, entity.Value);
                    }
                }

                dropSettings = Utilities.XmlHelper.ToXml(symbolDocument);
                // The element is renamed after its entity keys, so both carry the new name before
                // registration and merging.
                frameworkElement.Name = name;

                bool register = !string.IsNullOrEmpty(dropSettings) || !string.IsNullOrEmpty(sourcePath) || !string.IsNullOrEmpty(providerpath);
                IDictionary<string, string> names = DependencyObjectExtensions.RegisterName(canvas, frameworkElement, register, true);
                // The merged names are used below to bind inner entities to their controls.
                List<string> mergedNames = document.MergeDocument(dropSettings, names, null, null, null);
                document.SetSourceProviderPath(frameworkElement, sourcePath, providerpath, true);

                // When XamlHelper reports that the element is problematic for this XAML, the
                // original XAML text is stored on the document.
                if (Utilities.WPF.XmlHelper.CheckProblematicXamlWriter(frameworkElement, xaml))
                    document.SetProblematicXaml(frameworkElement, xaml);

                // For a Panel symbol, the restore runs once with the panel's own name. Otherwise
                // it runs once for each descendant Panel, and each call passes the symbol's name.
                if (symbol is Panel)
                    document.RestoreProblematicXamlWriter(canvas, (symbol as Panel).Name, null, true);
                else
                    DependencyObjectExtensions.GetChildrenOfType<Panel>(symbol).ToList().ForEach(panel => document.RestoreProblematicXamlWriter(canvas, frameworkElement.Name, null, true));

                // The problematic-XAML bags are cleaned only after the restore calls above have
                // used them.
                document.CleanProblematicXamlBags();

                // For each merged name, every inner entry listed by the document has its entity
                // bound to the matching control on the canvas and to this document. Inner entries
                // with no matching control are skipped.
                foreach (string mergedName in mergedNames)
                {
                    document.GetListInners(mergedName).ForEach(inner =>
                    {
                        UIElement innerControl = document.FindInnerControl(canvas, inner);

                        if (innerControl == null)
                            return;

                        ScreenEntity innerEntity = document.MapScreenEntities[inner];
                        innerEntity.Entity = innerControl;
                        innerEntity.Document = document;
                    });
                }

                frameworkElement.Width = width;
                frameworkElement.Height = height;
                this.mapCanvas[key] = canvas;
                element.Element = symbol;

                if (document.MapScreenEntities.ContainsKey(frameworkElement.Name))
                {
                    element.Entity = document.MapScreenEntities[frameworkElement.Name];

                    if (tag != null)
                        element.Entity.OnDropReference(tag);
                }

                // This branch also marks the document for saving. Save skips documents whose
                // NeedsSave is false.
                document.NeedsSave = true;
                return element;
            }
        }

        public bool SetScreenEntity(string screen, string name, OPCUAEntityReference tag, string subfolder = null)
        {
            // Returns false when the screen or the named entity is missing. Otherwise it returns
            // the result of OnDropReference; NeedsSave is not set here.
            ScreenDocument document = this.GetScreen(screen, subfolder);
            if (document == null)
                return false;
            if (!document.MapScreenEntities.ContainsKey(name))
                return false;
            return document.MapScreenEntities[name].OnDropReference(tag);
        }

        public ScreenElement AddToolboxItem(string screen, string item, string name, double x, double y, double width, double height, string subfolder = null, OPCUAEntityReference tag = null)
        {
            ScreenElement element = new ScreenElement();
            // Failures return an empty element, as in AddSymbol, and a duplicate name also returns
            // it.
            ScreenDocument document = this.GetScreen(screen, subfolder);
            if (document == null)
                return element;

            if (document.MapScreenEntities.ContainsKey(name))
                return element;

            string xaml = string.Empty;

            if (!File.Exists(item))
            {
                // When item is not an existing file, it is searched for under the versioned
                // toolbox folder rather than the symbols folder.
                string toolboxFolder = ToolboxFolder();

                if (!item.ToLower().EndsWith(".xaml"))
                    item += ".xaml";

                item = SearchXamlItem(item, toolboxFolder);
            }

            if (item == null)
                return element;

            if (!item.ToLower().EndsWith(".xaml"))
                return element;

            // The toolbox component supplies both the item's code and its source symbol path.
            // Which branch runs depends only on whether that path is empty.
            xaml = ToolboxComponent.GetCodeFromHash(item);
            string path = ToolboxComponent.GetCurrentSourceSymbolPath(item);

            // With a source symbol path, a named ContentControl placeholder is added and filled
            // through LoadRepositoryItem.
            if (!string.IsNullOrEmpty(path))
            {
                ContentControl control = new ContentControl();
                control.Name = name;
                Canvas.SetLeft(control, x);
                Canvas.SetTop(control, y);

                string dropSettings = ToolboxComponent.GetCurrentDropSettings(item);
                string providerpath = ToolboxComponent.GetCurrentSourceSymbolProvider(item);

                Uri uri = (Uri)this.parentProject.GetResourcePath(ResidentDefinitions.Local, subfolder);
                Uri relUri = screensManagerComponent.GetUriFromName(uri, this.parentProject, screen);
                if (relUri == null)
                    return element;
                Uri key = new Uri(relUri.GetPathString(), UriKind.RelativeOrAbsolute);

                Canvas canvas;
                if (this.mapCanvas.ContainsKey(key))
                    canvas = this.mapCanvas[key];
                else
                    canvas = document.GetCurrentXamlDocument();

                canvas.Children.Add(control);

                // This placeholder's name is registered when any of the drop settings, the
                // provider or the path is non-empty.
                bool register = !string.IsNullOrEmpty(dropSettings) || !string.IsNullOrEmpty(providerpath) || !string.IsNullOrEmpty(path);
                DependencyObjectExtensions.RegisterName(canvas, control, register, false);
                document.SetSourceProviderPath(control, providerpath, path, false);

                try
                {
                    // Any exception from LoadRepositoryItem ends the method with the empty
                    // element.
                    document.LoadRepositoryItem(control, canvas, control.Name, null, null, null, null, true, true, true, true, false, true);
                }
                catch (Exception)
                {
                    return element;
                }

                // Visits each element that shares the provider and the path, except the
                // placeholder itself, and resolves brushes and pens on the inner control found on
                // the canvas.
                document.GetListElementsUsingProviderPath(providerpath, path).ForEach(elementName =>
                {
                    if (elementName == control.Name)
                        return;

                    FrameworkElement innerControl = (FrameworkElement)document.FindInnerControl(canvas, name);

                    if (innerControl == null)
                        return;

                    document.ResolveEntityBrushAndPen(canvas, innerControl, null, null);
                });

                control.Width = width;
                control.Height = height;
                this.mapCanvas[key] = canvas;
                element.Element = control;

                if (document.MapScreenEntities.ContainsKey(name))
                {
                    element.Entity = document.MapScreenEntities[name];

                    if (tag != null)
                        element.Entity.OnDropReference(tag);
                }

                document.NeedsSave = true;
                return element;
            }

            // Without a source symbol path, the item's code is parsed directly. A null result, or
            // one that is not a FrameworkElement, returns the empty element.
            FrameworkElement symbol = Utilities.WPF.XmlHelper.ReadUIElement(xaml, null) as FrameworkElement;
            if (symbol == null)
                return element;

            // The name is set before the element is added and registered, so it is registered
            // under the requested name.
            symbol.Name = name;
            symbol.IsHitTestVisible = true;
            Canvas.SetTop(symbol, y);
            Canvas.SetLeft(symbol, x);

            Uri resourcePath = (Uri)this.parentProject.GetResourcePath(ResidentDefinitions.Local, subfolder);
            Uri screenUri = screensManagerComponent.GetUriFromName(resourcePath, this.parentProject, screen);
            if (screenUri == null)
                return element;
            Uri canvasKey = new Uri(screenUri.GetPathString(), UriKind.RelativeOrAbsolute);

            Canvas content;
            if (this.mapCanvas.ContainsKey(canvasKey))
                content = this.mapCanvas[canvasKey];
            else
                content = document.GetCurrentXamlDocument();

            content.Children.Add(symbol);

            // A problematic element is registered with the last flag true and has its XAML text
            // stored. Any other element is registered with the flag false.
            if (Utilities.WPF.XmlHelper.CheckProblematicXamlWriter(symbol, xaml))
            {
                DependencyObjectExtensions.RegisterName(content, symbol, true, true);
                document.SetProblematicXaml(symbol, xaml);
            }
            else
            {
                DependencyObjectExtensions.RegisterName(content, symbol, true, false);
            }

            // Records on the document the assemblies that the item's XAML refers to.
            document.AddListAssembly(Utilities.WPF.XmlHelper.GetAssemblyListInXaml(xaml));
            symbol.Width = width;
            symbol.Height = height;
            this.mapCanvas[canvasKey] = content;
            element.Element = symbol;

            if (document.MapScreenEntities.ContainsKey(name))
            {
                element.Entity = document.MapScreenEntities[name];

                if (tag != null)
                    element.Entity.OnDropReference(tag);
            }

            document.NeedsSave = true;
            return element;
        }

        public bool AddGeoData(string name, double latitude, double longitude, OPCUAEntityReference longitudeTag = null, OPCUAEntityReference latitudeTag = null, string subfolder = null, bool overwrite = false)
        {
            Uri resourcePath = (Uri)this.parentProject.GetResourcePath(ResidentDefinitions.Local, subfolder);
            // name is a screen name; the geographic data belong to that screen's controller entry
            // in the project.
            Uri screenUri = screensManagerComponent.GetUriFromName(resourcePath, this.parentProject, name);
            if (screenUri != null)
            {
                // Existing data are kept, and false is returned, unless overwrite is true. Both
                // this check and the fetch below use the URL-decoded Uri.
                if (this.parentProject.ControllerDataExist(screenUri.GetUrlDecodedUri()) && !overwrite)
                    return false;

                UFControllerData cData = this.parentProject.GetControllerData(screenUri.GetUrlDecodedUri(), false);
                if (cData != null)
                {
                    // Both coordinates are always written, while each tag is replaced only when
                    // non-null, so an existing tag survives a null argument.
                    cData.Longitude = longitude;

                    cData.Latitude = latitude;

                    if (longitudeTag != null)
                    {
                        cData.LongitudeTag = longitudeTag;
                    }

                    if (latitudeTag != null)
                    {
                        cData.LatitudeTag = latitudeTag;
                    }

                    // Marks the project, not the screen document, for saving.
                    this.parentProject.NeedsSave = true;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool DeleteElement(string screen, string elementname, string subfolder = null)
        {
            ScreenDocument document = this.GetScreen(screen, subfolder);
            if (document == null)
                return false;
            // An element is removed only when its name is also a key in the screen's entity map.
            if (!document.MapScreenEntities.ContainsKey(elementname))
                return false;
            Uri resourcePath = (Uri)this.parentProject.GetResourcePath(ResidentDefinitions.Local, subfolder);
            Uri screenUri = screensManagerComponent.GetUriFromName(resourcePath, this.parentProject, screen);
            if (screenUri == null)
                return false;
            Uri uri = new Uri(screenUri.GetPathString(), UriKind.RelativeOrAbsolute);
            Canvas parent = null;
            if (this.mapCanvas.ContainsKey(uri))
            {
                parent = this.mapCanvas[uri];
            }
            else
            {
                parent = (Canvas)document.GetCurrentXamlDocument();
            }
            // Only direct children of the screen's canvas are searched, and only the first child
            // with the given name is removed.
            var elements = parent.Children.Cast<FrameworkElement>().Where(e => e.Name == elementname).ToList();
            if (elements.Count > 0)
            {
                parent.Children.Remove(elements[0]);
                // The name is removed from both the canvas's name scope and the entity map, so the
                // same name can be added again later.
                DependencyObjectExtensions.UnregisterName(parent, elements[0].Name);
                document.MapScreenEntities.Remove(elementname);
                this.mapCanvas[uri] = parent;
                document.NeedsSave = true;
                return true;
            }
            return false;
        }

        public ScreenElement GetItem(string screen, string elementname, string subfolder = null)
        {
            ScreenElement element = new ScreenElement();
            ScreenDocument document = this.GetScreen(screen, subfolder);
            if (document == null)
                return element;
            Uri folderUri = (Uri)this.parentProject.GetResourcePath(ResidentDefinitions.Local, subfolder);
            // Unlike the other lookups, this one caches the canvas as soon as it is fetched, even
            // when no element is found.
            Uri screenUri = screensManagerComponent.GetUriFromName(folderUri, this.parentProject, screen);
            if (screenUri == null)
                return element;
            Uri key = new Uri(screenUri.GetPathString(), UriKind.RelativeOrAbsolute);
            Canvas content = null;
            if (this.mapCanvas.ContainsKey(key))
            {
                content = this.mapCanvas[key];
            }
            else
            {
                content = (Canvas)document.GetCurrentXamlDocument();
                this.mapCanvas[key] = content;
            }
            var elements = content.Children.Cast<FrameworkElement>().Where(e => e.Name == elementname).ToList();
            if (elements.Count > 0)
            {
                // The found element is rendered to XAML and checked, so that problematic XAML is
                // stored on the document before the caller changes the element.
                string xaml = Utilities.WPF.XmlHelper.XamlWriterFormatted(elements[0]);
                if (Utilities.WPF.XmlHelper.CheckProblematicXamlWriter(elements[0], xaml))
                {
                    document.SetProblematicXaml(elements[0], xaml);
                }
                // The subscription is added only once per element, so repeated GetItem calls do
                // not subscribe again.
                if (!document.IsSubscribePropertyChangeXamlWriterProperties(elements[0]))
                {
                    document.SubscribePropertyChangeXamlWriterProperties(elements[0], elementname);
                }
                element.Element = elements[0];
                if (document.MapScreenEntities.ContainsKey(elementname))
                {
                    element.Entity = document.MapScreenEntities[elementname];
                }
                else
                {
                    // A canvas child with no entity entry is returned with Entity null.
                    element.Entity = null;
                }
            }
            else
            {
                element.Element = null;
                element.Entity = null;
            }
            return element;
        }

        public bool SetBackground(string name, Brush background, string subfolder = null)
        {
            // name is the screen's name; the brush is set on the screen's canvas.
            ScreenDocument document = GetScreen(name, subfolder);
            if (document == null)
                return false;
            Uri resourcePath = (Uri)this.parentProject.GetResourcePath(ResidentDefinitions.Local, subfolder);
            Uri screenUri = screensManagerComponent.GetUriFromName(resourcePath, this.parentProject, name);
            if (screenUri == null)
                return false;
            Uri uri = new Uri(screenUri.GetPathString(), UriKind.RelativeOrAbsolute);
            Canvas content = null;
            if (this.mapCanvas.ContainsKey(uri))
                content = this.mapCanvas[uri];
            else
                content = (Canvas)document.GetCurrentXamlDocument();

            // The brush is set on the cached or current canvas, and that canvas is cached so Save
            // writes it.
            content.Background = background;
            this.mapCanvas[uri] = content;
            document.NeedsSave = true;
            return true;
        }

        /// <summary>
        /// Writes each changed document from its cached canvas, then disposes and evicts it so the
        /// next access reloads from disk. A changed document without a canvas entry (only its
        /// settings changed) is written as it is and stays cached.
        /// </summary>
        public void Save()
        {
            List<Uri> deleteKeys = new List<Uri>();

            if (this.mapScreenDocument.Count > 0)
            {
                foreach (ScreenDocument document in this.mapScreenDocument.Values)
                {
                    if (!document.NeedsSave)
                        continue;

                    // Enumerating Values gives no key, so the key is found again by reference.
                    // Only the first matching key is used.
                    List<Uri> keys = this.mapScreenDocument.Where(kv => ReferenceEquals(kv.Value, document)).Select(kv => kv.Key).ToList();

                    if (keys.Count <= 0)
                    {
                        // A document with no key in this dictionary is written straight to file
                        // and remains cached.
                        document.SaveToFile(false, false);
                        continue;
                    }

                    if (keys[0] == null)
                        continue;

                    if (!this.mapCanvas.ContainsKey(keys[0]))
                    {
                        document.SaveToFile(false, false);
                        continue;
                    }

                    Canvas value = this.mapCanvas[keys[0]];
                    // Problematic XAML is resolved on the canvas before the canvas is saved into
                    // the document.
                    document.ResolveProblematicXamlOnCanvas(value, null);
                    document.SaveCurrentDocument(value);
                    // Removal is put off until after the loop, because changing a Dictionary while
                    // enumerating it throws InvalidOperationException.
                    deleteKeys.Add(keys[0]);
                }
            }

            if (deleteKeys.Count > 0)
            {
                foreach (Uri key in deleteKeys)
                {
                    // Each document and canvas evicted here is disposed, so the next GetScreen
                    // loads the document fresh from disk.
                    this.mapScreenDocument[key].Dispose();
                    this.mapScreenDocument.Remove(key);
                    DependencyObjectExtensions.Dispose(this.mapCanvas[key]);
                    this.mapCanvas.Remove(key);
                }

                deleteKeys.Clear();
            }
        }

        public void Dispose()
        {
            // Disposes every cached document and canvas without saving, so edits not yet saved are
            // lost unless Save runs first.
            foreach (ScreenDocument d in this.mapScreenDocument.Values)
            {
                d.Dispose();
            }

            this.mapScreenDocument.Clear();
            foreach (Canvas c in this.mapCanvas.Values)
            {
                DependencyObjectExtensions.Dispose(c);
            }

            this.mapCanvas.Clear();
        }

        public List<string> GetItemList(string screen, string subfolder = null)
        {
            ScreenDocument document = GetScreen(screen, subfolder);
            if (document == null)
                return null;
            // The cached canvas is read when present, so names added since the last Save are
            // included.
            Canvas content = null;
            Uri folderUri = (Uri)this.parentProject.GetResourcePath(ResidentDefinitions.Local, subfolder);
            Uri screenUri = screensManagerComponent.GetUriFromName(folderUri, this.parentProject, screen);
            if (screenUri != null)
            {
                Uri key = new Uri(screenUri.GetPathString(), UriKind.RelativeOrAbsolute);
                if (this.mapCanvas.ContainsKey(key))
                    content = this.mapCanvas[key];
            }
            if (content == null)
                content = document.GetCurrentXamlDocument();
            // Returns the names of direct children only; a child that has no name gives an empty
            // string.
            var items = content.Children.Cast<FrameworkElement>().Select(e => e.Name);
            return items.ToList();
        }

        /// <summary>
        /// Looks up a string by numeric id; these ids supply the search patterns, path formats and
        /// dynamic member names used above.
        /// </summary>
        private static string GetResourceString(int id)
        {
            return global::ResourceStrings.ResourceStrings.hHR43FIiXQ(id);
        }

        /// <summary>
        /// Static holder for the three dynamic call sites used by AddSymbol. Each is built on first
        /// use and shared by all instances from then on.
        /// </summary>
        private static class DynamicCallSites
        {
            public static CallSite<Action<CallSite, Type, object>> InvokeSite;
            public static CallSite<Func<CallSite, object, object>> GetMemberSite;
            public static CallSite<Func<CallSite, object, object>> ToStringSite;
        }
    }
}
