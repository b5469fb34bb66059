/*
 * Offers highlighting and selection of chart series and series points as a service. Each method
 * hands its condition unchanged to the associated object, viewed as an ISeriesObjectSelector.
 */
using System;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Charts.Native;

namespace DevExpress.DashboardWpf.Internal
{
    public class ChartInteractivityService : ServiceBase, IChartInteractivityService
    {
        /// <summary>
        /// Re-cast on each call, so the service must be attached to an object implementing
        /// ISeriesObjectSelector before any method is used.
        /// </summary>
        ISeriesObjectSelector Selector { get { return (ISeriesObjectSelector)AssociatedObject; } }

        public void HighlightSeries(Predicate<object> condition)
        {
            Selector.HighlightSeries(condition);
        }

        public void HighlightSeriesPoints(Func<object, object, bool> condition)
        {
            Selector.HighlightSeriesPoints(condition);
        }

        public void SelectSeries(Predicate<object> condition)
        {
            Selector.SelectSeries(condition);
        }

        public void SelectSeriesPoints(Func<object, object, bool> condition)
        {
            Selector.SelectSeriesPoints(condition);
        }
    }
}
