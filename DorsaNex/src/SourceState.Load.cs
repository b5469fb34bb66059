using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using log4net;
using Opc.Ua;
using UFUAModel;
using Amib.Threading;
using XpoHelpers;

namespace DorsaNex
{
    public partial class SourceState : BaseObjectState
    {
        /// <summary>
        /// Creates the data layer for the data stored in the log file.
        /// </summary>
        /// <param name="alarm"></param>
        /// <returns></returns>
        private IDataLayer CreateLogDataLayer(AlarmStatus alarm, out IDisposable[] connectionDisposable, bool CheckLock = true, string TableName = null)
        {
            IDataLayer dataLayer = null;
            int nDot;
            string sMessages = null;
            string connectionString = null;
            string dataSourcePath = null;

            try
            {
                // The file is keyed by TableName when given, otherwise by the full alarm name; the
                // retry below passes only the segment after the last dot to shorten the path.
                connectionString = XpoHelper.GetConnectionString(connectionKey, Properties.Settings.Default.TypeLabel, TableName ?? alarm.Name, Properties.Settings.Default.DefaultFileExt);

                dataSourcePath = XpoHelper.GetDataSourceFilePath(connectionString);
                // A file that could not be moved aside on an earlier failure is retried here,
                // before XPO opens it. The path is dropped from the set first, so a failure now
                // does not re-add it on this pass.
                if (dataSourcePath != null && pendingDeletePaths.Contains(dataSourcePath))
                {
                    pendingDeletePaths.Remove(dataSourcePath);
                    if (File.Exists(dataSourcePath))
                    {
                        // The old file is kept as a copy with the update extension before
                        // deletion, so a fresh schema can be created without losing the previous
                        // contents.
                        File.Copy(dataSourcePath, dataSourcePath + Properties.Settings.Default.UpdateExt, true);
                        File.Delete(dataSourcePath);
                    }
                }
                var dictionary = new ReflectionDictionary();
                dictionary.GetDataStoreSchema(
                    typeof(AlarmPersistence).Assembly);

                // DatabaseAndSchema lets XPO create the file and tables when the file is missing
                // or was just moved aside.
                dataLayer = XpoDefault.GetDataLayer(
                    connectionString, dictionary, AutoCreateOption.DatabaseAndSchema, out connectionDisposable);

                return dataLayer;
            }
            catch (PathTooLongException e)
            {
                // Only the first attempt, with no TableName, retries with a shortened name. A name
                // without a dot, or a retry that fails again, falls through and returns null.
                if (TableName == null && alarm.Name != null)
                {
                    nDot = alarm.Name.LastIndexOf('.');
                    if (nDot != -1)
                        return CreateLogDataLayer(alarm, out connectionDisposable, true, alarm.Name.Substring(nDot + 1));
                }
                else
                {
                    sMessages = string.Format(Properties.Resources.ErrorCreatingDataLayer, alarm.Name, e.Message);
                    Console.WriteLine(string.Format("[{0:dd/MM/yyyy HH:mm:ss}] {1}", DateTime.Now, sMessages));
                    logger.Error(sMessages);
                }
            }
            catch (Exception e)
            {
                if (dataSourcePath != null && File.Exists(dataSourcePath))
                {
                    try
                    {
                        // On an access failure the file attributes are reset and the open is
                        // retried once; passing CheckLock false stops a second reset-and-retry
                        // loop.
                        if (e.InnerException != null && e.InnerException is UnauthorizedAccessException)
                        {
                            File.SetAttributes(dataSourcePath, FileAttributes.Normal);
                            if (CheckLock)
                                return CreateLogDataLayer(alarm, out connectionDisposable, false, TableName);
                        }
                        // Any other failure, or a failed retry, moves the file aside so the next
                        // open starts with an empty database.
                        File.Copy(dataSourcePath, dataSourcePath + Properties.Settings.Default.UpdateExt, true);
                        File.Delete(dataSourcePath);
                    }
                    catch
                    {
                        // The copy or delete failed, for example while the file is locked; the
                        // path is remembered and handled on the next call.
                        pendingDeletePaths.Add(dataSourcePath);
                    }
                }

                sMessages = string.Format(Properties.Resources.ErrorCreatingDataLayer, alarm.Name, e.InnerException == null ? e.Message : e.InnerException.Message);
                Console.WriteLine(string.Format("[{0:dd/MM/yyyy HH:mm:ss}] {1}", DateTime.Now, sMessages));
                logger.Error(sMessages);
            }

            // On every failure path the caller gets null and an empty disposable array, so it can
            // iterate the array without a null check.
            connectionDisposable = new IDisposable[0];
            return null;
        }

