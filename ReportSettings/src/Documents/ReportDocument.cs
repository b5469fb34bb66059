using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using DocumentManager.ComponentService;
using DocumentManager.ComponentService.Helpers;
using log4net;
using ReportParameters;

namespace ReportSettings.Documents
{
    /// <summary>
    /// A report of a project: its layout (as the report designer saved it, and as layout XML)
    /// and its parameters, kept as a data contract in the report's file. Paths, services and the
    /// session are resolved through the parent project.
    /// </summary>
    [DataContract(Name = "ReportDocument", Namespace = "http://zalsabex.com")]
    public class ReportDocument : IDocument, IDisposable
    {
        [DataMember]
        private byte[] reportData;

        [DataMember]
        private byte[] reportDataXML;

        [DataMember]
        private ParameterCollection parameters;

        [DataMember]
        private string sessionName;

        private static readonly ILog Log = LogManager.GetLogger(typeof(ReportDocument));

        /// <summary>The layout as the report designer's serializer saved it.</summary>
        public byte[] ReportData
        {
            get { return reportData; }
            set { reportData = value; }
        }

        /// <summary>The layout as layout XML; read before ReportData when both are present.</summary>
        public byte[] ReportDataXML
        {
            get { return reportDataXML; }
            set { reportDataXML = value; }
        }

        /// <summary>The report's own parameters: fixed values and values bound to server tags.</summary>
        public ParameterCollection Parameters
        {
            get
            {
                if (parameters == null)
                    parameters = new ParameterCollection();
                return parameters;
            }
        }

        /// <summary>Set when the document was changed and is not saved yet.</summary>
        public bool NeedsSave { get; set; }

        public string SessionName
        {
            get { return sessionName; }
            set { sessionName = value; }
        }

        /// <summary>
        /// The session the report's tags are read in: its own session name, else the title of its
        /// project (so the reports of a project share one session), else its own title.
        /// </summary>
        public string SessionString
        {
            get
            {
                if (!string.IsNullOrEmpty(sessionName))
                    return sessionName;
                IDocument root = Parent == null ? null : DocumentHelper.GetRootParent(Parent, false);
                return root == null ? Title : root.Title;
            }
        }

        public string FullPath { get; set; }

        /// <summary>
        /// Reads the report kept in a file. A missing file gives a new, empty report with bCreateNew
        /// and null without; with bCheckEmpty an existing report with no layout gives null. A file
        /// that cannot be read is logged and gives null.
        /// </summary>
        public static ReportDocument FromFile(string fullPath, IDocument parent, bool bCreateNew = true, bool bCheckEmpty = true)
        {
            try
            {
                if (!File.Exists(fullPath))
                    return bCreateNew ? new ReportDocument { FullPath = fullPath, Parent = parent } : null;
                ReportDocument document;
                using (FileStream stream = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
                    document = new DataContractSerializer(typeof(ReportDocument)).ReadObject(stream) as ReportDocument;
                if (document == null || (bCheckEmpty && document.IsEmpty))
                    return null;
                document.FullPath = fullPath;
                document.Parent = parent;
                return document;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Cannot read the report {0}", fullPath), ex);
                return null;
            }
        }

        /// <summary>
        /// Writes the report to its file; with bCheckEmpty a report with no layout is not written.
        /// Returns whether it was written.
        /// </summary>
        public bool SaveToFile(bool bCheckEmpty)
        {
            if (bCheckEmpty && IsEmpty)
                return false;
            string folder = Path.GetDirectoryName(FullPath);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            using (FileStream stream = new FileStream(FullPath, FileMode.Create, FileAccess.Write))
                new DataContractSerializer(typeof(ReportDocument)).WriteObject(stream, this);
            NeedsSave = false;
            return true;
        }

        #region IDocument

        public event EventHandler Disposing;

        public void OnDisposing(object sender)
        {
            Disposing?.Invoke(sender, EventArgs.Empty);
        }

        public IDocument Parent { get; set; }

        public IList<IDocument> Childs => null;

        public string ProjectType => Parent != null ? Parent.ProjectType : string.Empty;

        public string Theme => Parent != null ? Parent.Theme : string.Empty;

        public Uri GetSpecialFolder(SpecialFolders specialFolder) => Parent?.GetSpecialFolder(specialFolder);

        public Uri MakeAbosoluteUri(Uri relative)
        {
            if (relative == null)
                return null;
            if (Parent != null)
                return Parent.MakeAbosoluteUri(relative);
            return relative.IsAbsoluteUri ? relative : new Uri(new Uri(Path.GetDirectoryName(Path.GetFullPath(FullPath)) + Path.DirectorySeparatorChar), relative);
        }

        public IDocument UpdateParentFromUri(Uri relative) => Parent != null ? Parent.UpdateParentFromUri(relative) : this;

        public Uri MakeRelativeUri(Uri absolute)
        {
            if (absolute == null)
                return null;
            if (Parent != null)
                return Parent.MakeRelativeUri(absolute);
            return absolute.IsAbsoluteUri ? new Uri(Path.GetDirectoryName(Path.GetFullPath(FullPath)) + Path.DirectorySeparatorChar).MakeRelativeUri(absolute) : absolute;
        }

        public string rootBase => Parent != null ? Parent.rootBase : Path.GetDirectoryName(FullPath);

        public string rootBaseDB => Parent != null ? Parent.rootBaseDB : string.Empty;

        public bool Protected => Parent != null && Parent.Protected;

        /// <summary>The project's id: a report belongs to its project.</summary>
        public Guid Id => Parent != null ? Parent.Id : Guid.Empty;

        public string Title => Path.GetFileNameWithoutExtension(FullPath ?? string.Empty);

        public string FilePath => FullPath;

        /// <summary>True while the report has no layout.</summary>
        public bool IsEmpty => reportData == null && reportDataXML == null;

        public bool IsRoot => false;

        public object GetService(Type serviceType) => Parent?.GetService(serviceType);

        #endregion

        /// <summary>Releases the parameters' tag bindings.</summary>
        public void Dispose()
        {
            OnDisposing(this);
            Parameters.Dispose();
        }
    }
}
