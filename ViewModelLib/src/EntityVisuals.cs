namespace ViewModelLib
{
    /// <summary>
    /// The image an entity shows in a tree (collapsed or expanded). Not WPF's: the web HMI has
    /// no WPF, and every entity here returns none.
    /// </summary>
    public class ImageSource
    {
    }

    /// <summary>
    /// The context menu an entity offers. Not WPF's, for the same reason as ImageSource.
    /// </summary>
    public class ContextMenu
    {
    }
}
