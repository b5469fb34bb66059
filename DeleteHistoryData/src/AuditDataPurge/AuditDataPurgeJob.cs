/*
 * Deletes, one batch per call, the audit data items of one named audit log whose RecordDateTimeUtc
 * is older than a cutoff. It opens a data layer on the existing schema and a unit of work, then
 * starts a transaction, asking for read-uncommitted first. It looks up the log by name and removes
 * at most batchCount rows. For Oracle, SQL Server and MySQL it runs a provider-specific DELETE;
 * for any other provider it loads the matching items through an XPO query and deletes them. The
 * base class keeps calling until a batch comes back short.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using UFUAHistorianModel;
using UFUAHistorianModel.Helpers;
using XpoHelpers;

namespace AuditDataPurge
{
    class AuditDataPurgeJob : PurgeJobs.PeriodicPurgeJob
    {
        /// <summary>
        /// Held as object and cast back to string when the log is looked up.
        /// </summary>
        private readonly object auditDataLogName;

        public AuditDataPurgeJob(string connectionString, TimeSpan retention, int batchCount, string logName) : base(connectionString, retention, batchCount)
        {
            auditDataLogName = logName;
        }

        protected override int DeleteExpiredRecords(string unitOfWorkProvider, DateTime olderThen, int batchCount)
        {
            string sql;
            IDataLayer dataLayer;
            using (dataLayer = HistorianHelper
                .CreateSimpleDataLayer<UFUAAuditDataItem>(unitOfWorkProvider, AutoCreateOption.SchemaAlreadyExists))
            using (var unitOfWork = new UnitOfWork(dataLayer))
            {
                try
                {
                    // Turns off XPO's optimistic locking checks for the objects this unit of work
                    // deletes.
                    unitOfWork.LockingOption = LockingOption.None;
                    try
                    {
                        // If the provider rejects read-uncommitted, the catch below starts a
                        // transaction at the default isolation level instead.
                        unitOfWork.ExplicitBeginTransaction(IsolationLevel.ReadUncommitted);
                    }
                    catch
                    {
                        unitOfWork.ExplicitBeginTransaction();
                    }

                    var logInfo = (UFUAHistorianModel.Helpers.AuditDataLogInfo) HistorianHelper.GetAuditDataLogInfo(
                        (string) auditDataLogName, unitOfWork);
                    // With no log info, the method returns 0, which ends the base class loop.
                    if (logInfo != null)
                    {
                        var tableName = HistorianHelper.GetTableName<UFUAAuditDataItem>(unitOfWorkProvider);
                        string effectiveTableName;
                        // A null or empty name from the helper falls back to the fixed table name.
                        if (string.IsNullOrEmpty(tableName))
                            effectiveTableName = "UFUA_Data_AuditData_Items";
                        else
                            effectiveTableName = tableName;
                        if (XpoHelper.IsOracleSQlDataProvider(unitOfWorkProvider))
                        {
                            // ROWNUM caps the batch. The cutoff is formatted to whole minutes, so
                            // 10:15:42 becomes 10:15 and TO_DATE parses it with the matching mask.
                            // This branch also removes rows with no timestamp.
                            sql = string.Format(@"DELETE FROM ""{3}"" WHERE DataLogRef={1} AND (RecordDateTimeUtc is NULL OR RecordDateTimeUtc<TO_DATE('{2}','YYYY-MM-DD HH24:MI')) AND ROWNUM<={0}",
                                batchCount, logInfo.Oid,
                                olderThen.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), effectiveTableName);
                        }
                        else if (XpoHelper.IsMSSQlDataProvider(unitOfWorkProvider))
                        {
                            // TOP caps the SQL Server delete at batchCount rows.
                            sql = string.Format(@"DELETE TOP ({0}) FROM [{3}] WHERE RecordDateTimeUtc<'{2}' AND DataLogRef={1}",
                                batchCount, logInfo.Oid,
                                olderThen.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), effectiveTableName);
                        }
                        else if (XpoHelper.IsMySQlDataProvider(unitOfWorkProvider))
                        {
                            // LIMIT caps the MySQL delete at batchCount rows.
                            sql = string.Format(@"DELETE FROM {3} WHERE RecordDateTimeUtc<'{2}' AND DataLogRef={1} LIMIT {0}",
                                batchCount, logInfo.Oid,
                                olderThen.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), effectiveTableName);
                        }
                        else
                        {
                            // Any other provider goes through XPO instead of raw SQL. This path
                            // commits its own changes and returns the number of loaded items as
                            // the batch size.
                            var temp = new XPQuery<UFUAAuditDataItem>(unitOfWork);
                            List<UFUAAuditDataItem> items = temp
                                .Where(p => p.DataLogRef == logInfo.Oid &&
                                            (p.RecordDateTimeUtc < olderThen || p.RecordDateTimeUtc == null))
                                .Take(batchCount)
                                .ToList();
                            unitOfWork.Delete(items);
                            unitOfWork.CommitChanges();
                            return items.Count;
                        }

                        // The row count from ExecuteNonQuery becomes the batch result the base
                        // loop checks.
                        var deletedCount = unitOfWork.ExecuteNonQuery(sql);
                        return deletedCount;
                    }

                    var nothingDeleted = 0;
                    return nothingDeleted;
                }
                finally
                {
                    // Runs on every exit, including the early return and the XPO path, so the
                    // explicit transaction is always closed.
                    unitOfWork.ExplicitCommitTransaction();
                }
            }
        }
    }
}
