/*
 * Builds the OPC UA server's ServerProperties from the first stored UFUAConfiguration record, and
 * loads and initializes the communication drivers that record lists. Besides the return value, it
 * sets id, defaultAccessLevel, defaultAccessMask, ParentApplicationName and
 * base.Configuration.ApplicationName. Each driver assembly is loaded from the entry assembly's
 * folder and counted against a licensed instance limit unless it is the internal driver. A driver
 * within the limit gets its full assembly path and is handed to DriverInitializer. A warning is
 * logged when more drivers were found than the license allows.
 */
using DevExpress.Xpo;
using Opc.Ua;
using Opc.Ua.Configuration;
using Opc.Ua.Server;
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DriverBaseInterfaces;
using Utilities;
using Utilities.Logger;
using UFUAModel;
using XpoHelpers;
using UFUAHistorianModel;
using UFUAServerInfo;
using UFInterfaces;

namespace JalvoVo
{
    public partial class UAServer : StandardServer
    {
        protected override ServerProperties LoadServerProperties()
        {
            long allowedInstances = LicensingModule.LicenseView.GetModule("driverInstances");
            long instancesAdded = 0;

            // Timed logging wraps the whole load, sending its start and end messages to Prtg.
            using (var stopWatcherLogger = new StopWatcherLogger(Properties.Resources.LoggerSource, LoggerDestination.Prtg, Properties.Resources.LoadingServerProperties, Properties.Resources.LoadedServerProperties))
            {
                var serverProperties = new ServerProperties();
                using (var uow = new UnitOfWork(UFUAServer.DefaultDataLayer))
                {
                    List<UFUAConfiguration> configurations;
                    string applicationName;
                    id = XpoHelper.GetProtectionCode(uow);
                    // Every configuration record is read, but only the first one is used.
                    configurations = new XPQuery<UFUAConfiguration>(uow).AsParallel().Select(x => x).ToList();

                    // With no configuration, no drivers are loaded and the returned properties
                    // keep their defaults.
                    if (configurations.Count > 0)
                    {
                        ConfigurationBase configuration = configurations[0];

                        applicationName = string.IsNullOrEmpty(configuration.ApplicationName) ? base.Configuration.ApplicationName : configuration.ApplicationName;

                        // This runs with the resolved name before any other setting is read from
                        // the record.
                        configuration.EnsureDefaultSettings(applicationName);

                        this.ParentApplicationName = configuration.ParentApplicationName ?? string.Empty;

                        defaultAccessLevel = configuration.DefaultAccessLevel;
                        defaultAccessMask = configuration.DefaultAccessMask;

                        base.Configuration.ApplicationName = applicationName;

                        // Null stored values become empty strings.
                        serverProperties.ManufacturerName = configuration.ManufacturerName ?? string.Empty;
                        serverProperties.ProductName = configuration.ProductName ?? string.Empty;
                        serverProperties.ProductUri = configuration.ProductUri ?? string.Empty;
                        serverProperties.SoftwareVersion = configuration.SoftwareVersion ?? string.Empty;
                        serverProperties.BuildNumber = configuration.BuildNumber ?? string.Empty;
                        serverProperties.BuildDate = configuration.BuildDate;

                        string mappedPath = String.Format(@"{0}{1}", Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), Path.DirectorySeparatorChar);

                        foreach (UFUACommunicationDriver driver in configurations[0].ComunicationDrivers)
                        {
                            // The folder is the same for every driver, so if it is missing, every
                            // driver is skipped.
                            if (!Directory.Exists(mappedPath))
                            {
                                continue;
                            }

                            var drivers = FindAndLoadDLL.LoadDLLs<ICommunicationDriver>(mappedPath, driver.AssemblyName, true);

                            // An assembly with no ICommunicationDriver implementations is skipped
                            // and does not count toward the license.
                            if (drivers.Count <= 0)
                            {
                                continue;
                            }

                            long instanceNumber = -1;
                            // Only the first loaded instance's internal name decides whether the
                            // whole group is exempt.
                            bool internalDriver = drivers[0].GetInternalName() == "UFUA Driver - Beeper";

                            if (!internalDriver)
                            {
                                // Internal drivers keep -1 and never raise the count. With a limit
                                // of 2, a third external driver gets 3 and is not initialized, but
                                // the count stays at 3.
                                instanceNumber = Interlocked.Increment(ref instancesAdded);
                            }

                            if (instanceNumber <= allowedInstances || internalDriver)
                            {
                                using (var logger = new StopWatcherLogger(Properties.Resources.LoggerSource, Utilities.Logger.LoggerDestination.Prtg,
                                    string.Format(Properties.Resources.LoadingDriver, mappedPath, driver.Name),
                                    string.Format(Properties.Resources.LoadedDriver, mappedPath, driver.Name, driver.FriendlyName)))
                                {
                                    // Every instance gets the full file path, not just the bare
                                    // assembly name.
                                    Parallel.ForEach(drivers, x =>
                                    {
                                        x.SetAssemblyName(mappedPath + driver.AssemblyName);
                                    });
                                }

                                // Each loaded driver is initialized and so lands in activeDrivers
                                // (running), disabledDrivers (Init returned false) or
                                // faultedCommDriverMap (Init threw).
                                var initializer = new DriverInitializer
                                {
                                    Driver = driver,
                                    Context = new ConfigurationContext { Configurations = configurations, DriverName = driver.Name, Server = this }
                                };
                                // All instances from one assembly share the same driver record and
                                // context.
                                drivers.ForEach(initializer.InitializeDriver);
                            }
                        }

                        // The count includes rejected drivers, so it can exceed the limit only
                        // when at least one driver was skipped.
                        if (instancesAdded > allowedInstances)
                        {
                            Logger.WriteToEventLog(Properties.Resources.LoggerSource,
                                string.Format(Properties.Resources.LicenseDriverExceeded, instancesAdded, allowedInstances),
                                EventLogEntryType.Warning,
                                LoggerDestination.Prtg | LoggerDestination.Database);
                        }
                    }
                }
                return serverProperties;
            }
        }
    }
}
