/*
 * Base for jobs that remove records older than a retention period in batches. Run fixes one cutoff
 * and calls the subclass's DeleteExpiredRecords with the connection string, cutoff and batch size.
 * It prints each non-zero count and stops when a batch comes back smaller than the batch size. An
 * exception ends the run.
 */
using System;
using System.Data.SqlTypes;

namespace PurgeJobs
{
    abstract class PeriodicPurgeJob
    {
        private readonly string connectionString;
        private readonly TimeSpan retention;
        private readonly int batchSize;

        protected abstract int DeleteExpiredRecords(string unitOfWorkProvider, DateTime olderThen, int batchCount);

        protected PeriodicPurgeJob(string unitOfWorkProvider, TimeSpan timeSpan, int batchCount)
        {
            connectionString = unitOfWorkProvider;
            retention = timeSpan;
            batchSize = batchCount;
        }


        public void Run()
        {
            try
            {
                // The cutoff is computed once, so every batch uses the same bound. It is clamped
                // to the SqlDateTime range, so a very long retention cannot produce a date the
                // database rejects.
                var olderThan = ClampToSqlDateRange(DateTime.UtcNow - retention);
                int deletedCount;
                do
                {
                    // With batchSize 1000, a return of 1000 loops again, while 400 or 0 stops the
                    // loop.
                    deletedCount = DeleteExpiredRecords(connectionString, olderThan, batchSize);
                    if (deletedCount > 0)
                    {
                        Console.WriteLine(deletedCount);
                    }

                } while (deletedCount != 0 && deletedCount >= batchSize);
            }
            catch (Exception e)
            {
                // The inner exception's message is preferred when there is one.
                Console.Error.WriteLine(e.InnerException?.Message ?? e.Message);
            }
        }

        private DateTime ClampToSqlDateRange(DateTime value)
        {
            if (value < SqlDateTime.MinValue.Value)
            {
                value = SqlDateTime.MinValue.Value;
            }
            else if (value > SqlDateTime.MaxValue.Value)
            {
                value = SqlDateTime.MaxValue.Value;
            }

            return value;
        }
    }
}
