/*
 * Deletes audit-log rows older than a cutoff, as the DeleteExpiredRecords step of a
 * PeriodicPurgeJob. Each call opens its own data layer and unit of work and starts a transaction.
 * It then chooses a raw SQL DELETE by the connection's provider, or otherwise falls back to an XPO
 * query that loads and deletes a limited batch of objects. The transaction is committed in a
 * finally block, and the data layer is disposed after the unit of work.
 */
using System;
using System.Data;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using System.Globalization;
using XpoHelpers;
using UFUAHistorianModel;
using System.Linq.Expressions;
using System.Linq;
using System.Collections.Generic;
using PurgeJobs;

namespace App.Auditing
{
	internal class AuditLogCleaner:PeriodicPurgeJob
	{
		public AuditLogCleaner(string connection, TimeSpan maxAge, int maxTake) : base(connection, maxAge, maxTake)
		{
		}

		protected override int DeleteExpiredRecords(string connection, DateTime cutoff, int take)
		{
			CutoffContext cutoffContext = new CutoffContext();
			cutoffContext.Cutoff = cutoff;
			IDataLayer dataLayer = XpoDefault.GetDataLayer(connection, AutoCreateOption.SchemaAlreadyExists);
			try
			{
				using (UnitOfWork unitOfWork = new UnitOfWork(dataLayer))
				{
					int result;
					try
					{
						unitOfWork.LockingOption = LockingOption.None;
						try
						{
							// Read-uncommitted is tried first; if the provider rejects it, the
							// catch starts a transaction at the default isolation level instead.
							unitOfWork.ExplicitBeginTransaction(IsolationLevel.ReadUncommitted);
						}
						catch
						{
							unitOfWork.ExplicitBeginTransaction();
						}
						if (XpoHelper.IsMSSQlDataProvider(connection))
						{
							// The cutoff is written in the round-trip "o" format under the
							// invariant culture, so the SQL literal does not depend on the
							// machine's locale.
							string text = string.Format("Delete FROM [dbo]._tblAuditLog WHERE EventDateTimeUtc < '{1}';", take, cutoffContext.Cutoff.ToString("o", CultureInfo.InvariantCulture));
							result = unitOfWork.ExecuteNonQuery(text);
						}
						else if (XpoHelper.IsMySQlDataProvider(connection))
						{
							string text = string.Format("DELETE FROM _tblAuditLog WHERE EventDateTimeUtc < '{1}';", take, cutoffContext.Cutoff.ToString("o", CultureInfo.InvariantCulture));
							result = unitOfWork.ExecuteNonQuery(text);
						}
						else if (XpoHelper.IsOracleSQlDataProvider(connection))
						{
							string text = string.Format("DELETE FROM [_tblAuditLog] WHERE EventDateTimeUtc < TO_TIMESTAMP_TZ('{1}', 'YYYY-MM-DD\"T\"HH24:MI:SS.FF7TZR') AND IsFromHistorian='f';", take, cutoffContext.Cutoff.ToString("o", CultureInfo.InvariantCulture));
							result = unitOfWork.ExecuteNonQuery(text);
						}
						else
						{
							// Only this fallback path applies the take limit, and it also selects
							// rows whose EventDateTimeUtc is null.
							List<UFUAAuditLogItem> list = (from AuditLogItem in new XPQuery<UFUAAuditLogItem>(unitOfWork)
								where AuditLogItem.EventDateTimeUtc < cutoffContext.Cutoff || (DateTime?)AuditLogItem.EventDateTimeUtc == null
								select AuditLogItem).Take(take).ToList();
							unitOfWork.Delete(list);
							unitOfWork.CommitChanges();
							// The returned count is the number of objects loaded and deleted, so
							// it is at most take.
							result = list.Count;
						}
					}
					finally
					{
						unitOfWork.ExplicitCommitTransaction();
					}
					return result;
				}
			}
			finally
			{
				((IDisposable)dataLayer)?.Dispose();
			}
		}

		private sealed class CutoffContext
		{
			public DateTime Cutoff;
		}
	}
}
