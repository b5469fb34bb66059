using System;
using Opc.Ua;

namespace WebNExTHMI.PlatformComponents
{
    /// <summary>
    /// One tag value as it is pushed to a client in UpdateValues: the client's id of the binding,
    /// the value with its status and time, and the node's access rights, range and unit.
    /// </summary>
    public class PushedData
    {
        public int id;
        public object value;
        public uint statusCode;
        public bool isGood;
        public DateTime sourceTimestamp;
        public bool isUserReadable;
        public bool isReadable;
        public bool isUserWritable;
        public bool isWritable;
        public double rangeLow;
        public double rangeHigh;
        public string displayName;
        public string description;

        public PushedData(DataValue dataValue, int id)
        {
            this.id = id;
            if (dataValue == null)
                return;
            value = dataValue.Value;
            statusCode = dataValue.StatusCode.Code;
            isGood = StatusCode.IsGood(dataValue.StatusCode);
            sourceTimestamp = dataValue.SourceTimestamp;
        }
    }

    /// <summary>One coordinate of a map pin: the screen it belongs to and whether it is the latitude.</summary>
    public class PushedMapData
    {
        public string screenUri;
        public bool islat;
        public double value;
    }
}
