/*
 * Nested helper types of UAServer carry the state that its callbacks need for demo-mode expiry,
 * driver start-up, localization and user lookup, and a data-contract configuration class sits
 * beside them. DemoModeChecker counts ticks under the node manager's lock and ends the process on
 * the twelfth. DriverInitializer takes the server and the configuration list from a shared
 * ConfigurationContext. It calls the richest Init overload the driver supports and files the
 * driver into the server's active, disabled or faulted map, queuing a system event when Init does
 * not succeed. LocaleContext feeds locale texts into a shared ResourceManager under that manager's
 * lock, and the lookup contexts compare user names without regard to case.
 */
#region Using directives

using System;
using System.Threading;
using System.Collections.Generic;
using Opc.Ua;
using Opc.Ua.Server;
using System.IO;
using AlriRex;
using System.Diagnostics;
using UFUAModel;
using GalvaTec;
using StringModel;
using DriverBaseInterfaces;
using Utilities.Logger;

#endregion

namespace JalvoVo
{
    public partial class UAServer : StandardServer
    {
        #region Demo Management

        private sealed partial class DemoModeChecker
        {
            /// <summary>
            /// Each call adds one to expiredTicks and then either ends the process or logs the
            /// elapsed time as (expiredTicks - 1) * 10. The first call logs 0, the fifth logs 40
            /// and the eleventh logs 100, and the twelfth call exits instead of logging.
            /// </summary>
            internal void ExpireDemoMode(object o)
            {
                // Taking the node manager's lock means the counter update and a possible exit
                // cannot overlap any other code that holds the same lock.
                lock (Server.uaNodeManager.Lock)
                {
                    expiredTicks += 1;
                    if (expiredTicks >= 12)
                    {
                        Logger.WriteToEventLog(Properties.Resources.LoggerSource, Properties.Resources.DemoModeExpired, EventLogEntryType.Warning, LoggerDestination.EventLog);
                        // Environment.Exit ends the whole process at once with exit code -10, so
                        // the warning above is the last thing this path writes.
                        Environment.Exit(-10);
                    }
                    else
                    {
                        Logger.WriteToEventLog(Properties.Resources.LoggerSource, String.Format(Properties.Resources.DemoModeRunning, (expiredTicks - 1) * 10), EventLogEntryType.Warning, LoggerDestination.EventLog);
                    }
                }
            }
        }

        #endregion

        #region Driver Initialization

        /// <summary>
        /// One instance is shared by every DriverInitializer of a driver group: the group name used
        /// in log messages, its configuration list and the owning server.
        /// </summary>
        private sealed class ConfigurationContext
        {
            public List<UFUAConfiguration> Configurations;
            public string DriverName;
            public UAServer Server;
        }

        /// <summary>
        /// Holds the driver description and the shared context that InitializeDriver reads, so the
        /// method itself needs only the driver instance.
        /// </summary>
        private sealed class DriverInitializer
        {
            public UFUACommunicationDriver Driver;
            public ConfigurationContext Context;

