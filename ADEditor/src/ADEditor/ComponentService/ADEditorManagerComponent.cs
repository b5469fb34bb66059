using System;
using System.Collections.Generic;
using ADEditor.Document;
using DocumentManager.ComponentService;

namespace ADEditor.ComponentService
{
    /// <summary>
    /// Opens the alarm dispatcher settings of projects, one document per project file.
    /// </summary>
    public class ADEditorManagerComponent
    {
        private readonly Dictionary<string, ADEditorDocument> documents = new Dictionary<string, ADEditorDocument>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The settings document of the project (made when the project has none yet); null when
        /// it cannot be read. A document already open and not disposed is handed out again.
        /// </summary>
        public ADEditorDocument GetDocument(IDocument project)
        {
            string file = ADEditorDocument.GetFile(project.rootBase);
            ADEditorDocument document;
            if (documents.TryGetValue(file, out document) && !document.IsDisposed)
                return document;
            document = ADEditorDocument.FromFile(project.rootBase, project);
            if (document != null)
                documents[file] = document;
            return document;
        }
    }
}
