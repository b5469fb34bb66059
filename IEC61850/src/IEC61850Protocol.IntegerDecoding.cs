/*
 * Decodes BER-encoded MMS octet-string and integer values from a received byte buffer and turns
 * each one into the bytes that its target tag's OPC UA data type expects. Each decode method reads
 * a BER length at offset itemCount through BerDecodeLength, copies the content bytes, moves
 * itemCount past them, stores the result with job.SetJobTagData and steps countInItem to the next
 * tag. Callers therefore share both cursors and must call these methods in tag order. The two
 * encode helpers read the tag's data type under the job's list lock and produce that type's bytes
 * with BitConverter, in host byte order.
 */
using System;
using System.Text;
using System.Net.Sockets;
using Opc.Ua;
using DevExpress.Xpo;
using Utilities;
using DriverCodeBase;
using IpDriverCodeBase;
using System.Collections.Generic;
using DriverBaseInterfaces;
using System.Net.NetworkInformation;

using UFUAModel;
using MSZ;


namespace IEC61850
{
    public partial class IEC61850Protocol
    {

		private byte[] DecodeOctetStringTag (uint length, byte[] value, ref IEC61850CommJob job, ref uint itemCount, ref uint countInItem, ref List<Tag> IDList)
		{
			byte[] retValue = null;
			int dataLength = -1;

			// Once every tag in the job has a value, return null and leave both cursors unchanged.
			lock (job.retLockList ())
			{
				if (countInItem >= job.TagsList.Count)
				{
					return (retValue);
				}
			}

			if ((length - itemCount) >= 1)
			{
				uint lengthSize = 0;
				uint contentLength = BerDecodeLength (value, itemCount, length - itemCount, out lengthSize);

				// A zero content length keeps dataLength at 0 and does not add lengthSize. A
				// length that runs past the buffer leaves dataLength at -1, so nothing is stored,
				// but itemCount has already moved past the length bytes.
				if (contentLength > 0)
				{
					itemCount += lengthSize;

					if (length >= (itemCount + contentLength))
					{
						dataLength = (int)contentLength;
					}
				}
				else
				{
					dataLength = 0;
				}

				if (dataLength >= 0)
				{
					byte[] rawData = new byte[dataLength];

					if (dataLength > 0)
					{
						Array.Copy (value, itemCount, rawData, 0, dataLength);
					}

					// String tags receive the result of BytesToHexAscii on the content bytes
					// instead of the raw bytes.
					if (job.TagsList [(int)countInItem].TagNode.DataType != Opc.Ua.DataTypes.String)
					{
						// Any other tag gets a copy of the content bytes, as for a plain octet
						// string.
						retValue = new byte[dataLength];

						if (dataLength > 0)
						{
							Array.Copy (rawData, 0, retValue, 0, dataLength);
						}
					}
					else
					{
						retValue = BytesToHexAscii ((uint)dataLength, rawData);
					}

					// An empty string moves itemCount by one, because lengthSize was not added for
					// it.
					if (dataLength > 0)
					{
						itemCount += (uint)dataLength;
					}
					else
					{
						itemCount += 1;
					}

					job.SetJobTagData(retValue, (int)countInItem, MMSDataTypes.OctetString, ref IDList);
					countInItem++;
				}
			}

			return (retValue);
		}

		/// <summary>
		/// Writes an unsigned value in the width of tag tagNum's data type and truncates it to fit.
		/// For example, 300 written to a Byte tag becomes 0x2C. It returns null when tagNum is out
		/// of range or the type is not one of the eight integer types below.
		/// </summary>
		private byte[] EncodeValueForTag (uint value, ref IEC61850CommJob job, int tagNum)
		{
			byte[] retData = null;
			// This default applies only while the index check passes, and it is replaced by the
			// tag's own type.
			uint dataType = Opc.Ua.DataTypes.UInt32;

			lock (job.retLockList ())
			{
				if (tagNum < job.TagsList.Count)
				{
					dataType = (uint)job.TagsList [tagNum].TagNode.DataType.Identifier;
				}
				else
				{
					return (null);
				}
			}

			switch (dataType)
			{
				case Opc.Ua.DataTypes.SByte:
				{
					retData = new byte[1];

					retData [0] = (byte)(sbyte)value;
					break;
				}

				case Opc.Ua.DataTypes.Byte:
				{
					retData = new byte[1];

					retData [0] = (byte)value;
					break;
				}

				case Opc.Ua.DataTypes.Int16:
				{
					retData = BitConverter.GetBytes ((short)value);
					break;
				}

				case Opc.Ua.DataTypes.UInt16:
				{
					retData = BitConverter.GetBytes ((ushort)value);
					break;
				}

				case Opc.Ua.DataTypes.Int32:
				{
					retData = BitConverter.GetBytes ((int)value);
					break;
				}

				case Opc.Ua.DataTypes.UInt32:
				{
					retData = BitConverter.GetBytes (value);
					break;
				}

				case Opc.Ua.DataTypes.Int64:
				{
					retData = BitConverter.GetBytes ((long)value);
					break;
				}

				case Opc.Ua.DataTypes.UInt64:
				{
					retData = BitConverter.GetBytes ((ulong)value);
					break;
				}
			}

			return (retData);
		}

