namespace WebNExTHMI.PlatformComponents
{
    /// <summary>An entry of ServerAuditLogItem.Items (the server's audit log).</summary>
    public class AuditLogItem
    {
    }

    /// <summary>An entry of ServerAuditDataItemModel.Items (the audited values).</summary>
    public class AuditDataItemModel
    {
    }
}
