/*
 * Groups a reading's item count, value and values keyed by index.
 */
using System.Collections.Generic;

namespace Measurements
{
    internal struct Reading
    {
        public uint ItemCount;
        public double Value;

        /// <summary>
        /// Null by default; struct copies share this one dictionary.
        /// </summary>
        public Dictionary<int, double> ValuesByIndex;
    }
}
