using System.Collections.Generic;
using DocumentManager.ComponentService;
using DocumentManager.ComponentService.Helpers;
using UFInterfaces;
using UFProjectManager;

namespace StringManager.ComponentService
{
    /// <summary>
    /// The cultures a project's texts are offered in and the texts of each. A project keeps no
    /// string table of its own in its folder (the runtime's translations live in the server's
    /// database), so the one culture offered is the project's and no text is translated.
    /// </summary>
    public class StringEditorManagerComponent : IUFInterfaceBase
    {
        void IUFInterfaceBase.Initialize()
        {
        }

        static UFProjectDocument Project(IDocument document)
        {
            return DocumentHelper.GetRootParent(document, false) as UFProjectDocument;
        }

        public IEnumerable<string> GetListAvailableCultures(IDocument document)
        {
            UFProjectDocument project = Project(document);
            return project == null ? new List<string>() : new List<string> { project.GetProjectCulture() };
        }

        /// <summary>The texts of the culture, by key: none.</summary>
        public IDictionary<string, string> GetListStringForCulture(IDocument document, string culture)
        {
            return new Dictionary<string, string>();
        }

        /// <summary>The culture the project's texts and numbers are shown in.</summary>
        public string GetActiveCulture(IDocument document, bool runtime)
        {
            return Project(document)?.GetProjectCulture();
        }
    }
}
