/*
 * Event payload holding a name, a count, a connection string and a boolean result, each kept in a
 * private field behind a property that stores any value unchanged.
 */
using System;

namespace AlriRex
{
    public class FlushedDataSafelyArgs : EventArgs
    {
        private string _name;
        private int _count;
        private string _connection;
        private bool _result;

        public string Name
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
        /// Count accepts any int, including zero or negative values, and nothing checks it against
        /// Name or Connection.
        /// </summary>
        public int Count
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

        public string Connection
        {
            get
            {
                return _connection;
            }
            set
            {
                _connection = value;
            }
        }

        /// <summary>
        /// Result is false until a caller sets it.
        /// </summary>
        public bool Result
        {
            get
            {
                return _result;
            }
            set
            {
                _result = value;
            }
        }
    }
}
