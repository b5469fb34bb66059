/*
 * Event payload for a node id, a name and a count, stored in private fields behind lower-case
 * properties that pass values through unchanged.
 */
using System;

namespace AlriRex
{
    public class RecyclingDataArgs : EventArgs
    {
        private string _nodeId;
        private string _name;
        private int _count;

        public string nodeId
        {
            get
            {
                return _nodeId;
            }
            set
            {
                _nodeId = value;
            }
        }

        public string name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// count starts at 0 and accepts any int, with no range check.
        /// </summary>
        public int count
        {
            get
            {
                return _count;
            }
            set
            {
                _count = value;
            }
        }

    }
}
