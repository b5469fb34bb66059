using System;
using App.Auditing;
using App.Configuration;
using AuditDataPurge;
using PurgeJobs;

namespace DeleteHistoryData
{
    /// <summary>
    /// The DeleteHistoryData tool: deletes the history rows older than -AGE in batches of -TAKE
    /// from the store -CSTR names. With -TID it purges the data items of that node's data log,
    /// else the event/audit log. Each batch's count goes to the output, errors to the error
    /// stream (the logger that starts it reads both).
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var settings = new HistorianSettings(args);
            if (!settings.IsValid)
            {
                Console.Error.WriteLine("Usage: DeleteHistoryData -CSTR:<xpo connection> -AGE:<max age> [-TAKE:<batch size>] [-TID:<node id>] [-PID:<process id>]");
                return 1;
            }
            PeriodicPurgeJob job = settings.SchemaType == SchemaType.EventLogger
                ? new AuditDataPurgeJob(settings.Connection, settings.MaxAge, settings.MaxTake, settings.NodeId)
                : (PeriodicPurgeJob)new AuditLogCleaner(settings.Connection, settings.MaxAge, settings.MaxTake);
            job.Run();
            return 0;
        }
    }
}
