/*
 * Turns status and statistics events from the historical and event loggers into OPC UA variable
 * updates and system events. The two statistics handlers compare the old and new snapshots field
 * by field and update only the alarm-panel variables whose values differ. The flush success and
 * flush error handlers share the activeErrors set, always under its lock: an error adds a key for
 * its connection and a successful flush removes that key. Whether the set is empty then drives the
 * RecordingInError flag. The recycling and safe-flush handlers only format a message and raise a
 * system event.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;

using Opc.Ua;
using Opc.Ua.Server;

using AlriRex;
using Utilities.Logger;
using JalvoVo.Properties;
using static JalvoVo.Properties.Resources;

namespace JalvoVo
{
    /// <summary>
    /// The class that maintains all nodes in the address space.
    /// </summary>
    public partial class UANodeManager : CustomNodeManager2
    {
        #region Tag Logger EventLogger
        /// <summary>
        /// Copies each changed field of the historical logger's statistics to its matching
        /// "Historical" variable on the alarm panel. For example, if only FlushEntriesRunning goes
        /// from 0 to 3, only FlushHistoricalEntriesRunning gets the new value and is queued; the
        /// other eight variables are left alone.
        /// </summary>
        private void OnHistoricalStatisticsChanged(object sender, StatisticDataArgs e)
        {
            // While no panel exists, changes are dropped. They are not replayed later, because
            // each check compares the event's old snapshot with its new one, not with the node's
            // current value.
            if (alarmPanel != null)
            {
                if (e.oldData.DeleteEntriesPending != e.newData.DeleteEntriesPending) 
                {
                    alarmPanel.DeleteHistoricalEntriesPending.Value = e.newData.DeleteEntriesPending;
                    // The timestamp is set before QueueNodeChange, so the queued change carries
                    // the same moment as the new value.
                    alarmPanel.DeleteHistoricalEntriesPending.Timestamp = DateTime.UtcNow;
                    QueueNodeChange(alarmPanel.DeleteHistoricalEntriesPending);
                }
                if (e.oldData.DeleteEntriesRunning != e.newData.DeleteEntriesRunning) 
                { 
                    alarmPanel.DeleteHistoricalEntriesRunning.Value = e.newData.DeleteEntriesRunning;
                    alarmPanel.DeleteHistoricalEntriesRunning.Timestamp = DateTime.UtcNow;
                    QueueNodeChange(alarmPanel.DeleteHistoricalEntriesRunning);
                }
                if (e.oldData.FlushEntriesPending != e.newData.FlushEntriesPending) 
                {
                    alarmPanel.FlushHistoricalEntriesPending.Value = e.newData.FlushEntriesPending;
                    alarmPanel.FlushHistoricalEntriesPending.Timestamp = DateTime.UtcNow;
                    QueueNodeChange(alarmPanel.FlushHistoricalEntriesPending);
                }
                if (e.oldData.FlushEntriesRunning != e.newData.FlushEntriesRunning) 
                {
                    alarmPanel.FlushHistoricalEntriesRunning.Value = e.newData.FlushEntriesRunning;
                    alarmPanel.FlushHistoricalEntriesRunning.Timestamp = DateTime.UtcNow;
                    QueueNodeChange(alarmPanel.FlushHistoricalEntriesRunning);
                }
                if (e.oldData.RecordEntriesPending != e.newData.RecordEntriesPending) 
                {
                    alarmPanel.RecordHistoricalEntriesPending.Value = e.newData.RecordEntriesPending;
                    alarmPanel.RecordHistoricalEntriesPending.Timestamp = DateTime.UtcNow;
                    QueueNodeChange(alarmPanel.RecordHistoricalEntriesPending);
                }
                if (e.oldData.RecordEntriesRunning != e.newData.RecordEntriesRunning) 
                { 
                    alarmPanel.RecordHistoricalEntriesRunning.Value = e.newData.RecordEntriesRunning;
                    alarmPanel.RecordHistoricalEntriesRunning.Timestamp = DateTime.UtcNow;
                    QueueNodeChange(alarmPanel.RecordHistoricalEntriesRunning);
                }
                if (e.oldData.FailsEntriesPending != e.newData.FailsEntriesPending) 
                {
                    alarmPanel.FailsHistoricalEntriesPending.Value = e.newData.FailsEntriesPending;
                    alarmPanel.FailsHistoricalEntriesPending.Timestamp = DateTime.UtcNow;
                    QueueNodeChange(alarmPanel.FailsHistoricalEntriesPending);
                }
                if (e.oldData.FailsEntriesRunning != e.newData.FailsEntriesRunning) 
                { 
                    alarmPanel.FailsHistoricalEntriesRunning.Value = e.newData.FailsEntriesRunning;
                    alarmPanel.FailsHistoricalEntriesRunning.Timestamp = DateTime.UtcNow;
                    QueueNodeChange(alarmPanel.FailsHistoricalEntriesRunning);
                }
                if (e.oldData.DischargingEntriesMode != e.newData.DischargingEntriesMode) 
                {
                    alarmPanel.DischargingHistoricalEntriesMode.Value = e.newData.DischargingEntriesMode;
                    alarmPanel.DischargingHistoricalEntriesMode.Timestamp = DateTime.UtcNow;
                    QueueNodeChange(alarmPanel.DischargingHistoricalEntriesMode);
                }
            }
        }

        /// <summary>
        /// Follows the same compare-and-queue pattern as the historical handler, but writes to the
        /// "Event" variables. The nine checks are independent of each other, so their order has no
        /// effect.
        /// </summary>
        private void OnEventStatisticsChanged(object sender, StatisticDataArgs e)
        {
            if (alarmPanel != null)
            {
                if (e.oldData.RecordEntriesPending != e.newData.RecordEntriesPending)
                {
                    alarmPanel.RecordEventEntriesPending.Value = e.newData.RecordEntriesPending;
                    alarmPanel.RecordEventEntriesPending.Timestamp = DateTime.UtcNow;
                    QueueNodeChange(alarmPanel.RecordEventEntriesPending);
                }
                if (e.oldData.RecordEntriesRunning != e.newData.RecordEntriesRunning)
                {
                    alarmPanel.RecordEventEntriesRunning.Value = e.newData.RecordEntriesRunning;
                    alarmPanel.RecordEventEntriesRunning.Timestamp = DateTime.UtcNow;
                    QueueNodeChange(alarmPanel.RecordEventEntriesRunning);
                }
                if (e.oldData.FailsEntriesPending != e.newData.FailsEntriesPending)
                {
                    alarmPanel.FailsEventEntriesPending.Value = e.newData.FailsEntriesPending;
                    alarmPanel.FailsEventEntriesPending.Timestamp = DateTime.UtcNow;
                    QueueNodeChange(alarmPanel.FailsEventEntriesPending);
                }
                if (e.oldData.FailsEntriesRunning != e.newData.FailsEntriesRunning)
                {
                    alarmPanel.FailsEventEntriesRunning.Value = e.newData.FailsEntriesRunning;
                    alarmPanel.FailsEventEntriesRunning.Timestamp = DateTime.UtcNow;
                    QueueNodeChange(alarmPanel.FailsEventEntriesRunning);
                }
                if (e.oldData.DeleteEntriesPending != e.newData.DeleteEntriesPending)
                {
                    alarmPanel.DeleteEventEntriesPending.Value = e.newData.DeleteEntriesPending;
                    alarmPanel.DeleteEventEntriesPending.Timestamp = DateTime.UtcNow;
                    QueueNodeChange(alarmPanel.DeleteEventEntriesPending);
                }
                if (e.oldData.DeleteEntriesRunning != e.newData.DeleteEntriesRunning)
                {
                    alarmPanel.DeleteEventEntriesRunning.Value = e.newData.DeleteEntriesRunning;
                    alarmPanel.DeleteEventEntriesRunning.Timestamp = DateTime.UtcNow;
                    QueueNodeChange(alarmPanel.DeleteEventEntriesRunning);
                }
                if (e.oldData.FlushEntriesPending != e.newData.FlushEntriesPending)
                {
                    alarmPanel.FlushEventEntriesPending.Value = e.newData.FlushEntriesPending;
                    alarmPanel.FlushEventEntriesPending.Timestamp = DateTime.UtcNow;
                    QueueNodeChange(alarmPanel.FlushEventEntriesPending);
                }
                if (e.oldData.FlushEntriesRunning != e.newData.FlushEntriesRunning)
                {
                    alarmPanel.FlushEventEntriesRunning.Value = e.newData.FlushEntriesRunning;
                    alarmPanel.FlushEventEntriesRunning.Timestamp = DateTime.UtcNow;
                    QueueNodeChange(alarmPanel.FlushEventEntriesRunning);
                }
                if (e.oldData.DischargingEntriesMode != e.newData.DischargingEntriesMode)
                {
                    alarmPanel.DischargingEventEntriesMode.Value = e.newData.DischargingEntriesMode;
                    alarmPanel.DischargingEventEntriesMode.Timestamp = DateTime.UtcNow;
                    QueueNodeChange(alarmPanel.DischargingEventEntriesMode);
                }
            }
        }

        /// <summary>
        /// Reports a recycling pass as a low-severity system event. The source text is built from
        /// the node id and name, and the message from the number of entries. Neither the alarm
        /// panel nor the error set is touched.
        /// </summary>
        private void OnRecyclingDataChanged(object sender, RecyclingDataArgs e)
        {
            var lsEventSource = string.Format(Resources.SourceNodeLogWithName, e.nodeId, e.name);
            var lsMessage = string.Format(Resources.RecyclingDataEventLog, e.count);
            
            //Raise a Condition.
            RaiseSystemEvents(null, lsEventSource, lsMessage, EventSeverity.Low, DateTime.UtcNow, null);
        }

        /// <summary>
        /// Treats a completed flush as recovery for its connection. It removes that connection's
        /// error key and then recomputes whether any errors remain. The key is built exactly as in
        /// OnEventErrorFlushingData; if the two formats differed, an error key could never be
        /// removed.
        /// </summary>
        private void OnFlushedData(object sender, FlushedDataArgs e)
        {
            bool lastState;
            // Error handlers can add keys while this handler removes them, so the lock keeps each
            // update and the count read consistent. lastState is captured inside the lock and used
            // after it is released.
            lock (activeErrors)
            {
                var lsMessageKey = string.Format(FailReferrersNodes, ResourceTextOne, e.connection);
                if (activeErrors.Contains(lsMessageKey))
                {
                    activeErrors.Remove(lsMessageKey);
                }
                // This stays true while any other connection still has an error. For example, if
                // connections A and B both failed and A then flushes, one key remains, lastState
                // is true, and RecordingInError stays set.
                lastState = (activeErrors.Count > 0);
            }
            // The flush event is raised whether or not an error was cleared, and whether or not
            // the alarm panel exists.
            var lsMessage = string.Format(Resources.FlushedDataEventLog, e.count);
            // Raise a Condition.
            RaiseSystemEvents(null, FlushedData, lsMessage, EventSeverity.Low, DateTime.UtcNow, null);
            if (alarmPanel != null)
            {
                // The flag is written and queued only when it actually changes. An alert is raised
                // only when the flag becomes true, not when it clears.
                if (alarmPanel.RecordingInError.Value != lastState)
                {
                    alarmPanel.RecordingInError.Value = lastState;
                    QueueNodeChange(alarmPanel.RecordingInError);
                    if (lastState)
                    {
                        // The separator token in the resource text is replaced with the platform
                        // newline before the alert is sent.
                        server.OnAlertEvent(Resources.RecordingDataInError.Replace(NewLineSeparator, Environment.NewLine));
                    }
                }
            }
        }

        /// <summary>
        /// Reports the result of a safe flush for a named source. Success and failure use different
        /// message formats, but both are raised with high severity.
        /// </summary>
        private void OnFlushedDataSafely(object sender, FlushedDataSafelyArgs e)
        {
            string lsMessage;
            string lsSource = string.Format(Resources.SourceNameLog, e.Name);
            if (e.Result) lsMessage = string.Format(Resources.FlushedDataSafelyOK, e.Connection, e.Count);
            else lsMessage = string.Format(Resources.FlushedDataSafelyError, e.Connection, e.Count);
            RaiseSystemEvents(null, lsSource, lsMessage, EventSeverity.High, DateTime.UtcNow, null);
        }

        /// <summary>
        /// Works like OnFlushedDataSafely for DataLoggerManager arguments. Here success is decided
        /// by ErrorMessage being null or empty, not by a boolean result, and the file path and
        /// record count fill the message.
        /// </summary>
        private void OnLoggerFlushedDataSafely(object sender, DataLoggerManager.FlushedDataSafelyEventArgs e)
        {
            string lsMessage;
            string lsSource = string.Format(Resources.SourceNameLog, e.DataLoggerName);
            if (string.IsNullOrEmpty(e.ErrorMessage)) lsMessage = string.Format(Resources.FlushedDataSafelyOK, e.FilePath, e.RecordsCounter);
            else lsMessage = string.Format(Resources.FlushedDataSafelyError, e.FilePath, e.RecordsCounter);
            RaiseSystemEvents(null, lsSource, lsMessage, EventSeverity.High, DateTime.UtcNow, null);
        }

        /// <summary>
        /// Records a flush error for a connection and raises a high-severity system event on every
        /// call. alert is true only when this connection's key was not already in the set. Because
        /// of this, the extra notifications (the alert argument, the event-log entry and the
        /// balloon) happen once per error episode, not once per repeated failure.
        /// </summary>
        private void OnEventErrorFlushingData(object sender, ErrorFlushingDataArgs e)
        {
            bool lastState;
            bool alert = false;
            lock (activeErrors)
            {
                var lsMessageKey = string.Format(FailReferrersNodes, ResourceTextOne, e.connection);
                if (!activeErrors.Contains(lsMessageKey))
                {
                    activeErrors.Add(lsMessageKey);
                    alert = true;
                }
                lastState = (activeErrors.Count > 0);
            }
            // The exception is formatted directly into the message text, together with the
            // connection.
            string lsMessage = string.Format(Resources.ErrorFlushingData, e.connection, e.exception);

            // Raise a Condition.
            RaiseSystemEvents(null, FlushedData, lsMessage, EventSeverity.High, DateTime.UtcNow, null, alert);
            if (alarmPanel != null)
            {
                // Traced example: with no active errors the flag is false. A first error on
                // connection A adds the key and sets alert to true. The count becomes 1, so the
                // flag turns true, the node is queued and OnAlertEvent fires. A second error on A
                // finds the key already present, so alert stays false, the flag is unchanged, and
                // only the system event is raised.
                if (alarmPanel.RecordingInError.Value != lastState)
                {
                    alarmPanel.RecordingInError.Value = lastState;
                    QueueNodeChange(alarmPanel.RecordingInError);
                    if (lastState)
                    {
                        server.OnAlertEvent(Resources.RecordingDataInError.Replace(NewLineSeparator, Environment.NewLine));
                    }
                }
            }

            // This part runs even when alarmPanel is null, so the first error for a connection is
            // still written to every logger destination and shown as an error balloon.
            if (alert)
            {
                Logger.WriteToEventLog(Resources.LoggerSource, lsMessage, EventLogEntryType.Error, LoggerDestination.All);
                server.OnBalloonEvent(Resources.EventLogErrorOccured, ToolTipIcon.Error);
            }
        }
        #endregion
    }
}
