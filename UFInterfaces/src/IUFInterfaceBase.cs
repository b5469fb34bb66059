namespace UFInterfaces
{
    /// <summary>
    /// A platform component; its host calls Initialize when the component is added.
    /// </summary>
    public interface IUFInterfaceBase
    {
        void Initialize();
    }
}
