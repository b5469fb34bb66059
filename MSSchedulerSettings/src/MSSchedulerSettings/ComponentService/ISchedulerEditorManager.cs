using UFUserEditor.ComponentService;

namespace MSSchedulerSettings.ComponentService
{
    /// <summary>
    /// The scheduler editor's manager as its documents see it: the user manager that lists the
    /// roles an action may be restricted to.
    /// </summary>
    public interface ISchedulerEditorManager
    {
        UFUserEditorManagerComponent UserEditor { get; }
    }
}
