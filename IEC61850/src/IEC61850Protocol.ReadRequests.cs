/*
 * Builds MMS confirmed-request PDUs for read-value, variable-access-attributes,
 * named-variable-list-attributes and identify requests, and wraps them for sending. Each builder
 * first computes every nested BER length from the innermost strings outward, then allocates an
 * array of exactly that size and writes tags and lengths from the outside in, advancing one shared
 * write index. The public BuildReadRequest picks a builder by request type and adds the
 * presentation, session, COTP and ISO headers around the PDU. Two helpers turn a date string into
 * fixed-size big-endian time fields in a caller-supplied buffer.
 */
using System;

namespace IEC61850
{
	public partial class IEC61850Protocol
	{
		/// <summary>
		/// Writes 6 bytes into serData: bytes 0-3 hold the milliseconds since midnight and bytes
		/// 4-5 hold the day count since 1984-01-01, both big-endian. It returns without writing if
		/// the string is empty, if utcTimeOffset is not 6, or if the date part fails to parse. For
		/// example, "1984-01-02 00:00:01.250" gives day 1 and 1250 ms, which is written as 00 00 04
		/// E2 00 01.
		/// </summary>
		private void EncodeBinaryTime(string dateTimeStr, ref byte[] serData, UInt32 utcTimeOffset)
		{
			DateTime startDateTime = DateTime.MinValue;
			DateTime dateTime;
			String ms = string.Empty;
			String datePart = string.Empty;

			if (String.IsNullOrWhiteSpace(dateTimeStr))
			{
				return;
			}
			if (utcTimeOffset != 6)
			{
				return;
			}

			Int32 pos = dateTimeStr.IndexOf('.');
			// A '.' at position 0 or at the end does not split the string, so the whole string
			// goes to DateTime.Parse.
			if (pos > 0 && pos < dateTimeStr.Length - 1)
			{
				datePart = dateTimeStr.Substring(0, pos);
				ms = dateTimeStr.Substring(pos + 1);
			}
			else
			{
				datePart = dateTimeStr;
			}

			try
			{
				dateTime = DateTime.Parse(datePart);
			}
			catch (Exception)
			{
				return;
			}
			UInt32 milisec = 0;
			// The digits after '.' are read as a whole number of milliseconds and added as 10000
			// ticks each, so ".250" adds 250 ms.
			if (!String.IsNullOrWhiteSpace(ms) && UInt32.TryParse(ms, out milisec))
			{
				TimeSpan fractionalTime = new TimeSpan((long)(10000UL * milisec));
				dateTime = dateTime + fractionalTime;
			}
			startDateTime = new DateTime(1984, 1, 1, 0, 0, 0);

			TimeSpan temporaryTimeSpan = dateTime - startDateTime;
			int day = temporaryTimeSpan.Days;
			TimeSpan daysTimeSpan = new TimeSpan(temporaryTimeSpan.Days, 0, 0, 0);
			TimeSpan millisecondsTimeSpan = temporaryTimeSpan - daysTimeSpan;
			// Whole days are subtracted first, so this value stays below 86,400,000 and fits in 32
			// bits.
			UInt32 miliseconds = (UInt32)millisecondsTimeSpan.TotalMilliseconds;
			UInt16 halfWord = 0;
			halfWord = (UInt16)(miliseconds >> 16);
			serData[0] = (byte)(halfWord >> 8);
			serData[1] = (byte)halfWord;
			halfWord = (UInt16)(miliseconds);
			serData[2] = (byte)(halfWord >> 8);
			serData[3] = (byte)halfWord;
			// The day count is cast to 16 bits, so only counts up to 65535 are kept.
			UInt16 t = (UInt16)day;
			serData[4] = (byte)(t >> 8);
			serData[5] = (byte)(t);
		}


