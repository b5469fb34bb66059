/*
 * Runs the logger's background work. It starts and stops the worker thread, hands queued deletes
 * to the delete tool, queues cleanup and failed-entry restore jobs on the smart thread pool, and
 * copies log entities into audit records. Every shared queue, group and handle is read or changed
 * while holding lockObject. Start creates the thread once and then wakes it through wakeSignal.
 * Shutdown sets isStopped, wakes the thread, cancels the entry group, disposes the retry timers,
 * joins the thread and waits for the pool to go idle.
 */
using Amib.Threading;
using System;
using System.Collections.Generic;
using System.Threading;
using UFUAHistorianModel;
using Utilities;

namespace AlriRex
{
   public partial class UFUAHistorianLogger : IDisposable
   {
      private void Shutdown()
      {
         // Set before taking the lock. DequeueEntries then stops starting deletes, and groups
         // created from now on get AboveNormal priority.
         isStopped = true;
         // The thread reference is captured so that the join can happen outside the lock.
         Thread backgroundThread = workerThread;
         List<IWorkItemsGroup> groups = new List<IWorkItemsGroup>();

         try
         {
            Monitor.Enter(lockObject);

            if (wakeSignal != null)
            {
               // Wakes the worker thread so it can see isStopped instead of waiting for the next
               // signal.
               wakeSignal.Set();
            }

            if (entryWorkGroup != null)
            {
               groups.Add(entryWorkGroup);
            }
         }
         finally
         {
            Monitor.Exit(lockObject);
         }

         // The group is collected under the lock, but it is cancelled only after the lock is
         // released.
         groups.ForEach(WorkItemCanceller.Instance.CancelWorkItem);

         DisposeTimers();

         if (backgroundThread != null)
         {
            // Blocks until FlushEntries returns. WaitForIdle then waits for any pool items that
            // are still queued.
            backgroundThread.Join();
         }

         threadPool.WaitForIdle();
      }

      private void DisposeTimers()
      {
         List<WaitHandle> waitHandles = new List<WaitHandle>();

         try
         {
            Monitor.Enter(lockObject);

            foreach (Timer timer in errorRetryTimers.Values)
            {
               AutoResetEvent disposedEvent = new AutoResetEvent(false);
               // Asks the timer to fire once at once, so a pending retry is not lost.
               // Dispose(WaitHandle) signals disposedEvent once the timer's callbacks have
               // finished.
               timer.Change(0, Timeout.Infinite);
               timer.Dispose(disposedEvent);
               waitHandles.Add(disposedEvent);
            }

            errorRetryTimers.Clear();
         }
         finally
         {
            Monitor.Exit(lockObject);
         }

         if (waitHandles.Count > 0)
         {
            // The wait happens after the lock is released, so a timer callback that takes
            // lockObject can still finish.
            waitHandles.ForEach(handle => handle.WaitOne());
         }
      }

      // Fill a DB Item with a history Item
      private void FillAuditItem(UFUAAuditDataItem auditDataItem, UFUAHistorianLogEntity item, int dataRef)
      {
         auditDataItem.DataLogRef = dataRef;
         auditDataItem.RecordDateTimeUtc = item.RecordDateTime;
         auditDataItem.Name = item.Name;
         // Each call gives the record a new event id, even when the same entity is filled again.
         auditDataItem.EventId = Guid.NewGuid();

         auditDataItem.StatusCode = item.value.StatusCode.Code;
         auditDataItem.SourceTimeStamp = item.value.SourceTimestamp;
         auditDataItem.Value = item.resolvedValue;

         // The same instant is stored as UTC above and as local time here. Its milliseconds (0 to
         // 999) are kept separately.
         auditDataItem.RecordDateTime = item.RecordDateTime.ToLocalTime();
         auditDataItem.RecordDateTimeMilliseconds = (ushort)item.RecordDateTime.Millisecond;

         auditDataItem.SourcePicoseconds = item.value.SourcePicoseconds;
         auditDataItem.ServerTimeStamp = item.value.ServerTimestamp;

         auditDataItem.ServerPicoseconds = item.value.ServerPicoseconds;
         auditDataItem.ValueBefore = item.resolvedValueBefore;

         auditDataItem.Status = string.Format(UniStrings.StatusCodeItem, item.value.StatusCode);

         auditDataItem.Reason = item.Reason;
         auditDataItem.UserName = item.User;

         // A value that cannot be converted leaves dValue unchanged. If the first conversion
         // throws, dValueBefore is not set either.
         try
         {
            auditDataItem.dValue = Convert.ToDouble(item.value.WrappedValue.Value);
            auditDataItem.dValueBefore = Convert.ToDouble(item.valueBefore.WrappedValue.Value);
         }
         catch (Exception)
         {
         }

         // Infinite or NaN values become null. For example, a value of 1.0/0 is stored as null.
         if ((auditDataItem.dValue != null) && ((Double.IsInfinity(auditDataItem.dValue.Value) == true) || (Double.IsNaN(auditDataItem.dValue.Value) == true)))
            auditDataItem.dValue = null;

         if ((auditDataItem.dValueBefore != null) && ((Double.IsInfinity(auditDataItem.dValueBefore.Value) == true) || (Double.IsNaN(auditDataItem.dValueBefore.Value) == true)))
            auditDataItem.dValueBefore = null;

         // The sync time is set only when RedundancyServerId is zero or more.
         if (configuration.RedundancyServerId >= 0)
         {
            auditDataItem.RedundancySyncTime = DateTime.UtcNow;
         }
      }

