using System;
using OPCUAViewModel;

namespace WebNExTHMI.PlatformComponents
{
    /// <summary>An active alarm condition of a tag as a client lists it.</summary>
    public class ConditionData
    {
        public string nodeId;
        public string sourceName;
        public string conditionName;
        public DateTime time;
        public string message;
        public ushort severity;
        public bool isActive;
        public bool isAcked;
        public bool isConfirmed;
        public bool canAcknowledge;
        public bool canConfirm;

        public ConditionData(ConditionStateViewModel condition)
        {
            nodeId = condition.NodeIdString;
            sourceName = condition.SourceName;
            conditionName = condition.ConditionName;
            time = condition.Time;
            message = condition.Message;
            severity = condition.Severity;
            isActive = condition.IsActive;
            isAcked = condition.IsAcked;
            isConfirmed = condition.IsConfirmed;
            canAcknowledge = condition.IsEnableCallAcknowledge;
            canConfirm = condition.IsEnableCallConfirm;
        }
    }
}
