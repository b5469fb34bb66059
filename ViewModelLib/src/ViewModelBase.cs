using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Threading;

namespace ViewModelLib
{
    /// <summary>
    /// Base of the product's view models and documents: property-change notification, a lock
    /// shared with the derived class, dispose through OnDispose, and a delayed "idle" call that
    /// derived classes use as their work loop. It is a data contract, so that the product's
    /// [DataContract] documents can derive from it; the serializer skips initializers, so the
    /// locks are made again before a read.
    /// </summary>
    [DataContract]
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        protected object lockObject = new object();

        object idleLock = new object();
        Timer idleTimer;
        DateTime idleDueAt = DateTime.MaxValue;
        bool disposed;
        bool idleRunning;
        bool idleMissed;

        public event PropertyChangedEventHandler PropertyChanged;

        [OnDeserializing]
        void OnDeserializingViewModel(StreamingContext context)
        {
            lockObject = new object();
            idleLock = new object();
            idleDueAt = DateTime.MaxValue;
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Asks for IdleExecution to run once, delay milliseconds from now. A call already due
        /// sooner is kept, unless force is set; each run must ask again for the next one.
        /// </summary>
        public void PromoteIdleExecution(int delay, bool force)
        {
            lock (idleLock)
            {
                if (disposed)
                    return;
                DateTime due = DateTime.UtcNow.AddMilliseconds(delay);
                if (!force && idleDueAt <= due)
                    return;
                idleDueAt = due;
                if (idleTimer == null)
                    idleTimer = new Timer(OnIdleTimer, null, delay, Timeout.Infinite);
                else
                    idleTimer.Change(delay, Timeout.Infinite);
            }
        }

        void OnIdleTimer(object state)
        {
            lock (idleLock)
            {
                if (disposed)
                    return;
                // One pass at a time: a call that falls due while a pass runs is run after it.
                if (idleRunning)
                {
                    idleMissed = true;
                    return;
                }
                idleRunning = true;
                idleDueAt = DateTime.MaxValue;
            }
            try
            {
                IdleExecution();
            }
            catch (Exception ex)
            {
                // A pass that fails, as when another thread tears the object down while it runs,
                // must not end the process: it is reported, and the next promotion runs again.
                Trace.TraceError("{0}.IdleExecution: {1}", GetType().Name, ex);
            }
            finally
            {
                lock (idleLock)
                {
                    idleRunning = false;
                    if (idleMissed && idleTimer != null)
                        idleTimer.Change(0, Timeout.Infinite);
                    idleMissed = false;
                }
            }
        }

        /// <summary>
        /// Work done when a PromoteIdleExecution delay has run out, on a pool thread, one pass at
        /// a time; an exception it throws is traced.
        /// </summary>
        protected virtual void IdleExecution()
        {
        }

        public void Dispose()
        {
            lock (idleLock)
            {
                if (disposed)
                    return;
                disposed = true;
                if (idleTimer != null)
                    idleTimer.Dispose();
                idleTimer = null;
            }
            OnDispose();
        }

        protected virtual void OnDispose()
        {
        }
    }
}
