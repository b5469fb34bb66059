/*
 * Converts a value to an OPC UA built-in type, either as a scalar or, when a one-dimensional size
 * is given, as a typed array built from an array, a brace-wrapped comma list or a hex byte string.
 * Array elements go back through the same method with size zero, so each element follows the
 * scalar rules. Scalar text is first parsed to a number and wrapped or clamped to the target's
 * range, then one Convert call per type produces the boxed result.
 */
using System;
using System.Globalization;

namespace Opc.Ua.Helpers
{
    public class ChangeTypeHelper
    {
        #region Public Methods
        /// <summary>
        /// Converts one element through the scalar path of ChangeType. Only dstType decides the
        /// result; srcType is not read.
        /// </summary>
        public static object CastArrayElement(object source, BuiltInType srcType, BuiltInType dstType)
        {
            return ChangeType(source, dstType);
        }

        /// <summary>
        /// With arraySizeOneDimension of zero the value is converted as a scalar. Any positive size
        /// forces an array result of exactly that length, or an InvalidCastException.
        /// </summary>
        public static object ChangeType(object v, BuiltInType builtinType, UInt32 arraySizeOneDimension = 0)
        {
            object original = v;

            if (arraySizeOneDimension > 0)
            {
                if (v is Array)
                {
                    Array arraySource = v as Array;
                    Array arrayResult = TypeInfo.CreateArray(builtinType, new int[] { (int)arraySizeOneDimension });
                    // The copy stops at the shorter of the two lengths. A longer source is cut
                    // off, and a shorter one leaves the remaining slots at the element type's
                    // default value.
                    for (int i = 0; i < arraySource.Length && i < arrayResult.Length; i++)
                    {
                        // Each element is converted with the default size of zero, so an array of
                        // strings gets the same parsing and wrapping as single text values.
                        arrayResult.SetValue(ChangeType(arraySource.GetValue(i), builtinType), i);
                    }
                    return arrayResult;
                }

                // The length check needs at least one character between the braces: "{}" is not
                // taken as a list, while "{7}" gives a single element.
                if (v is string && (v as string).Length > 2)
                {
                    if ((v as string)[0] == '{' && (v as string)[(v as string).Length - 1] == '}')
                    {
                        // Splitting on commas after stripping the braces turns "{1,2,3}" into "1",
                        // "2" and "3". Empty items between commas are kept and passed on for
                        // conversion.
                        string[] arrCurlyBrackets = (v as string).Substring(1, (v as string).Length - 2).Split(new string[] { "," }, StringSplitOptions.None);
                        Array arrayElement = TypeInfo.CreateArray(builtinType, new int[] { (int)arraySizeOneDimension });
                        for (int indexCurlyBrackets = 0; indexCurlyBrackets < arrCurlyBrackets.Length && indexCurlyBrackets < arrayElement.Length; indexCurlyBrackets++)
                        {
                            arrayElement.SetValue(ChangeType(arrCurlyBrackets[indexCurlyBrackets], builtinType), indexCurlyBrackets);
                        }
                        return arrayElement;
                    }
                }

                // Reached only when the text is not a brace list. With size 2, "0A1F" gives bytes
                // 10 and 31. Characters past size * 2 are ignored.
                if (v is string && builtinType == BuiltInType.Byte && (v as string).Length >= arraySizeOneDimension * 2)
                {
                    // Hexadecimal string, two characters per byte
                    Array bytes = TypeInfo.CreateArray(builtinType, new int[] { (int)arraySizeOneDimension });
                    NumberFormatInfo numberFormat = new NumberFormatInfo();
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        bytes.SetValue(Byte.Parse((v as string).Substring(i * 2, 2), NumberStyles.HexNumber, numberFormat), i);
                    }
                    return bytes;
                }

                // Anything else given with a positive size, such as a short string or a non-string
                // scalar, is rejected here rather than converted.
                throw new InvalidCastException(string.Format("Cannot convert '{0}' to {1} with array size {2}.", v, builtinType, arraySizeOneDimension));
            }

