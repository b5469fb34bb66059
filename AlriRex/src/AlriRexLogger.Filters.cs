/*
 * Filters decide whether a sampled node value should be logged, and helpers read or update the
 * audit database. The quality filter needs a Good OPC UA status only when OnlyGood is set. The
 * deadband filter compares each numeric scalar value with the last logged value for its node. That
 * value is cached in lastLoggedValues under lockObject; when the cache has none, it is read from
 * the newest stored audit item. UpdateAuditLog rewrites the metadata of an existing audit log.
 * AddRestorePointIfNeeded registers a restore point once the node's flush database already holds
 * data.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using RestoreDataManager;
using Utilities.Logger;
using Opc.Ua;
using UFUAServerInfo;
using AlriRex.Properties;
using UFUAHistorianModel;
using UFUAHistorianModel.Helpers;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using XpoHelpers;
using Utilities.Maths;
using Utilities;
namespace AlriRex
{
    public partial class UFUAHistorianLogger : IDisposable
    {
        #region BackGroundWork

        /// <summary>
        /// Finds the audit log whose NodeId matches the entity and copies the entity's name,
        /// historical name and description onto it. When no log matches, nothing is created and
        /// nothing is committed. Exceptions are reported as a warning and are not rethrown.
        /// </summary>
        private void UpdateAuditLog(UFUAHistorianLogEntity entity)
        {
            try
            {
                using (var connection = GetDataLayer(entity, true))
                {
                    using (var uow = new UnitOfWork(connection))
                    {
                        var existingDataLog = (from dl in new XPQuery<UFUAAuditDataLog>(uow)
                                               where dl.NodeId == entity.NodeId
                                               select dl).FirstOrDefault();

                        if (existingDataLog != null)
                        {
                            existingDataLog.Name = entity.Name;
                            existingDataLog.NodeId = entity.NodeId;
                            existingDataLog.HistoricalName = entity.HistoricalName;
                            existingDataLog.Description = entity.Description;

                            // Changes are saved only inside this branch, so only a log found by
                            // the query is ever changed.
                            uow.CommitChanges();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reports the inner exception's message when one exists, otherwise the outer
                // message, together with the entity's NodeId.
                Logger.WriteToEventLog(Resources.LoggerSource,
                    Resources.UpdateHistoryDataFailed, EventLogEntryType.Warning,
                    LoggerDestination.EventLog | LoggerDestination.File,
                    entity.NodeId,
                    ex.InnerException != null ? ex.InnerException.Message : ex.Message);
            }
        }

        /// <summary>
        /// When OnlyGood is false, every value passes, even a null one. When it is true, a null
        /// value fails, and any other value passes only if its status code is Good.
        /// </summary>
        private bool PassesQualityFilter(UFUAHistorianLogEntity entity)
        {
            if (!entity.OnlyGood) return true;
            if (entity.value == null) return false;

            return StatusCode.IsGood(entity.value.StatusCode);
        }

        /// <summary>
        /// Does nothing when restoreHelper is null. A restore point is added only when the flush
        /// database holds an audit log for this NodeId and at least one data item refers to the
        /// first such log.
        /// </summary>
        private void AddRestorePointIfNeeded(UFUAHistorianLogEntity entity)
        {
            String tempConnection;
            IDataLayer connection;
            string tempPath;

            if (restoreHelper == null) return;

            tempConnection = XpoHelper.GetConnectionString(configuration.SafelySettings, Settings.Default.HistorianFlushFolderName,
                            entity.HistoricalName, Settings.Default.HistorianFlushFileExt);
            tempPath =  XpoHelper.GetDataSourceFilePath(tempConnection);

            // The connection-point check runs only when a file path could be taken from the
            // connection string. The flush database below is opened either way.
            if (tempPath != null)
            {
                string directoryPath = Path.GetDirectoryName(tempPath);//target data item folder
                restoreHelper.CheckConnectionPoint(entity.HistoricalConnection, directoryPath, entity.HistoricalName, Settings.Default.HistorianFlushFileExt);
            }

            // DatabaseAndSchema creates a missing flush database. A freshly created one holds no
            // logs, so in that case no restore point is added.
            connection = XpoDefault.GetDataLayer(tempConnection, AutoCreateOption.DatabaseAndSchema);//create connection info
            using (connection)
            {
                using (var uow = new UnitOfWork(connection))
                {
                    var dataLogs = (from dl in new XPQuery<UFUAAuditDataLog>(uow)
                                    where dl.NodeId == entity.NodeId
                                    select dl).ToList();
                    if (dataLogs.Count > 0)
                    {
                        // Take(1) is used because only the existence of an item matters here, not
                        // how many there are.
                        var dataItems = (from di in new XPQuery<UFUAAuditDataItem>(uow)
                                         where di.DataLogRef == dataLogs[0].Oid
                                         select di).Take(1).ToList();
                        if (dataItems.Count > 0)
                        {
                            restoreHelper.AddRestorePoint(tempConnection, entity.HistoricalConnection);
                        }
                    }
                }
            }
        }
        #endregion BackGroundWork

        #region AccessDataBase
        /// <summary>
        /// Returns the audit item with the latest RecordDateTimeUtc for the node's log. It returns
        /// null when no unit of work is available, the node has no log info, the log has no items,
        /// or the query throws; in the last case the exception is logged first.
        /// </summary>
        private UFUAAuditDataItem GetLastAuditDataItem(UFUAHistorianLogEntity entity)
        {
            UFUAAuditDataItem lastLoggedValue = null;

            var dataLayer = GetDataLayer(entity, false);
            var uow = GetUnitOfWork(dataLayer);
            if (uow == null) return null;

            try
            {
                var infoRef = HistorianHelper.GetAuditDataLogInfo(entity.NodeId, uow);
                if (infoRef == null) return null;

                var items =
                    from i in new XPQuery<UFUAAuditDataItem>(uow)
                    where i.DataLogRef == infoRef.Oid
                    select i;

                lastLoggedValue = (from i in items orderby i.RecordDateTimeUtc descending select i).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Logger.WriteToEventLog(Resources.LoggerSource,
                    Resources.ReadLastHistoryValueFailed, EventLogEntryType.Warning,
                    LoggerDestination.EventLog | LoggerDestination.File, entity.NodeId, ex.Message);
            }

            return lastLoggedValue;
        }
        #endregion AccessDataBase

        #region OtherHelperMethod
        /// <summary>
        /// A null value never passes. A value passes without any comparison when the deviation is
        /// zero, the type is not numeric, or the value is not a scalar.
        /// </summary>
        private bool PassesDeadband(UFUAHistorianLogEntity entity)
        {
            if (entity.value == null)
            {
                return false;
            }

            if (entity.ExceptionDeviation == 0d)
            {
                return true;
            }

            if (!TypeInfo.IsNumericType(entity.value.WrappedValue.TypeInfo.BuiltInType))
            {
                return true;
            }

            if (entity.value.WrappedValue.TypeInfo.ValueRank != ValueRanks.Scalar)
            {
                return true;
            }

            double? lastLoggedValue = null;

            Deadband deadBand;
            bool exceeded = false;

            lock (lockObject)
            {
                if (lastLoggedValues.ContainsKey(entity.NodeId))
                {
                    lastLoggedValue = lastLoggedValues[entity.NodeId];
                }
            }

            // On a cache miss, the baseline is the last stored dValue. When there is no stored
            // item or its dValue is empty, the current value itself becomes the baseline. Either
            // way it is cached, so the database is read only once per node.
            if (!lastLoggedValue.HasValue)
            {
                var lastLoggedItem = GetLastAuditDataItem(entity);
                if (lastLoggedItem != null && lastLoggedItem.dValue.HasValue)
                {
                    lastLoggedValue = lastLoggedItem.dValue;
                }
                else
                {
                    lastLoggedValue = Convert.ToDouble(entity.value.Value);
                }

                lock (lockObject)
                {
                    lastLoggedValues[entity.NodeId] = lastLoggedValue.Value;
                }
            }

            // A percent-of-range format with no matching range, or any format the switch does not
            // handle, leaves exceeded false, and the value is filtered out.
            if ((entity.ExceptionDeviationFormat != ExceptionDeviationFormat.PercentOfRange || entity.instrumentRange != null) &&
                (entity.ExceptionDeviationFormat != ExceptionDeviationFormat.PercentOfEURange || entity.range != null))
            {
                deadBand = new Deadband(lastLoggedValue.Value,
                                          Convert.ToDouble(entity.value.Value),
                                          entity.ExceptionDeviation)
                {
                    AbsoluteDeadband = true
                };

                // The argument is the base the percentage is taken from: the last logged value, or
                // the span of a range. For example, an EU range with Low 0 and High 200 passes
                // 200.
                switch (entity.ExceptionDeviationFormat)
                {
                    case ExceptionDeviationFormat.AbsoluteValue:
                        exceeded = deadBand.IsExceeded();
                        break;
                    case ExceptionDeviationFormat.PercentOfValue:
                        exceeded = deadBand.IsExceeded(lastLoggedValue.Value);
                        break;
                    case ExceptionDeviationFormat.PercentOfRange:
                        exceeded = deadBand.IsExceeded(entity.instrumentRange.High - entity.instrumentRange.Low);
                        break;
                    case ExceptionDeviationFormat.PercentOfEURange:
                        exceeded = deadBand.IsExceeded(entity.range.High - entity.range.Low);
                        break;
                }
            }

            // The baseline moves only when a value is logged. A slow drift is therefore measured
            // from the last logged value, not from the previous sample, and is eventually logged.
            if (exceeded)
            {
                lock (lockObject)
                {
                    lastLoggedValues[entity.NodeId] = Convert.ToDouble(entity.value.Value);
                }
            }
            return exceeded;
        }
        #endregion OtherHelperMethod
    }
}
