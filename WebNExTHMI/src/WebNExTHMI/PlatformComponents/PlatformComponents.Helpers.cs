using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Xpo;
using DocumentManager.ComponentService;
using LanroTix.ComponentService;
using UFInterfaces.CoreHostComponents;
using UFProjectManager;

namespace WebNExTHMI.PlatformComponents
{
    public abstract partial class PlatformComponents
    {
        static readonly Dictionary<string, IDataLayer> historianDataLayers = new Dictionary<string, IDataLayer>();

        /// <summary>The folder of each child project, by the child's uri (see LoadAllScreens).</summary>
        static readonly Hashtable screenFolderNames = new Hashtable();

        /// <summary>The data loggers' own connections by logger name, read once (see LoadHistoricalData).</summary>
        static Dictionary<string, string> dataLoggerConnections;

        /// <summary>
        /// Opens the project file through the project manager, which is hosted first, so the
        /// project's documents find the other components through it. Null when it cannot be read.
        /// </summary>
        static object CreateDocument(string filename, IDocumentManager caller)
        {
            if (string.IsNullOrEmpty(filename))
                return null;
            if (!coreHostComponent.Components.Contains(UFUserEditorComponent))
                coreHostComponent.Components.Add(UFUserEditorComponent);
            if (!coreHostComponent.Components.Contains(StringEditorComponent))
                coreHostComponent.Components.Add(StringEditorComponent);
            if (!coreHostComponent.Components.Contains(UFProjectManagerComponent))
                coreHostComponent.Components.Add(UFProjectManagerComponent);
            return UFProjectManagerComponent.GetDocument(new Uri(Path.GetFullPath(filename)));
        }

        /// <summary>A uri path as a file path: its escapes undone.</summary>
        static string FormatUriString(string path)
        {
            return path == null ? null : Uri.UnescapeDataString(path);
        }

        static string FormatFilename(string path)
        {
            return FormatUriString(path).Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>One of the web HMI's hidden strings, by its number.</summary>
        static string GetString(int id)
        {
            return UWnwWZYeU0XWY0e2jE.VmcJdQhwpmoA767OiN.Xr5YEfQwnU(id);
        }

        /// <summary>
        /// The data layer kept for a connection, one for all sessions and timeouts; null when none
        /// is kept yet.
        /// </summary>
        static IDataLayer GetCachedDataLayer(string connectionString, string sessionString, int commandTimeout)
        {
            lock (publicDataLayers)
                return publicDataLayers.TryGetValue(connectionString ?? string.Empty, out IDataLayer layer) ? layer : null;
        }

        /// <summary>Opens a data layer over the historian's database and keeps it for the connection.</summary>
        static IDataLayer loadDb(string connectionString, int commandTimeout)
        {
            IDataLayer layer = OPCUAViewModel.HistoricalDataManagerViewModel.GetLoggerXPObjectSpaceProvider(connectionString, commandTimeout);
            if (layer != null)
                lock (publicDataLayers)
                    publicDataLayers[connectionString ?? string.Empty] = layer;
            return layer;
        }

        /// <summary>What LoadHistoricalData knows of the series it reads.</summary>
        sealed class SeriesQueryContext
        {
            public string historicalname;
            public bool localize;
            public string sessionString;
            /// <summary>The shift between the stored times and the times shown.</summary>
            public TimeSpan diff;
            public WPFPenHelpers.SerieSettings seriesettings;

            /// <summary>Keeps the connection of a data logger (its own, or the historian's).</summary>
            public void AddDataLoggerConnection(string loggerName)
            {
                dataLoggerConnections[loggerName] = LanroTixComponent.GetDataLoggerConnection(projectDocument, loggerName);
            }

            /// <summary>True for the settings row (name, table, time column) of the series' logger.</summary>
            public bool IsCurrentDataLogger(List<string> loggerSettings)
            {
                return loggerSettings != null && loggerSettings.Count > 0 && loggerSettings[0] == historicalname;
            }

            /// <summary>Moves one value by the shift.</summary>
            public void Fix(WPFPenHelpers.MyDataValue value, ParallelLoopState state)
            {
                value.SourceTimeStamp = value.SourceTimeStamp + diff;
            }
        }

        /// <summary>The data logger table LoadHistoricalData reads a tag's column from.</summary>
        sealed class DataLoggerContext
        {
            public string realTagname;
            public DataLoggerColumnListControl.DataLoggerSettings ds;

            /// <summary>Adds a column from its settings row: tag name, column name, source time stamp column.</summary>
            public void AddColumnSetting(List<string> columnSettings)
            {
                if (columnSettings == null || columnSettings.Count == 0)
                    return;
                var column = new DataLoggerColumnListControl.DataLoggerColumn
                {
                    TagName = columnSettings[0],
                    ColumnName = columnSettings.Count > 1 ? columnSettings[1] : columnSettings[0],
                    SourceTimeStampColumnName = columnSettings.Count > 2 ? columnSettings[2] : null
                };
                column.AddSourceTimeStampColumn = !string.IsNullOrEmpty(column.SourceTimeStampColumnName);
                ds.Columns.Add(column);
            }

            public bool IsTagColumn(DataLoggerColumnListControl.DataLoggerColumn column)
            {
                return column.ColumnName == realTagname || column.TagName == realTagname;
            }
        }

        /// <summary>The historian tag LoadHistoricalData reads.</summary>
        sealed class TagQueryContext
        {
            public SeriesQueryContext series;
            public string realTagname;
            /// <summary>Only the values of the series' own data log are read.</summary>
            public bool bUseOid;
        }

        sealed class AuditQueryContext
        {
            public TagQueryContext tag;
            public UFUAHistorianModel.UFUAAuditDataLog dataLog;
            public bool useDateTime;
            public DateTime utcStart;
            public DateTime utcEnd;
        }
    }

    /// <summary>The components of the web HMI's host, as the project loading asks for them.</summary>
    internal static class ComponentHostExtensions
    {
        public static LanroTixManagerComponent GetLanroTixManagerComponent(this ComponentHost host)
        {
            return host.GetService(typeof(LanroTixManagerComponent)) as LanroTixManagerComponent;
        }

        /// <summary>
        /// The component that browses the servers of the project: the server configuration's
        /// manager, the internal component the others depend on.
        /// </summary>
        public static UFInterfaces.IUFInterfaceBase GetServerExplorerComponent(this ComponentHost host)
        {
            return host.GetLanroTixManagerComponent();
        }
    }
}
