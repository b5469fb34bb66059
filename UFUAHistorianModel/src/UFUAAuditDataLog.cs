using DevExpress.Xpo;

namespace UFUAHistorianModel
{
    /// <summary>A historized node; its recorded values are UFUAAuditDataItem rows whose DataLogRef
    /// is this Oid.</summary>
    [Persistent("UFUA_Data_AuditData_Logs")]
    public class UFUAAuditDataLog : XPObject
    {
        private string nodeId, name, historicalName, description;

        public UFUAAuditDataLog(Session session) : base(session) { }

        [Size(255), Indexed]
        public string NodeId { get { return nodeId; } set { SetPropertyValue(nameof(NodeId), ref nodeId, value); } }

        [Size(255)]
        public string Name { get { return name; } set { SetPropertyValue(nameof(Name), ref name, value); } }

        [Size(255)]
        public string HistoricalName { get { return historicalName; } set { SetPropertyValue(nameof(HistoricalName), ref historicalName, value); } }

        [Size(SizeAttribute.Unlimited)]
        public string Description { get { return description; } set { SetPropertyValue(nameof(Description), ref description, value); } }
    }
}
