namespace UFInterfaces
{
    /// <summary>
    /// The service of the project manager component.
    /// </summary>
    public interface IUFProjectManager
    {
    }

    /// <summary>
    /// The service of the recipe editor manager component.
    /// </summary>
    public interface IRecipeEditorManager
    {
    }
}
