/*
 * Updates the audit database schema for a connection string and releases the logger's resources.
 * TryUpdateSchema and Dispose share lockObject, which guards the preparingConnections and
 * preparedConnections sets and the collections Dispose empties. TryUpdateSchema holds the lock
 * only for set bookkeeping, never during the schema update itself. Dispose runs once: it calls
 * Shutdown, then disposes the signal, thread pool, timers, units of work, data layers and restore
 * helper under the lock.
 */
using Amib.Threading;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Opc.Ua;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Utilities;
using XpoHelpers;
using RestoreDataManager;
using UFUAServerInfo;
using UFUAHistorianModel;
using UFUAHistorianModel.Helpers;
using System.Linq.Expressions;
using Utilities.Logger;
using log4net;
namespace AlriRex
{
    public partial class UFUAHistorianLogger : IDisposable
    {

        #region Private Methods
        /// <summary>
        /// Updates the audit schema for the connection string. Returns false without touching the
        /// database when an update for the same connection is already running, and false when the update
        /// fails.
        /// </summary>
        private bool TryUpdateSchema(string connectionString)
        {

            bool blnResult = false;
            bool lockTaken = false;
            try
            {
                // Entering with ref lockTaken lets the finally block call Exit only when the lock
                // was actually acquired.
                Monitor.Enter(this.lockObject, ref lockTaken);
                if (this.preparingConnections.Contains(connectionString))
                {
                    return false;
                }
                // Marks the connection as in progress before the lock is released, so a second caller for the
                // same connection sees it and returns at once.
                this.preparingConnections.Add(connectionString);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.lockObject);
                }
            }
            // The schema update runs outside the lock, so updates for other connections and other
            // users of lockObject are not blocked while it runs.
            try
            {

                // Updates the schema for UFUAAuditDataItem together with UFUAAuditDataLog.
                HistorianHelper.UpdateSchema<UFUAAuditDataItem>(connectionString, new Type[] { typeof(UFUAAuditDataLog) });

                blnResult = true;
            }
            catch (Exception ex)
            {
                // A timeout is swallowed without logging; blnResult stays false, so the caller
                // sees a failure.
                if (!(ex is UpdateSchemaTimeoutException))
                {
                    // The password is stripped from the connection string before it goes into the
                    // message, and the inner exception's message is preferred when there is one.
                    string strMessage = string.Format(Properties.Resources.FailedUpdateDatabase, XpoHelper.GetConnectionStringWithoutPassword(connectionString), ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                    Logger.WriteToEventLog(Properties.Resources.LoggerSource, strMessage, EventLogEntryType.Error, LoggerDestination.EventLog);
                    Utils.Trace(Utils.TraceMasks.Error, "{0:G} : {1}", DateTime.Now, strMessage);
                }
            }
            finally
            {
                // The in-progress mark is always cleared, even after a failure, so a later call
                // for the connection can try again.
                lockTaken = false;
                try
                {
                    // lockTaken is reused here, so it must be false again before the second Enter.
                    Monitor.Enter(this.lockObject, ref lockTaken);
                    this.preparingConnections.Remove(connectionString);
                    // Only a successful update queues the connection in preparedConnections, and the Contains
                    // check keeps it from being added twice.
                    if (blnResult && !this.preparedConnections.Contains(connectionString))
                    {
                        this.preparedConnections.Add(connectionString);
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(this.lockObject);
                    }
                }
            }
            // True only when UpdateSchema returned without throwing.
            return blnResult;
        }
        #endregion
        #region IDISPOSE
        public void Dispose()
        {
            // isClosing is set before any cleanup, so a second call returns here without disposing
            // anything twice.
            if (this.isClosing)
            {
                return;
            }
            this.isClosing = true;
            // Shutdown is called before lockObject is taken.
            this.Shutdown();
            lock (this.lockObject)
            {
                if (this.wakeSignal != null)
                {
                    this.wakeSignal.Dispose();
                }
                if (this.deleteWorkGroup != null)
                {
                    // Removing a new delegate for the same method and target detaches the handler
                    // added earlier, because delegate equality compares target and method.
                    this.deleteWorkGroup.OnIdle -= new WorkItemsGroupIdleHandler(this.OnDeleteGroupIdle);
                }
                if (this.restoreWorkGroup != null)
                {
                    this.restoreWorkGroup.OnIdle -= new WorkItemsGroupIdleHandler(this.OnFailGroupIdle);
                }
                this.threadPool.Dispose();
                foreach (var timer in this.intervalTimers.Values)
                {
                    timer.Dispose();
                }
                // Each dictionary is cleared after its values are disposed, so it no longer holds
                // disposed objects.
                this.intervalTimers.Clear();
                foreach (var timer in this.delayedSaveTimers.Values)
                {
                    timer.Dispose();
                }
                this.delayedSaveTimers.Clear();
                foreach (var timer in this.errorRetryTimers.Values)
                {
                    timer.Dispose();
                }
                this.errorRetryTimers.Clear();
                foreach (UnitOfWork unitOfWork in this.unitsOfWork.Values)
                {
                    unitOfWork.Dispose();
                }
                this.unitsOfWork.Clear();
                foreach (IDataLayer dataLayer in this.dataLayers.Values)
                {
                    dataLayer.Dispose();
                }
                this.dataLayers.Clear();
                // restoreHelper can be null, so it is disposed only when present.
                if (this.restoreHelper != null)
                {
                    this.restoreHelper.Dispose();
                }
            }
        }
        #endregion
    }
}
