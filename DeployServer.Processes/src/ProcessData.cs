/*
 * Two plain data holders live here. RuntimeInfo takes a one-time snapshot of the host from
 * RuntimeInformation: the framework and OS text, two architecture names and three platform flags.
 * ProcessData carries one process's name, launch settings, status, timing and memory figures, and
 * its last error and output text, all supplied by callers through setters. Neither class reads the
 * system again after construction. Each setter returns early when the new value equals the stored
 * one, so assigning the same value again changes nothing.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace DeployServer.Processes
{
    /// <summary>
    /// Values are read once in the constructor and never refreshed. The public setters let callers
    /// overwrite them afterwards.
    /// </summary>
    public class RuntimeInfo
    {
        private string _FrameworkDescription;
        private string _OSArchitecture;
        private string _OSDescription;
        private string _ProcessArchitecture;
        private bool _IsLinux;
        private bool _IsOSX;
        private bool _IsWindows;

        public RuntimeInfo()
        {
            // OSDescription and FrameworkDescription are free-form text from the runtime, so code
            // should display them rather than parse them.
            OSDescription = RuntimeInformation.OSDescription;
            FrameworkDescription = RuntimeInformation.FrameworkDescription;
            // The Architecture enum's ToString yields its member name, for example "X64" or
            // "Arm64", so these strings match enum names, not OS-specific spellings.
            OSArchitecture = RuntimeInformation.OSArchitecture.ToString();
            ProcessArchitecture = RuntimeInformation.ProcessArchitecture.ToString();
            
            // Platform specific data.
            IsLinux = RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
            // The three checks are independent queries. On a platform none of them matches, such
            // as FreeBSD, all three flags stay false.
            IsOSX = RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
            IsWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        }

        public string FrameworkDescription
        {
            get
            {
                return _FrameworkDescription;

            }
            set
            {
                // String == compares contents ordinally, so equal text or two nulls take the early
                // return and skip the write.
                if (_FrameworkDescription == value) return;
                _FrameworkDescription = value;

            }
        }

        public string OSArchitecture
        {
            get
            {
                return _OSArchitecture;

            }
            set
            {
                if (_OSArchitecture == value) return;
                _OSArchitecture = value;

            }
        }

        public string OSDescription
        {
            get
            {
                return _OSDescription;

            }
            set
            {
                if (_OSDescription == value) return;
                _OSDescription = value;

            }
        }

        public string ProcessArchitecture
        {
            get
            {
                return _ProcessArchitecture;

            }
            set
            {
                if (_ProcessArchitecture == value) return;
                _ProcessArchitecture = value;

            }
        }

        public bool IsLinux
        {
            get
            {
                return _IsLinux;

            }
            set
            {
                if (_IsLinux == value) return;

                _IsLinux = value;

            }
        }

        public bool IsOSX
        {
            get
            {
                return _IsOSX;

            }
            set
            {
                if (_IsOSX == value) return;

                _IsOSX = value;

            }
        }

        public bool IsWindows
        {
            get
            {
                return _IsWindows;

            }
            set
            {
                if (_IsWindows == value) return;
                _IsWindows = value;

            }
        }


    }
    /// <summary>
    /// Only stores values. Nothing here derives one field from another, so callers must keep
    /// related counters consistent themselves.
    /// </summary>
    public class ProcessData
    {
        private string _name;
        private string _fileName;
        private string _commandLine;
        private bool _autoRestart;
        private ProcessStatus _status;
        private long _physicalMemoryUsage;
        private int _basePriority;
        private ProcessPriorityClass _priorityClass;
        private TimeSpan _userProcessorTime;
        private TimeSpan _privilegedProcessorTime;
        /// <summary>
        /// This is stored separately from the user and privileged times. Setting those two does not
        /// update it, and nothing checks that it equals their sum.
        /// </summary>
        private TimeSpan _totalProcessorTime;
        private long _pagedSystemMemorySize;
        private long _pagedMemorySize;
        private double _cpuUsage;
        private string _lastError;
        private string _processOutput;

        public string name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name == value) return;
                _name = value;
            }
        }
        public string fileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                if (_fileName == value) return;
                _fileName = value;

            }
        }

        public string commandLine
        {
            get
            {
                return _commandLine;
            }
            set
            {
                if (_commandLine == value) return;
                _commandLine = value;

            }
        }
        public bool autoRestart
        {
            get
            {
                return _autoRestart;
            }
            set
            {
                if (_autoRestart == value) return;
                _autoRestart = value;

            }
        }
        public ProcessStatus status
        {
            get
            {
                return _status;
            }
            set
            {
                // Enum equality compares the underlying numeric value, so two names defined with
                // the same number count as equal and leave the field unchanged.
                if (_status == value) return;
                _status = value;
            }
        }

        public long physicalMemoryUsage
        {
            get
            {
                return _physicalMemoryUsage;
            }
            set
            {
                if (_physicalMemoryUsage == value) return;
                _physicalMemoryUsage = value;

            }
        }
        public int basePriority
        {
            get
            {
                return _basePriority;
            }
            set
            {
                if (_basePriority == value) return;
                _basePriority = value;

            }
        }
        public ProcessPriorityClass priorityClass
        {
            get
            {
                return _priorityClass;
            }
            set
            {
                if (_priorityClass == value) return;
                _priorityClass = value;

            }
        }

        public TimeSpan userProcessorTime
        {
            get
            {
                return _userProcessorTime;
            }
            set
            {
                // TimeSpan equality compares tick counts. For example, 1.5 seconds set as
                // TimeSpan.FromMilliseconds(1500) matches an existing TimeSpan.FromSeconds(1.5)
                // and is not rewritten.
                if (_userProcessorTime == value) return;
                _userProcessorTime = value;

            }
        }
        public TimeSpan privilegedProcessorTime
        {
            get
            {
                return _privilegedProcessorTime;
            }
            set
            {
                if (_privilegedProcessorTime == value) return;
                _privilegedProcessorTime = value;

            }
        }
        public TimeSpan totalProcessorTime
        {
            get
            {
                return _totalProcessorTime;
            }
            set
            {
                if (_totalProcessorTime == value) return;
                _totalProcessorTime = value;

            }
        }
        public long pagedSystemMemorySize
        {
            get
            {
                return _pagedSystemMemorySize;
            }
            set
            {
                if (_pagedSystemMemorySize == value) return;
                _pagedSystemMemorySize = value;

            }
        }
        public long pagedMemorySize
        {
            get
            {
                return _pagedMemorySize;
            }
            set
            {
                if (_pagedMemorySize == value) return;
                _pagedMemorySize = value;

            }
        }
        public double cpuUsage
        {
            get
            {
                return _cpuUsage;
            }
            set
            {
                // The comparison is exact floating-point equality, so 12.5 after 12.5 returns
                // early, while 12.500001 replaces it. NaN never equals itself, so assigning NaN
                // always writes.
                if (_cpuUsage == value) return;
                _cpuUsage = value;

            }
        }

        public string lastError
        {
            get
            {
                return _lastError;
            }
            set
            {
                // Null and empty string are different values here: replacing "" with null, or null
                // with "", performs the write.
                if (_lastError == value) return;
                _lastError = value;

            }
        }

        public string processOutput
        {
            get
            {
                return _processOutput;

            }
            set
            {
                // Each assignment replaces the whole stored text rather than appending, so callers
                // that collect output over time must concatenate before setting.
                if (_processOutput == value) return;
                _processOutput = value;

            }
        }
    }

}