		/// <summary>
		/// Writes 8 bytes into serData: bytes 0-3 hold the whole seconds since 1970-01-01
		/// big-endian, bytes 4-6 hold the number parsed after '.' as a 24-bit big-endian value, and
		/// byte 7 is set to 10. It writes nothing unless utcTimeOffset is 8 and the date part
		/// parses. For example, "1970-01-01 00:01:40.250" gives 00 00 00 64 00 00 FA 0A.
		/// </summary>
		private void EncodeUtcTimestamp(string dateTimeStr, ref byte[] serData, UInt32 utcTimeOffset)
		{
			DateTime   startDateTime                        = DateTime.MinValue;
			DateTime   dateTime                             ;
			String     ms                                   = string.Empty;
			String     datePart                             = string.Empty;
			UInt32     milisec                              = 0;

			if (String.IsNullOrWhiteSpace(dateTimeStr))
			{
				return;
			}
			if (utcTimeOffset != 8)
			{
				return;
			}

			Int32      pos                                  = dateTimeStr.IndexOf('.');
			if (pos > 0 && pos < dateTimeStr.Length - 1)
			{
				datePart                             = dateTimeStr.Substring(0, pos);
				ms                                   = dateTimeStr.Substring(pos + 1);
			}
			else
			{
				datePart                             = dateTimeStr;
			}

			try
			{
				// DateTime.Parse uses the current culture, and the result is subtracted from the
				// epoch without any time-zone conversion.
				dateTime                             = DateTime.Parse(datePart);
			}
			catch (Exception )
			{
				return ;
			}

			if (!String.IsNullOrWhiteSpace(ms) && UInt32.TryParse(ms, out milisec))
			{
				ulong miliseconds_i = 10000 * (ulong)milisec;
				TimeSpan fractionalTime = new TimeSpan((long)(miliseconds_i));
				dateTime = dateTime + fractionalTime;
			}

			startDateTime = new DateTime(1970, 1, 1, 0, 0, 0);

			TimeSpan temporaryTimeSpan = dateTime - startDateTime;
			// The fraction added above is dropped by this cast, so the seconds field holds only
			// whole seconds.
			UInt32 Seconds = (UInt32)temporaryTimeSpan.TotalSeconds;
			UInt16 halfWord = 0;
			halfWord = (UInt16)(Seconds >> 16);
			serData[0] = (byte)(halfWord >> 8);
			serData[1] = (byte)(halfWord);
			halfWord = (UInt16)Seconds;
			serData[2] = (byte)(halfWord >> 8);
			serData[3] = (byte)(halfWord);
			// The parsed fraction digits are written as they are, not recomputed from the time
			// span.
			serData[4] = (byte)(milisec >> 16);
			serData[5] = (byte)(milisec >> 8);
			serData[6] = (byte)milisec;
			serData[7] = 10;
		}

		/// <summary>
		/// Overwrites the job's RequestType with ReadValue before calling GetRequestType, so the
		/// job is changed by this call.
		/// </summary>
		public Byte[] BuildReadRequest(IEC61850CommJob job, UInt32 invokeID)
		{
			RequestTypes type;
			job.RequestType = RequestTypes.ReadValue;
			type = GetRequestType(job);

			return BuildReadRequest(job.MMSDataItemId, job.LogicalDeviceName, type, invokeID);
		}
		/// <summary>
		/// Returns null when no PDU is built for the request type. Any type not listed here falls
		/// through to a plain read of the named value.
		/// </summary>
		public Byte[] BuildReadRequest(String mmsDataItemId, String LogicalDeviceName, RequestTypes requestType, UInt32 invokeID)
		{
			byte[] pdu   = null;
			byte[] userData = null;
			byte[] sessionData = null;
			byte[] cotpData = null;

			switch (requestType)
			{
				case RequestTypes.ReadDataSet            :
					{
						break;
					}
				case RequestTypes.ReadDataSetDirectory   :
					{
						pdu = BuildNamedVariableListAttributesRequest(mmsDataItemId, LogicalDeviceName, invokeID);
						break;
					}
				case RequestTypes.ReadVariableAccessAttributes :
					{
						pdu = BuildVariableAccessAttributesRequest(mmsDataItemId, LogicalDeviceName, invokeID);
						break;
					}
				case RequestTypes.ReadIdentify           :
					{
						pdu = BuildIdentifyRequest( invokeID);
						break;
					}
				default:
					{
						pdu = BuildReadValueRequest(mmsDataItemId, LogicalDeviceName, invokeID);
						break;
					}
			}

			if (pdu == null)
			{
				return null;
			}

			// The wrapping order is fixed: the presentation user data, the session header, then
			// the COTP header, then the ISO header outermost.
			userData = AddPresentationUserData(pdu);
			sessionData = AddSessionDataHeader(userData);

			cotpData = AddCOTPHeader(sessionData);
			return AddISOHeader(cotpData);
		}

