/*
 * Runs a background flush loop that moves queued historian log entries into their databases, one
 * connection group at a time, inside a unit-of-work transaction. Failed groups are re-enqueued and
 * counted per connection; from the second counted failure on, the connection is tested, and a
 * success clears the count and may start a restore. On stop, failed entries move to the deferred
 * list that CleanSafelyFiles later drains by historical name. CleanSafelyFiles then trims the
 * flush folder to the configured maximum size.
 */
using DevExpress.Xpo;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AlriRex.Properties;
using UFUAHistorianModel;
using UFUAHistorianModel.Helpers;
using Utilities.Logger;


namespace AlriRex
{
	public partial class UFUAHistorianLogger : IDisposable
	{
		private void FlushEntries(object state)
		{
			// The filter and its lists are built once and reused every round; only the entries
			// list is cleared per round.
			var filter = new BatchFilter();
			filter.logger = this;
			filter.connectionNames = new List<string>();
			filter.historicalNames = new List<string>();
			filter.entries = new List<UFUAHistorianLogEntity>();
			while (true)
			{
				// Once stopped, the wait is skipped so rounds keep draining pendingEntries until
				// it is empty and the method returns.
				if (!isStopped)
				{
					wakeSignal.WaitOne();
				}
				filter.entries.Clear();
				lock (lockObject)
				{
					if (isStopped)
					{
						// On stop, entries held in failedEntries move to the deferred list and the
						// loop returns only after pending entries are empty.
						deferredEntities.AddRange(failedEntries);
						failedEntries.Clear();
						EnsureDeleteWorkGroup();
						if (pendingEntries.Count == 0)
						{
							return;
						}
					}
					// Pending entries are snapshotted under lockObject so producers can keep
					// adding while this snapshot is written outside the lock.
					filter.entries.AddRange(pendingEntries);
					pendingEntries.Clear();
					dataInfo.RecordEntriesRunning = filter.entries.Count;
					UpdateStatistics();
				}
				while (filter.entries.Count > 0)
				{
					var batch = new ConnectionBatch();
					batch.filter = filter;
					// Entries that filter.Matches accepts form one batch, written through the data
					// layer of the batch's first entry.
					batch.entries = filter.entries.Where(filter.Matches).ToList();
					if (batch.entries.Count > 0)
					{
						var context = new EntityContext();
						context.State = batch;
						bool failed = false;
						string error = null;
						IDataLayer dataLayer = GetDataLayer(batch.entries[0], false);
						context.Session = GetUnitOfWork(dataLayer);
						// A null unit of work counts as a failure with no error message, so no
						// message is recorded for that connection.
						if (context.Session != null)
						{
							context.Session.BeginTransaction();
							//lets write the data
							try
							{
								batch.entries.ForEach(context.ProcessEntity);
								context.Session.CommitChanges();
								OnFlushedData(new FlushedDataArgs { connection = batch.entries[0].HistoricalConnection, count = batch.entries.Count });
							}
							catch (Exception err)
							{
								failed = true;
								error = err.Message;
								context.Session.RollbackTransaction();
							}
							// Dropped after either commit or rollback so the session keeps no
							// objects from this batch.
							context.Session.DropIdentityMap();
						}
						else
						{
							failed = true;
						}

						if (failed)
						{
							// The error count rises only when re-enqueueing succeeds; a byte
							// counter wraps from 255 to 0.
							bool enqueued = EnqueueEntities(batch.entries, false, false);
							byte errorCount = 0;
							lock (errorCounts)
							{
								var connection = batch.entries[0].HistoricalConnection;
								if (errorCounts.ContainsKey(connection))
								{
									errorCount = errorCounts[connection];
								}
								if (enqueued)
								{
									errorCounts[connection] = ++errorCount;
								}
								if (!string.IsNullOrEmpty(error))
								{
									errorMessages[connection] = error;
								}
							}
							// Example: with no stored count, the first failure stores 1 and skips
							// the test; the next failure stores 2 and tests the connection.
							if (enqueued && errorCount != 1 && context.Session != null)
							{
								HistorianHelper.TestConnection<UFUAAuditDataLog>(context.Session);
							}
							// The continue skips the removal below, so only MatchesFirstEntry
							// decides which entries leave this round.
							filter.entries.RemoveAll(batch.MatchesFirstEntry);
							continue;
						}

						// A successful write means the connection is usable again, so a non-empty
						// restore helper starts restoring it.
						if (restoreHelper != null && !restoreHelper.IsEmpty)
						{
							restoreHelper.StartRestoring(batch.entries[0].HistoricalConnection);
						}
						lock (errorCounts)
						{
							errorCounts.Remove(batch.entries[0].HistoricalConnection);
						}
					}
					// Also reached when no entry matched; then the first entry's connection group
					// is removed without being written.
					batch.connectionName = filter.entries[0].HistoricalConnection;
					filter.entries.RemoveAll(batch.MatchesConnection);
					dataInfo.RecordEntriesRunning = filter.entries.Count;
				}
			}
		}

		private void CleanSafelyFiles()
		{
			var batch = new CleanupBatch();
			batch.Entries = new List<UFUAHistorianLogEntity>();
			lock (lockObject)
			{
				batch.Entries.AddRange(deferredEntities);
				deferredEntities.Clear();
				// The counter grows by the whole snapshot, then shrinks by each removed group, so
				// it shows entries still waiting.
				dataInfo.FlushEntriesRunning += batch.Entries.Count;
				UpdateStatistics();
			}
			while (batch.Entries.Count > 0)
			{
				var state = new CleanupState();
				var savingData = batch.Entries.Where(batch.MatchesHistoricalName).ToList();
				if (savingData.Count > 0)
				{
					FlushEntries(savingData);
				}
				// Each group is keyed on the first remaining entry's HistoricalName; the count
				// removed is subtracted below.
				state.Name = batch.Entries[0].HistoricalName;
				int removed = batch.Entries.RemoveAll(state.MatchesName);
				lock (lockObject)
				{
					dataInfo.FlushEntriesRunning -= removed;
					UpdateStatistics();
				}
			}

			var path = Path.GetDirectoryName(XpoHelpers.XpoHelper.GetDataSourceFilePath(configuration.SafelySettings));
			// Path.GetDirectoryName returns null for a root or null path, leaving no folder to
			// trim.
			if (path == null)
			{
				return;
			}
			path = Path.Combine(path, Settings.Default.HistorianFlushFolderName);
			var pattern = string.Format(Resources.FileExtensionFormatUpper, Settings.Default.HistorianFlushFileExt);
			var historianFilesFolderSize = new Utilities.DirectorySizeHelper.DirectorySize(path, pattern);
			if (historianFilesFolderSize.LastBytesSize > configuration.MaxTotalSafelyFilesSize)
			{
				// Example: a 120 MB folder with a 100 MB limit discharges the oldest files to free
				// the 20 MB excess; the event is logged only if something was removed.
				if (historianFilesFolderSize.DischargeOldestFiles(historianFilesFolderSize.LastBytesSize - configuration.MaxTotalSafelyFilesSize) > 0)
				{
					Logger.WriteToEventLog(Resources.LoggerSource, Resources.SafelyFilesRemoved, EventLogEntryType.Information, LoggerDestination.FileLog, new object[] { path });
				}
			}
		}

	}
}
