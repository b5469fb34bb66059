using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentManager.ComponentService;
using UFInterfaces;
using UFInterfaces.CoreHostComponents;

namespace UriResolver.ComponentService
{
    /// <summary>
    /// Lists the document managers among the components of its host and hands a document uri
    /// to the one registered for the file type.
    /// </summary>
    public class UriResolverComponent : ComponentBase<IUriRisolver>, IUriRisolver, IUFInterfaceBase
    {
        void IUFInterfaceBase.Initialize()
        {
        }

        public List<IDocumentManager> GetListInstalledDocumentManagers()
        {
            ComponentHost host = GetService(typeof(ComponentHost)) as ComponentHost;
            if (host == null)
                return new List<IDocumentManager>();
            return host.InternalComponents.Concat(host.Components).OfType<IDocumentManager>().ToList();
        }

        public IDocumentManager ResolveUri(Uri uri)
        {
            if (uri == null)
                return null;
            string extension = Path.GetExtension(uri.IsAbsoluteUri ? uri.LocalPath : uri.OriginalString);
            if (string.IsNullOrEmpty(extension))
                return null;
            return GetListInstalledDocumentManagers().FirstOrDefault(m => string.Equals(m.FileType, extension, StringComparison.OrdinalIgnoreCase));
        }
    }
}
