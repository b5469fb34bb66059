/*
 * Encodes comma-separated object identifier strings into bytes, packs tag values into a bit array,
 * and turns a received buffer into a result code and parsed tags. ParseData is the entry point: it
 * checks that a caller-supplied first item is numeric, gets a response code, and for reads hands
 * the buffer to ParseJobMMSData before appending the collected tags. When items starts empty, a
 * failure is appended as a code. When items already holds values, items[0] is overwritten with the
 * code instead. EncodeObjectIdentifier sizes its buffer with CountArcs, so a string with no comma
 * after its first character yields null.
 */
using DriverCodeBase;
using IpDriverCodeBase;
using System.Collections.Generic;
using System.Linq;
using System;
using Utilities;
using Opc.Ua;

namespace IEC61850
{
    public partial class IEC61850Protocol
    {
		/// <summary>
		/// Uses at most the first ten arcs. Example "1,3,6,1" gives 1*40+3=43, then 6 and 1, so the
		/// result is {0x2B, 0x06, 0x01}.
		/// </summary>
		private byte[] EncodeObjectIdentifier(string stringedOid)
		{
			//calculate OID length
			uint octetLen = CountArcs(stringedOid);
			if (octetLen < 2)
			{
				return null;
			}
			if (octetLen > 10)
			{
				octetLen = 10;
			}

			string[] arrayStringedOid = stringedOid.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			if (null == arrayStringedOid)
			{
				return null;
			}

			uint[] octetBuf = new uint[octetLen];
			uint entry = 0;
			foreach (string eachOid in arrayStringedOid)
			{
				if (string.IsNullOrWhiteSpace(eachOid))
				{
					return null;
				}
				try
				{
					octetBuf[entry++] = Convert.ToUInt32(eachOid, 10);
				}
				catch
				{
					return null;
				}
				if (entry >= octetLen)
				{
					break;
				}
			}

			if (entry < 2)
			{
				return null;
			}
			octetLen = entry;

			List<byte> dataBuf = new List<byte>();
			entry = 0;

			//the first 2 entries are packed into a single byte
			uint result1 = octetBuf[entry++];
			uint result2 = octetBuf[entry++];
			result1 = result1 * 40 + result2;
			dataBuf.Add((byte)result1);

			//encode each remaining value into 7bit sections for packing into OID
			while (entry < octetLen)
			{
				result2 = octetBuf[entry++];

				uint offset = 0;
				// Counts the 7-bit groups the arc needs. For 840, 840>>7=6 and 6>>7=0, so there
				// are two groups.
				for (result1 = result2; result1 > 0; result1 >>= 7)
				{
					offset++;
				}
				// An arc of zero still takes one byte, 0x00.
				if (offset == 0)
				{
					offset = 1;
				}

				for (; offset > 0; offset--)
				{
					// Groups are written most significant first, with 0x80 set on all but the
					// last, so 840 (6*128+72) becomes 0x86, 0x48.
					result1 = (result2 >> (int)(7 * (offset - 1))); result1 &= 0x7F;

					if (offset > 1)
					{
						result1 += 0x80;
					}

					// Gives up with null rather than grow the output past MAX_OID_BYTE_SIZE bytes.
					if (dataBuf.Count() == MAX_OID_BYTE_SIZE)
					{
						return null;
					}
					dataBuf.Add((byte)result1);
				}
			}

			return dataBuf.ToArray();
		}
        /// <summary>
        /// Calculates length of OID that is passed as an argument
        /// </summary>
        /// <param name="oid">stringed oid to calc length of</param>
        /// <returns>the number of comma separated entries, 0 if there is no comma</returns>
        private uint CountArcs(string oid)
        {
            if (string.IsNullOrWhiteSpace(oid))
            {
                return 0;
            }

			// Only non-empty entries are counted, so "1,,3" gives 2, and a string starting with a
			// comma gives 0.
			if (oid.IndexOf(',') > 0)
			{
                string[] arrayOids = oid.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (arrayOids != null)
                {
					return (uint)arrayOids.Count();
				}
			}

			return 0;
        }

		/// <summary>
		/// Reports a length of 0 for every job.
		/// </summary>
		public UInt32 GetFrameLength(IEC61850CommJob job)
        {
            return 0;
        }

