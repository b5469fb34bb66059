using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DocumentManager.ComponentService;
using ScreenManager.Properties;
using ScreenSettings;
using UFInterfaces;
using Utilities;

namespace ScreenManager.ComponentService
{
    /// <summary>
    /// The document manager of a project's screens: a screen is a XAML file (TypeLabel folder,
    /// DocumentExtension) with its settings document beside it. Screens are created from a
    /// template or the default XAML, found by name, opened for the project that runs them, and
    /// deleted with their companion files.
    /// </summary>
    public class ScreenManagerComponent : ComponentBase<IDocumentManager>, IUFInterfaceBase, IDocumentManager, IDisposable
    {
        private readonly Dictionary<string, ScreenDocument> openDocuments = new Dictionary<string, ScreenDocument>(StringComparer.OrdinalIgnoreCase);

        void IUFInterfaceBase.Initialize()
        {
        }

        /// <summary>The screen file's extension, with its dot.</summary>
        public string DocumentExtension => Settings.Default.DefaultFileExt;

        /// <summary>
        /// The path of the screen name in the folder; the extension is added when the name lacks it.
        /// </summary>
        private string GetPath(Uri folder, string name)
        {
            string path = Path.Combine(folder.GetPathString(), name);
            return string.Equals(Path.GetExtension(path), DocumentExtension, StringComparison.OrdinalIgnoreCase) ? path : path + DocumentExtension;
        }

        /// <summary>
        /// Creates the screen name in the folder from the template's XAML (and settings, when it
        /// has them), or from the default XAML when no template file is given. Null when a screen
        /// of that name exists.
        /// </summary>
        public Uri CreateNewDocument(Uri folder, IDocument parent, string name, string template)
        {
            string path = GetPath(folder, name);
            if (File.Exists(path))
                return null;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            bool fromTemplate = !string.IsNullOrEmpty(template) && File.Exists(template);
            File.WriteAllText(path, fromTemplate ? File.ReadAllText(template) : ScreenDocument.DefaultXaml);
            if (fromTemplate && File.Exists(ScreenDocument.GetSettingsFileName(template)))
                File.Copy(ScreenDocument.GetSettingsFileName(template), ScreenDocument.GetSettingsFileName(path));
            return new Uri(path);
        }

        /// <summary>The uri of the screen name in the folder; null when there is no such screen.</summary>
        public Uri GetUriFromName(Uri folder, IDocument parent, string name)
        {
            if (folder == null || string.IsNullOrEmpty(name))
                return null;
            string path = GetPath(folder, name);
            return File.Exists(path) ? new Uri(path) : null;
        }

        /// <summary>Deletes the screen's XAML and its settings, style and layout files.</summary>
        public void Delete(Uri uri, IDocument parent)
        {
            string path = uri.GetPathString();
            Close(path);
            foreach (string file in new[] { path, ScreenDocument.GetSettingsFileName(path), ScreenDocument.GetStyleFileName(path), ScreenDocument.GetLayoutFileName(path) })
                if (File.Exists(file))
                    File.Delete(file);
        }

        private void Close(string path)
        {
            foreach (string key in openDocuments.Keys.Where(k => k.Equals(path, StringComparison.OrdinalIgnoreCase) || k.StartsWith(path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                openDocuments[key].Dispose();
                openDocuments.Remove(key);
            }
        }

        #region IDocumentManager

        /// <summary>
        /// Opens a screen for the project that runs it; the project's folder (given when the
        /// project starts) opens nothing, the screens open as they are shown.
        /// </summary>
        public void Execute(Uri uri, IDocument parent, ExecutionMode mode, object Context)
        {
            string path = uri.GetPathString();
            if (!string.Equals(Path.GetExtension(path), DocumentExtension, StringComparison.OrdinalIgnoreCase) || openDocuments.ContainsKey(path))
                return;
            ScreenDocument document = ScreenDocument.FromFile(path, parent);
            if (document != null)
                openDocuments[path] = document;
        }

        public void PreTerminate(Uri uri, IDocument parent)
        {
        }

        /// <summary>Closes the screen, or every screen under the folder of a project that stops.</summary>
        public void Terminate(Uri uri, IDocument parent)
        {
            Close(uri.GetPathString());
        }

        public IDocument GetDocument(Uri uri)
        {
            ScreenDocument document;
            return openDocuments.TryGetValue(uri.GetPathString(), out document) ? document : null;
        }

        public IDocument GetChildDocument(Uri uri)
        {
            return null;
        }

        public string TypeTitle => Settings.Default.TypeLabel;

        public string TypeLabel => Settings.Default.TypeLabel;

        public string TypeScheme => Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);

        public string FileType => DocumentExtension;

        public string FileName => Settings.Default.DefaultScreenName;

        public string[] SaveAsFileExtensions => null;

        public bool isMultipleResource => true;

        public bool IsStartupControllerAware => true;

        public Type DocumentType => typeof(ScreenDocument);

        #endregion

        void IDisposable.Dispose()
        {
            foreach (ScreenDocument document in openDocuments.Values)
                document.Dispose();
            openDocuments.Clear();
        }
    }
}
