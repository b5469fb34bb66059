using System;

namespace Utilities.Logger
{
    /// <summary>
    /// Where a log entry goes. Each flag is a log4net logger of the same name (see
    /// Logger.GetDestinationLog); the application's log4net configuration binds those loggers to
    /// appenders (a file, the event log, the console, ...). Flags combine, so one entry can reach
    /// several destinations. Several callers name the same destination in other words; those names
    /// share its value.
    /// </summary>
    [Flags]
    public enum LoggerDestination
    {
        None = 0,
        Log = 1,
        File = 2,
        EventLog = 4,
        Console = 8,
        Prtg = 16,
        Database = 32,
        Service = 64,
        RecipeErrors = 128,
        StateChange = 256,
        UFRecipeExecuter = 512,
        ProgramEvents = 1024,
        LogServer = 2048,
        All = Log | File | EventLog | Console | Prtg | Database | Service | RecipeErrors | StateChange | UFRecipeExecuter | ProgramEvents | LogServer,

        FileLog = File,
        LogFile = File,
        Event = EventLog,
        EventViewer = EventLog,
        WindowsEventLog = EventLog,
        EventLogDestination = EventLog,
        EventLogFile = EventLog | File,
        FileAndEventLog = EventLog | File,
        ConsoleAndEventLog = Console | EventLog,
    }
}
