using DataLoggerModel.Helpers;
using DevExpress.Xpo.DB;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Utilities;
using XpoHelpers;

namespace RestoreDataManager
{
    /// <summary>
    /// Manages the restore of simple files
    /// </summary>
    public class RestoreDataHelper : IDisposable
    {

        /// <summary>
        /// Object to lock data blocks
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Schema to restore
        /// </summary>
        private readonly DBSchemaType schema;

        /// <summary>
        ///  Object to register logs
        /// </summary>
        private readonly ILog log;

        /// <summary>
        /// List to store the restore points
        /// </summary>
        private Dictionary<string, Queue<string>> restorePoints;

        /// <summary>
        /// List to store the datalogger restore points
        /// </summary>
        private Dictionary<string, DataLoggerInfo> dataloggersPoints;

        /// <summary>
        /// List of labels to restore
        /// </summary>
        private readonly List<string> pendingToRestoreList;

        /// <summary>
        /// List where the restore process are working now.
        /// </summary>
        private readonly List<string> restoringList;

        /// <summary>
        /// Control if there is no data left to restore.
        /// </summary>
        private volatile bool didntHaveData = true;

        /// <summary>
        /// Control if this is running in a redundancy server
        /// </summary>
        private bool isRedundancyServer;

        /// <summary>
        /// Maximum number of restore process at the same time
        /// </summary>
        private int maxRestoreProcess;

        /// <summary>
        /// Control the correct disposing of the object
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Initialize the <see cref="RestoreDataHelper"/> instance
        /// </summary>
        /// <param name="schema">Schema to use</param>
        /// <param name="log"><see cref="ILog"/> object for registering logs</param>
        public RestoreDataHelper(DBSchemaType schema, ILog log)
        {
            pendingToRestoreList = new List<string>();
            restoringList = new List<string>();

            this.log = log;
            this.schema = schema;
            CheckMaxRestoreProcess();
        }

        /// <summary>
        /// Initialize the <see cref="RestoreDataHelper"/> instance
        /// </summary>
        /// <param name="schema">Schema to use</param>
        public RestoreDataHelper(DBSchemaType schema)
        {
            pendingToRestoreList = new List<string>();
            restoringList = new List<string>();

            this.schema = schema;
            CheckMaxRestoreProcess();
        }

        /// <summary>
        /// Checks the max restore process.
        /// </summary>
        private void CheckMaxRestoreProcess()
        {
            // A zero or negative limit would stop every restore from starting, so it is raised to
            // 1. The setter does not repeat this check.
            if (MaxRestoreProcess <= 0)
            {
                MaxRestoreProcess = 1;
            }
        }

        /// <summary>
        /// Add a restore point to the restore dictionary.
        /// </summary>
        /// <param name="connection">Connection to restore.</param>
        /// <param name="path">The folder path where the restore point files are.</param>
        /// <param name="baseName">The name of the restore files.</param>
        /// <param name="extension">The extension of the restore files.</param>
        public void CheckConnectionPoint(string connection, string path, string baseName, string extension)
        {
            CheckConnectionPoint(connection, path, baseName, extension, null);
        }

        /// <summary>
        /// Add a restore point to the restore dictionary.
        /// </summary>
        /// <param name="connection">Connection to restore.</param>
        /// <param name="path">The folder path where the restore point files are.</param>
        /// <param name="baseName">The name of the restore files.</param>
        /// <param name="extension">The extension of the restore files.</param>
        /// <param name="dataloggerInfo">The datalogger configuration information</param>
        public void CheckConnectionPoint(string connection, string path, string baseName, string extension, DataLoggerInfo dataloggerInfo)
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            string restoreConnectionString = "";

