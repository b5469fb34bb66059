using DocumentManager.ComponentService;
using MSSchedulerSettings.ComponentService;
using MSSchedulerSettings.Document;
using UFInterfaces;
using UFUserEditor.ComponentService;

namespace MSEditor.ComponentService
{
    /// <summary>
    /// The component of a project's scheduler document: it finds the document in the project's
    /// folder and gives its documents the user manager (for the roles an action is restricted to).
    /// </summary>
    public class SchedulerEditorManagerComponent : ComponentBase<ISchedulerEditorManager>, ISchedulerEditorManager, IUFInterfaceBase
    {
        void IUFInterfaceBase.Initialize()
        {
        }

        public UFUserEditorManagerComponent UserEditor => GetService(typeof(UFUserEditorManagerComponent)) as UFUserEditorManagerComponent;

        /// <summary>
        /// The connection string of the project's scheduler document; null when the project has
        /// none.
        /// </summary>
        public string LoadConfiguration(IDocument project)
        {
            if (project == null || string.IsNullOrEmpty(project.rootBase))
                return null;
            using (SchedulerEditorDocument document = SchedulerEditorDocument.FromFile(project.rootBase, null, project, false, false))
                return document?.ConnectionString;
        }
    }
}
