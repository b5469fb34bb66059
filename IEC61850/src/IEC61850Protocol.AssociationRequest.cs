/*
 * Builds a BER-encoded association request (tag 0x60) that wraps an already encoded request body,
 * together with helpers that size and encode integers as minimal ASN.1 byte strings. The request
 * builder works in two passes. The first pass adds up the exact content length from the station
 * and channel settings. The second pass writes into a buffer of exactly that size. Every length
 * term in the first pass must match the bytes the second pass writes.
 */
using System;
using System.Text;

namespace IEC61850
{
	public partial class IEC61850Protocol
	{
		// Communication primitives ///////////////////////////////////////////////////////

		public byte [] AddAssociationControlRequest (IEC61850Station station, IEC61850Channel channel,
		                                             byte [] requestDataPart)
		{
			// A null body yields null, and nothing is encoded or stored on the station or channel.
			if (requestDataPart == null)
				return null;

			byte [] calledApTitle		= EncodeObjectIdentifier (station.ApplicationID);
			uint calledApTitleLength	= (calledApTitle != null) ? (uint)calledApTitle.Length : 0u;

			byte [] clientIDBytes	= EncodeObjectIdentifier (channel.ClientApplicationID);
			uint clientIDLength	= (clientIDBytes != null) ? (uint)clientIDBytes.Length : 0u;

			// Stores the encoded identifiers on the station and channel before any length is
			// computed.
			station.SetApplicationIDArray (calledApTitle);
			channel.SetApplicationIDArray (clientIDBytes);

			// Application context name : A1 07 06 05 28 CA 22 02 03
			uint aarqLength	= 9;
			uint calledAEQualifierSize	= 0;

			if (calledApTitleLength > 0)
			{
				// The 4 covers the A2 and 06 tags plus one length octet for each, so it matches
				// the writes below only while both lengths fit in one octet.
				aarqLength	+= 4 + calledApTitleLength;
				calledAEQualifierSize		= CountUnsignedSignificantBytes (station.AEQualifier);
				aarqLength	+= 4 + calledAEQualifierSize;
			}

			uint callingAEQualifierSize = 0;

			if (clientIDLength > 0)
			{
				aarqLength	+= 4 + clientIDLength;
				callingAEQualifierSize = CountUnsignedSignificantBytes (channel.ClientAEQualifier);
				aarqLength	+= 4 + callingAEQualifierSize;
			}

			string password		= null;
			uint passwordLength	= 0;
			uint passwordLengthOctets	= 0;

			if (station.AuthenticationEnabled)
			{
				// The 11 counts 8A 02 04 80, 8B 03 52 03 01, and the AC and 80 tags, which is 4 +
				// 5 + 2.
				aarqLength	+= 11;
				password		= station.AuthenticationPassword;
				password		= password.Trim ();
				passwordLength		= (uint)password.Length;

				if (passwordLength > 0)
				{
					passwordLengthOctets	= GetBerLengthOctetCount (passwordLength);
					aarqLength	+= passwordLength + passwordLengthOctets;
					// Length octets for the AC content, which is the 80 tag plus the password's
					// length octets and the password bytes.
					aarqLength	+= GetBerLengthOctetCount (passwordLength + passwordLengthOctets + 1);
				}
				else
				{
					// Without a password only 8A 02 04 00 is written.
					aarqLength	-= 7;
				}
			}

			// User information : BE len 28 len 06 02 51 01 02 01 03 A0 len data
			uint userDataSize	= (uint)(requestDataPart.Length + 1);
			// The body plus its A0 tag and length octets, before the fixed seven bytes 06 02 51 01
			// 02 01 03 are added.
			userDataSize		+= GetBerLengthOctetCount ((uint)requestDataPart.Length);
			userDataSize		+= 7;
			uint externalSize	= userDataSize;
			// The 28 tag and its length octets wrap externalSize, and the result becomes the
			// content of BE.
			userDataSize		+= GetBerLengthOctetCount (externalSize) + 1;
			uint userInfoSize	= userDataSize;
			userDataSize		+= GetBerLengthOctetCount (userInfoSize) + 1;
			// An empty body adds no user information here and writes none below.
			if (requestDataPart.Length > 0)
				aarqLength	+= userDataSize;

			// One octet for the 0x60 tag, then its length octets, then the content.
			byte [] apc = new byte [1 + (int)aarqLength + (int)GetBerLengthOctetCount (aarqLength)];
			uint n = 0;

			void Append (byte [] data)
			{
				// Captures apc and n, so each call writes at the cursor and advances it past the
				// copied bytes.
				System.Array.Copy (data, 0, apc, n, data.Length);
				n += (uint)data.Length;
			}

			apc [n++] = 0x60;
			Append (BerEncoderLength ((int)aarqLength));

			// Application context name
			apc [n++] = 0xA1;
			apc [n++] = 0x07;
			apc [n++] = 0x06;
			apc [n++] = 0x05;
			apc [n++] = 0x28;
			apc [n++] = 0xCA;
			apc [n++] = 0x22;
			apc [n++] = 0x02;
			apc [n++] = 0x03;

			if (calledApTitleLength > 0)
			{
				// Called AP title
				apc [n++] = 0xA2;
				Append (BerEncoderLength ((int)calledApTitleLength + 2));
				apc [n++] = 0x06;
				Append (BerEncoderLength ((int)calledApTitleLength));
				Append (calledApTitle);

				// Called AE qualifier
				apc [n++] = 0xA3;
				Append (BerEncoderLength ((int)calledAEQualifierSize + 2));
				apc [n++] = 0x02;
				Append (BerEncoderLength ((int)calledAEQualifierSize));
				Append (UnsignedToMinimalBytes (station.AEQualifier));
			}

			if (clientIDLength > 0)
			{
				// Calling AP title
				apc [n++] = 0xA6;
				Append (BerEncoderLength ((int)clientIDLength + 2));
				apc [n++] = 0x06;
				Append (BerEncoderLength ((int)clientIDLength));
				Append (clientIDBytes);

				// Calling AE qualifier
				apc [n++] = 0xA7;
				Append (BerEncoderLength ((int)callingAEQualifierSize + 2));
				apc [n++] = 0x02;
				Append (BerEncoderLength ((int)callingAEQualifierSize));
				Append (UnsignedToMinimalBytes (channel.ClientAEQualifier));
			}

			if (station.AuthenticationEnabled)
			{
				// Sender ACSE requirements
				apc [n++] = 0x8A;
				apc [n++] = 0x02;
				apc [n++] = 0x04;

				if (passwordLength > 0)
				{
					apc [n++] = 0x80;

					// Mechanism name
					apc [n++] = 0x8B;
					apc [n++] = 0x03;
					apc [n++] = 0x52;
					apc [n++] = 0x03;
					apc [n++] = 0x01;

					// Calling authentication value
					apc [n++] = 0xAC;
					Append (BerEncoderLength ((int)(passwordLengthOctets + passwordLength) + 1));
					apc [n++] = 0x80;
					Append (BerEncoderLength ((int)passwordLength));

					// Each char is cast to a byte, so only its low eight bits are written, and the
					// count is chars, not encoded bytes.
					for (int i = 0 ; i < passwordLength ; i++) apc [n++] = (byte)password [i];
				}
				else
				{
					apc [n++] = 0x00;
				}
			}

			uint requestDataLength = (uint)requestDataPart.Length;

			if (requestDataLength > 0)
			{
				apc [n++] = 0xBE;
				Append (BerEncoderLength ((int)userInfoSize));
				apc [n++] = 0x28;
				Append (BerEncoderLength ((int)externalSize));
				apc [n++] = 0x06;
				apc [n++] = 0x02;
				apc [n++] = 0x51;
				apc [n++] = 0x01;
				apc [n++] = 0x02;
				apc [n++] = 0x01;
				apc [n++] = 0x03;
				apc [n++] = 0xA0;
				Append (BerEncoderLength ((int)requestDataLength));
				Append (requestDataPart);
			}

			return apc;
		}

