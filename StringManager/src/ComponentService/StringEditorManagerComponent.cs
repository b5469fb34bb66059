using System.Collections.Generic;
using System.Linq;
using DocumentManager.ComponentService;
using DocumentManager.ComponentService.Helpers;
using LanroTix.ComponentService;
using UFInterfaces;
using UFProjectManager;

namespace StringManager.ComponentService
{
    /// <summary>
    /// The cultures a project's texts are offered in and the texts of each. A project's texts are
    /// kept in its server document's database (StringModel), read through the server-configuration
    /// manager.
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

        /// <summary>Each culture's texts by key, as the project's server document holds them.</summary>
        static IDictionary<string, IDictionary<string, string>> Texts(IDocument document)
        {
            return (document?.GetService(typeof(ILanroTixManager)) as ILanroTixManager)?.GetStringLocales(document) ?? new Dictionary<string, IDictionary<string, string>>();
        }

        public IEnumerable<string> GetListAvailableCultures(IDocument document)
        {
            return Texts(document).Keys.ToList();
        }

        /// <summary>The texts of the culture, by key: none for a culture the project has no texts in.</summary>
        public IDictionary<string, string> GetListStringForCulture(IDocument document, string culture)
        {
            return culture != null && Texts(document).TryGetValue(culture, out IDictionary<string, string> texts) ? texts : new Dictionary<string, string>();
        }

        /// <summary>The culture the project's texts and numbers are shown in.</summary>
        public string GetActiveCulture(IDocument document, bool runtime)
        {
            return Project(document)?.GetProjectCulture();
        }
    }
}
