using System;

namespace DocumentManager.ComponentService
{
    /// <summary>
    /// The component that opens, runs and stops the documents of one file type.
    /// </summary>
    public interface IDocumentManager
    {
        void Execute(Uri uri, IDocument parent, ExecutionMode mode, object Context);

        void PreTerminate(Uri uri, IDocument parent);

        void Terminate(Uri uri, IDocument parent);

        IDocument GetDocument(Uri uri);

        IDocument GetChildDocument(Uri uri);

        string TypeTitle { get; }

        string TypeLabel { get; }

        string TypeScheme { get; }

        /// <summary>
        /// The file extension of the documents, with its dot (".UFRecipe").
        /// </summary>
        string FileType { get; }

        string FileName { get; }

        string[] SaveAsFileExtensions { get; }

        /// <summary>
        /// True when the manager runs several documents of a project at once, and so is told
        /// when the project stops.
        /// </summary>
        bool isMultipleResource { get; }

        bool IsStartupControllerAware { get; }

        Type DocumentType { get; }
    }
}
