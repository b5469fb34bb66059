namespace AlriRex
{
    /// <summary>A snapshot of a logger's queues: entries pending and being written (to the
    /// database, to safe files, after failures) and purges pending and running.</summary>
    public struct LoggerDataInfo
    {
        public int RecordEntriesPending;
        public int RecordEntriesRunning;
        public int FlushEntriesPending;
        public int FlushEntriesRunning;
        public int FailsEntriesPending;
        public int FailsEntriesRunning;
        public int DeleteEntriesPending;
        public int DeleteEntriesRunning;
        public bool DischargingEntriesMode;
    }
}
