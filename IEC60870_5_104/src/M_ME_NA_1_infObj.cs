/*
 * Holds one measured value without a time tag: a signed 16-bit number plus a quality byte whose
 * bits are exposed as separate flags. Pack writes the value bytes and then the quality byte.
 * Expand reads them back in that same order from a shared buffer. initJobData fills only the
 * value, from a job's byte array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IEC60870_5_104
{
	public class M_ME_NA_1_infObj : infObj
	{
		/// <summary>
		/// Both fields start at zero, so a new object has every quality flag clear.
		/// </summary>
		short m_Value;
		byte m_Quality;

		public M_ME_NA_1_infObj() : base()
		{
			Init();
		}

		public Int16 Value
		{
			get
			{
				return m_Value;
			}
			set
			{
				m_Value = value;
			}
		}

		// OV - Overflow
		public bool OV
		{
			get
			{
				return ((m_Quality & 0x01) == 0x01);
			}
			set
			{
				// The mask clears bit 0 before the bool (0 or 1) is added, so the addition acts as
				// an OR; e.g. quality 0x80 with OV set to true becomes 0x81.
				m_Quality = (byte)(Convert.ToByte(value) + (m_Quality & 0xfe));
			}
		}

		// RES - Reserved
		public byte RES
		{
			get
			{
				// Bits 1 to 3 are returned unshifted, so results are even numbers from 0 to 14.
				return (byte)(m_Quality & 0x0e);
			}
			set
			{
				m_Quality = (byte)((m_Quality & 0xf1) | (value & 0x0e));
			}
		}

		// BL - Is blocked for transmission
		public bool BL
		{
			get
			{
				return ((m_Quality & 0x10) == 0x10);
			}
			set
			{
				m_Quality = (byte)((Convert.ToByte(value) << 4) + (m_Quality & 0xef));
			}
		}

		// SB - Is substituted
		public bool SB
		{
			get
			{
				return ((m_Quality & 0x20) == 0x20);
			}
			set
			{
				m_Quality = (byte)((Convert.ToByte(value) << 5) + (m_Quality & 0xdf));
			}
		}

		// NT - Not topical
		public bool NT
		{
			get
			{
				return ((m_Quality & 0x40) == 0x40);
			}
			set
			{
				m_Quality = (byte)((Convert.ToByte(value) << 6) + (m_Quality & 0xbf));
			}
		}

		// IV - Value is invalid
		public bool IV
		{
			get
			{
				return ((m_Quality & 0x80) == 0x80);
			}
			set
			{
				m_Quality = (byte)((Convert.ToByte(value) << 7) + (m_Quality & 0x7f));
			}
		}

		public override ASDUTypes Type()
		{
			return ASDUTypes.M_ME_NA_1;
		}

		public override ASDUTypes basicType()
		{
			return ASDUTypes.M_ME_NA_1;
		}


		public void Init()
		{
		}

		public override byte[] getValue()
		{
			return BufferExpand.toArray(Value);
		}

		public override void setValue(byte[] DataArray)
		{
			Value = BufferExpand.toInt16(DataArray);
		}

		public override DateTime getTimestamp()
		{
			// No time tag is carried, so the default DateTime value is returned.
			DateTime d = new DateTime();
			return d;
		}

		public override byte getQuality()
		{
			return m_Quality;
		}

		public override byte[] Pack()
		{
			List<byte> DataArray = new List<byte>();
			// Must keep the same order as Expand: value first, quality second.
			DataArray.AddRange(BufferExpand.toArray(m_Value));

			DataArray.Add(m_Quality);

			return DataArray.ToArray();
		}

		public override void Expand(ref byte[] DataArray, ref int Offset)
		{
			m_Value = BufferExpand.toInt16(ref DataArray, ref Offset);
			m_Quality = BufferExpand.toByte(ref DataArray, ref Offset);
		}

		public override void initJobData(IEC60870_5_104CommJob job)
		{
			object value = null;
			// The loop body runs exactly once; a job value that is not a byte array makes the cast
			// throw.
			do
			{
				job.GetJobData(ref value);
				setValue((byte[])value);
			} while (false);
		}
	}
}
