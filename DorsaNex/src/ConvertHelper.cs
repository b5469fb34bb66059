using System;
using System.Globalization;

namespace DorsaNex
{
    /// <summary>
    /// Tag values as the alarm settings take them: the server's (JalvoVo) enable, activation and limit
    /// tags.
    /// </summary>
    public static class ConvertHelper
    {
        /// <summary>A number or a boolean as a double; no value, or text that is no number, as 0.</summary>
        public static double ToDouble(object value)
        {
            try
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return 0d;
            }
        }

        /// <summary>On for true or a number above zero, as SourceState.EnableAlarmStatus takes an enable tag.</summary>
        public static bool ToEnableBoolean(object value)
        {
            return value is bool ? (bool)value : ToDouble(value) > 0;
        }
    }
}
