using System;
using System.Diagnostics;

namespace Utilities.Logger
{
    /// <summary>
    /// Times a block: logs the start message when created and, when disposed, the end message
    /// followed by the elapsed time.
    /// </summary>
    public class StopWatcherLogger : IDisposable
    {
        private readonly string source;
        private readonly LoggerDestination destination;
        private readonly string endMessage;
        private Stopwatch watch;

        public StopWatcherLogger(string source, LoggerDestination destination, string startMessage, string endMessage)
        {
            this.source = source;
            this.destination = destination;
            this.endMessage = endMessage;
            Logger.WriteToEventLog(source, startMessage, EventLogEntryType.Information, destination);
            watch = Stopwatch.StartNew();
        }

        public void Dispose()
        {
            if (watch == null)
                return;
            watch.Stop();
            Logger.WriteToEventLog(source, string.Format("{0} ({1} ms)", endMessage, watch.ElapsedMilliseconds), EventLogEntryType.Information, destination);
            watch = null;
        }
    }
}
