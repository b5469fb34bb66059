/*
 * Maps BACnet object properties to driver data types and link access, and turns a received
 * response buffer into tags through the job's SetJobData, appending them to the caller's item
 * list.
 */
using System;
using System.Collections.Generic;
using DriverCodeBase;
using DriverCodeBase.Enumerators;
using UFUAModel;
using static BACnet.BACnetEnums;

namespace BACnet
{
    public class BACnetProtocol
    {

        //set Data Type
        public static DataType DataType(ObjectTypes BACnetObjectType, PropertyIdentifier PropertyIdentifier, UInt16 ArrayIndex)
        {

            // A nonzero array index resolves the type by object type name, then property, then
            // application tag; index zero yields Int32.
            if (ArrayIndex != 0)
                return ApplicationTagDataType[ObjectPropertyTypeDictionary[BACnetObjectType.ToString()][PropertyIdentifier]];

            return UFUAModel.DataType.Int32;
        }

        public static LinkType AreaLinkType(string ObjectType, PropertyIdentifier Property)
        {
            // Properties flagged not writable become ReadOnly; all others become ReadWrite.
            return !ObjectPropertyWritableDictionary[ObjectType][Property] ? LinkType.ReadOnly : LinkType.ReadWrite;

        }

        public static bool ParseData(byte[] receivedbuffer, ref BACnetCommJob job, ref List<object> items)
        {
            List<DriverCodeBase.Tag> tags = new List<DriverCodeBase.Tag>();
            UInt32 bufferlenght = (UInt32)receivedbuffer.Length;

            bool bitToBool = job.isProtocolBool() && (job.TagsList[0].TagNode.DataType == Opc.Ua.DataTypes.Boolean || job.ElementNumber > 0);

            if (bitToBool)
            {
                // Each received byte carries eight values, so the length now counts bits.
                bufferlenght *= 8;
            }

            if (job.TotalJobSize < bufferlenght)
            {
                // Caps the count at the job size.
                bufferlenght = job.TotalJobSize;
            }

            byte[] buffer = new byte[job.TotalJobSize];
            if (bitToBool)//bit to bool
            {
                UInt16 j;
                UInt16 i = 0;
                for (j = 0; j < bufferlenght; j++)
                {
                    // Unpacks bits least significant first, one per byte; for 0x05, bits 0, 1 and
                    // 2 give 1, 0, 1.
                    buffer[j] = (byte)(((receivedbuffer[i / 8]) >> (i % 8)) & 1);
                    i++;
                }
            }
            else if (job.TagsList[0].TagNode.DataType == Opc.Ua.DataTypes.String)
            {
                // Strings pass the received buffer through unchanged, whatever its length.
                buffer = receivedbuffer;
            }
            else
            {
                Array.Copy(receivedbuffer, buffer, bufferlenght);
            }

            job.SetJobData(buffer, ref tags);

            items.AddRange(tags);

            return true;
        }
    }

}
