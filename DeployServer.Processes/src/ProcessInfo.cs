using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace DeployServer.Processes
{
    /// <summary>
    /// Runs one program of this machine and keeps its ProcessData: status, processor and memory use,
    /// the latest output, the last error. The programs are listed in processes.json (a ProcessData
    /// array: name, fileName, commandLine, autoRestart, priorityClass) in the working directory; a
    /// watch every second refreshes them and starts again one that ended by itself when autoRestart
    /// is set.
    /// </summary>
    public class ProcessInfo
    {
        public const string SettingsFile = "processes.json";

        /// <summary>Characters of each program's output kept in processOutput (the latest ones).</summary>
        public static int SettingsMaxLength = 500;

        private static readonly List<ProcessInfo> _processes = new List<ProcessInfo>();
        private static Timer _watchTimer;

        private readonly object _sync = new object();
        private readonly StringBuilder _output = new StringBuilder();
        private Process _process;
        private bool _stopRequested;
        private TimeSpan _lastProcessorTime;
        private DateTime _lastSampleTime;

        public ProcessInfo(ProcessData data)
        {
            Data = data;
        }

        public ProcessData Data { get; }

        public static void LoadProcesses()
        {
            if (File.Exists(SettingsFile))
            {
                foreach (var data in JsonConvert.DeserializeObject<List<ProcessData>>(File.ReadAllText(SettingsFile)))
                {
                    var info = new ProcessInfo(data);
                    lock (_processes) _processes.Add(info);
                    info.Start();
                }
            }
            _watchTimer = new Timer(_ => Watch(), null, 1000, 1000);
        }

        public static ProcessData[] GetProcesses()
        {
            lock (_processes) return _processes.Select(p => p.Data).ToArray();
        }

        public static ProcessInfo Find(string name)
        {
            lock (_processes) return _processes.FirstOrDefault(p => p.Data.name == name);
        }

        /// <summary>Stops the watch and every program it runs.</summary>
        public static void Terminate()
        {
            _watchTimer?.Dispose();
            foreach (var info in All()) info.Stop();
        }

        private static ProcessInfo[] All()
        {
            lock (_processes) return _processes.ToArray();
        }

        private static void Watch()
        {
            foreach (var info in All()) info.Update();
        }

        public void Start()
        {
            lock (_sync)
            {
                if (_process != null) return;
                _stopRequested = false;
                Data.status = ProcessStatus.Starting;
                var process = new Process
                {
                    StartInfo = new ProcessStartInfo(Data.fileName, Data.commandLine ?? "")
                    {
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    }
                };
                process.OutputDataReceived += (s, e) => AddOutput(e.Data);
                process.ErrorDataReceived += (s, e) => AddOutput(e.Data);
                try
                {
                    process.Start();
                    // 0 is no ProcessPriorityClass: the program keeps the default priority.
                    if (Data.priorityClass != 0) process.PriorityClass = Data.priorityClass;
                }
                catch (Exception ex)
                {
                    Data.lastError = ex.Message;
                    Data.status = ProcessStatus.Stopped;
                    return;
                }
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                _process = process;
                _lastProcessorTime = TimeSpan.Zero;
                _lastSampleTime = DateTime.UtcNow;
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                _stopRequested = true;
                var process = _process;
                _process = null;
                Data.status = ProcessStatus.Stopped;
                if (process == null) return;
                try
                {
                    if (!process.HasExited)
                    {
                        process.Kill();
                        process.WaitForExit(5000);
                    }
                }
                catch (InvalidOperationException)
                {
                    // It ended between the check and the kill.
                }
            }
        }

        private void Update()
        {
            lock (_sync)
            {
                var process = _process;
                if (process == null) return;
                try
                {
                    if (process.HasExited)
                    {
                        _process = null;
                        Data.status = ProcessStatus.Stopped;
                        Data.lastError = "Exited with code " + process.ExitCode;
                        if (Data.autoRestart && !_stopRequested) Start();
                        return;
                    }
                    process.Refresh();
                    var now = DateTime.UtcNow;
                    var total = process.TotalProcessorTime;
                    Data.cpuUsage = (total - _lastProcessorTime).TotalMilliseconds * 100
                        / (now - _lastSampleTime).TotalMilliseconds / Environment.ProcessorCount;
                    _lastProcessorTime = total;
                    _lastSampleTime = now;
                    Data.totalProcessorTime = total;
                    Data.userProcessorTime = process.UserProcessorTime;
                    Data.privilegedProcessorTime = process.PrivilegedProcessorTime;
                    Data.physicalMemoryUsage = process.WorkingSet64;
                    Data.pagedMemorySize = process.PagedMemorySize64;
                    Data.pagedSystemMemorySize = process.PagedSystemMemorySize64;
                    Data.basePriority = process.BasePriority;
                    Data.priorityClass = process.PriorityClass;
                    Data.status = ProcessStatus.Running;
                }
                catch (Exception ex) when (ex is InvalidOperationException || ex is System.ComponentModel.Win32Exception)
                {
                    // It ended while being read; the next watch sees it stopped.
                }
            }
        }

        private void AddOutput(string line)
        {
            if (line == null) return;
            lock (_output)
            {
                _output.AppendLine(line);
                if (_output.Length > SettingsMaxLength) _output.Remove(0, _output.Length - SettingsMaxLength);
                Data.processOutput = _output.ToString();
            }
        }
    }
}