		/// <summary>
		/// Returns the fewest two's-complement bytes that keep the sign, reading the last
		/// BitConverter byte as the most significant. For example, 128 gives 80 00 00 00, and the
		/// loop stops at index 1 because byte 0 has its high bit set, so the result is 2. For -1
		/// the result is 1.
		/// </summary>
		public uint AsnEncoderCheckLongSize(int intValue)
		{
			byte[] byteArray = BitConverter.GetBytes(intValue);
			int len = byteArray.Length - 1;
			byte check;
			while (len > 0)
			{
				check = byteArray[len];
				if (check == 0)
				{
					// A zero top byte can be dropped only if the next byte down does not set the
					// sign bit.
					if ((byteArray[len - 1] & 0x80) != 0)
						break;
				}
				else if (check == 0xFF)
				{
					if ((byteArray[len - 1] & 0x80) == 0)
						break;
				}
				else
					break;
				len--;
			}
			return ((uint)len + 1u);
		}

		/// <summary>
		/// Drops high zero bytes but keeps at least one, so 0 gives 1 and 256 (00 01 00 00) gives
		/// 2.
		/// </summary>
		public uint AsnEncoderCheckUnsignedSize(uint uintValue)
		{
			byte[] byteArray = BitConverter.GetBytes(uintValue);
			int len = byteArray.Length - 1;
			while (len > 0)
			{
				if (byteArray[len] != 0)
					break;
				len--;
			}

			return ((uint)len + 1u);
		}


		//*********************************************************************************						

		public byte[] AsnEncoderLong(int intValue)
		{
			byte[] byteValue = BitConverter.GetBytes(intValue);

			// Trims in the same way as AsnEncoderCheckLongSize. For -129 (7F FF FF FF), i stops at
			// 1 because 0x7F has a clear high bit.
			int i = byteValue.Length - 1;
			while ((i > 0) &&
				(((byteValue[i] == 0) && ((byteValue[i - 1] & 0x80) == 0)) ||
				((byteValue[i] == 0xFF) && ((byteValue[i - 1] & 0x80) != 0))))
			{
				i--;
			}

			byte[] byteAsnValue = new byte[i + 1];
			// Copies the kept bytes in reverse, most significant first, so 128 becomes 00 80 and
			// -129 becomes FF 7F.
			for (int j = 0; i >= 0; i--, j++)
			{
				byteAsnValue[j] = byteValue[i];
			}
			return byteAsnValue;
		}
	}
}
