namespace UFInterfaces.Editors
{
    /// <summary>
    /// The editor of a tag's dynamic (per-tag) driver settings, which a driver checks an
    /// address against.
    /// </summary>
    public interface IDynamicSettingsEditing
    {
    }
}
