using System;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using Opc.Ua;

namespace DrariNex
{
    /// <summary>The text the server keeps for one alarm's status node between runs (062 builds
    /// the runtime-alarm store from this assembly's persistent classes, with TagPersistence).</summary>
    public class AlarmRuntimeSetting : XPObject
    {
        private NodeId alarmStatusNodeId;
        private string alarmText;

        public AlarmRuntimeSetting(Session session) : base(session) { }

        [ValueConverter(typeof(NodeIdConverter)), Size(255)]
        public NodeId AlarmStatusNodeId { get { return alarmStatusNodeId; } set { SetPropertyValue(nameof(AlarmStatusNodeId), ref alarmStatusNodeId, value); } }

        [Size(SizeAttribute.Unlimited)]
        public string AlarmText { get { return alarmText; } set { SetPropertyValue(nameof(AlarmText), ref alarmText, value); } }

        /// <summary>Stores a NodeId as its text ("ns=2;s=...").</summary>
        public class NodeIdConverter : ValueConverter
        {
            public override Type StorageType => typeof(string);
            public override object ConvertToStorageType(object value) => value?.ToString();
            public override object ConvertFromStorageType(object value) => value is string text && text.Length > 0 ? NodeId.Parse(text) : null;
        }
    }
}