            // Any exception while parsing text, for example text that is not a number, is
            // swallowed. v then stays the original string, and the plain Convert call in the
            // switch below decides, which may still throw.
            try
            {
                // Text is converted to a number first so that the overflow handling below applies.
                // A String target skips this step and is turned into text at the end.
                if (v is string && builtinType != BuiltInType.String)
                {
                    // The comparison ignores case, so "TRUE" becomes 1. A Boolean target later
                    // turns the 1 or 0 back into true or false.
                    if (string.Compare(v as string, "true", true) == 0)
                    {
                        v = 1;
                    }
                    else if (string.Compare(v as string, "false", true) == 0)
                    {
                        v = 0;
                    }
                    else
                    {
                        NumberFormatInfo ni = new NumberFormatInfo();
                        // With '|' as decimal separator and ',' as group separator, "1,000" parses
                        // as 1000.
                        ni.NumberDecimalSeparator = "|";
                        ni.NumberGroupSeparator = ",";

                        dynamic dbl;
                        if (builtinType == BuiltInType.Int64 || builtinType == BuiltInType.UInt64)
                        {
                            // Decimal holds every 64-bit integer exactly, while a double keeps
                            // only 53 bits of mantissa. Values near Int64 or UInt64 limits
                            // therefore keep their last digits.
                            dbl = Convert.ToDecimal(v, ni);
                        }
                        else
                        {
                            dbl = Convert.ToDouble(v, ni);
                        }

                        switch (builtinType)
                        {
                            case BuiltInType.SByte:
                                {
                                    // An out-of-range value keeps only its low 8 bits, read as
                                    // two's complement. 200 gives hex "C8", which parses as -56.
                                    // -200 gives hex ending in "38", which is 56.
                                    if (dbl > SByte.MaxValue || dbl < SByte.MinValue)
                                    {
                                        string hex = Convert.ToInt64(dbl).ToString("X");
                                        dbl = SByte.Parse(hex.Substring(hex.Length - 2, 2), NumberStyles.HexNumber);
                                    }
                                    break;
                                }
                            case BuiltInType.Byte:
                                {
                                    // A negative value wraps by MaxValue + 1, the way an 8-bit
                                    // value overflows. For example, -1 becomes 255 here, and 65535
                                    // for UInt16.
                                    if (dbl < 0)
                                    {
                                        dbl = dbl + Byte.MaxValue + 1;
                                    }
                                    break;
                                }
                            case BuiltInType.Int16:
                                {
                                    // Same wrap on the low 16 bits: 40000 is hex "9C40", which
                                    // becomes -25536.
                                    if (dbl > Int16.MaxValue || dbl < Int16.MinValue)
                                    {
                                        string hex = Convert.ToInt64(dbl).ToString("X");
                                        dbl = Int16.Parse(hex.Substring(hex.Length - 4, 4), NumberStyles.HexNumber);
                                    }
                                    break;
                                }
                            case BuiltInType.UInt16:
                                {
                                    if (dbl < 0)
                                    {
                                        dbl = dbl + UInt16.MaxValue + 1;
                                    }
                                    break;
                                }
                            case BuiltInType.Int32:
                                {
                                    // Same wrap on the low 32 bits. Out-of-range values always
                                    // have at least 8 hex digits here, so the Substring has enough
                                    // characters.
                                    if (dbl > Int32.MaxValue || dbl < Int32.MinValue)
                                    {
                                        string hex = Convert.ToInt64(dbl).ToString("X");
                                        dbl = Int32.Parse(hex.Substring(hex.Length - 8, 8), NumberStyles.HexNumber);
                                    }
                                    break;
                                }
                            case BuiltInType.UInt32:
                                {
                                    // -1 becomes 4294967295.
                                    if (dbl < 0)
                                    {
                                        dbl = dbl + UInt32.MaxValue + 1;
                                    }
                                    break;
                                }
                            case BuiltInType.Int64:
                                {
                                    // Instead of wrapping, Int64 clamps. These returns hand back a
                                    // boxed Int64 directly and skip the final switch.
                                    if (dbl >= Int64.MaxValue)
                                    {
                                        return Int64.MaxValue;
                                    }
                                    if (dbl <= Int64.MinValue)
                                    {
                                        return Int64.MinValue;
                                    }
                                    break;
                                }
                            case BuiltInType.UInt64:
                                {
                                    // The bound is taken as a decimal: a dynamic decimal
                                    // combined with the UInt64 constant throws OverflowException.
                                    if (dbl < 0)
                                    {
                                        // -1 becomes UInt64.MaxValue and is then caught by the
                                        // clamp below.
                                        dbl = dbl + (decimal)UInt64.MaxValue + 1;
                                    }
                                    if (dbl >= (decimal)UInt64.MaxValue)
                                    {
                                        return UInt64.MaxValue;
                                    }
                                    if (dbl <= (UInt64)0)
                                    {
                                        return (UInt64)0;
                                    }
                                    break;
                                }
                        }
                        // For targets without a case here, such as Double, Float or Boolean, v
                        // simply becomes the parsed number.
                        v = dbl;
                    }
                }
            }
            catch
            {
            }

            // Non-string input skips the parsing block, so wrapping and clamping apply only to
            // text. Convert rounds fractional values to the nearest integer, with ties going to
            // even: 2.5 gives 2 for Int32.
            switch (builtinType)
            {
                case BuiltInType.UInt16:
                    {
                        UInt16 value = Convert.ToUInt16(v);
                        return value;
                    }
                case BuiltInType.UInt32:
                    {
                        UInt32 value = Convert.ToUInt32(v);
                        return value;
                    }
                case BuiltInType.UInt64:
                    {
                        UInt64 value = Convert.ToUInt64(v);
                        return value;
                    }
                case BuiltInType.SByte:
                    {
                        SByte value = Convert.ToSByte(v);
                        return value;
                    }
                case BuiltInType.Byte:
                    {
                        Byte value = Convert.ToByte(v);
                        return value;
                    }
                case BuiltInType.Boolean:
                    {
                        bool value = Convert.ToBoolean(v);
                        return value;
                    }
                case BuiltInType.Double:
                    {
                        double value = Convert.ToDouble(v);
                        return value;
                    }
                case BuiltInType.Int16:
                    {
                        Int16 value = Convert.ToInt16(v);
                        return value;
                    }
                case BuiltInType.Int32:
                    {
                        Int32 value = Convert.ToInt32(v);
                        return value;
                    }
                case BuiltInType.Int64:
                    {
                        Int64 value = Convert.ToInt64(v);
                        return value;
                    }
                case BuiltInType.Float:
                    {
                        Single value = Convert.ToSingle(v);
                        return value;
                    }
                case BuiltInType.String:
                    {
                        // Formatting uses the invariant culture, so a double becomes text with '.'
                        // as the decimal point whatever the current culture. A null input stays
                        // null.
                        String value = v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture);
                        return value;
                    }
            }

            // Built-in types not listed above return the input unconverted.
            return original;
        }
        #endregion Public Methods
    }
}