		/// <summary>
		/// Builds a read request for one domain-specific variable. Each layer's length is its
		/// content plus its length octets plus one tag byte, worked outward. For example, domain
		/// "LD0" and item "LLN0$ST" give string elements of 5 and 9 bytes, so domainSpecificLen is
		/// 14, objectNameLen 16, sequenceLen 18, listOfVariableLen 20, accessSpecLen 22 and readLen
		/// 24.
		/// </summary>
		private Byte[] BuildReadValueRequest(String mmsDataItemId, String LogicalDeviceName, UInt32 invokeID)
		{
			UInt32 mmsDataItemIdLen         = (UInt32)mmsDataItemId.Length;
			UInt32 domainIdLen              = (UInt32)LogicalDeviceName.Length;
			UInt32 domainSpecificLen        = 0;
			UInt32 objectNameLen            = 0;
			UInt32 sequenceLen              = 0;
			UInt32 listOfVariableLen        = 0;
			UInt32 accessSpecLen            = 0;
			UInt32 readLen                  = 0;
			UInt32 invokeIdLen              = 0;
			UInt32 requestLen               = 0;
			UInt32 total                    = 0;

			Int32 loop1 = 0;
			Int32 loop2 = 0;

			byte[] pdu = null;

			domainSpecificLen  = mmsDataItemIdLen + GetBerLengthOctetCount(mmsDataItemIdLen) + 1;
			domainSpecificLen += domainIdLen + GetBerLengthOctetCount(domainIdLen) + 1;
			objectNameLen      = domainSpecificLen + GetBerLengthOctetCount(domainSpecificLen) + 1;
			sequenceLen        = objectNameLen + GetBerLengthOctetCount(objectNameLen) + 1;
			listOfVariableLen  = sequenceLen + GetBerLengthOctetCount(sequenceLen) + 1;
			accessSpecLen      = listOfVariableLen + GetBerLengthOctetCount(listOfVariableLen) + 1;
			readLen            = accessSpecLen + GetBerLengthOctetCount(accessSpecLen) + 1;

			// The invoke ID is cast to Int32 before encoding, so values above Int32.MaxValue are
			// encoded as negative.
			byte[] invokeIdBytes = AsnEncoderLong((Int32)invokeID);
			invokeIdLen = (UInt32)invokeIdBytes.Length;
			requestLen  = readLen + GetBerLengthOctetCount(readLen) + 1;
			requestLen += invokeIdLen + GetBerLengthOctetCount(invokeIdLen) + 1;

			// The outer tag byte plus its length octets plus requestLen sizes the buffer exactly;
			// each write below must match the lengths computed above, or indexing will overrun or
			// leave bytes unused.
			pdu = new byte[1 + requestLen + GetBerLengthOctetCount(requestLen)];
			total = 0;
			// 0xA0 opens the confirmed request, and tag 2 below is the INTEGER invoke ID.
			pdu[total++] = 160;
			WriteBerLength(ref pdu, ref total, requestLen);
			pdu[total++] = 2;
			WriteBerLength(ref pdu, ref total, invokeIdLen);
			Array.Copy(invokeIdBytes, 0, pdu, total, invokeIdLen);
			total = total + invokeIdLen;

			// From here the nesting is read (0xA4), variable access specification (0xA1), list of
			// variables (0xA0), SEQUENCE (0x30), object name (0xA0), then domain-specific (0xA1),
			// matching the order of the length sums.
			pdu[total++] = 164;
			WriteBerLength(ref pdu, ref total, readLen);
			pdu[total++] = 161;
			WriteBerLength(ref pdu, ref total, accessSpecLen);
			pdu[total++] = 160;
			WriteBerLength(ref pdu, ref total, listOfVariableLen);
			pdu[total++] = 48;
			WriteBerLength(ref pdu, ref total, sequenceLen);
			pdu[total++] = 160;
			WriteBerLength(ref pdu, ref total, objectNameLen);
			pdu[total++] = 161;
			WriteBerLength(ref pdu, ref total, domainSpecificLen);

			// Tag 26 is a VisibleString. The domain ID must come before the item ID. Each char is
			// cast to a byte, and lengths count chars, so only single-byte characters encode
			// correctly.
			pdu[total++] = 26;
			WriteBerLength(ref pdu, ref total, domainIdLen);
			for (loop1 = 0; loop1 < LogicalDeviceName.Length; loop1++)
			{
				pdu[total++] = (byte)LogicalDeviceName[loop1];
			}

			pdu[total++] = 26;
			WriteBerLength(ref pdu, ref total, mmsDataItemIdLen);
			for (loop2 = 0; loop2 < mmsDataItemId.Length; loop2++)
			{
				pdu[total++] = (byte)mmsDataItemId[loop2];
			}

			return pdu;
		}

