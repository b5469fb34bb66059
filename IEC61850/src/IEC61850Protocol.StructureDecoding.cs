/*
 * Turns the BER-encoded bytes of an MMS structure into tag values for a communication job.
 * DecodeTypedValue accepts only structures and hands them to DecodeSequenceData, which reads one
 * type byte at a time, steps over it and dispatches to a per-type decoder; nested structure
 * headers are skipped, so their items are consumed in the same flat pass. Each decoder reads a BER
 * length with BerDecodeLength, copies the content, stores the value with SetJobTagData, and
 * advances both the shared byte index and the tag index, so the Nth decoded item goes to the Nth
 * tag of the job. A null result from any decoder ends the whole pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DriverCodeBase;


namespace IEC61850
{
	
	public partial class IEC61850Protocol
	{


		/**
		 * \brief Routine to handle data of a given MMS data type, only structures are decoded
		 */

		private byte[] DecodeTypedValue(MMSDataTypes structDataType, uint structLength, byte[] structData, ref IEC61850CommJob commJob, ref uint tagIndex,
			ref List<Tag> commTagsList)
		{
			byte[] retVal;
			// Decoding starts at byte 0 of structData; anything other than a structure yields null
			// rather than an empty array.
			uint dataIndex = 0;

			if (structDataType == MMSDataTypes.Structure)
			{
				retVal = DecodeSequenceData(structLength, structData, ref commJob, ref dataIndex, ref tagIndex, ref commTagsList);
			}
			else
			{
				retVal = null;
			}

			return retVal;
		}

		/**
		 * \brief Routine to handle the items of a structure, one tag after the other
		 * 
		 * Decoding stops at the first item that cannot be decoded
		 */
		private byte[] DecodeSequenceData(uint structLength, byte[] structData, ref IEC61850CommJob commJob, ref uint index, ref uint tagIndex,
			ref List<Tag> commTagsList)
		{
			List<byte> retVal;
			byte[] cData;
			uint tagsCount;


			// Collects the bytes each decoder returns, in order, so the result is their
			// concatenation.
			retVal = new List<byte>();
			tagsCount = (uint)commJob.TagsList.Count();


			// Stops when every job tag has a value or the data runs out; setting tagIndex to
			// tagsCount is how the cases below break out early, and because tagIndex is passed by
			// ref the caller then sees it equal to the tag count.
			while (tagIndex < tagsCount && index < structLength)
			{
				cData = null;

				// Each case first steps over the type byte, so the decoders start at the length
				// field.
				switch (structData[index])
				{
					case 0x83:
						// boolean value
						index += 1;

						cData = DecodeBooleanTag(structLength, structData, ref commJob, ref index, ref tagIndex, ref commTagsList);
						if (cData != null)
						{
							retVal.AddRange(cData);
						}
						else
						{
							// A null result means the item could not be decoded, so no later item
							// is attempted.
							tagIndex = tagsCount;
						}
						break;

					case 0x84:
						// BIT STRING
						index += 1;

						cData = DecodeBitString(structLength, structData, ref commJob, ref index, ref tagIndex, ref commTagsList);
						if (cData != null)
						{
							retVal.AddRange(cData);
						}
						else
						{
							tagIndex = tagsCount;
						}
						break;

					case 0x85:
						// Integer
						index += 1;

						cData = DecodeSignedTagValue(structLength, structData, ref commJob, ref index, ref tagIndex, ref commTagsList);
						if (cData != null)
						{
							retVal.AddRange(cData);
						}
						else
						{
							tagIndex = tagsCount;
						}
						break;

					case 0x86:
						// Unsigned
						index += 1;

						cData = DecodeUnsignedTagValue(structLength, structData, ref commJob, ref index, ref tagIndex, ref commTagsList);
						if (cData != null)
						{
							retVal.AddRange(cData);
						}
						else
						{
							tagIndex = tagsCount;
						}
						break;

					case 0x87:
						// Floats
						index += 1;

						cData = DecodeFloatTag(structLength, structData, ref commJob, ref index, ref tagIndex, ref commTagsList);
						if (cData != null)
						{
							retVal.AddRange(cData);
						}
						else
						{
							tagIndex = tagsCount;
						}
						break;

					case 0x89:
						// Octet String
						index += 1;

						cData = DecodeOctetStringTag(structLength, structData, ref commJob, ref index, ref tagIndex, ref commTagsList);
						if (cData != null)
						{
							retVal.AddRange(cData);
						}
						else
						{
							tagIndex = tagsCount;
						}
						break;

					case 0x8A:
						// Visible String
					case 0x90:
						// MMS String
						index += 1;

						// Tags 0x8A and 0x90 share one decoder.
						cData = DecodeVisibleString(structLength, structData, ref commJob, ref index, ref tagIndex, ref commTagsList);
						if (cData != null)
						{
							retVal.AddRange(cData);
						}
						else
						{
							tagIndex = tagsCount;
						}
						break;

					case 0x8C:
						// Binary Time
						index += 1;

						// DecodeBinaryTime and DecodeUtcTime return null for tags that are not
						// strings, so such a tag also ends the pass.
						cData = DecodeBinaryTime(structLength, structData, ref commJob, ref index, ref tagIndex, ref commTagsList);
						if (cData != null)
						{
							retVal.AddRange(cData);
						}
						else
						{
							tagIndex = tagsCount;
						}
						break;

					case 0x91:
						// UTC Time
						index += 1;

						cData = DecodeUtcTime(structLength, structData, ref commJob, ref index, ref tagIndex, ref commTagsList);
						if (cData != null)
						{
							retVal.AddRange(cData);
						}
						else
						{
							tagIndex = tagsCount;
						}
						break;

					case 0xA2:
						// nested structure: skip its header, its items are decoded in this loop
						if (structLength - index >= 2)
						{
							index += 1;

							uint lenIndc;
							// Only the header, the type byte and the length field, is consumed;
							// the nested length does not bound the inner items, which later loop
							// iterations read against structLength.
							uint structureLength = BerDecodeLength(structData, index, structLength - index, out lenIndc);
							if (structureLength > 0)
							{
								index += lenIndc;
							}
							else
							{
								// An empty nested structure stops decoding, like an undecodable
								// item.
								tagIndex = tagsCount;
							}
						}
						else
						{
							tagIndex = tagsCount;
						}
						break;

					default:
						// unsupported data type, stop decoding
						tagIndex = tagsCount;
						break;
				}
			}

			return retVal.ToArray();
		}

		/**
		 * \brief Decode Bit string
		 * the first byte holds the number of unused bits
		 */
		private byte[] DecodeBitString(uint dataLength, byte[] data, ref IEC61850CommJob commJob, ref uint index,
			ref uint tagIndex, ref List<Tag> commTagsList)
		{
			byte[] retVal;
			int realLength;
			uint unusedBits, lenIndc, shiftedValue;

			retVal = null;
			// realLength stays -1 when the length is zero or the content runs past dataLength,
			// which yields null.
			realLength = -1;
			unusedBits = 0;

			if (dataLength - index < 1)
			{
				return retVal;
			}

			uint valueLength = BerDecodeLength(data, index, dataLength - index, out lenIndc);
			if (valueLength > 0)
			{
				index += lenIndc;
				if (dataLength >= index + valueLength)
				{
					// The first content byte is the count of unused trailing bits, so the bits
					// proper are one byte shorter than valueLength.
					unusedBits = data[index];
					index += 1;
					realLength = (int)valueLength - 1;
				}
			}

			if (realLength < 0)
			{
				return retVal;
			}

			if (realLength == 0)
			{
				// A bit string holding only the unused-bits byte gives an empty value; index is
				// already past that byte.
				retVal = new byte[0];
			}
			else
			{
				byte[] rawBits = new byte[realLength];
				System.Array.Copy(data, index, rawBits, 0, realLength);

				if (commJob.TagsList[(int)tagIndex].TagNode.DataType == Opc.Ua.DataTypes.String)
				{
					// String tags get a text form built by ConvertBitStringToAscii.
					retVal = ConvertBitStringToAscii((uint)realLength, rawBits, unusedBits);
				}
				else if (commJob.TagsList[(int)tagIndex].TagNode.ArrayDimension > 0)
				{
					// Array tags keep the raw bytes; only the last byte is shifted right by
					// unusedBits.
					retVal = new byte[realLength];
					System.Array.Copy(rawBits, 0, retVal, 0, realLength);

					uint lastByte = rawBits[realLength - 1];
					lastByte >>= (int)unusedBits;
					retVal[realLength - 1] = (byte)lastByte;
				}
				else if (realLength == 1)
				{
					retVal = new byte[realLength];

					byte firstByte = rawBits[0];
					firstByte >>= (int)unusedBits;
					retVal[0] = firstByte;
				}
				else if (realLength == 2)
				{
					// Two bytes are read big-endian and then shifted, e.g. 0xA5 0xC0 with 6 unused
					// bits gives 0xA5C0 >> 6 = 0x297, written in the machine byte order of
					// BitConverter.
					retVal = BitConverter.GetBytes((ushort)(((rawBits[0] << 8) + rawBits[1]) >> (int)unusedBits));
				}
				else
				{
					// more than 4 bytes will not be interpreted
					shiftedValue = 0;
					// Three or four bytes are packed big-endian into a uint before the shift, e.g.
					// 0x01 0x02 0x80 with 7 unused bits gives 0x010280 >> 7 = 0x205, returned as
					// four bytes.
					for (uint i = 0; i < realLength && i < 4; i++)
					{
						shiftedValue = ((shiftedValue << 8) | rawBits[i]);
					}

					shiftedValue >>= (int)unusedBits;
					retVal = BitConverter.GetBytes(shiftedValue);
				}

				// index skips all realLength bytes, including any not read into the value.
				index += (uint)realLength;
			}

			// Even an empty value is stored and counts as a decoded tag.
			commJob.SetJobTagData(retVal, (int)tagIndex, MMSDataTypes.BitString, ref commTagsList);
			tagIndex++;

			return retVal;
		}

		/**
		 * \brief Decode visible string
		 */
		private byte[] DecodeVisibleString(uint dataLength, byte[] data, ref IEC61850CommJob commJob, ref uint index,
			ref uint tagIndex, ref List<Tag> commTagsList)
		{
			byte[] retVal = null;
			// -1 marks a length that runs past dataLength; a zero length is a valid empty string.
			int visibleStringLength = -1;

			if (dataLength - index < 1)
			{
				return retVal;
			}

			uint lenIndc;
			uint valueLength = BerDecodeLength(data, index, dataLength - index, out lenIndc);
			if (valueLength > 0)
			{
				index += lenIndc;
				if (dataLength >= index + valueLength)
				{
					visibleStringLength = (int)valueLength;
				}
			}
			else
			{
				visibleStringLength = 0;
			}

			if (visibleStringLength < 0)
			{
				return retVal;
			}

			// An empty string is a zero-length, non-null array, so the caller keeps decoding.
			retVal = new byte[visibleStringLength];
			if (visibleStringLength > 0)
			{
				System.Array.Copy(data, index, retVal, 0, visibleStringLength);
				index += (uint)visibleStringLength;
			}
			else
			{
				// Steps over the zero length byte, which a zero length leaves unread above.
				index += 1;
			}

			commJob.SetJobTagData(retVal, (int)tagIndex, MMSDataTypes.VisibleString, ref commTagsList);
			tagIndex++;

			return retVal;
		}

		/**
		 * \brief Decode Binary time
		 */
		private byte[] DecodeBinaryTime(uint dataLength, byte[] data, ref IEC61850CommJob commJob, ref uint index,
			ref uint tagIndex, ref List<Tag> commTagsList)
		{
			byte[] retVal = null;
			// binaryTimeLength stays 0, and null is returned, when fewer than two bytes remain,
			// the length is zero or the content overruns dataLength.
			uint binaryTimeLength = 0;

			if (dataLength - index >= 2)
			{
				uint lenIndc;
				uint valueLength = BerDecodeLength(data, index, dataLength - index, out lenIndc);
				if (valueLength > 0)
				{
					index += lenIndc;
					if (dataLength >= index + valueLength)
					{
						binaryTimeLength = valueLength;
					}
				}
			}

			if (binaryTimeLength > 0)
			{
				byte[] rawTime = new byte[binaryTimeLength];
				System.Array.Copy(data, index, rawTime, 0, binaryTimeLength);

				// only tags of type string receive the time stamp
				if (commJob.TagsList[(int)tagIndex].TagNode.DataType == Opc.Ua.DataTypes.String)
				{
					// index passes the time content only when the value is stored; in the other
					// case the caller stops on the null result.
					retVal = BinaryTimeToAsciiBytes(binaryTimeLength, rawTime);
					index += binaryTimeLength;

					commJob.SetJobTagData(retVal, (int)tagIndex, MMSDataTypes.BinaryTime, ref commTagsList);
					tagIndex++;
				}
			}

			return retVal;
		}


		/**
		 * \brief Decode UTCTime
		 */
		private byte[] DecodeUtcTime(uint dataLength, byte[] data, ref IEC61850CommJob commJob, ref uint index,
			ref uint tagIndex, ref List<Tag> commTagsList)
		{
			byte[] retVal = null;
			// The same length checks as in DecodeBinaryTime apply; a failed check leaves
			// utcTimeLength at 0 and returns null.
			uint utcTimeLength = 0;

			if (dataLength - index >= 2)
			{
				uint lenIndc;
				uint valueLength = BerDecodeLength(data, index, dataLength - index, out lenIndc);
				if (valueLength > 0)
				{
					index += lenIndc;
					if (dataLength >= index + valueLength)
					{
						utcTimeLength = valueLength;
					}
				}
			}

			if (utcTimeLength > 0)
			{
				byte[] rawTime = new byte[utcTimeLength];
				System.Array.Copy(data, index, rawTime, 0, utcTimeLength);

				// only tags of type string receive the time stamp
				if (commJob.TagsList[(int)tagIndex].TagNode.DataType == Opc.Ua.DataTypes.String)
				{
					// The raw time bytes are turned into text by UtcTimeToAsciiBytes before being
					// stored as a UTCTime value.
					retVal = UtcTimeToAsciiBytes(utcTimeLength, rawTime);
					index += utcTimeLength;

					commJob.SetJobTagData(retVal, (int)tagIndex, MMSDataTypes.UTCTime, ref commTagsList);
					tagIndex++;
				}
			}

			return retVal;
		}
	}
}
