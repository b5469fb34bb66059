using DevExpress.Xpo;

namespace DriverCodeBase
{
    /// <summary>
    /// The stored settings of one driver tag (CommunicationDriver.CreateTagSettings): the node it
    /// serves and its dynamic settings.
    /// </summary>
    public class TagSettings : XPObject
    {
        private string nodeId;
        private string dynamicSettings;

        public TagSettings(Session session)
            : base(session)
        {
        }

        public TagSettings(Session session, Tag tag)
            : base(session)
        {
            nodeId = tag.TagNode.NodeId?.ToString();
            dynamicSettings = tag.TagNode.DynamicSettings;
        }

        protected TagSettings()
        {
        }

        public string NodeId
        {
            get { return nodeId; }
            set { SetPropertyValue(nameof(NodeId), ref nodeId, value); }
        }

        [Size(SizeAttribute.Unlimited)]
        public string DynamicSettings
        {
            get { return dynamicSettings; }
            set { SetPropertyValue(nameof(DynamicSettings), ref dynamicSettings, value); }
        }
    }
}
