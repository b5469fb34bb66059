using System;
using System.Diagnostics;
using System.Reflection;
using log4net;
using log4net.Core;

namespace Utilities.Logger
{
    /// <summary>
    /// Writes application messages to one or more destinations through log4net. Each destination
    /// flag is a logger named after it; the source of a message travels in the "LoggerSource"
    /// property of the event.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// The log4net logger of one destination. A combination of flags gives the logger of its
        /// lowest flag.
        /// </summary>
        public static ILog GetDestinationLog(LoggerDestination destination)
        {
            LoggerDestination single = Lowest(destination);
            // log4net hands back the same logger for the same name, so nothing is kept here.
            return LogManager.GetLogger(typeof(Logger).Assembly, Enum.GetName(typeof(LoggerDestination), single) ?? single.ToString());
        }

        /// <summary>
        /// Writes a message to every destination flagged. When args are given, message is their
        /// format string.
        /// </summary>
        public static void WriteToEventLog(string source, string message, EventLogEntryType type, LoggerDestination destination = LoggerDestination.EventLog, params object[] args)
        {
            string text = args != null && args.Length > 0 ? string.Format(message, args) : message;
            Level level = type == EventLogEntryType.Error || type == EventLogEntryType.FailureAudit ? Level.Error
                : type == EventLogEntryType.Warning ? Level.Warn : Level.Info;
            for (int bit = 1; bit <= (int)LoggerDestination.All; bit <<= 1)
            {
                LoggerDestination flag = (LoggerDestination)bit;
                if ((destination & flag) == 0)
                    continue;
                ILogger logger = GetDestinationLog(flag).Logger;
                if (!logger.IsEnabledFor(level))
                    continue;
                LoggingEvent entry = new LoggingEvent(typeof(Logger), logger.Repository, logger.Name, level, text, null);
                entry.Properties["LoggerSource"] = source;
                logger.Log(entry);
            }
        }

        private static LoggerDestination Lowest(LoggerDestination destination)
        {
            int value = (int)destination;
            return (LoggerDestination)(value & -value);
        }
    }
}
