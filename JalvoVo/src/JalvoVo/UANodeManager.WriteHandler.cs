/*
 * Handles OPC UA writes to tag variables. A write first passes an access check and is logged as a
 * system event. An optional index range is then applied, either as a slice of an array value or as
 * a run of bits inside a scalar integer. The resulting value is checked against the variable's
 * declared type, and analog items go through ScaleValue. The value is then handed to every
 * communication driver attached to the node. The static helpers below test whether values or
 * variable nodes are numeric or Boolean, and convert between double and a built-in type code.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using log4net;
using Opc.Ua;
using Opc.Ua.Server;
using Opc.Ua.Configuration;
using StringModel;
using System.DirectoryServices.AccountManagement;
using DriverBaseInterfaces;
using JalvoVo.Properties;

namespace JalvoVo
{
    public partial class UANodeManager : CustomNodeManager2
    {
        /// <summary>
        /// Writes a new value to a tag and forwards it to the tag's communication drivers.
        /// </summary>
        public ServiceResult OnWriteTagValue(
       ISystemContext context,
       NodeState node,
       NumericRange indexRange,
       QualifiedName dataEncoding,
       ref object value,
       ref StatusCode statusCode,
       ref DateTime timestamp)
        {
            // The access check comes before logging, so a denied write raises no event.
            if (!IsWritable(context, node))
            {
                return StatusCodes.BadUserAccessDenied;
            }

            string sourceNodeLog = string.Format(Resources.SourceNodeLogWithUserName, node, GetUserName(context));
            string writeValueEventLog = string.Format(Resources.WriteTagValueEventLog, value);

            // The event is raised before any type or range check, so writes rejected further down
            // are still logged.
            RaiseSystemEvents(null, sourceNodeLog, writeValueEventLog, EventSeverity.Low, DateTime.UtcNow, null, false);

            BaseDataVariableState dataVariable = node as BaseDataVariableState;
            // Only scalar variables reject a null value here. A null for an array is left to the
            // data type check below.
            if (dataVariable != null && dataVariable.ValueRank == ValueRanks.Scalar && value == null)
            {
                return StatusCodes.BadTypeMismatch;
            }

            BaseVariableState variable = node as BaseVariableState;

            if (variable != null)
            {
                // An index range either updates part of an array or, for scalar integers, sets or
                // clears a run of bits.
                if (indexRange != NumericRange.Empty)
                {
                    // The work happens on a clone, so a failing range update leaves the variable's
                    // stored value unchanged.
                    object oldValue = Utils.Clone(variable.Value);

                    TypeInfo typeInfo = TypeInfo.Construct(oldValue);

                    // update array value.
                    if (typeInfo.ValueRank != ValueRanks.Scalar)
                    {
                        // UpdateRange writes the incoming elements into the addressed positions of
                        // the copy. The merged whole array then replaces value, so later checks
                        // and the drivers see the full array.
                        ServiceResult result = indexRange.UpdateRange(ref oldValue, value);

                        if (ServiceResult.IsBad(result))
                        {
                            return result;
                        }

                        value = oldValue;
                    }
                    else
                    {
                        // On a scalar the range addresses bits, so only a one-dimensional range
                        // makes sense.
                        if (indexRange.Dimensions > 1)
                        {
                            return StatusCodes.BadIndexRangeInvalid;
                        }

                        if (typeInfo.BuiltInType == BuiltInType.SByte || typeInfo.BuiltInType == BuiltInType.Byte)
                        {
                            // Bits 0 to 7 exist in a byte. Begin and End are each checked against
                            // that limit.
                            if (indexRange.Begin > 7)
                            {
                                return StatusCodes.BadIndexRangeInvalid;
                            }

                            if (indexRange.End > 7)
                            {
                                return StatusCodes.BadIndexRangeInvalid;
                            }

                            // Every bit in the range gets the same state, taken from the incoming
                            // value converted to bool. For example, a nonzero number counts as
                            // true.
                            bool bitValue = Convert.ToBoolean(value);
                            // An SByte is reinterpreted bit for bit as a byte, so negative values
                            // keep their sign bit.
                            byte original = typeInfo.BuiltInType == BuiltInType.SByte ? unchecked((byte)Convert.ToSByte(oldValue)) : Convert.ToByte(oldValue);

                            // Math.Max keeps the loop running at least once when End is below
                            // Begin, so only bit Begin changes. For example, Byte 0x0F with range
                            // 4:5 and value true sets bits 4 and 5, giving 0x3F.
                            for (short ii = (short)indexRange.Begin; ii <= Math.Max(indexRange.Begin, indexRange.End); ii++)
                            {
                                if (bitValue)
                                {
                                    original |= (byte)(1 << ii);
                                    continue;
                                }

                                // Clearing ANDs with the inverted mask, which leaves every other
                                // bit as it was.
                                original &= (byte)~(1 << ii);
                            }

                            // The bits are boxed back as the tag's own signed or unsigned type, so
                            // the type check below accepts them.
                            value = typeInfo.BuiltInType == BuiltInType.SByte ? (object)unchecked((sbyte)original) : original;
                        }
                        else if (typeInfo.BuiltInType == BuiltInType.Int16 || typeInfo.BuiltInType == BuiltInType.UInt16)
                        {
                            // Bits 0 to 15 exist in a 16-bit value.
                            if (indexRange.Begin > 15)
                            {
                                return StatusCodes.BadIndexRangeInvalid;
                            }

                            if (indexRange.End > 15)
                            {
                                return StatusCodes.BadIndexRangeInvalid;
                            }

                            bool bitValue = Convert.ToBoolean(value);
                            // A UInt16 value is reinterpreted bit for bit as short, so its high
                            // bit is kept.
                            short original = typeInfo.BuiltInType == BuiltInType.UInt16 ? unchecked((short)Convert.ToUInt16(oldValue)) : Convert.ToInt16(oldValue);

                            for (short ii = (short)indexRange.Begin; ii <= Math.Max(indexRange.Begin, indexRange.End); ii++)
                            {
                                if (bitValue)
                                {
                                    original |= (short)(1 << ii);
                                    continue;
                                }

                                original &= (short)~(1 << ii);
                            }

                            // The result is boxed with the tag's own type so the type check below
                            // accepts it.
                            value = typeInfo.BuiltInType == BuiltInType.UInt16 ? (object)unchecked((ushort)original) : original;
                        }
                        else if (typeInfo.BuiltInType == BuiltInType.Int32 || typeInfo.BuiltInType == BuiltInType.UInt32)
                        {
                            // Bits 0 to 31 exist in a 32-bit value.
                            if (indexRange.Begin > 31)
                            {
                                return StatusCodes.BadIndexRangeInvalid;
                            }

                            if (indexRange.End > 31)
                            {
                                return StatusCodes.BadIndexRangeInvalid;
                            }

                            bool bitValue = Convert.ToBoolean(value);
                            // A UInt32 is reinterpreted as int so the shifts and masks work on the
                            // same 32 bits.
                            int original = typeInfo.BuiltInType == BuiltInType.UInt32 ? unchecked((int)Convert.ToUInt32(oldValue)) : Convert.ToInt32(oldValue);

                            for (int ii = indexRange.Begin; ii <= Math.Max(indexRange.Begin, indexRange.End); ii++)
                            {
                                if (bitValue)
                                {
                                    original |= 1 << ii;
                                    continue;
                                }

                                original &= ~(1 << ii);
                            }

                            value = typeInfo.BuiltInType == BuiltInType.UInt32 ? (object)unchecked((uint)original) : original;
                        }
                        else if (typeInfo.BuiltInType == BuiltInType.Int64 || typeInfo.BuiltInType == BuiltInType.UInt64)
                        {
                            // Bits 0 to 63 exist in a 64-bit value.
                            if (indexRange.Begin > 63)
                            {
                                return StatusCodes.BadIndexRangeInvalid;
                            }

                            if (indexRange.End > 63)
                            {
                                return StatusCodes.BadIndexRangeInvalid;
                            }

                            bool bitValue = Convert.ToBoolean(value);
                            long original = typeInfo.BuiltInType == BuiltInType.UInt64 ? unchecked((long)Convert.ToUInt64(oldValue)) : Convert.ToInt64(oldValue);

                            for (int ii = indexRange.Begin; ii <= Math.Max(indexRange.Begin, indexRange.End); ii++)
                            {
                                if (bitValue)
                                {
                                    // The mask must be built from 1L. An int shift count is taken
                                    // modulo 32, so bit 40 would otherwise land on bit 8.
                                    original |= 1L << ii;
                                    continue;
                                }

                                original &= ~(1L << ii);
                            }

                            value = typeInfo.BuiltInType == BuiltInType.UInt64 ? (object)unchecked((ulong)original) : original;
                        }
                        else
                        {
                            // Other scalar types, such as floating point or strings, have no bit
                            // addressing.
                            return StatusCodes.BadIndexRangeNoData;
                        }
                    }
                }

                // The final value, after any range merge, must match the variable's DataType and
                // ValueRank. A null or Unknown result means a mismatch.
                TypeInfo valueType = TypeInfo.IsInstanceOfDataType(value, variable.DataType, variable.ValueRank, context.NamespaceUris, context.TypeTable);

                if (valueType == null || valueType == TypeInfo.Unknown)
                {
                    return new ServiceResult(StatusCodes.BadTypeMismatch);
                }
            }

            // Only finalValue may be replaced by scaling and then goes to the drivers. The ref
            // value keeps what came out of the range handling.
            object finalValue = value;

            // check instrument range for analog variables.
            AnalogItemState analogVariable = node as AnalogItemState;

            // Scaling needs an instrument range with a value and a data type given by a numeric
            // NodeId.
            if (analogVariable != null &&
                analogVariable.InstrumentRange != null &&
                analogVariable.InstrumentRange.Value != null &&
                analogVariable.DataType.IdType == IdType.Numeric)
            {
                // A length of 0 is passed for scalars. For arrays only the first dimension is
                // used.
                uint arrayLength = 0;

                if (analogVariable.ValueRank != ValueRanks.Scalar && analogVariable.ArrayDimensions != null)
                {
                    arrayLength = analogVariable.ArrayDimensions[0];
                }

                // The numeric identifier is compared against BuiltInType codes to skip non-numeric
                // types.
                uint dataType = (uint)analogVariable.DataType.Identifier;

                // String and Boolean values pass through unchanged. ScaleValue is called with the
                // EU range, the instrument range and true.
                if (dataType != (uint)BuiltInType.String && dataType != (uint)BuiltInType.Boolean)
                {
                    finalValue = ScaleValue(value, dataType, arrayLength, analogVariable.EURange.Value, analogVariable.InstrumentRange.Value, true);
                }

                // A null from ScaleValue rejects the write as out of range before any driver sees
                // it.
                if (finalValue == null)
                {
                    return StatusCodes.BadOutOfRange;
                }
            }

            uint writeResult = StatusCodes.Good;

            // With no drivers attached, the write reports Good without forwarding anything.
            IList<ICommunicationDriver> DriverList = GetDrivers(node);

            if (DriverList == null || DriverList.Count <= 0)
            {
                return new ServiceResult(writeResult);
            }

            // Each driver is called even after an earlier one fails. writeResult ends as the code
            // of the last driver that returned a non-good status, and a later good result does not
            // reset it.
            foreach (ICommunicationDriver device in DriverList)
            {
                // finalValue is passed by ref, so a value changed by one driver is what the next
                // driver receives.
                StatusCode code = device.OnWriteTag(new TagDefinition { NodeId = node.NodeId }, ref finalValue);

                if (StatusCode.IsNotGood(code))
                {
                    writeResult = code.Code;
                }
            }

            // When the variable's current status is Bad or Uncertain, the caller's status is set
            // to UncertainSubstituteValue while the write result itself can still be Good.
            if (variable != null &&
                (StatusCode.IsBad(variable.StatusCode) || StatusCode.IsUncertain(variable.StatusCode)))
            {
                statusCode = StatusCodes.UncertainSubstituteValue;
            }

            return new ServiceResult(writeResult);
        }

        /******************* UA Server Customization Utilities **************************/
        private static bool IsNumericOrBooleanValue(DataValue value)
        {
            // A DataValue without a value is neither numeric nor Boolean.
            if (value.Value == null)
            {
                return false;
            }

            // The test uses the built-in type of the wrapped Variant, not the CLR type of the
            // value.
            return IsNumericOrBooleanType(value.WrappedValue.TypeInfo.BuiltInType);
        }

        private static bool IsNumericOrBooleanType(BuiltInType dataType)
        {
            // Numeric here means what TypeInfo.IsNumericType accepts.
            if (TypeInfo.IsNumericType(dataType))
            {
                return true;
            }

            // allow Booleans to be written as well.
            if (dataType == BuiltInType.Boolean)
            {
                return true;
            }

            return false;
        }

        private static bool IsNumericOrBooleanVariable(NodeState node)
        {
            // Non-variable nodes and non-scalar variables keep BuiltInType.Null, which fails both
            // tests below.
            BuiltInType builtinType = BuiltInType.Null;

            BaseVariableState variable = node as BaseVariableState;

            if (variable != null && variable.ValueRank == ValueRanks.Scalar)
            {
                builtinType = TypeInfo.GetBuiltInType(variable.DataType);
            }

            return IsNumericOrBooleanType(builtinType);
        }

        private static double ConvertToDouble(object value, uint dataType)
        {
            // Conversion goes through IConvertible and throws for values that cannot become a
            // double.
            return Convert.ToDouble(value);
        }

        /// <summary>
        /// Convert rounds to the nearest integer, with halves going to the even neighbour. For
        /// example, 2.5 to Int32 gives 2, and 3.5 gives 4.
        /// </summary>
        private static object ConvertToBuiltInType(double value, uint dataType)
        {
            object result = null;

            try
            {
                switch (dataType)
                {
                    case (uint)BuiltInType.SByte: result = Convert.ToSByte(value); break;
                    case (uint)BuiltInType.Byte: result = Convert.ToByte(value); break;
                    case (uint)BuiltInType.Int16: result = Convert.ToInt16(value); break;
                    case (uint)BuiltInType.UInt16: result = Convert.ToUInt16(value); break;
                    case (uint)BuiltInType.Int32: result = Convert.ToInt32(value); break;
                    case (uint)BuiltInType.UInt32: result = Convert.ToUInt32(value); break;
                    case (uint)BuiltInType.Int64: result = Convert.ToInt64(value); break;
                    case (uint)BuiltInType.UInt64: result = Convert.ToUInt64(value); break;
                    case (uint)BuiltInType.Float: result = Convert.ToSingle(value); break;
                    // A double target needs no conversion. A Float target does not overflow but
                    // becomes infinity for very large values.
                    case (uint)BuiltInType.Double: result = value; break;
                }
            }
            catch (OverflowException)
            {
                // An overflow, such as 300.0 to Byte, yields null, as does any type code not
                // listed in the switch.
                result = null;
            }

            return result;
        }
    }
}