		/// <summary>
		/// Does the same as EncodeValueForTag for a signed value. Narrow and unsigned types keep
		/// the two's-complement bits: on a little-endian host, -2 written to a UInt16 tag gives FE
		/// FF.
		/// </summary>
		private byte[] EncodeIntegerForTag (int value, ref IEC61850CommJob job, int tagNum)
		{
			byte[] retData = null;
			uint dataType = Opc.Ua.DataTypes.UInt32;

			lock (job.retLockList ())
			{
				if (tagNum < job.TagsList.Count)
				{
					dataType = (uint)job.TagsList [tagNum].TagNode.DataType.Identifier;
				}
				else
				{
					return (null);
				}
			}

			switch (dataType)
			{
				case Opc.Ua.DataTypes.SByte:
				{
					retData = new byte[1];

					retData [0] = (byte)(sbyte)value;
					break;
				}

				case Opc.Ua.DataTypes.Byte:
				{
					retData = new byte[1];

					retData [0] = (byte)value;
					break;
				}

				case Opc.Ua.DataTypes.Int16:
				{
					retData = BitConverter.GetBytes ((short)value);
					break;
				}

				case Opc.Ua.DataTypes.UInt16:
				{
					retData = BitConverter.GetBytes ((ushort)value);
					break;
				}

				case Opc.Ua.DataTypes.Int32:
				{
					retData = BitConverter.GetBytes (value);
					break;
				}

				case Opc.Ua.DataTypes.UInt32:
				{
					retData = BitConverter.GetBytes ((uint)value);
					break;
				}

				case Opc.Ua.DataTypes.Int64:
				{
					retData = BitConverter.GetBytes ((long)value);
					break;
				}

				case Opc.Ua.DataTypes.UInt64:
				{
					retData = BitConverter.GetBytes ((ulong)value);
					break;
				}
			}

			return (retData);
		}

		/// <summary>
		/// Reads a BER two's-complement integer of 1 to 4 content bytes and re-encodes it for the
		/// current tag.
		/// </summary>
		private byte[] DecodeSignedTagValue (uint length, byte[] value, ref IEC61850CommJob job, ref uint itemCount, ref uint countInItem, ref List<Tag> IDList)
		{
			byte[] retValue = null;
			uint dataLength = 0;
			MMSDataTypes castType = MMSDataTypes.Boolean;

			// At least two bytes must remain, enough for a length byte and one content byte.
			if ((length - itemCount) < 2)
			{
				return (retValue);
			}

			uint lengthSize = 0;
			uint contentLength = BerDecodeLength (value, itemCount, length - itemCount, out lengthSize);

			// Lengths of 0 or more than 4 leave dataLength at 0, so the method returns null
			// without moving countInItem.
			if ((contentLength >= 1) && (contentLength <= 4))
			{
				itemCount += lengthSize;

				if (length >= (itemCount + contentLength))
				{
					dataLength = contentLength;

					// The content width decides the cast type that is passed to SetJobTagData.
					if (contentLength == 1)
					{
						castType = MMSDataTypes.Integer8Bits;
					}
					else if (contentLength == 2)
					{
						castType = MMSDataTypes.Integer16Bits;
					}
					else
					{
						castType = MMSDataTypes.Integer32Bits;
					}
				}
			}

			if (dataLength == 0)
			{
				return (retValue);
			}

			byte[] rawData = new byte[dataLength];
			Array.Copy (value, itemCount, rawData, 0, dataLength);

			int retInt = 0;

			switch (castType)
			{
				case MMSDataTypes.Integer8Bits:
				{
					retInt = (sbyte)rawData [0];
					retValue = EncodeIntegerForTag (retInt, ref job, (int)countInItem);
					break;
				}

				case MMSDataTypes.Integer16Bits:
				{
					// BER content comes most-significant byte first. ReverseBytes is applied
					// before BitConverter reads it.
					retInt = BitConverter.ToInt16 (ReverseBytes (rawData), 0);
					retValue = EncodeIntegerForTag (retInt, ref job, (int)countInItem);
					break;
				}

				case MMSDataTypes.Integer32Bits:
				{
					if (dataLength == 4)
					{
						retInt = BitConverter.ToInt32 (ReverseBytes (rawData), 0);
						retValue = EncodeIntegerForTag (retInt, ref job, (int)countInItem);
					}
					else if (dataLength == 3)
					{
						// Three bytes have no BitConverter reader, so the value starts as -1 or 0
						// from the top bit to sign-extend it. For example, FF 85 10 shifts in to
						// 0xFFFF8510, which is -31472.
						if ((rawData [0] & 0x80) != 0x00)
						{
							retInt = -1;
						}
						else
						{
							retInt = 0x00;
						}

						for (uint i = 0; i < dataLength; i++)
						{
							retInt = (retInt << 8) | rawData [i];
						}

						retValue = EncodeIntegerForTag (retInt, ref job, (int)countInItem);
					}
					break;
				}

				default:
				{
					retValue = new byte[dataLength];
					Array.Copy (rawData, 0, retValue, 0, dataLength);
					break;
				}
			}

			// The cursors still advance when the encoder returned null, so the next value goes to
			// the next tag.
			itemCount += dataLength;

			if (retValue != null)
			{
				job.SetJobTagData(retValue, (int)countInItem, castType, ref IDList);
			}

			countInItem++;

			return (retValue);
		}

