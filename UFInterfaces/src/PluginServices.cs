namespace UFInterfaces
{
    /// <summary>
    /// The services a host offers to plug-ins. The hosts only create it.
    /// </summary>
    public class PluginServices
    {
    }
}
