using System;
using System.Globalization;

namespace DataReader.Extensions
{
    public static class TypeExtensions
    {
        /// <summary>
        /// The value as the type (invariant culture: what a file or a setting holds). An empty
        /// value gives the type's default when notNull is set (0, false, ""), DBNull otherwise.
        /// </summary>
        public static object ChangeType(this object value, Type type, bool notNull)
        {
            if (value == null || value == DBNull.Value || (value is string text && text.Length == 0 && type != typeof(string)))
                return notNull ? (type == typeof(string) ? string.Empty : Activator.CreateInstance(type)) : DBNull.Value;
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
