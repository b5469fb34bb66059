using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using LanroTix.Document;

namespace LanroTix.Helpers
{
    /// <summary>
    /// A unit of work lent by CachedUnitOfWorks. Disposing it gives it back: a kept one
    /// (KeepUnitOfWork) stays open for the next borrower, with the objects read from it; any other
    /// is closed.
    /// </summary>
    public class CachedUnitOfWork : IDisposable
    {
        readonly CachedUnitOfWorks owner;

        internal CachedUnitOfWork(CachedUnitOfWorks owner, UnitOfWork unitOfWork)
        {
            this.owner = owner;
            UnitOfWork = unitOfWork;
        }

        public UnitOfWork UnitOfWork { get; }

        public bool KeepUnitOfWork { get; set; }

        internal bool InUse { get; set; }

        public void Dispose()
        {
            owner.Release(this);
        }
    }

    public class CleaningUnitOfWorkArgs : EventArgs
    {
        public CleaningUnitOfWorkArgs(CachedUnitOfWork task)
        {
            Task = task;
        }

        /// <summary>The unit of work being closed.</summary>
        public CachedUnitOfWork Task { get; }
    }

    /// <summary>
    /// The units of work a server document reads through at run time: a kept unit of work is lent
    /// again, so what was built on it (a tag index) is reused; all are closed with the cache, each
    /// announced by CleaningUnitOfWorkEvent first.
    /// </summary>
    public class CachedUnitOfWorks : IDisposable
    {
        readonly UFUAServerDocument document;
        readonly List<CachedUnitOfWork> kept = new List<CachedUnitOfWork>();
        bool disposed;

        public CachedUnitOfWorks(UFUAServerDocument document)
        {
            this.document = document;
        }

        public event EventHandler<CleaningUnitOfWorkArgs> CleaningUnitOfWorkEvent;

        /// <summary>An idle kept unit of work, or a new one on the document's data.</summary>
        public CachedUnitOfWork BeginUnitOfWork()
        {
            lock (kept)
            {
                CachedUnitOfWork idle = kept.FirstOrDefault(work => !work.InUse);
                if (idle != null)
                {
                    idle.InUse = true;
                    return idle;
                }
            }
            return new CachedUnitOfWork(this, new UnitOfWork(document.CreateDataLayer())) { InUse = true };
        }

        internal void Release(CachedUnitOfWork work)
        {
            lock (kept)
            {
                work.InUse = false;
                if (work.KeepUnitOfWork && !disposed)
                {
                    if (!kept.Contains(work))
                        kept.Add(work);
                    return;
                }
                kept.Remove(work);
            }
            work.UnitOfWork.Dispose();
        }

        public void Dispose()
        {
            List<CachedUnitOfWork> closing;
            lock (kept)
            {
                disposed = true;
                closing = kept.ToList();
                kept.Clear();
            }
            foreach (CachedUnitOfWork work in closing)
            {
                CleaningUnitOfWorkEvent?.Invoke(this, new CleaningUnitOfWorkArgs(work));
                work.UnitOfWork.Dispose();
            }
        }
    }

    public static class UnitOfWorkStore
    {
        /// <summary>
        /// The tag index built on one unit of work: tags by "folder\name" path (TagsByPath) and by
        /// the same path with '\' written '_' (TagsByUnderscorePath).
        /// </summary>
        public class UnitOfWorkState
        {
            public readonly Dictionary<string, UFUAModel.UFUATag> TagsByPath = new Dictionary<string, UFUAModel.UFUATag>();

            public readonly Dictionary<string, UFUAModel.UFUATag> TagsByUnderscorePath = new Dictionary<string, UFUAModel.UFUATag>();
        }
    }
}