      private void UpdateStatistics()
      {
         dataInfo.RecordEntriesPending = pendingEntries.Count;
         dataInfo.FlushEntriesPending = deferredEntities.Count;
         dataInfo.DischargingEntriesMode = flushPending;
         dataInfo.DeleteEntriesPending = deleteNodeIds.Count;
         dataInfo.DeleteEntriesRunning = runningDeleteNodeIds.Count;
         dataInfo.FailsEntriesPending = failedEntries.Count;

         // Handlers get the previous snapshot first and the new one second. Only after that does
         // dataInfo become the current one.
         OnStatisticDataChanged(currentStatistics, dataInfo);
         currentStatistics = dataInfo;
      }

      private void Start()
      {
         try
         {
            Monitor.Enter(lockObject);
            // The thread is created only once. Later calls only signal wakeSignal to wake it.
            if (workerThread == null)
            {
               if (wakeSignal == null)
               {
                  wakeSignal = new AutoResetEvent(false);
               }

               workerThread = new Thread(new ParameterizedThreadStart(FlushEntries));
               workerThread.Start();
            }
            wakeSignal.Set();
         }
         finally
         {
            Monitor.Exit(lockObject);
         }
      }

      private void DequeueEntries()
      {
         try
         {
            Monitor.Enter(lockObject);

            // Each call starts at most one delete, taken from the front of pendingDeletes.
            if (isStopped == true)
               return;

            if (pendingDeletes.Count == 0)
            {
               return;
            }

            // Deletes are held back while MaxDeleteProcess node ids are already running.
            if (runningDeleteNodeIds.Count >= configuration.MaxDeleteProcess)
            {
               return;
            }

            UFUAHistorianLogEntity entityToDelete = pendingDeletes[0];
            pendingDeletes.RemoveAt(0);

            // A node id is recorded once, even if several deletes for it are in flight.
            if (runningDeleteNodeIds.Contains(entityToDelete.NodeId) == false)
            {
               runningDeleteNodeIds.Add(entityToDelete.NodeId);
            }

            deleteNodeIds.Remove(entityToDelete.NodeId);

            UpdateStatistics();

            // RunDeleteTool runs while the lock is held. If it returns false, the node id is
            // removed so its slot is freed.
            if (RunDeleteTool(entityToDelete) == false)
            {
               runningDeleteNodeIds.Remove(entityToDelete.NodeId);
            }
         }
         finally
         {
            Monitor.Exit(lockObject);
         }
      }

      private void EnsureDeleteWorkGroup()
      {
         try
         {
            Monitor.Enter(lockObject);

            if (deferredEntities.Count > 0)
            {
               if (deleteWorkGroup == null)
               {
                  // The group is created lazily with concurrency 1. Its priority is fixed at
                  // creation from isStopped.
                  deleteWorkGroup = threadPool.CreateWorkItemsGroup(1, new WIGStartInfo {
                     WorkItemPriority = isStopped ? WorkItemPriority.AboveNormal : WorkItemPriority.Normal });
                  deleteWorkGroup.OnIdle += new WorkItemsGroupIdleHandler(OnDeleteGroupIdle);
               }

               // A job is queued only while fewer callbacks are waiting than the concurrency
               // allows. This keeps at most one CleanSafelyFiles job waiting.
               if (deleteWorkGroup.WaitingCallbacks < deleteWorkGroup.Concurrency)
               {
                  deleteWorkGroup.QueueWorkItem(new Amib.Threading.Action(CleanSafelyFiles));
               }
            }
         }
         finally
         {
            Monitor.Exit(lockObject);
         }
      }

      private void OnDeleteGroupIdle(IWorkItemsGroup workItemsGroup)
      {
         try
         {
            Monitor.Enter(lockObject);

            if (deferredEntities.Count > 0)
            {
               // Monitor locks can be taken again by the same thread, so calling
               // EnsureDeleteWorkGroup while holding the lock is allowed. Cleanup is queued again
               // for as long as deferredEntities is not empty.
               EnsureDeleteWorkGroup();
            }
         }
         finally
         {
            Monitor.Exit(lockObject);
         }
      }

      private void EnsureFailWorkGroup()
      {
         try
         {
            Monitor.Enter(lockObject);

            if (failedEntries.Count > 0)
            {
               if (restoreWorkGroup == null)
               {
                  restoreWorkGroup = threadPool.CreateWorkItemsGroup(1, new WIGStartInfo {
                     WorkItemPriority = isStopped ? WorkItemPriority.AboveNormal : WorkItemPriority.Normal });
                  restoreWorkGroup.OnIdle += new WorkItemsGroupIdleHandler(OnFailGroupIdle);
               }

               // As with the delete group, at most one FlushErrorEntries job is kept waiting.
               if (restoreWorkGroup.WaitingCallbacks < restoreWorkGroup.Concurrency)
               {
                  restoreWorkGroup.QueueWorkItem(new Amib.Threading.Action(FlushErrorEntries));
               }
            }
         }
         finally
         {
            Monitor.Exit(lockObject);
         }
      }

      private void OnFailGroupIdle(IWorkItemsGroup workItemsGroup)
      {
         try
         {
            Monitor.Enter(lockObject);

            // EnsureFailWorkGroup queues a job for any non-empty backlog. From the idle handler,
            // though, a restore is queued again only when failedEntries is larger than
            // MaxErrorCacheSize.
            if (failedEntries.Count > configuration.MaxErrorCacheSize)
            {
               EnsureFailWorkGroup();
            }
         }
         finally
         {
            Monitor.Exit(lockObject);
         }
      }
   }
}