            if (dir.Exists)
            {
                // For example, baseName "data" and extension ".bak" give the filter "data*.bak".
                string filter = string.Format($"{baseName}*{extension}");

                foreach (FileInfo file in dir.GetFiles(filter))
                {
                    // Zero-length files are deleted rather than queued. A failed delete is only
                    // logged, and the file is picked up again on the next scan.
                    if (file.Length == 0)
                    {
                        try
                        {
                            File.Delete(file.FullName);
                        }
                        catch (Exception ex)
                        {
                            if (log != null)
                            {
                                log.ErrorFormat(Properties.Resources.ErrorRemovingRestoreFile, ex.Message);
                            }
                        }
                    }
                    else
                    {
                        restoreConnectionString = file.FullName;
                        if (schema == DBSchemaType.DataLogger)
                        {
                            AddRestorePoint(restoreConnectionString, connection, dataloggerInfo);
                        }
                        else
                        {
                            // Non-DataLogger schemas queue an XPO in-memory connection string
                            // built from the file path, not the bare path.
                            restoreConnectionString = InMemoryDataStore.GetConnectionString(file.FullName);
                            AddRestorePoint(restoreConnectionString, connection, dataloggerInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Add a restore point to the restore dictionary.
        /// </summary>
        /// <param name="source">Path to source file.</param>
        /// <param name="destination">Path to the file where restore the data.</param>
        public void AddRestorePoint(string source, string destination)
        {
            AddRestorePoint(source, destination, null);
        }

        /// <summary>
        /// Add a restore point to the restore dictionary.
        /// </summary>
        /// <param name="source">Path to source file.</param>
        /// <param name="destination">Path to the file where restore the data.</param>
        /// <param name="dataloggerinfo">Datalogger Info </param>
        public void AddRestorePoint(string source, string destination, DataLoggerInfo dataloggerinfo)
        {
            lock (lockObject)
            {
                if (restorePoints == null)
                {
                    restorePoints = new Dictionary<string, Queue<string>>();
                }
                if (!restorePoints.ContainsKey(destination))
                {
                    restorePoints.Add(destination, new Queue<string>());
                }
                // A source that is already queued for this destination, or already running, is
                // not added again, so repeated folder scans do not restore the same file twice.
                if (!restorePoints[destination].Contains(source) && !restoringList.Contains(source))
                {
                    restorePoints[destination].Enqueue(source);
                }
                if (dataloggerinfo != null)
                {
                    if (dataloggersPoints == null)
                    {
                        dataloggersPoints = new Dictionary<string, DataLoggerInfo>();
                    }
                    // The first DataLoggerInfo registered for a source wins, until StartRestoring
                    // dequeues that source.
                    if (!dataloggersPoints.ContainsKey(source))
                    {
                        dataloggersPoints.Add(source, dataloggerinfo);
                    }
                }
                // Any added point marks the helper as non-empty, even when the source was a
                // duplicate.
                didntHaveData = false;
            }
        }

        /// <summary>
        /// Start to restore the points for this connection.
        /// </summary>
        /// <param name="connection">Connection to restore</param>
        public void StartRestoring(string connection)
        {
            Queue<string> connectionPoints = null;
            string filePath = null;
            DataLoggerInfo dataLoggerInfo = null;
            lock (lockObject)
            {
                if (restorePoints != null)
                {
                    if (restorePoints.Keys.Contains(connection))
                    {
                        connectionPoints = restorePoints[connection];
                    }

                    if (connectionPoints != null)
                    {
                        // At most MaxRestoreProcess tools run at once, across all destinations,
                        // because restoringList is shared. For example, with a limit of 2 and 5
                        // queued files, 2 start now and each exit starts one more.
                        while (connectionPoints.Count > 0 && restoringList.Count < MaxRestoreProcess)
                        {
                            filePath = connectionPoints.Dequeue();
                            dataLoggerInfo = null;
                            // The datalogger info is removed once it is dequeued, so a file that
                            // is queued again later can carry new info.
                            if (dataloggersPoints != null && dataloggersPoints.ContainsKey(filePath))
                            {
                                dataLoggerInfo = dataloggersPoints[filePath];
                                dataloggersPoints.Remove(filePath);
                            }
                            StartConsoleProcess(filePath, connection, dataLoggerInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Start to restore all points
        /// </summary>
        public void StartRestoring()
        {
            lock (lockObject)
            {
                if (restorePoints != null)
                {
                    if (restorePoints.Keys.Count == 0)
                    {
                        return;
                    }
                    else
                    {
                        // The keys are copied first because the calls below can reach
                        // LaunchNextProcess, which removes dictionary entries.
                        foreach (string key in new List<string>(restorePoints.Keys))
                        {
                            // This re-enters lockObject on the same thread; C# lock is re-entrant,
                            // so this does not deadlock.
                            StartRestoring(key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get or set if this instance would be running in redundancy mode.
        /// </summary>
        public bool IsRedundancyServer
        {
            get
            {
                return isRedundancyServer;
            }

            set
            {
                isRedundancyServer = value;
            }
        }

        /// <summary>
        /// Gets or set the maximum number of restore process at the same time.
        /// </summary>
        public int MaxRestoreProcess
        {
            get
            {
                return maxRestoreProcess;
            }

            set
            {
                maxRestoreProcess = value;
            }
        }

        /// <summary>
        /// Gets if dictionary restore point is empty
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return didntHaveData;
            }
        }

        /// <summary>
        /// Starts the console application process.
        /// </summary>
        /// <param name="filePath">The file path of the source file.</param>
        /// <param name="connection">Connection where file must to be restored.</param>
        /// <param name="dataloggerInfo">The datalogger information.</param>
        private void StartConsoleProcess(string filePath, string connection, DataLoggerInfo dataloggerInfo = null)
        {
            string source = filePath;
            string destination = connection;
            string tempFileName = null;
            Process process = null;

            try
            {
                bool errorsFoundInProcess = false;
                // Doubled backslashes are reduced to one and embedded quotes are escaped, so each
                // path stays a single quoted argument. The current process id is passed to the
                // tool as MainProcess.
                var sb = new StringBuilder(string.Format(@"-s ""{0}"" -d ""{1}"" -schema {2} -MainProcess {3}",
                    source.Replace(@"\\", @"\").Replace("\"", "\\\""),
                    destination.Replace(@"\\", @"\").Replace("\"", "\\\""),
                       (int)schema,
                        Process.GetCurrentProcess().Id
                    ));

                if (dataloggerInfo != null)
                {
                    // The datalogger settings are passed to the tool through a temporary XML file.
                    // The file is deleted when the process exits, or in the catch block if the
                    // start fails.
                    tempFileName = Path.GetTempFileName();
                    File.WriteAllText(tempFileName, XmlHelper.ToXml(dataloggerInfo));
                    sb.AppendFormat(@" -c ""{0}""", tempFileName);
                }

                if (IsRedundancyServer)
                {
                    sb.Append(@" -r");
                }

                string path = RestoreDataManager.Properties.Settings.Default.RestoreToolName.Replace("[CURRENTFOLDER]", AppDomain.CurrentDomain.BaseDirectory);
                Assembly entryAssembly = Assembly.GetEntryAssembly();
                if (entryAssembly != null)
                {
                    // Path.Combine returns the second path unchanged when it is already rooted, so
                    // a setting that resolved to an absolute path through [CURRENTFOLDER] is kept
                    // as it is.
                    path = Path.Combine(Path.GetDirectoryName(entryAssembly.Location), path);
                }

                process = new Process();

                process.ErrorDataReceived += new DataReceivedEventHandler(
                        delegate (object o, DataReceivedEventArgs e)
                        {
                            // Only the first non-empty stderr line is logged, as the error of this
                            // run; later stderr lines are dropped.
                            if (!errorsFoundInProcess && !string.IsNullOrEmpty(e.Data))
                            {
                                errorsFoundInProcess = true;
                                if (log != null)
                                    log.ErrorFormat(Properties.Resources.ErrorRunningRestoreTool, RestoreDataManager.Properties.Settings.Default.RestoreToolName.Replace("[CURRENTFOLDER]", AppDomain.CurrentDomain.BaseDirectory), source, e.Data);
                            }
                        }
                    );

                process.OutputDataReceived += new DataReceivedEventHandler(
                        delegate (object o, DataReceivedEventArgs e)
                        {
                            if (!string.IsNullOrEmpty(e.Data))
                            {
                                if (log != null)
                                {
                                    log.InfoFormat(Properties.Resources.RestoreToolInfoMessage, RestoreDataManager.Properties.Settings.Default.RestoreToolName.Replace("[CURRENTFOLDER]", AppDomain.CurrentDomain.BaseDirectory), source, e.Data);
                                }
                            }
                        });

                process.Exited += new EventHandler(
                        delegate (Object o, EventArgs e)
                        {
                            // ExitCode is read before LaunchNextProcess, because that call
                            // disposes the process and the exit code cannot be read after that.
                            int exitCode = process.ExitCode;
                            // This frees a slot in restoringList and starts the next queued file
                            // for the same destination before the source file is deleted. The
                            // deletion below therefore runs while the next restore may already be
                            // running.
                            LaunchNextProcess(process, source, destination);

                            if (tempFileName != null)
                            {
                                if (File.Exists(tempFileName))
                                {
                                    try
                                    {
                                        File.Delete(tempFileName);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }

                            // After Dispose, or when the tool returns a non-zero exit code, the
                            // source file is kept on disk so that a later scan can queue it again.
                            if (disposedValue || exitCode != 0)
                            {
                                return;
                            }

                            string realDataSource = source;
                            if (schema != DBSchemaType.DataLogger)
                            {
                                // For non-DataLogger schemas the queued value is an XPO connection
                                // string built in CheckConnectionPoint, so the file to delete has
                                // to be taken back out of it.
                                realDataSource = XpoHelper.GetDataSourceFilePath(source);
                            }

                            if (realDataSource != null)
                            {
                                try
                                {
                                    long fileSize = 0;
                                    if (File.Exists(realDataSource))
                                    {
                                        FileInfo fileInfo = new FileInfo(realDataSource);
                                        fileSize = fileInfo.Length;
                                    }
                                    // A zero-length file is not deleted here. CheckConnectionPoint
                                    // removes empty files on its own scans.
                                    if (fileSize != 0) // Prevents remove file while it is being overwritten due to an error.
                                    {
                                        File.Delete(realDataSource);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (log != null)
                                    {
                                        log.ErrorFormat(Properties.Resources.ErrorRemovingRestoreFile, ex.Message);
                                    }
                                }
                            }
                        });

                // The source is recorded as running before Start, so a call made at the same time
                // counts this slot against MaxRestoreProcess.
                lock (lockObject)
                {
                    if (!restoringList.Contains(source))
                    {
                        restoringList.Add(source);
                    }
                }
                // The tool is a .NET program run by dotnet: its resolved path is the first quoted
                // argument, ahead of the restore options.
                process.StartInfo.FileName = "dotnet";
                process.StartInfo.Arguments = string.Format(@"""{0}"" {1}", path, sb.ToString());
                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(path);
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                // The Exited handler, the output handlers and this start call can run on other
                // threads; the handlers take lockObject before touching the shared lists, so no
                // other lock may be held around them.
                process.Start();
                // EnableRaisingEvents is set after Start, so Exited is raised only when the
                // process exits after this line; it is not raised by Start itself.
                process.EnableRaisingEvents = true;
                process.BeginErrorReadLine();
                process.BeginOutputReadLine();
            }
            catch (Exception ex)
            {
                if (log != null)
                {
                    log.ErrorFormat(Properties.Resources.ErrorStartingRestoreTool, RestoreDataManager.Properties.Settings.Default.RestoreToolName.Replace("[CURRENTFOLDER]", AppDomain.CurrentDomain.BaseDirectory), source, ex.Message);
                }

                // If the start fails after the Process object was created, the slot is still
                // released and the queue moves on, so one bad file does not stop its destination.
                if (process != null)
                {
                    LaunchNextProcess(process, source, destination);
                }

                if (tempFileName != null)
                {
                    if (File.Exists(tempFileName))
                    {
                        try
                        {
                            File.Delete(tempFileName);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Launch the next restore tool process using the queue files.
        /// </summary>
        /// <param name="process">The current restore tool process.</param>
        /// <param name="source">The source file loaded by process.</param>
        /// <param name="destination">The considered destination</param>
        private void LaunchNextProcess(Process process, string source, string destination)
        {
            Queue<string> connectionPoints = null;
            string nextfile = null;
            lock (lockObject)
            {
                // This runs inside the Exited handler or the start catch block, so the process
                // object is disposed here and must not be used again by the caller.
                process.Dispose();
                restoringList.Remove(source);

                if (restorePoints != null && restorePoints.ContainsKey(destination))
                {
                    connectionPoints = restorePoints[destination];
                }

                // While this destination still has queued files, the next one is started and the
                // destination entry is kept.
                if (connectionPoints != null && connectionPoints.Count > 0)
                {
                    StartRestoring(destination);
                    return;
                }

                if (restorePoints != null && restorePoints.ContainsKey(destination))
                {
                    restorePoints.Remove(destination);
                    pendingToRestoreList.Remove(destination);
                    // IsEmpty becomes true again only when the last destination drains.
                    didntHaveData = restorePoints.Keys.Count == 0;
                }

                // pendingToRestoreList is only read and removed from in this class, so this branch
                // runs only when entries were put there elsewhere.
                if (pendingToRestoreList.Count > 0)
                {
                    nextfile = pendingToRestoreList[0];
                    pendingToRestoreList.Remove(nextfile);
                    StartRestoring(nextfile);
                }
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Do the correct disposing of the <see cref="RestoreDataHelper"/> instance
        /// </summary>
        public void Dispose()
        {
            if (disposedValue)
            {
                return;
            }

            if (!disposedValue)
            {
                // The flag is set before the lock is taken. Processes that are still running exit
                // into handlers that see it and keep their source files.
                disposedValue = true;
            }

            lock (lockObject)
            {

                if (restorePoints != null)
                {
                    // Clearing the dictionaries does not stop running tools; it only keeps queued
                    // files from being launched.
                    restorePoints.Clear();
                }

                if (dataloggersPoints != null)
                {
                    dataloggersPoints.Clear();
                }
            }
        }
        #endregion
    }
}
