/*
 * Reads historical points from a database table just outside a series' time window and prepares
 * point lists for display. ReadHistoricalData builds a parameterized SELECT through DbSchemaInfo,
 * runs it through the given adapter and turns each row into a MyDataValue, with TryConvertToDouble
 * turning DBNull or unconvertible values into null. The call clears the adapter's select
 * parameters and replaces its command text, so the adapter passed in is changed by every read.
 * CompressByAverage shrinks a list by averaging fixed-size groups, and the two boolean checks
 * decide from series settings whether aggregated history is used.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using DataReader;
using System.Linq;
using DataReader.SchemaInfo;

namespace WebNExTHMI.PlatformComponents
{
    public abstract partial class PlatformComponents
    {
        /// <summary>проверка на DBNull и преобразование к double</summary>
        private static double? TryConvertToDouble(object valueData)
        {
            double? result = new double?();
            // Database nulls become null rather than 0, so a missing sample stays distinguishable
            // from a zero reading.
            if (valueData is DBNull)
            {
                return result;
            }
            // Any exception from the conversion, such as one from a non-numeric string, is
            // swallowed and leaves the result null. The invariant culture means "1.5" reads as 1.5
            // whatever the machine's locale.
            try
            {
                result = new double?(Convert.ToDouble(valueData, CultureInfo.InvariantCulture));
            }
            catch
            {
            }
            return result;
        }

        /// <summary>Создает список из исторических данных</summary>
        /// <param name="serieSettings">Настройки серии</param>
        /// <param name="dataAdapter">Адаптер</param>
        /// <param name="schemaInfo">Схема</param>
        /// <param name="parameterName">Имя параметра</param>
        /// <param name="tableName">Имя таблицы</param>
        /// <param name="fldDateTime">Имя поля типа дата/время</param>
        /// <param name="fldValue">Имя поля значения</param>
        /// <param name="timezoneShift">Смещение таймзоны</param>
        static List<WPFPenHelpers.MyDataValue> ReadHistoricalData(object serieSettings, object dataAdapter, object schemaInfo, object parameterName, int maxRows, object tableName, object fldDateTime, object fldValue, TimeSpan timezoneShift, bool useUTC, bool isStored, bool isStoredProcedure)
        {
            // A window spanning the whole SqlDateTime range counts as unset, and no query is run.
            if (((WPFPenHelpers.SettingsStorage)serieSettings).DateTimeStart == (DateTime)System.Data.SqlTypes.SqlDateTime.MinValue
                && ((WPFPenHelpers.SettingsStorage)serieSettings).DateTimeEnd == (DateTime)System.Data.SqlTypes.SqlDateTime.MaxValue)
                return new List<WPFPenHelpers.MyDataValue>();

            List<WPFPenHelpers.MyDataValue> lst = new List<WPFPenHelpers.MyDataValue>();
            DataTable table = null;

            var createSelectQuery = new StringBuilder("SELECT");

            DataSet dataSet = new DataSet();

            // With TOP, the database limits the result to maxRows. Otherwise maxRows is passed to
            // DataTableFromDataSet below instead.
            if (((DbSchemaInfo)schemaInfo).IsSupportedTopKeyword)
                createSelectQuery.AppendFormat(" TOP {0}", maxRows);

            createSelectQuery.AppendFormat(" {0}", ((DbSchemaInfo)schemaInfo).QuoteIdentifier((string)fldDateTime));
            createSelectQuery.AppendFormat(", {0}", ((DbSchemaInfo)schemaInfo).QuoteIdentifier((string)fldValue));
            // Rows with a null timestamp are excluded in SQL, which the DateTime cast when rows
            // are read relies on.
            createSelectQuery.AppendFormat(" FROM {0} WHERE {1} IS NOT NULL", ((DbSchemaInfo)schemaInfo).QuoteIdentifier((string)tableName), ((DbSchemaInfo)schemaInfo).QuoteIdentifier((string)fldDateTime));

            ((DbDataAdapter)dataAdapter).SelectCommand.Parameters.Clear();

            DateTime dateStart = ((WPFPenHelpers.SettingsStorage)serieSettings).DateTimeStart;
            DateTime dateEnd = ((WPFPenHelpers.SettingsStorage)serieSettings).DateTimeEnd;
            // DateTime.MinValue is kept as is. Any other bound is converted to UTC and then
            // shifted back by timezoneShift. For example, a local 12:00 on a UTC+3 machine becomes
            // 09:00 UTC, and with a 1 h shift the parameter is 08:00.
            if (((WPFPenHelpers.SettingsStorage)serieSettings).DateTimeStart != DateTime.MinValue)
                dateStart = ((WPFPenHelpers.SettingsStorage)serieSettings).DateTimeStart.ToUniversalTime() - timezoneShift;
            if (((WPFPenHelpers.SettingsStorage)serieSettings).DateTimeEnd != DateTime.MinValue)
                dateEnd = ((WPFPenHelpers.SettingsStorage)serieSettings).DateTimeEnd.ToUniversalTime() - timezoneShift;

            // The rows just outside the window, nearest first: with isStoredProcedure set (the
            // caller's next points) those after dateEnd, otherwise (its previous points) those
            // before dateStart.
            if (!isStoredProcedure)
            {
                DbParameter startParameter = DataReader.DataReader.CreateDbParameter((string)parameterName);
                startParameter.DbType = DbType.DateTime;
                startParameter.ParameterName = ((DbSchemaInfo)schemaInfo).FormatParameterName("dateStart");
                startParameter.Value = dateStart;
                ((DbDataAdapter)dataAdapter).SelectCommand.Parameters.Add(startParameter);
                createSelectQuery.AppendFormat(" AND {0} < {1}", ((DbSchemaInfo)schemaInfo).QuoteIdentifier((string)fldDateTime), startParameter.ParameterName);
            }
            else
            {
                DbParameter endParameter = DataReader.DataReader.CreateDbParameter((string)parameterName);
                endParameter.DbType = DbType.DateTime;
                endParameter.ParameterName = ((DbSchemaInfo)schemaInfo).FormatParameterName("dateEnd");
                endParameter.Value = dateEnd;
                ((DbDataAdapter)dataAdapter).SelectCommand.Parameters.Add(endParameter);
                createSelectQuery.AppendFormat(" AND {0} > {1}", ((DbSchemaInfo)schemaInfo).QuoteIdentifier((string)fldDateTime), endParameter.ParameterName);
            }

            // Descending order for previous points puts the nearest rows first, so TOP maxRows
            // keeps the maxRows rows closest to dateStart. Ascending order does the same for rows
            // after dateEnd. For example, maxRows 5 yields the five rows nearest the window edge.
            createSelectQuery.AppendFormat(" ORDER BY {0}{1}", ((DbSchemaInfo)schemaInfo).QuoteIdentifier((string)fldDateTime), isStoredProcedure ? "" : " DESC");

            ((DbDataAdapter)dataAdapter).SelectCommand.CommandText = createSelectQuery.ToString();

            ((DbDataAdapter)dataAdapter).FillSchema(dataSet, SchemaType.Source, (string)tableName);

            if (((DbSchemaInfo)schemaInfo).IsSupportedTopKeyword)
            {
                ((DbDataAdapter)dataAdapter).Fill(dataSet, (string)tableName);
                // FillSchema ran on a fresh DataSet, so the table just filled is at index 0.
                table = dataSet.Tables[0];
            }
            else
            {
                table = DataReader.DataReader.DataTableFromDataSet(dataSet, (DbDataAdapter)dataAdapter, maxRows, (string)tableName);
            }

            if (table != null)
            {
                using (DataView dataView = new DataView(table))
                {
                    // Rows are sorted ascending for the caller whichever query order was used. The
                    // sort expression uses the raw field name, not the quoted identifier.
                    dataView.Sort = string.Format("{0} ASC", fldDateTime);
                    foreach (DataRowView rowView in dataView)
                    {
                        DateTime timestamp = (DateTime)rowView[(string)fldDateTime];
                        // & binds tighter than ||, so this reads (useUTC & isStored) || !useUTC.
                        // Only a UTC, non-stored read skips ToLocalTime. Both branches add
                        // timezoneShift back, reversing the shift applied to the query bounds.
                        DateTime time = useUTC & isStored || !useUTC ? timestamp.ToLocalTime() + timezoneShift : timestamp + timezoneShift;

                        lst.Add(new WPFPenHelpers.MyDataValue(time, TryConvertToDouble(rowView[(string)fldValue])));
                    }
                }
            }

            return lst;
        }

        /// <summary>
        /// Returns true only when the series uses table aggregation, the window is longer than ten
        /// minutes (exactly ten is rejected, and equal start and end skip this check), and at least
        /// one of min, max or average aggregation is enabled.
        /// </summary>
        static bool IsHistoryReadRequired(object settings, object series)
        {
            DateTime dateTimeEnd = GetDateTimeEnd(settings);
            DateTime dateTimeStart = GetDateTimeStart(settings);

            if (!GetUseTableAggregation(series))
                return false;

            if (!DateTimeEquals(dateTimeEnd, dateTimeStart))
            {
                TimeSpan span = SubtractDateTimes(dateTimeStart, dateTimeEnd);
                if (!(span.TotalMinutes > 10))
                    return false;
            }

            if (GetMinAggregation(series))
                return true;

            if (GetMaxAggregation(series))
                return true;

            return GetAvgAggregation(series);
        }

        /// <summary>Уменьшает размер списка, усредняя значения по группам</summary>
        /// <param name="list">Список для уменьшения</param>
        /// <param name="groupNumber">Размер группы</param>
        static List<WPFPenHelpers.MyDataValue> CompressByAverage(List<WPFPenHelpers.MyDataValue> list, int groupNumber)
        {
            List<WPFPenHelpers.MyDataValue> dst = new List<WPFPenHelpers.MyDataValue>();

            // Groups are consecutive slices of groupNumber items, with a shorter last group. For
            // example, 10 points with groupNumber 4 give groups of 4, 4 and 2, so three output
            // points. An empty list gives an empty result. A groupNumber of zero or less yields an
            // empty group, on which Aggregate throws.
            for (int j = 0; j * groupNumber < list.Count; j++)
            {
                List<WPFPenHelpers.MyDataValue> grp = list.Skip(j * groupNumber).Take(groupNumber).ToList();

                // Values are summed into the group's first element, and the sum is divided by the
                // group count through MyDataValue's division operator. Only dValue of the result
                // is kept.
                WPFPenHelpers.MyDataValue avr = grp.Aggregate((res, next) => { res.dValue = res.dValue + next.dValue; return res; }) / grp.Count;

                TimeSpan timePeriod = grp[grp.Count - 1].SourceTimeStamp - grp[0].SourceTimeStamp;
                // The timestamp is the midpoint between the group's first and last times,
                // truncated to whole seconds. A 9 s span gives 9 / 2 = 4 s after the first point,
                // and a one-item group keeps its own time.
                TimeSpan halfOfTimePeriod = new TimeSpan(0, 0, (int)timePeriod.TotalSeconds / 2);
                DateTime halfOfTime = grp[0].SourceTimeStamp + halfOfTimePeriod;

                dst.Add(new WPFPenHelpers.MyDataValue() { SourceTimeStamp = halfOfTime, dValue = avr.dValue, bCompressed = true });
            }

            return dst;
        }

        /// <summary>
        /// Returns false as soon as the historical name is empty, table aggregation is off or
        /// DLRSorce is unset. Only after these checks is UsesAggregatedTables asked about the
        /// series' historical name.
        /// </summary>
        static bool IsHistoricalSourceAvailable(object series)
        {
            if (string.IsNullOrEmpty((string)GetSerieHistoricalName(series)))
                return false;

            if (!GetUseTableAggregation(series))
                return false;

            if (!((WPFPenHelpers.SerieSettings)series).DLRSorce)
                return false;

            return UsesAggregatedTables(LanroTixComponent, projectDocument, ((WPFPenHelpers.SerieSettings)series).HistoricalName);
        }
    }
}
