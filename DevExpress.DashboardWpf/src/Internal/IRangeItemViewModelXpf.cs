/*
 * Range item contract for a chart-backed range control. Min, Max, Start and End are untyped real
 * values, a measure unit applies to date-time scales, and GetSeries builds 2D series for a given
 * y-axis.
 */
using DevExpress.Xpf.Charts;
using System.Collections.Generic;

namespace DevExpress.DashboardWpf.Internal {
    public interface IRangeItemViewModelXpf {
        string ArgumentDataMember { get; }
        object End { get; }
        bool IsContinuousDateTimeScale { get; }
        bool IsQualitativeScale { get; }
        bool IsReady { get; }
        bool IsValid { get; }
        object Max { get; }
        DateTimeMeasureUnit MeasureUnit { get; }
        object Min { get; }
        object Start { get; }

        string FormatText(object value);
        /// <summary>
        /// GetComparableValue and GetRealValue map between real values and doubles in opposite
        /// directions, so selection math can work on numbers.
        /// </summary>
        double GetComparableValue(object realValue);
        object GetRealValue(double comparable);
        IEnumerable<XYSeries2D> GetSeries(object axisY, bool isQuisQualitativeScale);
        bool ValidateSelectionRange(object selectionStart, object selectionEnd);
        void UpdateScale(double actualWidth);
    }
}