		/// <summary>
		/// Reads a BER unsigned integer of 1 to 4 content bytes and re-encodes it for the current
		/// tag with EncodeValueForTag.
		/// </summary>
		private byte[] DecodeUnsignedTagValue (uint length, byte[] value, ref IEC61850CommJob job, ref uint itemCount, ref uint countInItem, ref List<Tag> IDList)
		{
			byte[] retValue = null;
			uint dataLength = 0;
			MMSDataTypes castType = MMSDataTypes.Boolean;

			// This needs the same two-byte minimum and the same 1 to 4 length range as the signed
			// decoder.
			if ((length - itemCount) < 2)
			{
				return (retValue);
			}

			uint lengthSize = 0;
			uint contentLength = BerDecodeLength (value, itemCount, length - itemCount, out lengthSize);

			if ((contentLength >= 1) && (contentLength <= 4))
			{
				itemCount += lengthSize;

				if (length >= (itemCount + contentLength))
				{
					dataLength = contentLength;

					if (contentLength == 1)
					{
						castType = MMSDataTypes.UnsignedInteger8Bits;
					}
					else if (contentLength == 2)
					{
						castType = MMSDataTypes.UnsignedInteger16Bits;
					}
					else
					{
						castType = MMSDataTypes.UnsignedInteger32Bits;
					}
				}
			}

			if (dataLength == 0)
			{
				return (retValue);
			}

			byte[] rawData = new byte[dataLength];
			Array.Copy (value, itemCount, rawData, 0, dataLength);

			uint retInt = 0;

			switch (castType)
			{
				case MMSDataTypes.UnsignedInteger8Bits:
				{
					retInt = rawData [0];
					retValue = EncodeValueForTag (retInt, ref job, (int)countInItem);
					break;
				}

				case MMSDataTypes.UnsignedInteger16Bits:
				{
					retInt = BitConverter.ToUInt16 (ReverseBytes (rawData), 0);
					retValue = EncodeValueForTag (retInt, ref job, (int)countInItem);
					break;
				}

				case MMSDataTypes.UnsignedInteger32Bits:
				{
					if (dataLength > 4)
					{
						byte[] lastBytes = new byte[4];
						Array.Copy (value, value.Length - 4, lastBytes, 0, 4);
						retInt = BitConverter.ToUInt32 (ReverseBytes (lastBytes), 0);
						retValue = EncodeValueForTag (retInt, ref job, (int)countInItem);
					}
					else if (dataLength == 4)
					{
						retInt = BitConverter.ToUInt32 (ReverseBytes (rawData), 0);
						retValue = EncodeValueForTag (retInt, ref job, (int)countInItem);
					}
					else if (dataLength == 3)
					{
						// With no sign to extend, the three bytes are shifted in from zero. For
						// example, 01 00 00 gives 65536.
						retInt = 0;

						for (uint i = 0; i < dataLength; i++)
						{
							retInt = (retInt << 8) | rawData [i];
						}

						retValue = EncodeValueForTag (retInt, ref job, (int)countInItem);
					}
					break;
				}

				default:
				{
					retValue = new byte[dataLength];
					Array.Copy (rawData, 0, retValue, 0, dataLength);
					break;
				}
			}

			// The cursors move even when the result is null, so the tags stay aligned with the
			// values in the buffer.
			itemCount += dataLength;

			if (retValue != null)
			{
				job.SetJobTagData(retValue, (int)countInItem, castType, ref IDList);
			}

			countInItem++;

			return (retValue);
		}
	}
}