		/// <summary>
		/// Same layout as BuildReadValueRequest but with fewer layers: tag 166, then the
		/// object name, then the domain-specific pair.
		/// </summary>
		private Byte[] BuildVariableAccessAttributesRequest(String mmsDataItemId, String LogicalDeviceName, UInt32 invokeID)
		{
			UInt32 mmsDataItemIdLen  = (UInt32)mmsDataItemId.Length;
			UInt32 domainIdLen       = (UInt32)LogicalDeviceName.Length;
			UInt32 domainSpecificLen = 0;
			UInt32 objectNameLen     = 0;
			UInt32 attributesLen     = 0;
			UInt32 invokeIdLen       = 0;
			UInt32 requestLen        = 0;
			UInt32 total             = 0;

			int loop1 = 0;
			int loop2 = 0;

			byte[] pdu = null;

			domainSpecificLen  = mmsDataItemIdLen + GetBerLengthOctetCount(mmsDataItemIdLen) + 1;
			domainSpecificLen += domainIdLen + GetBerLengthOctetCount(domainIdLen) + 1;
			objectNameLen      = domainSpecificLen + GetBerLengthOctetCount(domainSpecificLen) + 1;
			attributesLen      = objectNameLen + GetBerLengthOctetCount(objectNameLen) + 1;

			byte[] invokeIdBytes = AsnEncoderLong((Int32)invokeID);
			invokeIdLen = (UInt32)invokeIdBytes.Length;
			requestLen  = attributesLen + GetBerLengthOctetCount(attributesLen) + 1;
			requestLen += invokeIdLen + GetBerLengthOctetCount(invokeIdLen) + 1;

			pdu = new byte[1 + requestLen + GetBerLengthOctetCount(requestLen)];
			total = 0;
			pdu[total++] = 160;
			WriteBerLength(ref pdu, ref total, requestLen);
			pdu[total++] = 2;
			WriteBerLength(ref pdu, ref total, invokeIdLen);
			Array.Copy(invokeIdBytes, 0, pdu, total, invokeIdLen);
			total = total + invokeIdLen;

			pdu[total++] = 166;
			WriteBerLength(ref pdu, ref total, attributesLen);
			pdu[total++] = 160;
			WriteBerLength(ref pdu, ref total, objectNameLen);
			pdu[total++] = 161;
			WriteBerLength(ref pdu, ref total, domainSpecificLen);

			pdu[total++] = 26;
			WriteBerLength(ref pdu, ref total, domainIdLen);
			for (loop1 = 0; loop1 < LogicalDeviceName.Length; loop1++)
			{
				pdu[total++] = (byte)LogicalDeviceName[loop1];
			}

			pdu[total++] = 26;
			WriteBerLength(ref pdu, ref total, mmsDataItemIdLen);
			for (loop2 = 0; loop2 < mmsDataItemId.Length; loop2++)
			{
				pdu[total++] = (byte)mmsDataItemId[loop2];
			}
			return pdu;
		}