            /// <summary>
            /// Subscribes the driver to system events, calls Init, and records the driver under its
            /// Name in one of the server's driver maps. A false result, a missing license or any
            /// other exception is reported through trace, log and a pending system event.
            /// </summary>
            internal void InitializeDriver(ICommunicationDriver commDriver)
            {
                // The StopWatcherLogger scope wraps every path below, both catch blocks included,
                // and is built from this driver's starting and finished messages.
                using (new StopWatcherLogger(Properties.Resources.LoggerSource, LoggerDestination.File,
                    String.Format(Properties.Resources.InitializingDriver, Context.DriverName, Driver.Name),
                    String.Format(Properties.Resources.InitializedDriver, Context.DriverName, Driver.Name, Driver.FriendlyName)))
                {
                    UAServer server = Context.Server;
                    // The subscription is made before Init and outside the try. Events raised
                    // during Init therefore reach the server queue, and the handler stays attached
                    // even when the driver ends up disabled or faulted.
                    commDriver.SystemEvent += server.QueueSystemEvent;

                    try
                    {
                        bool initialized;
                        // ICommunicationDriver3 is tested first, so a driver that matches it gets
                        // the overload that also receives the historian default connection. The
                        // plain Init receives only the connection string.
                        if (commDriver is ICommunicationDriver3)
                        {
                            // This reads Configurations[0], so the list needs at least one entry.
                            // An empty list throws here, the generic catch handles it, and the
                            // driver is marked faulted.
                            initialized = (commDriver as ICommunicationDriver3).Init(server.ActiveConnectionString, Context.Configurations[0].HistorianDefaultConnection, server.isProtected, server.id);
                        }
                        else if (commDriver is ICommunicationDriver2)
                        {
                            initialized = (commDriver as ICommunicationDriver2).Init(server.ActiveConnectionString, server.isProtected, server.id);
                        }
                        else
                        {
                            initialized = commDriver.Init(server.ActiveConnectionString);
                        }

                        // A driver that returns false from Init goes into disabledDrivers. A driver
                        // that throws goes into faultedCommDriverMap. Each driver therefore ends
                        // up in exactly one of the three maps.
                        if (initialized)
                        {
                            lock (server.activeDrivers)
                            {
                                server.activeDrivers.Add(Driver.Name, commDriver);
                            }
                        }
                        else
                        {
                            lock (server.disabledDrivers)
                            {
                                server.disabledDrivers.Add(Driver.Name, commDriver);
                            }

                            string message = String.Format(Properties.Resources.InitDriverNotInitialized, Driver.Name);
                            Utils.Trace(message);
                            Logger.WriteToEventLog(Properties.Resources.LoggerSource, message, EventLogEntryType.Warning, LoggerDestination.File);

                            // The queued event carries the same text that was traced and logged,
                            // so one message shows up in the trace, the log file and the system
                            // events.
                            lock (server.pendingSystemEvents)
                            {
                                server.pendingSystemEvents.Add(new SystemEventArgs
                                {
                                    sourceName = Driver.Name,
                                    EventName = message,
                                    severity = EventSeverity.MediumLow,
                                    time = DateTime.UtcNow
                                });
                            }
                        }
                    }
                    catch (LicenseOptionMissingException)
                    {
                        // A missing license option is reported as a MediumLow warning to the event
                        // log. Other failures go to the file log as errors with High severity.
                        lock (server.faultedCommDriverMap)
                        {
                            server.faultedCommDriverMap.Add(Driver.Name, commDriver);
                        }

                        string message = String.Format(Properties.Resources.InitDriverMissingLicense, Driver.Name);
                        Utils.Trace(message);
                        Logger.WriteToEventLog(Properties.Resources.LoggerSource, message, EventLogEntryType.Warning, LoggerDestination.EventLog);

                        lock (server.pendingSystemEvents)
                        {
                            server.pendingSystemEvents.Add(new SystemEventArgs
                            {
                                sourceName = Driver.Name,
                                EventName = message,
                                severity = EventSeverity.MediumLow,
                                time = DateTime.UtcNow
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        lock (server.faultedCommDriverMap)
                        {
                            server.faultedCommDriverMap.Add(Driver.Name, commDriver);
                        }

                        // The exception's message is folded into the text, so the log and the
                        // system event show the cause without a stack trace.
                        string message = String.Format(Properties.Resources.InitDriverFailed, Driver.Name, ex.Message);
                        Utils.Trace(message);
                        Logger.WriteToEventLog(Properties.Resources.LoggerSource, message, EventLogEntryType.Error, LoggerDestination.File);

                        lock (server.pendingSystemEvents)
                        {
                            server.pendingSystemEvents.Add(new SystemEventArgs
                            {
                                sourceName = Driver.Name,
                                EventName = message,
                                severity = EventSeverity.High,
                                time = DateTime.UtcNow
                            });
                        }
                    }
                }
            }
        }

        #endregion

        #region Localization

        private sealed class ResourceManagerContext
        {
            public ResourceManager Manager;
        }

        private sealed class LocaleContext
        {
            public UFStringLocale Locale;
            public ResourceManagerContext ResourceContext;

            internal void AddLocaleText(UFStringLocaleText localeText)
            {
                // Locking on the shared manager serializes Add calls from every LocaleContext that
                // uses the same ResourceManagerContext.
                lock (ResourceContext.Manager)
                {
                    // An entry is skipped when its text is null, when the owning locale's Locale
                    // is null, or when the entry's own locale is null or empty. For example, text
                    // "Start" with locale "" adds nothing.
                    if (localeText.Text != null && Locale.Locale != null && !String.IsNullOrEmpty(localeText.Locale))
                    {
                        ResourceContext.Manager.Add(localeText.Text, Locale.Locale, localeText.Locale);
                    }
                }
            }
        }

        #endregion

        #region User Lookup

        private sealed class UserLookupContext
        {
            public string UserName;

            internal bool MatchesUser(UFUser user)
            {
                // String.Compare with ignoreCase set to true uses the current culture, so "admin"
                // matches "Admin", and two null names compare as equal.
                return String.Compare(user.Name, UserName, true) == 0;
            }
        }

        private sealed class GroupLookupContext
        {
            public string Value;
        }

        private sealed class NameLookupContext
        {
            public string UserName;

            internal bool MatchesUser(UFUser user)
            {
                // This uses the same culture-aware, case-insensitive rule as
                // UserLookupContext.MatchesUser, so both lookups agree on which names are equal.
                return String.Compare(user.Name, UserName, true) == 0;
            }
        }

        private sealed class StringPairHolder
        {
            public string FirstValue;
            public string SecondValue;
        }

        #endregion
    }

    /// <summary>
    /// The data-contract namespace becomes part of the serialized form, so changing it stops
    /// existing serialized configurations from matching this type.
    /// </summary>
    [System.Runtime.Serialization.DataContract(Namespace = "http://vendor.example/UFUAServer/Model")]
    public class UAServerConfiguration
    {
        #region Constructor

        public UAServerConfiguration()
        {
            // Construction and deserialization both go through the parameterless Initialize, so
            // defaults are set in one place only.
            Initialize();
        }

        #endregion

        #region Serialization Members

        /// <summary>
        /// Initializes the object during deserialization.
        /// </summary>
        [System.Runtime.Serialization.OnDeserializing()]
        private void Initialize(System.Runtime.Serialization.StreamingContext context)
        {
            // DataContract deserialization creates the object without running its constructor, so
            // this hook is the only place defaults get applied on that path.
            Initialize();
        }

        /// <summary>
        /// Initializes the object with default values.
        /// </summary>
        private void Initialize()
        {
        }

        #endregion
    }
}
