using System;
using System.IO;
using System.Reflection;
using DocumentManager.ComponentService;
using DocumentManager.ComponentService.Helpers;
using LanroTix.ComponentService;
using log4net;
using MSZ;
using ReportCommandExecution;
using ReportManager.Properties;
using ReportSettings.Documents;
using UFInterfaces;
using Utilities;

namespace ReportManager.ComponentService
{
    /// <summary>
    /// The document manager of a project's reports: finds and reads report documents, and runs
    /// a report command (save the report to a file, mail it) on a report when a project or a
    /// command executes it. Running reports needs the report licence.
    /// </summary>
    public class ReportManagerComponent : ComponentBase<ReportManagerComponent>, IUFInterfaceBase, IDocumentManager, IDisposable
    {
        private const string ReportLicence = "ReportXT";

        private static readonly ILog Log = LogManager.GetLogger(typeof(ReportManagerComponent));

        void IUFInterfaceBase.Initialize()
        {
        }

        /// <summary>The server configuration the reports read their connections from.</summary>
        public ILanroTixManager LanroTix => GetService(typeof(ILanroTixManager)) as ILanroTixManager;

        /// <summary>The file extension of report documents, with its dot.</summary>
        public string DocumentExtension => FileType;

        /// <summary>The uri of the report of that name (the extension added when missing) in a
        /// folder of the project; null without a folder or a name.</summary>
        public Uri GetUriFromName(Uri rootUri, IDocument project, string name)
        {
            if (rootUri == null || string.IsNullOrEmpty(name))
                return null;
            if (!rootUri.IsAbsoluteUri && project != null)
                rootUri = project.MakeAbosoluteUri(rootUri);
            string file = name.EndsWith(FileType, StringComparison.OrdinalIgnoreCase) ? name : name + FileType;
            return new Uri(Path.Combine(rootUri.GetPathString(), file));
        }

        /// <summary>Reads the report document at uri under the project; a missing file gives a new
        /// report with bCreateNew and null without.</summary>
        public IDocument GetDocument(IDocument project, Uri uri, bool bCreateNew)
        {
            if (uri == null)
                return null;
            if (!uri.IsAbsoluteUri && project != null)
                uri = project.MakeAbosoluteUri(uri);
            return ReportDocument.FromFile(uri.GetPathString(), project, bCreateNew, false);
        }

        #region IDocumentManager

        /// <summary>
        /// Runs the report command given as Context (a dictionary of command parameters) on the
        /// report at uri. A uri of another file type (a starting project hands every manager its
        /// folder) does nothing.
        /// </summary>
        public void Execute(Uri uri, IDocument parent, ExecutionMode mode, object Context)
        {
            if (uri == null || !string.Equals(Path.GetExtension(uri.IsAbsoluteUri ? uri.LocalPath : uri.OriginalString), FileType, StringComparison.OrdinalIgnoreCase))
                return;
            if (!MSZView.GetModules(ReportLicence, null))
            {
                Log.Warn(Resources.NoStatisticsLicense);
                return;
            }
            IDocument project = DocumentHelper.GetRootParent(parent, false);
            ReportDocument document = GetDocument(project, uri, false) as ReportDocument;
            if (document == null)
            {
                Log.ErrorFormat(Resources.DocNotFound, uri);
                return;
            }
            using (document)
                new ReportCommandExecutor(this, document).ExecuteCommand(parent, mode, Context, document.Title);
        }

        public void PreTerminate(Uri uri, IDocument parent)
        {
        }

        public void Terminate(Uri uri, IDocument parent)
        {
        }

        public IDocument GetDocument(Uri uri) => GetDocument(null, uri, false);

        public IDocument GetChildDocument(Uri uri) => null;

        public string TypeTitle => Resources.TypeTitle;

        public string TypeLabel => Settings.Default.TypeLabel;

        public string TypeScheme => Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);

        public string FileType => Settings.Default.DefaultFileExt;

        public string FileName => Settings.Default.DefaultReportName;

        /// <summary>The image file extensions a report can be saved as, lower case; null when none.</summary>
        public string[] SaveAsFileExtensions => string.IsNullOrWhiteSpace(Settings.Default.SaveAsFileExtensions) ? null : Settings.Default.SaveAsFileExtensions.ToLower().Split(';');

        public bool isMultipleResource => false;

        public bool IsStartupControllerAware => false;

        public Type DocumentType => typeof(ReportDocument);

        #endregion

        void IDisposable.Dispose()
        {
        }
    }
}
