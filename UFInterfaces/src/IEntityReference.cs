using ViewModelLib;

namespace UFInterfaces
{
    /// <summary>
    /// Something that refers to entities of the address space (a screen, a map, a connection)
    /// and is shown in the entity trees.
    /// </summary>
    public interface IEntityReference
    {
        ImageSource CollapsedImageSource { get; }

        ImageSource ExpandedImageSource { get; }

        ContextMenu contextMenu { get; }

        object Tooltip { get; }

        object ContainedObject { get; }

        object EntityParent { get; }

        string TypeDefinitionString { get; }
    }
}
