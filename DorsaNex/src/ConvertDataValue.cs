/*
 * Stores OPC UA DataValue arrays as XML strings through XPO's ValueConverter and rebuilds them
 * when read; in both directions, null or wrong-typed input becomes null.
 */
using System;
using DevExpress.Xpo.Metadata;
using Opc.Ua;

namespace DorsaNex
{
    public class ConvertDataValue : ValueConverter
    {
        public override object ConvertFromStorageType(object value)
        {
            string xmlStreamString = value as string;
            // A non-string stored value reads back as null instead of throwing.
            if (xmlStreamString == null) return null;

            DataValue[] dataValues;
            dataValues = Utilities.XmlHelper.FromXml<DataValue[]>(xmlStreamString);

            return dataValues;
        }

        public override object ConvertToStorageType(object value)
        {
            //xmlstream to string format
            DataValue[] dataValuesSource = value as DataValue[];        
            // Only a DataValue[] is serialized; a single DataValue gives null.
            if (dataValuesSource == null) return null;

            string xmlStream;
            xmlStream = Utilities.XmlHelper.ToXml(dataValuesSource);

            return xmlStream;
        }

        public override Type StorageType
        {
            // Matches the XML string produced by ConvertToStorageType.
            get { return typeof(String); }
        }
    }
}
