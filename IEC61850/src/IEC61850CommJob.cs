using System;
using System.Collections.Generic;
using DriverCodeBase;

namespace IEC61850
{
    /// <summary>
    /// The job of a tag: the MMS variable (logical device and item id) it reads or writes, the MMS
    /// type of its value and the request last built for it.
    /// </summary>
    public class IEC61850CommJob : CommJob
    {
        private readonly object lockList = new object();

        public IEC61850CommJob(Station station, Tag tag, IEC61850DynTagSettings settings) : base(station, tag)
        {
            LogicalDeviceName = settings.LogicalDeviceName;
            MMSDataItemId = settings.MMSDataItemId;
            MMSDataType = settings.MMSDataType;
            RequestType = RequestTypes.ReadValue;
        }

        /// <summary>The job's station, the IED server.</summary>
        public new IEC61850Station Station
        {
            get { return base.Station as IEC61850Station; }
        }

        public string LogicalDeviceName { get; set; }

        public string MMSDataItemId { get; set; }

        public MMSDataTypes MMSDataType { get; set; }

        public RequestTypes RequestType { get; set; }

        /// <summary>Whether the job reads (it is no write job).</summary>
        public bool ReadRequest()
        {
            return !IsWrite;
        }

        /// <summary>The object that guards the job's tags while a reply is decoded into them.</summary>
        public object retLockList()
        {
            return lockList;
        }

        /// <summary>
        /// Puts a decoded member of a structure into the job's tag at tagIndex (its bytes in the
        /// tag's own type, as for SetJobData); the tag is added to changed when its value changed.
        /// </summary>
        public void SetJobTagData(byte[] data, int tagIndex, MMSDataTypes type, ref List<Tag> changed)
        {
            if (data == null || tagIndex < 0 || tagIndex >= TagsList.Count)
                return;
            SetTagData(TagsList[tagIndex], data, DateTime.UtcNow, changed);
        }

        /// <summary>Bytes of the encoded value to write (without tag and length), or -1 when it cannot be encoded.</summary>
        public int CalculateWriteDataMMSLength()
        {
            byte[] data = new IEC61850Protocol().EncodeWriteValue(this);
            return data == null ? -1 : data.Length;
        }
    }
}
