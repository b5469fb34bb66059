/*
 * Builds and caches DevExpress XPO data layers keyed by a component's full name, and supplies the
 * session-name lists and date ranges that history views use. Curve items resolve a data-logger
 * connection and cache it in dataLayers. Recipe items resolve a historian connection and share
 * historianDataLayers, so whichever recipe method first stores a name decides which layer later
 * calls for that name receive. Each cache stays locked while a layer is looked up and created.
 * Null layers are never stored, so a source that fails is resolved again on the next call.
 */
using DevExpress.Xpo;
using OPCUAViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using UFProjectManager;
using LanroTix.ComponentService;
using WPFUtilities;

namespace WebNExTHMI.PlatformComponents
{
    public abstract partial class PlatformComponents
    {
        /// <summary>
        /// Returns the cached layer for the name if one exists. Otherwise it reads the data-logger
        /// connection from the project, rewrites it for renamed servers using the expression, and
        /// builds a new layer. The lock spans the whole creation, so two threads cannot both reach
        /// Add for the same key, which would throw on a duplicate.
        /// </summary>
        private static IDataLayer GetOrCreateCurveItemIDataLayer(object fullName, object expression, int timerInterval)
        {
            lock (dataLayers)
            {
                if (!dataLayers.ContainsKey(fullName as string))
                {
                    string dataSource = LanroTixComponent.GetDataLoggerConnection(projectDocument, fullName as string);
                    dataSource = OPCUAViewModel.RealTimeConnectionManagerViewModel.ReplaceServerRenamedOnDataSource(dataSource, expression as string);

                    // An empty or null source returns null and caches nothing.
                    if (string.IsNullOrEmpty(dataSource))
                        return null;

                    // Create IDataLayer from data source.
                    IDataLayer dataLayer = HistoricalDataManagerViewModel.GetLoggerXPObjectSpaceProvider(dataSource, timerInterval);

                    // Only a successfully created layer is cached. A null result falls through and
                    // is returned as null.
                    if (dataLayer != null)
                        dataLayers.Add(fullName as string, dataLayer);

                    return dataLayer;
                }
                else
                {
                    return dataLayers[fullName as string];
                }
            }
        }

        /// <summary>
        /// Follows the same lookup-then-create pattern as the curve method, but it reads the
        /// historian connection and uses historianDataLayers.
        /// </summary>
        private static IDataLayer GetOrCreateRecipeItemIDataLayer(object fullName, object expression, int timerInterval)
        {
            lock (historianDataLayers)
            {
                if (historianDataLayers.ContainsKey(fullName as string))
                    return historianDataLayers[fullName as string];

                string dataSource = LanroTixComponent.GetHistorianConnection(projectDocument, (string)fullName);

                dataSource = OPCUAViewModel.RealTimeConnectionManagerViewModel.ReplaceServerRenamedOnDataSource(dataSource, expression as string);

                if (string.IsNullOrEmpty(dataSource))
                    return null;

                // Create IDataLayer from data source.
                IDataLayer dataLayer = HistoricalDataManagerViewModel.GetLoggerXPObjectSpaceProvider(dataSource, timerInterval);

                if (dataLayer != null)
                    historianDataLayers.Add(fullName as string, dataLayer);

                return dataLayer;
            }
        }

        /// <summary>
        /// Differs from GetOrCreateRecipeItemIDataLayer only in building the layer through
        /// GetDataLayerAuditDataItem. Because both methods share historianDataLayers, a name
        /// already cached by either method returns that existing layer.
        /// </summary>
        private static IDataLayer CreateRecipeItemIDataLayer(object fullName, object expression, int timerInterval)
        {
            lock (historianDataLayers)
            {
                if (historianDataLayers.ContainsKey(fullName as string))
                    return historianDataLayers[fullName as string];

                string dataSource = LanroTixComponent.GetHistorianConnection(projectDocument, (string)fullName);

                dataSource = OPCUAViewModel.RealTimeConnectionManagerViewModel.ReplaceServerRenamedOnDataSource(dataSource, expression as string);

                if (string.IsNullOrEmpty(dataSource))
                    return null;

                IDataLayer dataLayer = GetDataLayerAuditDataItem(dataSource, timerInterval);

                // A null layer leaves the cache untouched, so a later call can try again.
                if (dataLayer == null)
                    return null;

                historianDataLayers.Add(fullName as string, dataLayer);

                return dataLayer;
            }
        }

        /// <summary>
        /// The returned list always begins with one empty string. When the manager service is
        /// available, either the audit-trace tag names or the historical setting names follow it,
        /// sorted with the default string comparer. If the service is missing, only the empty entry
        /// is returned.
        /// </summary>
        public static List<string> InitHistoricalValues(bool showAuditTrace, string sessionString)
        {
            List<string> sessionStrings = new List<string>() { string.Empty };

            if (projectDocument.GetService(typeof(ILanroTixManager)) is ILanroTixManager uaEditor)
            {
                if (showAuditTrace == true)
                {
                    IList<string> auditTraces = uaEditor.GetAuditTraceTagNameList(projectDocument, false, true);

                    // A null list from the manager leaves only the empty entry.
                    if (auditTraces != null)
                        sessionStrings.AddRange(auditTraces.OrderBy(x => x));
                }
                else
                {
                    IList<string> sessions = uaEditor.GetHistoricalSettingsNameList(projectDocument, false, true);

                    if (sessions != null)
                        sessionStrings.AddRange(sessions.OrderBy(x => x));
                }
            }
            return sessionStrings;
        }

        /// <summary>
        /// Returns the two ref values as SetDateRange leaves them, in the order (now, then).
        /// </summary>
        private static Tuple<DateTime, DateTime> ParseTimeSpan(DateSpan dateSpan)
        {
            // Both values start at the current time, so a span value not handled by the switch
            // yields a zero-length range.
            DateTime now = DateTime.Now;
            DateTime then = DateTime.Now;

            switch (dateSpan)
            {
                case DateSpan.AllData:
                    DateRangeHelpers.SetDateRange(ref now, ref then, DateTime.Now, DateSpan.AllData, true);
                    break;

                case DateSpan.Last1Hour:
                    DateRangeHelpers.SetDateRange(ref now, ref then, DateTime.Now, DateSpan.Last1Hour, true);
                    break;

                case DateSpan.Last6Hours:
                    DateRangeHelpers.SetDateRange(ref now, ref then, DateTime.Now, DateSpan.Last6Hours, true);
                    break;

                case DateSpan.Last12Hours:
                    DateRangeHelpers.SetDateRange(ref now, ref then, DateTime.Now, DateSpan.Last12Hours, true);
                    break;

                case DateSpan.Last24Hours:
                    DateRangeHelpers.SetDateRange(ref now, ref then, DateTime.Now, DateSpan.Last24Hours, true);
                    break;

                case DateSpan.Last30Days:
                    DateRangeHelpers.SetDateRange(ref now, ref then, DateTime.Now, DateSpan.Last30Days, true);
                    break;

                case DateSpan.Last365Days:
                    DateRangeHelpers.SetDateRange(ref now, ref then, DateTime.Now, DateSpan.Last365Days, true);
                    break;
            }

            return new Tuple<DateTime, DateTime>(now, then);
        }
    }
}
