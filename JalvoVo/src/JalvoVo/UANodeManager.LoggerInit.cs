/*
 * Lazily creates the manager's logging back ends and sets status codes on nodes of the address
 * space. The tag, event, historian and data loggers are each made inside the shared loggerLock, so
 * a logger field is set at most once by these methods, and handlers are attached right after
 * creation. The event, historian and data initializers may first write a one-time warning when
 * data protection is wanted but the server is not running as the CFR21 identity user, and they
 * skip creation once shutdown has been requested. SetNodeStatusRecursive reads the node map under
 * its own lock, then changes the node outside it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Opc.Ua;
using Opc.Ua.Server;
using System.IO;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.ServiceModel;
using Microsoft.Win32;
using AlriRex;
using DataLoggerManager;
using DataLoggerModel;
using DrariNex;
using static UFInterfaces.Tags.TagQualities.Quality;
using static JalvoVo.Properties.Resources;
using Utilities;
using Utilities.Logger;

namespace JalvoVo
{
   /// <summary>
   ///     Class that support historical functionality.
   /// </summary>
   public partial class UANodeManager : CustomNodeManager2
   {
      #region Private Methods

      /// <summary>
      ///     Sets the status code of a node and forwards it to the node's children.
      /// </summary>
      /// <param name="nodeId">Id node is changed.</param>
      /// <param name="statusCode">Status code to set.</param>
      /// <param name="recursive">Flag that also clears the change masks of the node and its children.</param>
      private void SetNodeStatusRecursive(NodeId nodeId, uint statusCode, bool recursive = true)
      {
         // The forwarder carries the status and the recursive flag to each direct child of an
         // object node; it is built even when the lookup later finds nothing.
         var forwarder = new ChildStateForwarder { Manager = this, Status = statusCode, IsRecursive = recursive };
         NodeState node = null;
         // lockTaken lets the finally block call Monitor.Exit only when Monitor.Enter really
         // acquired the lock, so a failed Enter never leads to an unmatched Exit.
         bool lockTaken = false;
         try
         {
            // return specified node.
            Monitor.Enter(mapNodeIdToNodeState, ref lockTaken);
            if (mapNodeIdToNodeState.ContainsKey(nodeId))
               node = mapNodeIdToNodeState[nodeId];
         }
         finally
         {
            if (lockTaken)
               Monitor.Exit(mapNodeIdToNodeState);
         }

         // An unknown node id is ignored without error; by now the map lock is released, so the
         // node itself is changed outside that lock.
         if (node == null)
            return;

         // Only variable nodes get the status code; an object node keeps its own status and only
         // passes the code on to its children.
         if (node is BaseVariableState)
         {
            var variable = (BaseVariableState)node;
            variable.StatusCode = statusCode;
         }

         // The true argument makes ClearChangeMasks cover the node's children as well as the node
         // itself.
         if (recursive)
            node.ClearChangeMasks(SystemContext, true);

         // find children.
         var obj = node as BaseObjectState;
         // Forwarding to children happens only for object nodes; a variable node returns here even
         // if it has children.
         if (obj == null)
            return;

         List<BaseInstanceState> children = new List<BaseInstanceState>();
         obj.GetChildren(SystemContext, children);

         // Each child is passed to ForwardChildChange in the order GetChildren added it to the
         // list.
         children.ForEach(forwarder.ForwardChildChange);
      }

      /// <summary>
      ///     Creates the tag logger on first use.
      /// </summary>
      private void InitTagLogger()
      {
         // loggerLock is shared by all logger initializers, so concurrent first calls create only
         // one instance of each logger.
         lock (loggerLock)
         {
            // Later calls find tagLogger already set and create nothing; unlike the other
            // initializers, this one has no shutdown check.
            if (tagLogger == null)
            {
               tagLogger = new DrariNex.DrariNex(server.RetentiveConnectionString);
            }
         }
      }

      /// <summary>
      /// Builds the event logger from the event connection, the safe data connection and the
      /// history limits in server configuration, then subscribes the manager's event handlers.
      /// </summary>
      protected void InitEventLogger()
      {
         lock (loggerLock)
         {
            // The warning is written at most once per manager, guarded by
            // isEventProtectionWarningLogged; it runs before the null check so it can fire even
            // when the logger already exists.
            if (server.UFUAConfiguration.EnableEventDataProtection &&
                !server.IsRunningAsCFR21IdentityUser && !isEventProtectionWarningLogged)
            {
               isEventProtectionWarningLogged = true;
               Logger.WriteToEventLog(LoggerSource, EventDataProtectionNotSupported, EventLogEntryType.Warning,
                  LoggerDestination.File);
            }

            // An existing logger is kept, and after shutdown is requested no new one is made, so
            // eventLogger can remain null and its users must handle that.
            if (eventLogger != null) return;
            if (isShutdownRequested) return;

            // The retry setting is read as seconds: a configured 30 gives an ErrorTimeInterval of
            // 30 seconds. Unlike the historian configuration, this one also passes EventMaxAge and
            // the event data protection flag.
            eventLogger = new UFUAEventLogger(new UFUAHistorianConfiguration
            {
               DefaultSettings = server.UFUAConfiguration.EventDefaultConnection,
               SafelySettings = server.SafeDataConnectionString,
               RedundancyServerId = -1,
               RedundancyHistoryThreadPool = 0,
               RedundancyMaxSyncEntities = server.UFUAConfiguration.RedundancyMaxSyncEntities.Value,
               MaxConcurrentAccess = server.UFUAConfiguration.MaxConcurrentHistoricalAccess.Value,
               ErrorTimeInterval = TimeSpan.FromSeconds(
                  server.UFUAConfiguration.WaitHistoryRetryTime.Value),
               defaultMaxAge = server.UFUAConfiguration.EventMaxAge,
               MaxErrorBeforeFlush = server.UFUAConfiguration.MaxHistoryErrorBeforeFlush.Value,
               MaxErrorCacheSize = server.UFUAConfiguration.MaxHistoryErrorCacheSize.Value,
               MaxDeletingEntities =
                  server.UFUAConfiguration.MaxHistoryDeletingEntities.Value,
               MinPendingEntities =
                  server.UFUAConfiguration.MinHistoryPendingEntities.Value,
               MaxPendingEntities =
                  server.UFUAConfiguration.MaxHistoryPendingEntities.Value,
               MaxDeleteProcess = server.UFUAConfiguration.MaxHistoryDeleteProcess.Value,
               MaxRestoreProcess =
                  server.UFUAConfiguration.MaxHistoryRestoreProcess.Value,
               MaxTotalSafelyFilesSize =
                  server.UFUAConfiguration.MaxHistoryTotalSafelyFilesSize.Value,
               EnableEventDataProtection = server.UFUAConfiguration.EnableEventDataProtection
            });

            // register events.
            eventLogger.ErrorFlushingData += OnEventErrorFlushingData;
            // All handlers are attached only in the branch that just created the logger, so
            // repeated calls never subscribe them a second time.
            eventLogger.FlushedDataSafely += OnFlushedDataSafely;
            eventLogger.FlushedEvent += OnFlushedData;
            eventLogger.RecyclingEvent += OnRecyclingDataChanged;
            eventLogger.StatisticDataChanged += OnEventStatisticsChanged;
         }
      }

      /// <summary>
      /// Follows the event logger pattern, but whether data protection is wanted comes from the
      /// caller instead of from configuration.
      /// </summary>
      private void InitHistorianLogger(bool dataProtection = false)
      {
         lock (loggerLock)
         {
            // The data protection warning is logged only the first time it applies, guarded by
            // isHistorianProtectionWarningLogged, and independent of whether the logger already
            // exists.
            if (dataProtection && !server.IsRunningAsCFR21IdentityUser && !isHistorianProtectionWarningLogged)
            {
               isHistorianProtectionWarningLogged = true;
               Logger.WriteToEventLog(LoggerSource, HistorianDataProtectionNotSupported, EventLogEntryType.Warning,
                  LoggerDestination.File);
            }

            // The warning above runs before these checks, so it can still be written when the
            // logger exists or shutdown has begun.
            if (historianLogger != null) return;
            if (isShutdownRequested) return;

            // Uses the historian default connection; the configuration has no max age and no data
            // protection flag, while the other limits match the event logger.
            historianLogger = new UFUAHistorianLogger(new UFUAHistorianConfiguration
            {
               DefaultSettings = server.UFUAConfiguration.HistorianDefaultConnection,
               SafelySettings = server.SafeDataConnectionString,
               RedundancyServerId = -1,
               RedundancyHistoryThreadPool = 0,
               RedundancyMaxSyncEntities = server.UFUAConfiguration.RedundancyMaxSyncEntities.Value,
               MaxConcurrentAccess = server.UFUAConfiguration.MaxConcurrentHistoricalAccess.Value,
               ErrorTimeInterval = TimeSpan.FromSeconds(
                  server.UFUAConfiguration.WaitHistoryRetryTime.Value),
               MaxErrorBeforeFlush = server.UFUAConfiguration.MaxHistoryErrorBeforeFlush.Value,
               MaxErrorCacheSize = server.UFUAConfiguration.MaxHistoryErrorCacheSize.Value,
               MaxDeletingEntities =
                  server.UFUAConfiguration.MaxHistoryDeletingEntities.Value,
               MinPendingEntities =
                  server.UFUAConfiguration.MinHistoryPendingEntities.Value,
               MaxPendingEntities =
                  server.UFUAConfiguration.MaxHistoryPendingEntities.Value,
               MaxDeleteProcess = server.UFUAConfiguration.MaxHistoryDeleteProcess.Value,
               MaxRestoreProcess = server.UFUAConfiguration.MaxHistoryRestoreProcess.Value,
               MaxTotalSafelyFilesSize =
                  server.UFUAConfiguration.MaxHistoryTotalSafelyFilesSize.Value
            });

            // register event to manage errors.
            historianLogger.ErrorFlushingData += OnErrorFlushingData;

            // register flush.
            historianLogger.FlushedDataSafely += OnDataFlushedSafely;
            // The historian logger reports safe flushes and ordinary flushes through separate
            // handlers, distinct from the event logger's handlers.
            historianLogger.FlushedData += OnDataFlushed;

            // register event for recycling.
            historianLogger.RecyclingData += OnRecyclingData;

            // register event on stats.
            historianLogger.StatisticDataChanged += OnHistoricalStatisticsChanged;
         }
      }

      /// <summary>
      /// Creates the data logger on the historian's default connection with the same warning, null
      /// and shutdown checks as the historian initializer.
      /// </summary>
      private void InitDataLogger(bool dataProtection = false)
      {
         lock (loggerLock)
         {
            // This warning has its own flag, isDataLoggerErrorLogged, so it is written once for
            // the data logger even if the historian warning was already logged.
            if (dataProtection && !server.IsRunningAsCFR21IdentityUser && !isDataLoggerErrorLogged)
            {
               isDataLoggerErrorLogged = true;
               Logger.WriteToEventLog(LoggerSource, DataLoggerDataProtectionNotSupported, EventLogEntryType.Warning,
                  LoggerDestination.File);
            }

            // dataLogger is created at most once and never after shutdown is requested.
            if (dataLogger != null) return;
            if (isShutdownRequested) return;

            // All three redundancy fields are set to -1 here, whereas the historian and event
            // configurations use 0 for the thread pool and a configured sync limit; only restore
            // count and safe file size come from server configuration.
            dataLogger = new DataLogger(new DataLoggerConfiguration
            {
               xpoDataConnectionString = server.UFUAConfiguration.HistorianDefaultConnection,
               xpoSafeDataConnectionString = server.SafeDataConnectionString,
               redundancyServerId = -1,
               redundancyHistoryThreadPool = -1,
               redundancyMaxSyncRecords = -1,
               MaxRestoreProcess = server.UFUAConfiguration.MaxHistoryRestoreProcess.Value,
               MaxTotalSafelyFilesSize = server.UFUAConfiguration.MaxHistoryTotalSafelyFilesSize.Value
            });

            // Only error state changes and safe flushes are subscribed for this logger, no
            // ordinary flush, recycling or statistics events.
            dataLogger.ErrorStateChanged += OnDataLoggerErrorStateChanged;

            dataLogger.FlushedDataSafely += OnLoggerFlushedDataSafely;
         }
      }


      #endregion

   }
}
