using System;
using System.Collections.Generic;

namespace DocumentManager.ComponentService
{
    /// <summary>
    /// A document of a project: a project, screen, recipe, server configuration, ... file. A
    /// document under a project resolves paths, folders and services through its Parent.
    /// </summary>
    public interface IDocument : IServiceProvider
    {
        event EventHandler Disposing;

        void OnDisposing(object sender);

        /// <summary>
        /// The document this one belongs to; null for a top document.
        /// </summary>
        IDocument Parent { get; set; }

        /// <summary>
        /// The documents below this one, or null when it holds none.
        /// </summary>
        IList<IDocument> Childs { get; }

        string ProjectType { get; }

        string Theme { get; }

        /// <summary>
        /// The folder of the given kind, or null when the document does not support it.
        /// </summary>
        Uri GetSpecialFolder(SpecialFolders specialFolder);

        Uri MakeAbosoluteUri(Uri relative);

        /// <summary>
        /// The document that a uri resolved against this one belongs to.
        /// </summary>
        IDocument UpdateParentFromUri(Uri relative);

        Uri MakeRelativeUri(Uri absolute);

        /// <summary>
        /// The base folder that relative paths start from.
        /// </summary>
        string rootBase { get; }

        string rootBaseDB { get; }

        bool Protected { get; }

        Guid Id { get; }

        string Title { get; }

        string FilePath { get; }

        bool IsEmpty { get; }

        /// <summary>
        /// True for a document that other documents resolve against (a project).
        /// </summary>
        bool IsRoot { get; }
    }
}