		/// <summary>
		/// Same scheme as the other builders with tag 0xAC, and the domain-specific pair placed
		/// directly under it, with no object-name layer.
		/// </summary>
		private Byte[] BuildNamedVariableListAttributesRequest(String mmsDataItemId, String LogicalDeviceName, UInt32 invokeID)
		{
			UInt32 mmsDataItemIdLen  = (UInt32)mmsDataItemId.Length;
			UInt32 domainIdLen       = (UInt32)LogicalDeviceName.Length;
			UInt32 domainSpecificLen = 0;
			UInt32 attributesLen     = 0;
			UInt32 invokeIdLen       = 0;
			UInt32 requestLen        = 0;
			UInt32 total             = 0;

			int loop1 = 0;
			int loop2 = 0;

			byte[] pdu = null;

			domainSpecificLen  = mmsDataItemIdLen + GetBerLengthOctetCount(mmsDataItemIdLen) + 1;
			domainSpecificLen += domainIdLen + GetBerLengthOctetCount(domainIdLen) + 1;
			attributesLen      = domainSpecificLen + GetBerLengthOctetCount(domainSpecificLen) + 1;

			byte[] invokeIdBytes = AsnEncoderLong((Int32)invokeID);
			invokeIdLen = (UInt32)invokeIdBytes.Length;
			requestLen  = attributesLen + GetBerLengthOctetCount(attributesLen) + 1;
			requestLen += invokeIdLen + GetBerLengthOctetCount(invokeIdLen) + 1;

			pdu = new byte[1 + requestLen + GetBerLengthOctetCount(requestLen)];
			total = 0;
			pdu[total++] = 160;
			WriteBerLength(ref pdu, ref total, requestLen);
			pdu[total++] = 2;
			WriteBerLength(ref pdu, ref total, invokeIdLen);
			Array.Copy(invokeIdBytes, 0, pdu, total, invokeIdLen);
			total = total + invokeIdLen;

			pdu[total++] = 172;
			WriteBerLength(ref pdu, ref total, attributesLen);
			pdu[total++] = 161;
			WriteBerLength(ref pdu, ref total, domainSpecificLen);

			pdu[total++] = 26;
			WriteBerLength(ref pdu, ref total, domainIdLen);
			for (loop1 = 0; loop1 < LogicalDeviceName.Length; loop1++)
			{
				pdu[total++] = (byte)LogicalDeviceName[loop1];
			}

			pdu[total++] = 26;
			WriteBerLength(ref pdu, ref total, mmsDataItemIdLen);
			for (loop2 = 0; loop2 < mmsDataItemId.Length; loop2++)
			{
				pdu[total++] = (byte)mmsDataItemId[loop2];
			}
			return pdu;
		}

		/// <summary>
		/// identifyLen is 0, so the request holds only the invoke ID and an empty element tagged
		/// 130 (0x82), so its length follows from the invoke ID's length alone.
		/// </summary>
		private Byte[] BuildIdentifyRequest(  UInt32 invokeID)
		{
			UInt32 identifyLen = 0;
			UInt32 requestLen = 0;
			UInt32 invokeIdLen = 0;
			byte[] pdu = null;
			UInt32 index = 0;

			byte[] invokeIdBytes = AsnEncoderLong((Int32)invokeID);

			invokeIdLen = (UInt32)(invokeIdBytes.Length);

			requestLen  = identifyLen + GetBerLengthOctetCount(identifyLen) + 1;
			requestLen += invokeIdLen + GetBerLengthOctetCount(invokeIdLen) + 1;
			pdu = new byte[1 + requestLen + GetBerLengthOctetCount(requestLen)];


			pdu[index++] = 160;
			WriteBerLength(ref pdu, ref index, requestLen);
			pdu[index++] = 2;
			WriteBerLength(ref pdu, ref index, invokeIdLen);
			Array.Copy(invokeIdBytes, 0, pdu, index, invokeIdLen);
			index = index + invokeIdLen;

			pdu[index++] = 130;
			// Writes the zero length octet(s) for the empty identify element, which fills the last
			// bytes of the buffer.
			WriteBerLength(ref pdu, ref index, identifyLen);

			return pdu;
		}


	}
}
