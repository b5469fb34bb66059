using System;

namespace AlriRex
{
    /// <summary>Reports entries written to a database connection.</summary>
    public class FlushedDataArgs : EventArgs
    {
        public string connection { get; set; }

        public int count { get; set; }
    }
}
