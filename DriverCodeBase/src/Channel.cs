using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DriverCodeBase.Enumerators;

namespace DriverCodeBase
{
    /// <summary>
    /// A communication line of a driver (serial port, TCP connection, UDP socket) and the
    /// stations on it. Startup runs WorkingThread, which opens the device and polls the
    /// stations' jobs through ReadJob; writes run through WriteJob on the caller's thread, one
    /// request on the line at a time. A driver's channel opens the device (DeviceOpen...) and
    /// speaks its protocol in ReadJob/WriteJob; lockThreadObject guards the data that arrives
    /// from the device.
    /// </summary>
    public abstract class Channel : IDisposable
    {
        private readonly List<Station> stations = new List<Station>();
        private readonly object lineLock = new object();
        private Thread workerThread;

        /// <summary>Guards the data received from the device.</summary>
        public readonly object lockThreadObject = new object();

        /// <summary>Set when data has arrived from the device.</summary>
        public readonly ManualResetEvent NewDataToAnlyze = new ManualResetEvent(false);

        /// <summary>Set to end the worker thread.</summary>
        public readonly ManualResetEvent StopWorkerThread = new ManualResetEvent(false);

        protected Channel(CommunicationDriver driver, ChannelSettings settings)
        {
            CommDriver = driver;
            Settings = settings;
            Timeout = 5000;
            if (settings != null)
            {
                Name = settings.Name;
                WaitTime = settings.WaitTime;
                if (settings.Timeout > 0)
                    Timeout = settings.Timeout;
            }
        }

        public CommunicationDriver CommDriver { get; private set; }

        public ChannelSettings Settings { get; private set; }

        public string Name { get; set; }

        /// <summary>Pause between two polling passes, in ms (0 is taken as 1).</summary>
        public int WaitTime { get; set; }

        /// <summary>How long to wait for the device, in ms.</summary>
        public int Timeout { get; set; }

        /// <summary>State bits of the channel (bit 0: device not open).</summary>
        public ushort StateCommandVariable { get; private set; }

        public List<Station> Stations
        {
            get { lock (stations) return new List<Station>(stations); }
        }

        public void AddStation(Station station)
        {
            station.Channel = this;
            lock (stations)
                stations.Add(station);
        }

        public void SetStateCommandVariableBit(bool set, ushort bit)
        {
            ushort mask = (ushort)(1 << bit);
            StateCommandVariable = set ? (ushort)(StateCommandVariable | mask) : (ushort)(StateCommandVariable & ~mask);
        }

        public abstract bool IsDeviceOpen();

        public abstract bool DeviceOpen();

        public abstract bool DeviceClose();

        /// <summary>Whether the device can be reached (for the settings editor's test).</summary>
        public virtual bool TestChannelComm()
        {
            return DeviceOpen();
        }

        /// <summary>
        /// Reads a job from the device. The data returned (or null, when the channel has put the
        /// values in the job itself) goes to the station's ParseReceivedToArguments.
        /// </summary>
        public virtual DriverErrorCodes ReadJob(CommJob job, out byte[] data)
        {
            data = null;
            return DriverErrorCodes.NotSupported;
        }

        /// <summary>Sends a write job (its data from CommJob.GetJobData) to the device.</summary>
        public virtual DriverErrorCodes WriteJob(CommJob job)
        {
            return DriverErrorCodes.NotSupported;
        }

        public virtual bool Startup()
        {
            if (workerThread != null && workerThread.IsAlive)
                return true;
            StopWorkerThread.Reset();
            workerThread = new Thread(WorkingThread) { IsBackground = true, Name = Name };
            workerThread.Start(null);
            return true;
        }

        public virtual void Shutdown()
        {
            StopWorkerThread.Set();
            Thread thread = workerThread;
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join(Timeout + 1000);
            workerThread = null;
            lock (lineLock)
                DeviceClose();
        }

        /// <summary>
        /// Opens the device when it is closed and runs each polled job that is due, until
        /// StopWorkerThread is set. While the device cannot be opened, the jobs report
        /// NetworkNotConnectedOrTimeout and the next try to open waits Timeout.
        /// </summary>
        protected virtual void WorkingThread(object state)
        {
            int wait = WaitTime > 0 ? WaitTime : 1;
            while (!StopWorkerThread.WaitOne(0))
            {
                bool open;
                lock (lineLock)
                {
                    open = IsDeviceOpen() || DeviceOpen();
                    SetStateCommandVariableBit(!open, 0);
                    DateTime now = DateTime.UtcNow;
                    foreach (Station station in Stations)
                    {
                        foreach (CommJob job in station.Jobs.Where(j => j.IsPolled && (now - j.LastExecution).TotalMilliseconds >= j.SamplingInterval))
                        {
                            if (StopWorkerThread.WaitOne(0))
                                return;
                            if (open)
                                ExecuteRead(job);
                            else
                                Report(job, DriverErrorCodes.NetworkNotConnectedOrTimeout);
                        }
                    }
                }
                if (StopWorkerThread.WaitOne(open ? wait : Math.Max(wait, Timeout)))
                    return;
            }
        }

        /// <summary>Runs one read job and reports its outcome; the caller (WorkingThread) holds the line.</summary>
        private void ExecuteRead(CommJob job)
        {
            var args = new ExecutedJobArgs { Job = job };
            byte[] data;
            args.ErrorCode = ReadJob(job, out data);
            job.LastExecution = DateTime.UtcNow;
            if (args.ErrorCode == DriverErrorCodes.NoError && data != null)
            {
                var items = new List<object>();
                if (job.Station.ParseReceivedToArguments(data, job, ref items))
                    args.ChangedTags.AddRange(items.OfType<Tag>());
                else
                    args.ErrorCode = DriverErrorCodes.InvalidDataLength;
            }
            job.Station.ProcessJobValues(args);
        }

        /// <summary>Runs one write job, opening the device first if needed.</summary>
        public DriverErrorCodes ExecuteWrite(CommJob job)
        {
            lock (lineLock)
            {
                if (!IsDeviceOpen() && !DeviceOpen())
                    return DriverErrorCodes.NetworkNotConnectedOrTimeout;
                return WriteJob(job);
            }
        }

        private void Report(CommJob job, DriverErrorCodes code)
        {
            job.LastExecution = DateTime.UtcNow;
            job.Station.ProcessJobValues(new ExecutedJobArgs { Job = job, ErrorCode = code });
        }

        public virtual void Dispose()
        {
            Shutdown();
        }
    }
}
