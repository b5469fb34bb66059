/*
 * Tells whether a type is one of eleven built-in numeric types, optionally looking through
 * Nullable<T>.
 */
using System;
using System.Collections.Generic;

namespace DevExpress.ExpressApp.Spa.Utils {
    public class CheckTypesHelper {
        private static readonly List<Type> numericTypes = new List<Type>() {
            typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(int), typeof(uint),
            typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal)
        };

        public static bool IsNumeric(Type type, bool checkNullableUnderlyingType) {
            bool result = numericTypes.Contains(type);
            // Example: int? with the flag set unwraps to int and returns true; with the flag clear
            // it returns false. Non-nullable types have no underlying type and keep the first
            // result.
            if(!result & checkNullableUnderlyingType) {
                Type underlyingType = Nullable.GetUnderlyingType(type);
                if(underlyingType != null) {
                    result = numericTypes.Contains(underlyingType);
                }
            }
            return result;
        }
    }
}
