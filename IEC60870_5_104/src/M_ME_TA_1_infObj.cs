/*
 * Carries one signed 16-bit measured value with a quality byte and a CP24Time2a time tag, held as
 * a TimeSpan. Pack appends the value, the quality, then the time tag's own packed bytes. Expand
 * reads the same three parts in that order and hands the time bytes to the existing m_Time object
 * to decode. Type reports the timed code, while basicType reports M_ME_NA_1, the untimed type with
 * the same value and quality fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IEC60870_5_104
{
	public class M_ME_TA_1_infObj : infObj
	{
		short m_Value;
		byte m_Quality;
		/// <summary>
		/// Both constructors set this field, so Timestamp, Pack and Expand can use it without a
		/// null check.
		/// </summary>
		CP24Time2a m_Time;

		public M_ME_TA_1_infObj() : base()
		{
			Init();
		}

		/// <summary>
		/// Skips Init and takes the caller's time of day instead of the current clock.
		/// </summary>
		public M_ME_TA_1_infObj(TimeSpan timestamp) : base()
		{
			m_Time = new CP24Time2a(timestamp);
		}

		// DATE TIME
		public TimeSpan Timestamp
		{
			get
			{
				return m_Time.Value;
			}
			set
			{
				m_Time.Value = value;
			}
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
				m_Quality = (byte)(Convert.ToByte(value) + (m_Quality & 0xfe));
			}
		}

		// RES - Reserved
		public byte RES
		{
			get
			{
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

		public void Init()
		{
			// The default time tag is the local clock's time of day when the object is
			// constructed.
			m_Time = new CP24Time2a(DateTime.Now.TimeOfDay);
		}

		public override ASDUTypes Type()
		{
			return ASDUTypes.M_ME_TA_1;
		}

		public override ASDUTypes basicType()
		{
			return ASDUTypes.M_ME_NA_1;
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
			DataArray.AddRange(BufferExpand.toArray(m_Value));
			DataArray.Add(m_Quality);
			// The time tag bytes follow the quality byte; their count comes from CP24Time2a.Pack.
			DataArray.AddRange(m_Time.Pack());
			return DataArray.ToArray();
		}

		public override void Expand(ref byte[] DataArray, ref int Offset)
		{
			m_Value = BufferExpand.toInt16(ref DataArray, ref Offset);
			m_Quality = BufferExpand.toByte(ref DataArray, ref Offset);
			// The time tag is read last, matching Pack, and is decoded by the object already held
			// in m_Time.
			m_Time.Expand(ref DataArray, ref Offset);
		}

		public override void initJobData(IEC60870_5_104CommJob job)
		{
			object value = null;
			do
			{
				// Only the value is taken from the job; the quality byte and the time tag keep
				// their current contents.
				job.GetJobData(ref value);
				setValue((byte[])value);
			} while (false);
		}
	}
}