        /// <summary>
        /// Loads the stored status of the alarm and of its children and queues the notification of the loaded conditions.
        /// </summary>
        /// <param name="alarmstatus"></param>
        /// <param name="minTimeStamp"></param>
        public void LoadAlarmStatus(AlarmStatus alarmstatus, DateTime minTimeStamp)
        {
            ConditionBatch batch = new ConditionBatch();
            batch.alarm = alarmstatus;
            batch.owner = this;
            batch.conditions = new List<AlarmConditionState>();

            lock (syncLock)
            {
                // Both times start at now. lastTimeUpdated is read into lastTimeStateChanged
                // below, before the stored value replaces it.
                alarmstatus.Time = alarmstatus.lastTimeUpdated = DateTime.UtcNow;
                IDisposable[] disposables;
                // The data layer is created under syncLock so that two loads cannot move aside or
                // open the same file at the same time.
                IDataLayer layer = CreateLogDataLayer(
                    alarmstatus, out disposables);

                if (layer != null)
                {
                    try
                    {
                        using (UnitOfWork unitOfWork = new UnitOfWork(layer))
                        {
                            // The root record of this alarm is the one with no parent; only the
                            // first match is used.
                            var log =
                                unitOfWork.Query<AlarmPersistence>().Where(
                                        f =>
                                            f.NodeId ==
                                            alarmstatus.nodeId.ToString() &&
                                            f.ParentId == null)
                                    .ToList();

                            if (log.Count > 0)
                            {
                                alarmstatus.Comment = log[0].Comment;
                                alarmstatus.UserName = log[0].UserName;
                                alarmstatus.TagAliasShowValues = log[0].TagAliasValue;
                                alarmstatus.Time = log[0].TimeStamp;
                                alarmstatus.parentId = log[0].ParentId;
                                alarmstatus.Occurence = log[0].Occurence;
                                alarmstatus.Sequence = log[0].Sequence;
                                alarmstatus.lastValue = log[0].Value;
                                alarmstatus.lastQuality = log[0].Quality;
                                alarmstatus.previousState = alarmstatus.state;
                                alarmstatus.lastTimeStateChanged = alarmstatus.lastTimeUpdated;
                                alarmstatus.lastTimeUpdated = log[0].LastTimeUpdated;

                                // Stored state is restored only when the record is newer than
                                // minTimeStamp; otherwise the alarm is marked deleted but its
                                // other fields are still applied.
                                if (minTimeStamp == DateTime.UtcNow || log[0].TimeStamp == DateTime.UtcNow || log[0].TimeStamp > minTimeStamp)
                                {
                                    alarmstatus.state = log[0].State;
                                    alarmstatus.EnableTime = log[0].EnableTime;
                                    alarmstatus.AcknowledgeTime = log[0].AcknowledgeTime;
                                    alarmstatus.ConfirmTime = log[0].ConfirmTime;
                                    alarmstatus.SuppressTime = log[0].SuppressTime;
                                    alarmstatus.ActiveTime = log[0].ActiveTime;
                                    alarmstatus.ShelvingTime = log[0].ShelvingTime;
                                    alarmstatus.isOffline = log[0].Offline;
                                }
                                else
                                    alarmstatus.SetState(AlarmState.Deleted, true);

                                AlarmConditionState condition =
                                    GetOrCreateAlarmConditionState(alarmstatus, null, null);
                                ApplyAlarmStatus(condition, alarmstatus);

                                batch.conditions.Add(condition);
                            }

                            // An alarm with no stored root record is flagged deleted, even though
                            // its children are still loaded below.
                            alarmstatus.SetDeleted(log.Count == 0);

                            // Children are the occurrences whose ParentId is this alarm's node id,
                            // whether or not a root record was found.
                            log =
                                unitOfWork.Query<AlarmPersistence>().Where(
                                        f =>
                                            f.ParentId ==
                                            alarmstatus.nodeId.ToString())
                                    .ToList();

                            foreach (AlarmPersistence ap in log)
                            {
                                AlarmStatus child = alarmstatus.GetChildState();


                                child.nodeId = ap.NodeId;
                                child.Comment = ap.Comment;
                                child.isOffline = ap.Offline;
                                child.UserName = ap.UserName;
                                child.TagAliasShowValues = ap.TagAliasValue;
                                child.ActiveTime = ap.ActiveTime;
                                child.Time = ap.TimeStamp;
                                child.ConfirmTime = ap.ConfirmTime;
                                child.AcknowledgeTime = ap.AcknowledgeTime;
                                child.EnableTime = ap.EnableTime;
                                child.SuppressTime = ap.SuppressTime;
                                child.ShelvingTime = ap.ShelvingTime;
                                child.lastTimeUpdated = ap.LastTimeUpdated;
                                child.state = ap.State;
                                child.lastValue = ap.Value;
                                child.lastQuality = ap.Quality;
                                // previousState equals state, so the load itself does not count as
                                // a state change.
                                child.previousState = child.state;
                                child.lastTimeStateChanged = child.lastTimeUpdated;
                                // A child saved without a node id gets a new GUID node id in this
                                // source's namespace, so each occurrence still maps to its own
                                // condition.
                                if (NodeId.IsNull(child.nodeId))
                                {
                                    child.nodeId = new NodeId(Guid.NewGuid(), this.BrowseName.NamespaceIndex);
                                }

                                AlarmConditionState childCondition =
                                    GetOrCreateAlarmConditionState(child, child.nodeId, null);

                                ApplyAlarmStatus(childCondition, child);

                                batch.conditions.Add(childCondition);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        string sMessages = string.Format(Properties.Resources.ErrorOnLoading, alarmstatus.Name, e.Message);
                        Console.WriteLine(string.Format("[{0:dd/MM/yyyy HH:mm:ss}] {1}", DateTime.Now, sMessages));
                        logger.Error(sMessages);
                    }
                    finally
                    {
                        // The layer and the connection disposables are released even when the
                        // query fails, so the file is not kept open.
                        layer.Dispose();
                        foreach (IDisposable disposable in disposables)
                            disposable.Dispose();
                    }
                }
            }

            // Notification runs on the worker pool outside the lock and is queued even when
            // nothing loaded; in that case the batch has no conditions.
            workerPool.QueueWorkItem(batch.NotifyConditions);
        }


        /// <summary>
        /// Put the alarmstatus on the cache
        /// </summary>
        /// <param name="status"></param>
        private void CacheAlarmStatus(AlarmStatus status)
        {

            lock (lastChangesToPersist)
            {
                lastChangesToPersist[status.nodeId] = status;

            }

            // Every cache update schedules a save.
            QueueSave();
        }
    }
}
