// Stand-in for Amib.Threading's SmartThreadPool: a pool of up to MaxWorkerThreads threads that
// runs queued work items by priority, and work-item groups that limit how many of their items
// run at once and report when they go idle.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Amib.Threading
{
    public delegate void Action();

    public delegate void WorkItemsGroupIdleHandler(IWorkItemsGroup workItemsGroup);

    public enum WorkItemPriority { Lowest, BelowNormal, Normal, AboveNormal, Highest }

    public class STPStartInfo
    {
        public string ThreadPoolName { get; set; } = "SmartThreadPool";
        public ThreadPriority ThreadPriority { get; set; } = ThreadPriority.Normal;
        public int MaxWorkerThreads { get; set; } = 25;
        public bool AreThreadsBackground { get; set; } = true;
    }

    public class WIGStartInfo
    {
        public WorkItemPriority WorkItemPriority { get; set; } = WorkItemPriority.Normal;
    }

    public interface IWorkItemsGroup
    {
        int Concurrency { get; }
        int WaitingCallbacks { get; }
        event WorkItemsGroupIdleHandler OnIdle;
        void QueueWorkItem(Action callback);
        /// <summary>Drops the items still waiting; running items finish.</summary>
        void Cancel(bool abortExecution);
        void WaitForIdle();
    }

    public class SmartThreadPool : IDisposable
    {
        private static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(2);
        private readonly STPStartInfo startInfo;
        private readonly object sync = new object();
        private readonly List<KeyValuePair<WorkItemPriority, Action>> queue = new List<KeyValuePair<WorkItemPriority, Action>>();
        private int threads, idleThreads, running;
        private bool shutdown;

        public SmartThreadPool() : this(new STPStartInfo()) { }

        public SmartThreadPool(STPStartInfo startInfo)
        {
            this.startInfo = startInfo;
        }

        public IWorkItemsGroup CreateWorkItemsGroup(int concurrency, WIGStartInfo wigStartInfo)
        {
            return new WorkItemsGroup(this, Math.Max(1, concurrency), wigStartInfo.WorkItemPriority);
        }

        public void QueueWorkItem(Action callback)
        {
            Enqueue(callback, WorkItemPriority.Normal);
        }

        /// <summary>Blocks until no item is waiting or running.</summary>
        public void WaitForIdle()
        {
            lock (sync)
                while (queue.Count > 0 || running > 0)
                    Monitor.Wait(sync);
        }

        /// <summary>Stops taking items; the waiting ones are dropped and the threads end.</summary>
        public void Shutdown()
        {
            lock (sync)
            {
                shutdown = true;
                queue.Clear();
                Monitor.PulseAll(sync);
            }
        }

        public void Dispose()
        {
            Shutdown();
        }

        internal void Enqueue(Action callback, WorkItemPriority priority)
        {
            lock (sync)
            {
                if (shutdown)
                    return;
                int index = queue.FindIndex(item => item.Key < priority);
                queue.Insert(index < 0 ? queue.Count : index, new KeyValuePair<WorkItemPriority, Action>(priority, callback));
                if (idleThreads > 0)
                    Monitor.PulseAll(sync);
                else if (threads < Math.Max(1, startInfo.MaxWorkerThreads))
                {
                    threads++;
                    new Thread(Work)
                    {
                        Name = startInfo.ThreadPoolName,
                        Priority = startInfo.ThreadPriority,
                        IsBackground = startInfo.AreThreadsBackground
                    }.Start();
                }
            }
        }

        private void Work()
        {
            while (true)
            {
                Action item;
                lock (sync)
                {
                    while (queue.Count == 0)
                    {
                        idleThreads++;
                        bool signalled = shutdown || Monitor.Wait(sync, IdleTimeout);
                        idleThreads--;
                        if ((shutdown || !signalled) && queue.Count == 0)
                        {
                            threads--;
                            return;
                        }
                    }
                    item = queue[0].Value;
                    queue.RemoveAt(0);
                    running++;
                }
                try
                {
                    item();
                }
                catch (Exception)
                {
                    // A failing item does not stop the pool; the caller's item handles its errors.
                }
                finally
                {
                    lock (sync)
                    {
                        running--;
                        Monitor.PulseAll(sync);
                    }
                }
            }
        }

        private sealed class WorkItemsGroup : IWorkItemsGroup
        {
            private readonly SmartThreadPool pool;
            private readonly WorkItemPriority priority;
            private readonly Queue<Action> waiting = new Queue<Action>();
            private int active;

            public WorkItemsGroup(SmartThreadPool pool, int concurrency, WorkItemPriority priority)
            {
                this.pool = pool;
                this.priority = priority;
                Concurrency = concurrency;
            }

            public int Concurrency { get; }

            public int WaitingCallbacks
            {
                get { lock (waiting) return waiting.Count; }
            }

            public event WorkItemsGroupIdleHandler OnIdle;

            public void QueueWorkItem(Action callback)
            {
                lock (waiting)
                    waiting.Enqueue(callback);
                Dispatch();
            }

            public void Cancel(bool abortExecution)
            {
                lock (waiting)
                    waiting.Clear();
            }

            public void WaitForIdle()
            {
                lock (waiting)
                    while (waiting.Count > 0 || active > 0)
                        Monitor.Wait(waiting);
            }

            private void Dispatch()
            {
                lock (waiting)
                {
                    while (active < Concurrency && waiting.Count > 0)
                    {
                        Action item = waiting.Dequeue();
                        active++;
                        pool.Enqueue(() => Run(item), priority);
                    }
                }
            }

            private void Run(Action item)
            {
                try
                {
                    item();
                }
                finally
                {
                    bool idle;
                    lock (waiting)
                    {
                        active--;
                        idle = active == 0 && waiting.Count == 0;
                        Monitor.PulseAll(waiting);
                    }
                    Dispatch();
                    // Raised outside the group's lock: handlers queue new items into the group.
                    if (idle)
                        OnIdle?.Invoke(this);
                }
            }
        }
    }
}
