using System;
using System.Linq;

namespace SNMP
{
    /// <summary>
    /// This class represents an SNMP oid and parses its string representation into integer values.
    /// </summary>
    public class SNMPOid
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SNMPOid()
        {
            // Starts out invalid with no values.
            this.ResetOid();
        }

        /// <summary>
        /// Constructor, initializes this oid instance with the give address string.
        /// </summary>
        /// <param name="oidAddress">String representation of the oid object initialization.</param>
        public SNMPOid(string oidAddress)
        {
            this.SetOID(oidAddress);
        }

        /// <summary>
        /// Returns true if this instance has been initialized with a valid SNMP oid address.
        /// </summary>
        public bool IsValid
        {
            get { return this.valid; }
        }

        /// <summary>
        /// Returns the oid's string representation.
        /// </summary>
        public string stringValue
        {
            get { return this.oidString; }
        }

        /// <summary>
        /// Returns the oid's length.
        /// </summary>
        public int oidLength
        {
            get { return this.oidLenField; }
        }

        /// <summary>
        /// Returns the oid in integer format.
        /// </summary>
        public uint[] oidIntValues
        {
            get { return this.oidIntField; }
        }

        private void ResetOid()
        {
            this.oidString = string.Empty;
            this.oidIntField = null;
            this.valid = false;
            this.oidLenField = 0;
        }

        private void SetOID(string oidConvString)
        {
            string[] oidValueArr;
            int oidCount;

            // Clears the earlier state first, so a rejected text leaves an invalid, empty oid and
            // not a half-kept one.
            this.ResetOid();

            // convert the string oid representation to an array of integer elements
            char oidValSeperator = '.';
            // A null text throws here. An empty text gives one element and is rejected below.
            oidValueArr = oidConvString.Split(oidValSeperator);

            // create an integer array for the parsed oid
            oidCount = oidValueArr.Count();

            // oid must be at least two elements long for a valid address
            if (oidCount < 2)
            {
                return;
            }

            this.oidIntField = new uint[oidCount];
            int oidIndex = 0;

            // format the integer array from the oid array stream
            for (int idx = 0; idx < oidValueArr.Length; ++idx)
            {
                string value = oidValueArr[idx];
                // Empty parts, as in "1..3" or a trailing dot, make the whole oid invalid.
                if (string.IsNullOrWhiteSpace(value))
                {
                    return;
                }

                // Signs, non-digits and values above uint.MaxValue fail here and leave the oid
                // invalid.
                if (uint.TryParse(value, out uint uintVal))
                {
                    this.oidIntField[oidIndex++] = uintVal;
                }
                else
                {
                    return;
                }
            }

            // Set only after every part has parsed, so the length stays 0 for an invalid oid.
            this.oidLenField = oidCount;

            // store the string representation of the oid
            this.oidString = oidConvString;

            this.valid = true;
        }

        /// <summary>
        /// Counts the bytes for sub-identifiers from index 2 on, in groups of 7 bits each, plus one
        /// byte for the first two parts together. Example: {1,3,6,1,4,1,311} gives 1 + 1+1+1+1+2 =
        /// 7.
        /// </summary>
        private int GetPartialByteValueLength(int[] oidArr, int arrayLength)
        {
            // The first two parts share one byte, which is why counting starts at index 2 with cnt
            // already at 1.
            int arrIdx = 2;
            int cnt = 1;

            while (arrIdx < arrayLength)
            {
                int tmpCnt = 0;
                int val = oidArr[arrIdx++];

                // a zero or negative entry takes a single byte
                if (val <= 0)
                {
                    ++tmpCnt;
                }
                else
                {
                    int tmp = val;
                    while (tmp > 0)
                    {
                        ++tmpCnt;
                        // Each byte carries 7 bits of the value, so 127 takes one byte, 128 takes
                        // two, and 16384 takes three.
                        tmp >>= 7;
                    }
                }

                cnt += tmpCnt;
            }

            return cnt;
        }

        private bool valid;
        private string oidString;
        private int oidLenField;
        private uint[] oidIntField;
    }
}
