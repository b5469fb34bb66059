using System;
using System.Collections.Generic;
using DocumentManager.ComponentService;

namespace UriResolver.ComponentService
{
    /// <summary>
    /// Finds the document manager for a document uri.
    /// </summary>
    public interface IUriRisolver
    {
        /// <summary>
        /// The document managers installed in the host, in the order they were added.
        /// </summary>
        List<IDocumentManager> GetListInstalledDocumentManagers();

        /// <summary>
        /// The installed manager whose file type is the extension of the uri's path, or null.
        /// </summary>
        IDocumentManager ResolveUri(Uri uri);
    }
}
