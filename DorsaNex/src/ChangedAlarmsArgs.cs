/*
 * Event arguments carrying an OPC UA NodeId with a list of AlarmStatus values; both fields are
 * public and mutable.
 */
using System;
using System.Collections.Generic;
using Opc.Ua;

namespace DorsaNex
{
    public class ChangedAlarmsArgs : EventArgs
    {
        public NodeId nodeId;
        public List<AlarmStatus> alarmsStatus;
    }
}
