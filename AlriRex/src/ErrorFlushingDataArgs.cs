/*
 * Event payload carrying two strings, a connection and an exception text, through plain get/set
 * properties with no checks; both start as null.
 */
using System;

namespace AlriRex
{
    public class ErrorFlushingDataArgs : EventArgs
    {
        private string _connection;
        private string _exception;

        public string connection
        {
            get { return _connection; }
            set { _connection = value; }
        }

        public string exception
        {
            get { return _exception;}
            set { _exception = value;}
        }

    }
}
