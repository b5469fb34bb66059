using System;

namespace BACnet
{
    /// <summary>
    /// Bacnet ObjectIdentifier. This defines the objects we must holder and handle
    /// </summary>
    public class BACnetObjectIdentifier : ICloneable
    {
        // Bacnet objecttype definition. Private as we sets the value in other ways
        private BACnetEnums.ObjectTypes m_objecttype;

        // Instance. Private as we sets the value in other ways
        private UInt32 m_instance;

        /// <summary>
        /// Constructor, sets a value
        /// </summary>
        /// <param name="objectType">Objecttype</param>
        /// <param name="instance">Instance</param>
        public BACnetObjectIdentifier(BACnetEnums.ObjectTypes objectType, UInt32 instance)
        {
            // Only the low 22 bits of the instance are kept, so larger numbers wrap. Example:
            // 0x400005 is stored as instance 5.
            m_instance = instance & 0x3FFFFF; // Just in case, preveting overload
            m_objecttype = objectType;
        }

        /// <summary>
        /// Constructor, sets a value
        /// </summary>
        /// <param name="value">Value, constructed by objecttype and instance concatenated in a UInt32 (32 bits) as specified in the Bacnet standard.</param>
        public BACnetObjectIdentifier(UInt32 value)
        {
            m_instance = value & 0x3FFFFF;
            // The upper 10 bits hold the object type and the lower 22 bits the instance. Example:
            // 0x02000001 splits into type 8 and instance 1.
            m_objecttype = (BACnetEnums.ObjectTypes)(((UInt32)(value)) >> 22);

        }
        /// <summary>
        /// Contructor
        /// </summary>
        public BACnetObjectIdentifier()
        {
            // An empty identifier is OBJECT_NULL, so valueArray returns null until a value is set.
            m_instance = 0;
            m_objecttype = BACnetEnums.ObjectTypes.OBJECT_NULL;
        }

        /// <summary>
        /// Gets or sets the value
        /// </summary>
        public UInt32 valueUint
        {
            get
            {
                // The instance is always masked to 22 bits, so adding it cannot carry into the
                // type bits and acts like a bitwise OR. Example: type 8 and instance 1 give (8 <<
                // 22) + 1 = 0x02000001.
                return (UInt32)((UInt32)(m_instance + ((UInt32)m_objecttype << 22)));
            }
            set
            {
                // Same split as the UInt32 constructor; both fields are replaced from the one
                // packed value.
                m_objecttype = (BACnetEnums.ObjectTypes)(((UInt32)(value)) >> 22);
                m_instance = value & 0x3FFFFF;
            }
        }
        /// <summary>
        /// Gets or sets an array of bytes that represents the ObjectIdentifier
        /// </summary>
        public byte[] valueArray
        {
            get
            {
                // OBJECT_NULL is represented as a null array, matching the setter, which maps null
                // back to OBJECT_NULL with instance 0.
                if(m_objecttype == BACnetEnums.ObjectTypes.OBJECT_NULL)
                {
                    return null;
                }
                return BufferExpand.toArray((UInt32)valueUint);
            }
            set
            {
                if (value != null)
                {
                    valueUint = BufferExpand.toUInt32(value);
                }
                else
                {
                    m_instance = 0;
                    m_objecttype = BACnetEnums.ObjectTypes.OBJECT_NULL;
                }
            }
        }
        /// <summary>
        /// Gets the objecttype
        /// </summary>
        public BACnetEnums.ObjectTypes ObjectType
        {
            get { return m_objecttype;}
        }
        /// <summary>
        /// Gets the instance number
        /// </summary>
        public UInt32 instance
        {
            get { return m_instance; }
        }
        /// <summary>
        /// Clones the object.
        /// </summary>
        /// <returns>Clone</returns>
        public object Clone()
        {
            // Both fields are value types, so the memberwise copy is fully independent of the
            // original.
            return this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Bacnet Enumerated
    /// </summary>
    public struct Enumerated
    {
        // Data array (byte arrar)
        private byte[] m_data;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="DataArray">Dataarray</param>
        public Enumerated(byte[] DataArray)
        {
            // The array reference is stored as given, not copied, so later changes by the caller
            // show through DataArray and Uint.
            m_data = DataArray;
        }
        /// <summary>
        /// Gets the datad
        /// </summary>
        public byte[] DataArray
        {
            get { return m_data; }
        }
        /// <summary>
        /// Gets the enumerated value as an unsigned 32 bit number
        /// </summary>
        public UInt32 Uint
        {
            get
            {
                return BufferExpand.getUInt32(m_data);
            }
        }
    }

