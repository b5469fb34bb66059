/*
 * Serializes and parses an 8-byte control block: a command byte, a message type byte, a 16-bit
 * offset, then a 32-bit length, with the multi-byte fields in BitConverter's host byte order. Pack
 * and Expand use the same field order, so an expanded block packs back to the bytes it came from.
 */
using System;
using System.Collections.Generic;

namespace GESRTP2
{
    public class Control : Packing.IPackable, Expansion.IExpandable
    {
        private Commands command;
        private MessageTypes messageType;
        private ushort mbOffset;
        private uint length;

        public Commands Command
        {
            get { return command; }
            set { command = value; }
        }

        public MessageTypes MessageType
        {
            get { return messageType; }
            set { messageType = value; }
        }

        public ushort MbOffset
        {
            get { return mbOffset; }
            set { mbOffset = value; }
        }

        public uint Length
        {
            get { return length; }
            set { length = value; }
        }

        public byte[] Pack()
        {
            List<byte> bytes = new List<byte>() { (byte)command, (byte)messageType };
            bytes.AddRange(BitConverter.GetBytes(mbOffset));
            bytes.AddRange(BitConverter.GetBytes(length));
            return bytes.ToArray();
        }

        public int Expand(byte[] DataArray, int Offset = 0)
        {
            int index = Offset;
            // Any byte value is accepted, even one that is not a defined Commands member.
            command = (Commands)DataArray[index];
            index++;
            messageType = (MessageTypes)DataArray[index];
            index++;
            mbOffset = BitConverter.ToUInt16(DataArray, index);
            index += 2;
            length = BitConverter.ToUInt32(DataArray, index);
            index += 4;
            // Returns the position just past the block, so Offset 4 gives 12 and the caller can
            // parse the next structure from there.
            return index;
        }
    }
}