		/// <summary>
		/// Collects one 0/1 flag per scalar tag, or per element of an array tag, treating any value
		/// above zero as 1. It stops before a tag whose Size would pass MaxBitNumber. An array
		/// whose length differs from its dimension adds no flags.
		/// </summary>
		private UInt32 PackTagBits(List<Tag> TagArray, UInt16 MaxBitNumber, ref Byte[] Values)
		{
			Byte[] Val = new Byte[MaxBitNumber];
			if (Val==null)
				return 0;
			UInt32 n = 0;
			for (int i = 0; i < TagArray.Count&&n<MaxBitNumber; i++)
			{
				UInt32 size = TagArray[i].Size;
				if(size+n>MaxBitNumber)
					break;

				Object val = TagArray[i].Value.Value;
				UInt32 Dimension = TagArray[i].TagNode.ArrayDimension;
				if (Dimension == 0)
				{
					if (Convert.ToSingle(val) > 0)
						Val[n++] = 1;
					else
						Val[n++] = 0;
				}
				else
				{
					System.Array valArray = val as System.Array;
					if (valArray != null && valArray.GetLength(0)== Dimension)
					{
						for(uint a=0;a< Dimension;a++)
						{
							if (Convert.ToSingle(valArray.GetValue(a)) > 0)
								Val[n++] = 1;
							else
								Val[n++] = 0;
						}
					}
				}
			}
			if(n>0)
			{
				int bitlen = Values.GetLength(0);
				int k = 0;
				int bitindex = 0;
				// Flag k goes to byte k/8 at bit k%8, least significant first, and is added to
				// what Values already holds. The returned count can exceed the bits that fit in
				// Values.
				for(int i=0;k<n&&i<bitlen;k++)
				{
					if (Val[k] > 0)
						Values[i] += (Byte)(1 << bitindex);
					bitindex++;
					if(bitindex>7)
					{
						bitindex = 0;
						i++;
					}
				}
			}
			return n;
		}

		/// <summary>
		/// Ignores the buffer: 0 for read and write jobs, 1001 for any other request type.
		/// </summary>
		private static Int32 GetResponseCode(Byte[] receivebuffer, IEC61850CommJob job)
        {
			Int32 result;
			result = 1001;
			RequestTypes reqtype = job.RequestType;
			if(RequestTypes.ReadValue == reqtype)
				return 0;
			else if (RequestTypes.WriteValue == reqtype)
				return 0;
			return result;
        }

		public Byte[] ReverseBytes(Byte[] dataBuffer)
		{
			// Both null and empty input give null, not an empty array.
			if (dataBuffer == null)
				return null;
			if (dataBuffer.Length < 1)
				return null;
			Byte[] ReversedBytes = new Byte[dataBuffer.Length];
			int i = 0;
			for (Int32 index = dataBuffer.Length - 1; index >= 0; index--)
			{
				ReversedBytes[i++] = dataBuffer[index];
			}
			return ReversedBytes;
		}
		public bool ParseData(Byte[] receivebuffer, ref IEC61850CommJob job, ref List<Object> items)
        {
			int result;
			List<Tag> datatypelist = new List<Tag>();
			bool hasItems = items.Count > 0;
			bool isWrite = job.RequestType == RequestTypes.WriteValue;

			if (hasItems)
			{
				BuiltInType item = job.Station.GetBuiltInType(items[0].GetType());
				switch (item)
				{
					case BuiltInType.SByte:
					case BuiltInType.Byte:
					case BuiltInType.Int16:
					case BuiltInType.UInt16:
					case BuiltInType.Int32:
					case BuiltInType.UInt32:
					case BuiltInType.Int64:
					case BuiltInType.UInt64:
					case BuiltInType.Float:
					case BuiltInType.Double:
					case BuiltInType.Number:
					case BuiltInType.Integer:
					case BuiltInType.UInteger:
						break;
					default:
						return false;
				}
				// A read needs at least two items and a write one. Otherwise the code 11 is stored
				// in items[0].
				if (items.Count < (isWrite ? 1 : 2))
				{
					items[0] = 11;
					return false;
				}
			}

			result = GetResponseCode(receivebuffer, job);
			// With no caller items, a nonzero code is reported by appending it.
			if (result != 0 && !hasItems)
			{
				items.Add(result);
				return false;
			}
			if (hasItems)
			{
				items[0] = result;
			}

			RequestTypes reqtype = job.RequestType;
			// Writes need no parsing and count as success. Any other request type fails with 1001.
			if (RequestTypes.ReadValue == reqtype)
				result = (Int32)ParseJobMMSData(receivebuffer, hasItems, ref job, ref items, ref datatypelist);
			else if (RequestTypes.WriteValue == reqtype)
				result = 0;
			else
				result = 1001;

			if (result != 0 && !hasItems)
			{
				items.Add(result);
				return false;
			}
			if (hasItems)
			{
				items[0] = result;
			}
			// Without arguments ParseJobMMSData has already added the changed tags to items.
			if (hasItems && datatypelist.Count > 0)
			{
				items.AddRange(datatypelist);
			}
			return true;
        }
	}
}