    /// <summary>
    /// Bacnet bit string.
    /// </summary>
    public struct BitString
    {
        // Private data
        private byte[] m_data;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="DataArray">Dataarray. Numbers of bytes in the array is limited to two bytes (16 bits) for performance reasons.</param>
        public BitString(byte[] DataArray)
        {
            if (DataArray != null)
            {
                // The size is checked before exactly two bytes are copied; any bytes past the
                // second are ignored.
                BufferExpand.checkSize(DataArray, 0, 2);
                // A private copy is kept, so the caller's array can change afterwards without
                // affecting this value.
                m_data = new byte[2];
                Array.Copy(DataArray, m_data, 2);
            }
            else
            {
                m_data = null;
            }
        }
        /// <summary>
        /// Gets the value.
        /// </summary>
        public byte[] value
        {
            get
            {
                if (m_data != null)
                {
                    return BufferExpand.fromBitString(m_data);
                }
                return null;
            }
        }
    }

    /// <summary>
    /// Bacnet date type
    /// </summary>
    public struct Date
    {
        // Private data
        private byte[] m_data;

        /// <summary>
        /// Constructor that take a System.DateTime as a parameter
        /// </summary>
        /// <param name="date">A date</param>
        public Date(DateTime date)
        {
            m_data = new byte[4];
            // The year is stored as an offset from 1900 in one byte. Example: 2024 is stored as
            // 124.
            m_data[0] = (byte)(date.Year - 1900);
            m_data[1] = (byte)date.Month;
            m_data[2] = (byte)date.Day;
            // This uses the Monday-based numbering, where Monday is 1 and Sunday is 7.
            m_data[3] = (byte)(date.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)date.DayOfWeek);
        }
        /// <summary>
        /// Constructor that takes a byte array containing the date a parameter
        /// </summary>
        /// <param name="DataArray">Byte array containing a Bacnet date</param>
        public Date(byte[] DataArray)
        {
            if (DataArray != null)
            {
                // The size is checked before exactly four bytes are copied into a private array.
                BufferExpand.checkSize(DataArray, 0, 4);
                m_data = new byte[4];
                Array.Copy(DataArray, m_data, 4);
            }
            else
            {
                m_data = null;
            }
        }
        /// <summary>
        /// Gets the value as byte array
        /// </summary>
        public byte[] value
        {
            get { return m_data; }
        }

    }

    /// <summary>
    /// Bacnet time
    /// </summary>
    public struct Time
    {
        // Private data
        private byte[] m_data;

        /// <summary>
        /// Constructor that takes a System.DateTime as a parameter
        /// </summary>
        /// <param name="time">Time</param>
        public Time(DateTime time)
        {
            m_data = new byte[4];
            m_data[0] = (byte)time.Hour;
            m_data[1] = (byte)time.Minute;
            m_data[2] = (byte)time.Second;
            // The last byte holds hundredths of a second. Example: 567 ms is stored as 56, and the
            // remaining 7 ms are dropped.
            m_data[3] = (byte)(time.Millisecond / 10);
        }
        /// <summary>
        /// Constructor that takes a byte array as a parameter
        /// </summary>
        /// <param name="DataArray">Byte array containing a Bacnet time</param>
        public Time(byte[] DataArray)
        {
            if (DataArray != null)
            {
                // As with Date, exactly four bytes are taken after the size check.
                BufferExpand.checkSize(DataArray, 0, 4);
                m_data = new byte[4];
                Array.Copy(DataArray, m_data, 4);
            }
            else
            {
                m_data = null;
            }
        }

        /// <summary>
        /// Gets the value as byte array
        /// </summary>
        public byte[] value
        {
            get { return m_data; }
        }

    }
}
