namespace ViewModelLib
{
    /// <summary>
    /// A view model that stands in a tree under a parent item, with a title and the last message
    /// it reported.
    /// </summary>
    public abstract class TreeViewItemViewModel : ViewModelBase
    {
        string title;
        string lastMessage;

        protected TreeViewItemViewModel(TreeViewItemViewModel parent, bool lazyLoadChildren)
        {
            Parent = parent;
        }

        public TreeViewItemViewModel Parent { get; }

        public string Title
        {
            get { return title; }
            set
            {
                if (value == title)
                    return;
                title = value;
                OnPropertyChanged("Title");
            }
        }

        public string LastMessage
        {
            get { return lastMessage; }
            set
            {
                if (value == lastMessage)
                    return;
                lastMessage = value;
                OnPropertyChanged("LastMessage");
            }
        }
    }
}
