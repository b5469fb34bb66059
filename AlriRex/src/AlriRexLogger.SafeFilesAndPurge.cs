/*
 * Moves historian log entries out of the live path and manages the purging of old history for
 * UFUAHistorianLogger. ClaimDeletionSlot paces how often a node may be purged. QueueDeletion and
 * RunDeleteTool gate and launch an external delete tool, and ReleaseDeleteProcess frees its slot
 * and resumes dequeuing once the tool exits. FlushEntries writes entries for a connection tracked
 * in errorCounts into local XML files in batches, reports each batch through OnFlushedDataSafely
 * and registers each file as a restore point. GetDataLayer and GetUnitOfWork cache one data layer
 * per connection string and one unit of work per data layer, each under a lock on its dictionary.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Opc.Ua;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;
using AlriRex.Properties;
using UFUAHistorianModel;
using UFUAHistorianModel.Helpers;
using Utilities.Logger;
using XpoHelpers;

namespace AlriRex
{
    public partial class UFUAHistorianLogger : IDisposable
    {
        /// <summary>
        /// Returns true when this node may be purged now, and reserves the slot by storing a future
        /// time in nextDeletionTimes. Returns false when MaxAge is zero, when MaxDeleteProcess is
        /// zero, or when the stored time is still ahead. The check and the write happen under one
        /// lock, so two threads cannot claim the same node together.
        /// </summary>
        private bool ClaimDeletionSlot(UFUAHistorianLogEntity log)
        {
            if (log.MaxAge == TimeSpan.Zero)
            {
                return false;
            }
            if (configuration.MaxDeleteProcess == 0)
            {
                return false;
            }
            lock (nextDeletionTimes)
            {
                bool result = false;
                if (!nextDeletionTimes.ContainsKey(log.NodeId) || nextDeletionTimes[log.NodeId] < DateTime.UtcNow)
                {
                    // Add some holding time so other nodes also have the chance to be checked in the same intervals
                    // Add small random time to compensate possibility of same timestamps
                    Random random = new Random();
                    TimeSpan holdTime;
                    // The hold time follows the largest non-zero part of MaxAge. A MaxAge of 2
                    // days waits 1 hour plus 0 to 29 minutes. A MaxAge of 3 hours or 5 minutes
                    // waits 1 minute plus 0 to 29 seconds. A MaxAge of 20 seconds waits 20 seconds
                    // plus 0 to 499 ms.
                    if (log.MaxAge.Days > 0)
                    {
                        holdTime = TimeSpan.FromHours(1) + TimeSpan.FromMinutes(random.Next(30));
                    }
                    else if (log.MaxAge.Hours > 0)
                    {
                        holdTime = TimeSpan.FromMinutes(1) + TimeSpan.FromSeconds(random.Next(30));
                    }
                    else if (log.MaxAge.Minutes > 0)
                    {
                        holdTime = TimeSpan.FromMinutes(1) + TimeSpan.FromSeconds(random.Next(30));
                    }
                    else
                    {
                        holdTime = log.MaxAge + TimeSpan.FromMilliseconds(random.Next(500));
                    }
                    nextDeletionTimes[log.NodeId] = DateTime.UtcNow + holdTime;
                    result = true;
                }
                return result;
            }
        }

        /// <summary>
        /// Precondition: idleLogs must hold at least one entry, because the first entry names the
        /// files and supplies the connection. The list is consumed: entries are removed as each
        /// batch is taken or when they are handed back to pendingEntries.
        /// </summary>
        private void FlushEntries(List<UFUAHistorianLogEntity> idleLogs)
        {
            // We flush the entities to a temporary database
            string flushDateFormat = $"{idleLogs[0].HistoricalName}_{DateTime.UtcNow.Year.ToString()}_{DateTime.UtcNow.Month.ToString()}_{DateTime.UtcNow.Day.ToString()}_{DateTime.UtcNow.Hour.ToString()}_{DateTime.UtcNow.Minute.ToString()}";

            // This count is taken before the loop, so the final log line reports the full input
            // count, including any entries handed back to pendingEntries.
            int totalItems = idleLogs.Count;
            List<UFUAHistorianLogEntity> tempRestoreIdleLogs = new List<UFUAHistorianLogEntity>();
            int fileCount = 0;
            while (idleLogs.Count > 0)
            {
                bool isTracked = false;
                // Only connections with an entry in errorCounts are flushed to file. Once that
                // entry is gone, the remaining entries return to pendingEntries and Start is
                // called under lockObject, so normal logging takes them and the loop ends.
                lock (errorCounts)
                {
                    isTracked = errorCounts.ContainsKey(idleLogs[0].HistoricalConnection);
                }
                if (!isTracked)
                {
                    lock (lockObject)
                    {
                        pendingEntries.AddRange(idleLogs);
                        Start();
                    }
                    break;
                }

                string connectionString = null;
                string filePath = null;
                // Until we find correct file and in case file is being used we create a new name with different postfix to avoid collision
                do
                {
                    // fileCount keeps rising across retries and batches, so each candidate name is
                    // new. The loop skips names whose file already exists and stops at the first
                    // free one, or when no file path can be derived.
                    connectionString = XpoHelper.GetConnectionString(configuration.SafelySettings, Settings.Default.HistorianFlushFolderName, $"{flushDateFormat}_{fileCount++}", Settings.Default.HistorianFlushFileExt);
                    filePath = XpoHelper.GetDataSourceFilePath(connectionString);
                }
                while (filePath != null && File.Exists(filePath));

                // Batches hold at most 500 entries, so 1200 entries give three files of 500, 500
                // and 200.
                int restCount = Math.Min(500, idleLogs.Count);
                tempRestoreIdleLogs.AddRange(idleLogs.GetRange(0, restCount));
                idleLogs.RemoveRange(0, restCount);
                try
                {
                    // The safe-file folder is made on the first flush.
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    // Each batch gets a fresh in-memory XPO store with its schema created
                    // automatically. That store is serialized as XML to the file, so it holds only
                    // this batch.
                    var memoryStorage = new InMemoryDataStore(AutoCreateOption.DatabaseAndSchema, true);
                    using (SimpleDataLayer Layer = new SimpleDataLayer(memoryStorage))
                    using (UnitOfWork unitOfWork = new UnitOfWork(Layer))
                    {
                        // The file holds the entries as the database would: each node's data log
                        // and its data items, so the restore tool writes them back unchanged.
                        tempRestoreIdleLogs.ForEach(log => WriteAuditItem(unitOfWork, log));
                        unitOfWork.CommitChanges();
                        // When debugDumpEnabled is set, the XML is built in memory and
                        // Base64-encoded. It is then passed through Encryption.DataProtector.Hash,
                        // and that result is written to the file instead of the raw XML.
                        if (debugDumpEnabled)
                        {
                            using (MemoryStream stream = new MemoryStream())
                            {
                                using (XmlWriter writer = XmlWriter.Create(stream))
                                {
                                    memoryStorage.WriteXml(writer);
                                    writer.Flush();
                                    writer.Close();
                                    string hashedString = Encryption.DataProtector.Hash(Convert.ToBase64String(stream.ToArray()), null);
                                    File.WriteAllText(filePath, hashedString);
                                }
                            }
                        }
                        else
                        {
                            memoryStorage.WriteXml(filePath);
                        }
                        OnFlushedDataSafely(new FlushedDataSafelyArgs()
                        {
                            Name = tempRestoreIdleLogs[0].HistoricalName,
                            Count = tempRestoreIdleLogs.Count,
                            Connection = connectionString,
                            Result = true
                        });
                    }
                    // After the logger has stopped, the file is still written but no restore point
                    // is registered for it.
                    if (!isStopped)
                    {
                        restoreHelper?.AddRestorePoint(connectionString, tempRestoreIdleLogs[0].HistoricalConnection);
                    }
                }
                catch (Exception)
                {
                    // Any exception in the batch, from creating the folder through writing the
                    // file, is reported with Result false. The batch's entries are not put back
                    // into idleLogs or pendingEntries.
                    OnFlushedDataSafely(new FlushedDataSafelyArgs()
                    {
                        Name = tempRestoreIdleLogs[0].HistoricalName,
                        Count = tempRestoreIdleLogs.Count,
                        Connection = connectionString,
                        Result = false
                    });
                }
                finally
                {
                    // The batch is cleared on success and on failure, so the next pass starts
                    // empty.
                    tempRestoreIdleLogs.Clear();
                }
            }
            Logger.WriteToEventLog(Resources.LoggerSource, Resources.FlushDataSafely, EventLogEntryType.Information, LoggerDestination.File, flushDateFormat, totalItems);
        }


        private static IDataLayer CreateAuditDataLayer(string connection)
        {
            return HistorianHelper.CreateDataLayer<UFUAAuditDataItem>(connection);
        }

        /// <summary>
        /// Returns the cached data layer for the log's connection string, creating it on first use
        /// only while the logger is running. After a stop, only an existing layer is returned,
        /// otherwise null. A failure to create a layer is traced with the password removed from the
        /// connection string; it is rethrown only when throwException is true, otherwise null is
        /// returned.
        /// </summary>
        private DevExpress.Xpo.IDataLayer GetDataLayer(UFUAHistorianLogEntity log, bool throwException = false)
        {
            DevExpress.Xpo.IDataLayer retVal = null;
            lock (dataLayers)
            {
                try
                {
                    if (!isStopped)
                    {
                        if (!dataLayers.ContainsKey(log.HistoricalConnection))
                        {
                            dataLayers[log.HistoricalConnection] = CreateAuditDataLayer(log.HistoricalConnection);
                        }
                        retVal = dataLayers[log.HistoricalConnection];
                    }
                    else if (dataLayers.ContainsKey(log.HistoricalConnection))
                    {
                        retVal = dataLayers[log.HistoricalConnection];
                    }
                }
                catch (Exception ex)
                {
                    string exceptionText = $"{DateTime.Now}:" + string.Format(Resources.FailedCreateDataLayer, log.HistoricalConnection.GetConnectionStringWithoutPassword(), ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                    Utils.Trace(Utils.TraceMasks.Error, exceptionText);
                    if (throwException)
                    {
                        throw;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Gives each data layer a single UnitOfWork that is kept and reused across calls.
        /// LockingOption.None turns off XPO's optimistic locking checks for it. A null layer yields
        /// null.
        /// </summary>
        private UnitOfWork GetUnitOfWork(DevExpress.Xpo.IDataLayer dataLayer)
        {
            if (dataLayer == null)
            {
                return null;
            }
            lock (unitsOfWork)
            {
                if (!unitsOfWork.ContainsKey(dataLayer))
                {
                    unitsOfWork[dataLayer] = new UnitOfWork(dataLayer)
                    {
                        LockingOption = LockingOption.None
                    };
                }
                return unitsOfWork[dataLayer];
            }
        }

        /// <summary>
        /// Returns true only after a work item queued on threadPool has added the connection to
        /// preparedConnections. The first call for a connection queues that item and returns false,
        /// and later calls return false until it has run. preparingConnections stops the item from
        /// being queued twice.
        /// </summary>
        private bool QueueDeletion(UFUAHistorianLogEntity log)
        {
            lock (lockObject)
            {
                if (preparedConnections.Contains(log.HistoricalConnection))
                {
                    return true;
                }
                if (!preparingConnections.Contains(log.HistoricalConnection))
                {
                    preparingConnections.Add(log.HistoricalConnection);
                    threadPool.QueueWorkItem(() =>
                    {
                        lock (preparedConnections)
                        {
                            preparedConnections.Add(log.HistoricalConnection);
                        }
                    });
                }
            }
            return false;
        }

        private bool RunDeleteTool(UFUAHistorianLogEntity log)
        {
            // The tool is launched only once the connection is prepared; until then this returns
            // false and nothing starts.
            if (!QueueDeletion(log))
            {
                return false;
            }
            Process procDeleteTool = null;
            try
            {
                // Braces are stripped from the connection string before it is formatted into the
                // tool's arguments, together with MaxAge, MaxDeletingEntities, the node id and
                // this process's id.
                string parameters = string.Format(Resources.ParamsDeleteHistoryTool, log.HistoricalConnection.Replace("{", ""), log.MaxAge, configuration.MaxDeletingEntities, log.NodeId, Process.GetCurrentProcess().Id);

                // The setting names an .exe, but the .dll of the same name is run with dotnet
                // exec. It is resolved next to the entry assembly when there is one; otherwise it
                // is used as given.
                var exeFile = Settings.Default.DeleteHistoryDataToolName.Replace(".exe", ".dll");
                var entryAssembly = Assembly.GetEntryAssembly();
                if (entryAssembly != null)
                {
                    exeFile = Path.Combine(Path.GetDirectoryName(entryAssembly.Location), exeFile);
                }

                procDeleteTool = new Process();
                // Records, keyed by the Process object, which log this tool run serves.
                deleteToolEntities[procDeleteTool] = log;
                procDeleteTool.ErrorDataReceived += new DataReceivedEventHandler(ErrorDeleteDataReceived);
                procDeleteTool.OutputDataReceived += new DataReceivedEventHandler(SuccessDeleteDataRecieved);
                // Exited can come before the last output line is handled: WaitForExit lets the
                // handlers finish before ReleaseDeleteProcess disposes the process.
                procDeleteTool.Exited += new EventHandler((o, e) => { procDeleteTool.WaitForExit(); ReleaseDeleteProcess(procDeleteTool, log.NodeId); });
                procDeleteTool.StartInfo.FileName = "dotnet";
                procDeleteTool.StartInfo.Arguments = string.Format("exec \"{0}\" {1}", exeFile, parameters);
                procDeleteTool.StartInfo.WorkingDirectory = Path.GetDirectoryName(exeFile);
                procDeleteTool.StartInfo.RedirectStandardError = true;
                procDeleteTool.StartInfo.RedirectStandardOutput = true;
                procDeleteTool.StartInfo.UseShellExecute = false;
                procDeleteTool.StartInfo.CreateNoWindow = true;
                procDeleteTool.Start();
                // Exited is raised only once EnableRaisingEvents is true. The asynchronous readers
                // feed the two DataReceived handlers line by line.
                procDeleteTool.EnableRaisingEvents = true;
                procDeleteTool.BeginErrorReadLine();
                procDeleteTool.BeginOutputReadLine();
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteToEventLog(Resources.LoggerSource, Resources.ErrorStartingDeleteTool, EventLogEntryType.Error, LoggerDestination.File, Settings.Default.DeleteHistoryDataToolName.Replace(".exe", ".dll"), log.NodeId, ex.Message);
                // If setup or Start fails, the process is released here, because Exited will not
                // fire for it.
                if (procDeleteTool != null)
                {
                    ReleaseDeleteProcess(procDeleteTool, log.NodeId);
                }
                return false;
            }
        }

        /// <summary>
        /// Disposes the finished tool process and removes its node from runningDeleteNodeIds, which
        /// frees the slot, then updates the statistics. If deleteNodeIds still holds nodes,
        /// DequeueEntries is called under the same lock so the next deletion can start.
        /// </summary>
        private void ReleaseDeleteProcess(Process handler, string nodeId)
        {
            lock (lockObject)
            {
                handler.Dispose();
                runningDeleteNodeIds.Remove(nodeId);
                UpdateStatistics();
                if (deleteNodeIds.Count <= 0)
                {
                    return;
                }
                DequeueEntries();
            }
        }
    }
}
