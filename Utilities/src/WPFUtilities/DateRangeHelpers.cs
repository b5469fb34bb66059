using System;

namespace WPFUtilities
{
    public static class DateRangeHelpers
    {
        /// <summary>
        /// Sets from to the beginning of span counted back from reference (DateTime.MinValue for
        /// AllData) and, with toReference, to to reference; otherwise to is kept.
        /// </summary>
        public static void SetDateRange(ref DateTime to, ref DateTime from, DateTime reference, DateSpan span, bool toReference)
        {
            switch (span)
            {
                case DateSpan.AllData: from = DateTime.MinValue; break;
                case DateSpan.Last1Hour: from = reference.AddHours(-1); break;
                case DateSpan.Last6Hours: from = reference.AddHours(-6); break;
                case DateSpan.Last12Hours: from = reference.AddHours(-12); break;
                case DateSpan.Last24Hours: from = reference.AddHours(-24); break;
                case DateSpan.Last30Days: from = reference.AddDays(-30); break;
                case DateSpan.Last365Days: from = reference.AddDays(-365); break;
            }
            if (toReference)
                to = reference;
        }
    }
}
