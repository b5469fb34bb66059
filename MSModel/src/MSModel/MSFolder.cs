using DevExpress.Xpo;
using UFUAModel;

namespace MSModel
{
    /// <summary>
    /// A folder of scheduled actions; a folder with no MSFolderAss is at the root.
    /// </summary>
    public class MSFolder : UFUABaseObject
    {
        public MSFolder(Session session) : base(session) { }

        [Association("MSFolder-MSFolders")]
        public MSFolder MSFolderAss { get => GetPropertyValue<MSFolder>(nameof(MSFolderAss)); set => SetPropertyValue(nameof(MSFolderAss), value); }

        [Association("MSFolder-MSFolders"), Aggregated]
        public XPCollection<MSFolder> MSFolders => GetCollection<MSFolder>(nameof(MSFolders));

        [Association("MSFolder-MSScheduledActions"), Aggregated]
        public XPCollection<MSScheduledAction> MSScheduledActions => GetCollection<MSScheduledAction>(nameof(MSScheduledActions));

        /// <summary>The path of the folder from the root, "A/B".</summary>
        public string GetRelativeName() => MSFolderAss == null ? Name : MSFolderAss.GetRelativeName() + "/" + Name;
    }
}
