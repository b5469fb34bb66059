/*
 * Loads one tag's history and returns it as AggregatedValues, either from a data logger table
 * through plain ADO.NET when bDlrSource is set, or from the historian audit tables through XPO
 * otherwise. Both paths share a settings object whose single series entry is keyed by serieKey.
 * Each path resolves a connection, reads at most desireRecord points inside the settings time
 * window, and returns them unchanged when they fit in maxRecord. Otherwise it pads the window with
 * neighbouring points and averages the list down by an integer pass-jump factor. Point counts and
 * the compression factor are written back into the series entry, and exceptions inside the query
 * blocks end in returning whatever raw data was gathered.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DataReader.SchemaInfo;
using DevExpress.Xpo.DB.Exceptions;
using DevExpress.Xpo.DB.Helpers;
using DocumentManager.ComponentService;

namespace WebNExTHMI.PlatformComponents
{
    public abstract partial class PlatformComponents
    {
        /// <summary>
        /// maxRecord caps the returned point count, and aggregate with maxaggregationfactor raises
        /// the number of rows fetched before averaging. It returns null only when no connection
        /// string can be resolved, and an empty or partial AggregatedValues on the other early
        /// exits and on failures.
        /// </summary>
        public static WPFPenHelpers.AggregatedValues LoadHistoricalData(string connString, int commandTimeout, bool usesourcetimestamp, int maxRecord, bool aggregate, int maxaggregationfactor, int maxDeadLockRetry, bool localize, TimeSpan viewTimeFrame, bool minAggregation, bool maxAggregation, bool avgAggregation, string tagName, string serieTitle, string nodeID, string historicalname, bool bDlrSource, string sessionString)
        {
            // The context object carries historicalname, localize, diff and the series settings
            // into the callbacks used below (AddDataLoggerConnection, IsCurrentDataLogger, Fix),
            // so it must be filled before those delegates run.
            var series = new SeriesQueryContext();
            series.historicalname = historicalname;
            series.localize = localize;
            series.sessionString = sessionString;
            WPFPenHelpers.AggregatedValues rawData = new WPFPenHelpers.AggregatedValues();
            // A non-empty serie title replaces the tag name as the only key of mapSeries, and
            // every later statistic is written under that same key.
            string serieKey = tagName;
            if (!string.IsNullOrEmpty(serieTitle))
                serieKey = serieTitle;
            // These SQL date bounds only serve as a sentinel: the time filter is skipped only when
            // start and end both equal them exactly.
            DateTime maxSqlDate = (DateTime)SqlDateTime.MaxValue;
            DateTime minSqlDate = (DateTime)SqlDateTime.MinValue;
            // diff is subtracted from the window ends and added back to the read timestamps; at
            // zero both shifts do nothing and Fix is not run.
            series.diff = default(TimeSpan);

            // The window runs from a fixed start to the current local time, so a time filter is
            // always built from these values.
            WPFPenHelpers.SettingsStorage settings = new WPFPenHelpers.SettingsStorage
            {
                DateTimeStart = new DateTime(2018, 1, 1),
                DateTimeEnd = DateTime.Now,
                mapSeries = new Dictionary<string, WPFPenHelpers.SerieSettings>()
                {
                    {
                        serieKey,
                        new WPFPenHelpers.SerieSettings()
                        {
                            NodeID = nodeID,
                            MinAggregation = minAggregation,
                            MaxAggregation = maxAggregation,
                            AvgAggregation = avgAggregation
                        }
                    }
                }
            };
            // This is the same SerieSettings instance held in mapSeries, so flags read through
            // series.seriesettings and counts written through mapSeries refer to one object.
            series.seriesettings = settings.mapSeries[serieKey];

            // With aggregation, more rows are fetched than will be shown: maxRecord 500 and factor
            // 4 give desireRecord 2000, later averaged back down.
            int desireRecord = maxRecord;
            if (aggregate)
                desireRecord = maxRecord * maxaggregationfactor;

            string connectionString;
            // An empty connString falls back to the per-project historian setting; if that is
            // empty too the method returns null rather than an empty result.
            if (string.IsNullOrEmpty(connString))
                connectionString = historiansettings[GetProjectTitle()];
            else
                connectionString = connString;
            if (string.IsNullOrEmpty(connectionString))
                return null;

            // Data logger path: the tag's values are columns of a logger table, read with a SQL
            // text query built here.
            if (bDlrSource)
            {
                var logger = new DataLoggerContext();
                string connectionProvider = null;
                string plainConnectionString = null;
                var parser = new ConnectionStringParser(connectionString);
                // When the named part is absent, the string is treated as carrying its provider as
                // one part, which is read and then removed so the rest is a plain connection
                // string. Otherwise the XPO conversion helpers split provider and connection
                // string.
                if (string.IsNullOrEmpty(parser.GetPartByName(GetString(3290))))
                {
                    connectionProvider = parser.GetPartByName(GetString(3316));
                    parser.RemovePartByName(GetString(3316));
                    plainConnectionString = parser.GetConnectionString();
                }
                else
                {
                    connectionProvider = DataReader.Helpers.XpoConversionHelper.GetDataProviderFromXpoConnection(connectionString);
                    plainConnectionString = DataReader.Helpers.XpoConversionHelper.GetConnectionStringFromXpoConnection(connectionString);
                }

                string historicalName = series.historicalname;
                // The column holding the tag's values is the tag name with one substring replaced.
                logger.realTagname = tagName.Replace(GetString(3264), GetString(3270));
                // These start as the main connection and are overridden only by a usable
                // per-logger connection found below.
                string dataProvider = connectionProvider;
                string dataConnectionString = plainConnectionString;

                // The logger connection map is built once, on the first call that finds it null,
                // and reused by later calls. Each settings name is passed to
                // series.AddDataLoggerConnection.
                if (dataLoggerConnections == null)
                {
                    dataLoggerConnections = new Dictionary<string, string>();
                    List<string> loggerNames = new List<string>();
                    IList<string> settingsNames = LanroTixComponent.GetDataLoggerSettingsNameList(projectDocument, false, true);
                    if (settingsNames != null)
                        loggerNames.AddRange(settingsNames);
                    loggerNames.ForEach(new Action<string>(series.AddDataLoggerConnection));
                }
                // A per-logger connection is used only when historicalName has an entry with a
                // non-empty connection string.
                if (dataLoggerConnections != null && !string.IsNullOrEmpty(historicalName) && dataLoggerConnections.ContainsKey(historicalName) && !string.IsNullOrEmpty(dataLoggerConnections[historicalName]))
                {
                    try
                    {
                        var loggerParser = new ConnectionStringParser(dataLoggerConnections[historicalName]);
                        // The same two connection string forms are handled here as for the main
                        // connection, in the opposite test order.
                        if (!string.IsNullOrEmpty(loggerParser.GetPartByName(GetString(3290))))
                        {
                            dataProvider = DataReader.Helpers.XpoConversionHelper.GetDataProviderFromXpoConnection(dataLoggerConnections[historicalName]);
                            dataConnectionString = DataReader.Helpers.XpoConversionHelper.GetConnectionStringFromXpoConnection(dataLoggerConnections[historicalName]);
                        }
                        else
                        {
                            dataProvider = loggerParser.GetPartByName(GetString(3316));
                            loggerParser.RemovePartByName(GetString(3316));
                            dataConnectionString = loggerParser.GetConnectionString();
                        }
                    }
                    catch (Exception)
                    {
                        // Any parse failure of the logger connection reverts to the main
                        // connection rather than aborting.
                        dataProvider = connectionProvider;
                        dataConnectionString = plainConnectionString;
                    }
                }

                // Each missing prerequisite ends the call with the still-empty rawData.
                if (string.IsNullOrEmpty(historicalName))
                    return rawData;
                if (string.IsNullOrEmpty(logger.realTagname))
                    return rawData;
                if (string.IsNullOrEmpty(dataConnectionString))
                    return rawData;
                if (string.IsNullOrEmpty(dataProvider))
                    return rawData;

                logger.ds = null;
                // The first logger settings entry accepted by series.IsCurrentDataLogger is used.
                // Its strings are read by position: name, table name, UTC time column.
                List<string> loggerSettings = LanroTixComponent.GetDataLoggerSettings(projectDocument).ToList().Cast<List<string>>()
                    .Where(new Func<List<string>, bool>(series.IsCurrentDataLogger)).FirstOrDefault();
                if (loggerSettings != null)
                {
                    logger.ds = new DataLoggerColumnListControl.DataLoggerSettings
                    {
                        Name = loggerSettings[0],
                        TableName = loggerSettings[1],
                        UtcTimeColumnName = loggerSettings[2]
                    };
                    logger.ds.Columns = new DataLoggerColumnListControl.DataLoggerColumns();
                    // The "as" cast yields null when the list is of another type, leaving the
                    // column collection empty and so no tag column found later.
                    var columnSettings = LanroTixComponent.GetDataLoggerColumnSettingList(projectDocument, logger.ds.Name) as List<List<string>>;
                    if (columnSettings != null)
                        columnSettings.ForEach(new Action<List<string>>(logger.AddColumnSetting));
                }
                // No matching logger settings means nothing to query, so an empty result is
                // returned.
                if (logger.ds == null)
                    return rawData;

                string tableName;
                // Without a configured table name the historical name is used as the table.
                if (string.IsNullOrEmpty(logger.ds.TableName))
                    tableName = historicalName;
                else
                    tableName = logger.ds.TableName;

                string defaultTimeColumn;
                // The UTC column is used only when record time is not forced and a UTC column is
                // configured; otherwise a default column name is used.
                if (series.seriesettings.UseRecordTime || string.IsNullOrEmpty(logger.ds.UtcTimeColumnName))
                    defaultTimeColumn = GetString(3344);
                else
                    defaultTimeColumn = logger.ds.UtcTimeColumnName;

                DataLoggerColumnListControl.DataLoggerColumn tagColumn = logger.ds.Columns.Where(new Func<DataLoggerColumnListControl.DataLoggerColumn, bool>(logger.IsTagColumn)).FirstOrDefault();
                string timeColumn;
                // A per-tag source timestamp column is used only when source timestamps are
                // requested, not overridden by record time, and the tag's column declares one. Its
                // name is the tag name plus either a fixed suffix or a separator and the
                // configured column name.
                if (!series.seriesettings.UseRecordTime && usesourcetimestamp && tagColumn != null && tagColumn.HasSourceTimeStamp)
                {
                    if (string.IsNullOrEmpty(tagColumn.SourceTimeStampColumnName))
                        timeColumn = logger.realTagname + GetString(3368);
                    else
                        timeColumn = logger.realTagname + GetString(3404) + tagColumn.SourceTimeStampColumnName;
                }
                else
                {
                    timeColumn = defaultTimeColumn;
                }

                DataReader.DataReader.CreateDbConnection(dataProvider, dataConnectionString);
                // This connection is disposed in the finally block on every exit path.
                DbConnection connection = DataReader.DataReader.CreateDbConnection(dataProvider, dataConnectionString);
                try
                {
                    connection.Open();
                    DbDataAdapter adapter = DataReader.DataReader.CreateDbDataAdapter(dataProvider);
                    DbSchemaInfo schema = DbSchemaInfoFactory.CreateSchemaInfo(dataProvider, dataConnectionString);
                    adapter.SelectCommand = DataReader.DataReader.CreateDbCommand(dataProvider);
                    adapter.SelectCommand.Connection = connection;
                    adapter.SelectCommand.CommandTimeout = commandTimeout;
                    // The SQL is assembled from fragments, with every identifier quoted by the
                    // provider's schema info. The row limit is added only for providers that
                    // support the top keyword, so on others the whole window is read.
                    StringBuilder query = new StringBuilder(GetString(3446));
                    DataSet dataSet = new DataSet();
                    if (schema.IsSupportedTopKeyword)
                        query.AppendFormat(GetString(3464), desireRecord);
                    query.AppendFormat(GetString(2818), schema.QuoteIdentifier(timeColumn));
                    query.AppendFormat(GetString(3484), schema.QuoteIdentifier(logger.realTagname));
                    query.AppendFormat(GetString(3498), schema.QuoteIdentifier(tableName), schema.QuoteIdentifier(timeColumn));
                    query.AppendFormat(GetString(3564), schema.QuoteIdentifier(logger.realTagname));

                    // Window ends are converted to UTC and shifted by diff, except
                    // DateTime.MinValue ends, which are left as they are. They are passed as
                    // DateTime parameters named in the provider's parameter format.
                    if (!(settings.DateTimeStart == minSqlDate && settings.DateTimeEnd == maxSqlDate))
                    {
                        DateTime startTime = settings.DateTimeStart;
                        DateTime endTime = settings.DateTimeEnd;
                        if (settings.DateTimeStart != DateTime.MinValue)
                            startTime = settings.DateTimeStart.ToUniversalTime() - series.diff;
                        if (settings.DateTimeEnd != DateTime.MinValue)
                            endTime = settings.DateTimeEnd.ToUniversalTime() - series.diff;

                        DbParameter startParameter = DataReader.DataReader.CreateDbParameter(dataProvider);
                        startParameter.DbType = DbType.DateTime;
                        startParameter.ParameterName = schema.FormatParameterName(GetString(3608));
                        startParameter.Value = startTime;
                        adapter.SelectCommand.Parameters.Add(startParameter);

                        DbParameter endParameter = DataReader.DataReader.CreateDbParameter(dataProvider);
                        endParameter.DbType = DbType.DateTime;
                        endParameter.ParameterName = schema.FormatParameterName(GetString(3630));
                        endParameter.Value = endTime;
                        adapter.SelectCommand.Parameters.Add(endParameter);

                        query.AppendFormat(GetString(3648), schema.QuoteIdentifier(timeColumn), startParameter.ParameterName, endParameter.ParameterName);
                    }
                    query.AppendFormat(GetString(3752), schema.QuoteIdentifier(timeColumn));
                    adapter.SelectCommand.CommandText = query.ToString();
                    // FillSchema followed by Fill loads the result into a table named after
                    // tableName, which is read back below as the first table of the set.
                    adapter.FillSchema(dataSet, SchemaType.Source, tableName);
                    adapter.Fill(dataSet, tableName);

                    using (DataView view = new DataView(dataSet.Tables[0]))
                    {
                        // Rows are read in the order of this view, sorted on the time column, so
                        // rawData follows that order.
                        view.Sort = string.Format(GetString(3792), timeColumn);
                        foreach (DataRowView row in view)
                        {
                            DateTime timeStamp = (DateTime)row[timeColumn];
                            DateTime valueTime;
                            // Source timestamps are made local only when localize is set, while
                            // record timestamps are always made local; diff is then added in every
                            // case.
                            if (usesourcetimestamp && series.localize)
                                valueTime = timeStamp.ToLocalTime() + series.diff;
                            else if (usesourcetimestamp)
                                valueTime = timeStamp + series.diff;
                            else
                                valueTime = timeStamp.ToLocalTime() + series.diff;
                            // Each value comes from the column named after the tag, converted with
                            // TryConvertToDouble.
                            rawData.Values.Add(new WPFPenHelpers.MyDataValue(valueTime, TryConvertToDouble(row[logger.realTagname])));
                        }

                        // Defaults for the no-compression case; both are replaced when the row
                        // count exceeds maxRecord.
                        settings.mapSeries[serieKey].numPoints = view.Count;
                        settings.mapSeries[serieKey].compressionFactor = 1;
                        if (view.Count > maxRecord)
                        {
                            // Integer division gives the averaging group size: 2000 rows with
                            // maxRecord 500 give 4, 1999 rows give 3. A maxRecord of zero makes
                            // this throw, and the catch then returns the raw data.
                            int passjump = view.Count / maxRecord;
                            WPFPenHelpers.AggregatedValues totalAggregatedData = new WPFPenHelpers.AggregatedValues();
                            if (rawData.Values.Count > 0)
                            {
                                //add the extra points around the time window
                                List<WPFPenHelpers.MyDataValue> nextData = ReadHistoricalData(settings, adapter, schema, dataProvider, passjump, tableName, timeColumn, logger.realTagname, series.diff, usesourcetimestamp, series.localize, true);
                                // The following points are appended after the window's rows and
                                // the preceding ones inserted before them, each batch at most
                                // passjump points, so the first and last groups average across the
                                // window edges.
                                List<WPFPenHelpers.MyDataValue> previousData = ReadHistoricalData(settings, adapter, schema, dataProvider, passjump, tableName, timeColumn, logger.realTagname, series.diff, usesourcetimestamp, series.localize, false);
                                if (nextData.Count > 0)
                                    rawData.Values.AddRange(nextData);
                                if (previousData.Count > 0)
                                    rawData.Values.InsertRange(0, previousData);
                                totalAggregatedData.Values = CompressByAverage(rawData.Values, passjump);
                            }
                            // The count recorded here is the raw, padded count before averaging.
                            settings.mapSeries[serieKey].numCompressPoint = rawData.Values.Count;
                            settings.mapSeries[serieKey].compressionFactor = passjump;
                            return totalAggregatedData;
                        }
                    }
                    return rawData;
                }
                catch (Exception)
                {
                    // Any failure while connecting, querying or reading returns whatever rows were
                    // already added.
                    return rawData;
                }
                finally
                {
                    if (connection != null)
                        connection.Dispose();
                }
            }

            // XPO path: values are rows of the audit data item table filtered by the normalized
            // tag name.
            var tag = new TagQueryContext();
            tag.series = series;
            // A cached data layer keyed by connection string and session is preferred; otherwise a
            // new one is loaded.
            DevExpress.Xpo.IDataLayer db = GetCachedDataLayer(connectionString, tag.series.sessionString, commandTimeout);
            if (db == null)
                db = loadDb(connectionString, commandTimeout);
            // The tag name is normalized in steps: two substring replacements, removal of one
            // leading character, then a fixed prefix added if missing, to match the stored Name.
            tag.realTagname = tagName.Replace(GetString(3256), GetString(3264));
            tag.realTagname = tag.realTagname.Replace(GetString(3264), GetString(3270));
            if (tag.realTagname.StartsWith(GetString(3270)))
                tag.realTagname = tag.realTagname.Substring(1);
            if (!tag.realTagname.StartsWith(GetString(3276)))
                tag.realTagname = GetString(3276) + tag.realTagname;
            tag.bUseOid = false;
            // The unit of work owns the queries below and is disposed in the finally block.
            DevExpress.Xpo.UnitOfWork uow = new DevExpress.Xpo.UnitOfWork(db);
            try
            {
                var query = new AuditQueryContext();
                query.tag = tag;
                // The matching data log needs the same name, historical name and node ID; without
                // one the empty rawData is returned.
                query.dataLog = new DevExpress.Xpo.XPQuery<UFUAHistorianModel.UFUAAuditDataLog>(uow)
                    .Where(L => L.Name == query.tag.realTagname && L.HistoricalName == query.tag.series.historicalname && L.NodeId == query.tag.series.seriesettings.NodeID)
                    .FirstOrDefault();
                if (query.dataLog == null)
                    return rawData;
                // Items are restricted to this data log's Oid only when the series names a data
                // log.
                if (!string.IsNullOrEmpty(query.tag.series.seriesettings.DataLogName) && query.dataLog != null)
                    query.tag.bUseOid = true;

                // The time filter applies unless both bounds equal the SQL sentinel values;
                // utcStart and utcEnd get the same shift as in the logger path.
                query.useDateTime = !(settings.DateTimeStart == minSqlDate) || !(settings.DateTimeEnd == maxSqlDate);
                query.utcStart = settings.DateTimeStart;
                query.utcEnd = settings.DateTimeEnd;
                if (query.useDateTime)
                {
                    if (settings.DateTimeStart != DateTime.MinValue)
                        query.utcStart = settings.DateTimeStart.ToUniversalTime() - query.tag.series.diff;
                    if (settings.DateTimeEnd != DateTime.MinValue)
                        query.utcEnd = settings.DateTimeEnd.ToUniversalTime() - query.tag.series.diff;
                }

                // Record time and source timestamp branches differ only in which column filters,
                // orders and stamps the values. Ordering newest first means Take keeps the most
                // recent desireRecord points.
                if (!usesourcetimestamp)
                {
                    int deadLockRetry = 0;
                    while (true)
                    {
                        try
                        {
                            rawData.Values = new DevExpress.Xpo.XPQuery<UFUAHistorianModel.UFUAAuditDataItem>(uow)
                                .Where(M => M.Name == query.tag.realTagname && M.RecordDateTimeUtc != null &&
                                    (!query.useDateTime || (query.useDateTime && M.RecordDateTimeUtc >= query.utcStart && M.RecordDateTimeUtc <= query.utcEnd)) &&
                                    (!query.tag.bUseOid || (M.DataLogRef == query.dataLog.Oid && query.tag.bUseOid)))
                                .OrderByDescending(M => M.RecordDateTimeUtc)
                                .Select(M => new WPFPenHelpers.MyDataValue(M.RecordDateTimeUtc.ToLocalTime(), M.dValue))
                                .Take(desireRecord).ToList();
                            break;
                        }
                        catch (SqlExecutionErrorException)
                        {
                            // Each SQL execution error adds one to the counter, and the query is
                            // retried until the counter reaches maxDeadLockRetry: with 3, a third
                            // failure rethrows, while 1 or less rethrows on the first failure. The
                            // rethrow lands in the outer catch, which returns rawData.
                            if (++deadLockRetry >= maxDeadLockRetry)
                                throw;
                        }
                    }
                }
                else
                {
                    int deadLockRetry = 0;
                    while (true)
                    {
                        try
                        {
                            rawData.Values = new DevExpress.Xpo.XPQuery<UFUAHistorianModel.UFUAAuditDataItem>(uow)
                                .Where(M => M.Name == query.tag.realTagname && M.SourceTimeStamp != null &&
                                    (!query.useDateTime || (query.useDateTime && M.SourceTimeStamp >= query.utcStart && M.SourceTimeStamp <= query.utcEnd)) &&
                                    (!query.tag.bUseOid || (M.DataLogRef == query.dataLog.Oid && query.tag.bUseOid)))
                                .OrderByDescending(M => M.SourceTimeStamp)
                                .Select(M => new WPFPenHelpers.MyDataValue(query.tag.series.localize ? M.SourceTimeStamp.ToLocalTime() : M.SourceTimeStamp, M.dValue))
                                .Take(desireRecord).ToList();
                            break;
                        }
                        catch (SqlExecutionErrorException)
                        {
                            if (++deadLockRetry >= maxDeadLockRetry)
                                throw;
                        }
                    }
                }

                // Fix is applied to every value in parallel, and only when diff is positive.
                if (query.tag.series.diff.Ticks > 0)
                    Parallel.ForEach(rawData.Values, new Action<WPFPenHelpers.MyDataValue, ParallelLoopState>(query.tag.series.Fix));

                settings.mapSeries[serieKey].numPoints = rawData.Values.Count;
                settings.mapSeries[serieKey].compressionFactor = 1;
                // A result that already fits in maxRecord is returned as is, with compression
                // factor 1.
                if (rawData.Values.Count <= maxRecord)
                    return rawData;

                // Group size from integer division, for example 1200 points with maxRecord 500
                // give 2.
                int passjump = rawData.Values.Count / maxRecord;
                // Padding is fetched only when a time window exists and items are not restricted
                // to one data log; these neighbour queries filter by tag name only.
                if (query.useDateTime && !query.tag.bUseOid)
                {
                    //add the extra points around the time window
                    int deadLockRetry = 0;
                    List<WPFPenHelpers.MyDataValue> previousData = null;
                    List<WPFPenHelpers.MyDataValue> nextData = null;
                    while (true)
                    {
                        try
                        {
                            if (!usesourcetimestamp)
                            {
                                // Earlier neighbours are taken nearest-first below utcStart, later
                                // ones in ascending order above utcEnd, each up to passjump
                                // points.
                                previousData = new DevExpress.Xpo.XPQuery<UFUAHistorianModel.UFUAAuditDataItem>(uow)
                                    .Where(M => M.Name == query.tag.realTagname && M.RecordDateTimeUtc != null && M.RecordDateTimeUtc < query.utcStart)
                                    .OrderByDescending(M => M.RecordDateTimeUtc)
                                    .Select(M => new WPFPenHelpers.MyDataValue(M.RecordDateTimeUtc.ToLocalTime(), M.dValue))
                                    .Take(passjump).ToList();
                                nextData = new DevExpress.Xpo.XPQuery<UFUAHistorianModel.UFUAAuditDataItem>(uow)
                                    .Where(M => M.Name == query.tag.realTagname && M.RecordDateTimeUtc != null && M.RecordDateTimeUtc > query.utcEnd)
                                    .OrderBy(M => M.RecordDateTimeUtc)
                                    .Select(M => new WPFPenHelpers.MyDataValue(M.RecordDateTimeUtc.ToLocalTime(), M.dValue))
                                    .Take(passjump).ToList();
                                break;
                            }
                            previousData = new DevExpress.Xpo.XPQuery<UFUAHistorianModel.UFUAAuditDataItem>(uow)
                                .Where(M => M.Name == query.tag.realTagname && M.SourceTimeStamp != null && M.SourceTimeStamp < query.utcStart)
                                .OrderByDescending(M => M.SourceTimeStamp)
                                .Select(M => new WPFPenHelpers.MyDataValue(query.tag.series.localize ? M.SourceTimeStamp.ToLocalTime() : M.SourceTimeStamp, M.dValue))
                                .Take(passjump).ToList();
                            nextData = new DevExpress.Xpo.XPQuery<UFUAHistorianModel.UFUAAuditDataItem>(uow)
                                .Where(M => M.Name == query.tag.realTagname && M.SourceTimeStamp != null && M.SourceTimeStamp > query.utcEnd)
                                .OrderBy(M => M.SourceTimeStamp)
                                .Select(M => new WPFPenHelpers.MyDataValue(query.tag.series.localize ? M.SourceTimeStamp.ToLocalTime() : M.SourceTimeStamp, M.dValue))
                                .Take(passjump).ToList();
                            break;
                        }
                        catch (SqlExecutionErrorException)
                        {
                            if (++deadLockRetry >= maxDeadLockRetry)
                                throw;
                        }
                    }
                    // The main list is newest first, so the later points are reversed and put in
                    // front and the earlier points, already newest first, go at the end. Main
                    // t9..t5 with next t10,t11 and previous t4,t3 becomes t11,t10,t9..t5,t4,t3.
                    if (nextData.Count > 0)
                        rawData.Values.InsertRange(0, nextData.AsEnumerable().Reverse());
                    if (previousData.Count > 0)
                        rawData.Values.AddRange(previousData);
                }

                WPFPenHelpers.AggregatedValues totalAggregatedData = new WPFPenHelpers.AggregatedValues();
                // Values are averaged in groups of passjump, and the result size is recorded as
                // numAggregatedPoints.
                totalAggregatedData.Values = CompressByAverage(rawData.Values, passjump);
                settings.mapSeries[serieKey].compressionFactor = passjump;
                settings.mapSeries[serieKey].numAggregatedPoints = totalAggregatedData.Values.Count;
                return totalAggregatedData;
            }
            catch (Exception)
            {
                // Any failure, including a rethrown SQL error after the retries, returns whatever
                // rawData holds at that point.
                return rawData;
            }
            finally
            {
                if (uow != null)
                    uow.Dispose();
            }
        }
    }
}
