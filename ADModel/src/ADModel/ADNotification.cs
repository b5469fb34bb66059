using System;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using Opc.Ua;
using UFUAModel;

namespace ADModel
{
    /// <summary>What a notification watches: a tag, or the alarms of an area (sent to users).</summary>
    public enum NotificationTypes
    {
        Tag,
        User
    }

    /// <summary>
    /// A notification: the item it watches (a tag reference as XML, or the alarms of the area
    /// named by AlarmName), the plug-in that delivers it and the user or role it goes to. One
    /// with no ADFolderAss is at the root.
    /// </summary>
    public class ADNotification : UFUABaseObject
    {
        public ADNotification(Session session) : base(session) { }

        public NotificationTypes NotificationType { get => GetPropertyValue<NotificationTypes>(nameof(NotificationType)); set => SetPropertyValue(nameof(NotificationType), value); }

        /// <summary>The complete name of the area whose alarms are notified; empty for a tag.</summary>
        public string AlarmName { get => GetPropertyValue<string>(nameof(AlarmName)); set => SetPropertyValue(nameof(AlarmName), value); }

        /// <summary>The watched tag's entity reference, as XML.</summary>
        [Size(SizeAttribute.Unlimited)]
        public string NotificationItem { get => GetPropertyValue<string>(nameof(NotificationItem)); set => SetPropertyValue(nameof(NotificationItem), value); }

        public string NotificationItemName { get => GetPropertyValue<string>(nameof(NotificationItemName)); set => SetPropertyValue(nameof(NotificationItemName), value); }

        /// <summary>The NodeId of the plug-in that delivers the notification.</summary>
        public Guid PluginID { get => GetPropertyValue<Guid>(nameof(PluginID)); set => SetPropertyValue(nameof(PluginID), value); }

        public string PluginName { get => GetPropertyValue<string>(nameof(PluginName)); set => SetPropertyValue(nameof(PluginName), value); }

        /// <summary>The node of the user or role the notification goes to.</summary>
        [ValueConverter(typeof(NodeIdConverter))]
        public NodeId RecipientID { get => GetPropertyValue<NodeId>(nameof(RecipientID)); set => SetPropertyValue(nameof(RecipientID), value); }

        /// <summary>The name of the user or role the notification goes to.</summary>
        public string Recipient { get => GetPropertyValue<string>(nameof(Recipient)); set => SetPropertyValue(nameof(Recipient), value); }

        [Association("ADFolder-ADNotifications")]
        public ADFolder ADFolderAss { get => GetPropertyValue<ADFolder>(nameof(ADFolderAss)); set => SetPropertyValue(nameof(ADFolderAss), value); }
    }

    /// <summary>
    /// A folder of notifications; a folder with no ADFolderAss is at the root.
    /// </summary>
    public class ADFolder : UFUABaseObject
    {
        public ADFolder(Session session) : base(session) { }

        [Association("ADFolder-ADFolders")]
        public ADFolder ADFolderAss { get => GetPropertyValue<ADFolder>(nameof(ADFolderAss)); set => SetPropertyValue(nameof(ADFolderAss), value); }

        [Association("ADFolder-ADFolders"), Aggregated]
        public XPCollection<ADFolder> ADFolders => GetCollection<ADFolder>(nameof(ADFolders));

        [Association("ADFolder-ADNotifications"), Aggregated]
        public XPCollection<ADNotification> ADNotifications => GetCollection<ADNotification>(nameof(ADNotifications));
    }

    /// <summary>Stores a NodeId as its text ("ns=2;g=...").</summary>
    public class NodeIdConverter : ValueConverter
    {
        public override Type StorageType => typeof(string);

        public override object ConvertToStorageType(object value) => value?.ToString();

        public override object ConvertFromStorageType(object value) => value is string text && text.Length > 0 ? new NodeId(text) : null;
    }
}
