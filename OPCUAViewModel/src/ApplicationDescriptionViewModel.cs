using ViewModelLib;

namespace OPCUAViewModel
{
    /// <summary>
    /// A server application in the connection tree; a connection made under one takes its title.
    /// </summary>
    public class ApplicationDescriptionViewModel : TreeViewItemViewModel
    {
        public ApplicationDescriptionViewModel(TreeViewItemViewModel parent)
            : base(parent, false)
        {
        }
    }
}
