/*
 * Adapts OPC UA node reads and raw values for the partial UANodeManager class. ConvertValue turns
 * strings, arrays and numbers into values of a given OPC UA built-in type. The access helpers
 * derive a per-user access byte from the server's user manager and a per-node settings map. The
 * read handlers check readability first, then fill in defaults or translate text, and finally
 * apply the requested index range and encoding.
 */
using Opc.Ua;
using Opc.Ua.Server;
using System;
using System.Globalization;


namespace JalvoVo
{
    public partial class UANodeManager : CustomNodeManager2
    {
        /// <summary>
        /// Converts a value to builtInType. A length above zero asks for a fixed-size array, and
        /// zero asks for a scalar. A true keepNull returns null unchanged instead of passing it to
        /// Convert.
        /// </summary>
        private static object ConvertValue(object value, BuiltInType builtInType, uint length = 0, NumberFormatInfo numberFormat = null, bool keepNull = false)
        {
            object result = value;

            if (length > 0)
            {
                // Builds an array of exactly length elements and converts each source element as a
                // scalar. A shorter source leaves the trailing elements at the type default, and a
                // longer one is truncated.
                if (result is Array)
                {
                    Array source = result as Array;
                    Array target = TypeInfo.CreateArray(builtInType, new int[] { (int)length });

                    for (int ii = 0; ii < source.Length && ii < target.Length; ii++)
                    {
                        target.SetValue(ConvertValue(source.GetValue(ii), builtInType, 0, numberFormat, keepNull), ii);
                    }

                    return target;
                }

                string text = result as string;

                // A brace-wrapped string such as "{...}" is split on a separator string from the
                // resource lookup. Each part is converted as a scalar, with the same
                // truncate-or-pad rule as for arrays.
                if (text != null && text.Length > 2 && text[0] == '{' && text[text.Length - 1] == '}')
                {
                    string[] parts = text.Substring(1, text.Length - 2).Split(new string[] { Licensing.Payloads.ResourceDecryptor.GetResourceString(1012) }, StringSplitOptions.None);
                    Array target = TypeInfo.CreateArray(builtInType, new int[] { (int)length });

                    for (int ii = 0; ii < parts.Length && ii < target.Length; ii++)
                    {
                        target.SetValue(ConvertValue(parts[ii], builtInType, 0, numberFormat, keepNull), ii);
                    }

                    return target;
                }

                // Reads hex byte pairs; for example, "0A1B" with length 2 gives 0x0A, 0x1B.
                // Characters beyond length*2 are ignored.
                if (text != null && builtInType == BuiltInType.Byte && text.Length >= length * 2)
                {
                    Array bytes = TypeInfo.CreateArray(builtInType, new int[] { (int)length });

                    for (int ii = 0; ii < bytes.Length; ii++)
                    {
                        bytes.SetValue(byte.Parse(text.Substring(ii * 2, 2), NumberStyles.HexNumber, new NumberFormatInfo()), ii);
                    }

                    return bytes;
                }

                // Any other input with a nonzero length cannot be shaped into an array, so the
                // conversion fails here.
                throw new InvalidCastException(string.Format(Licensing.Payloads.ResourceDecryptor.GetResourceString(1020), value, builtInType, length));
            }

            try
            {
                // Non-string targets first map two case-insensitive keywords to 1 and 0, then
                // parse as a double using numberFormat or the current culture. Together with the
                // catch below, a failed parse leaves value as the original string, and Convert may
                // then reject it in the switch.
                if (result is string && builtInType != BuiltInType.String)
                {
                    if (string.Compare(result as string, Licensing.Payloads.ResourceDecryptor.GetResourceString(1112), true) == 0)
                    {
                        value = 1;
                    }
                    else if (string.Compare(result as string, Licensing.Payloads.ResourceDecryptor.GetResourceString(1124), true) == 0)
                    {
                        value = 0;
                    }
                    else if (numberFormat == null)
                    {
                        value = Convert.ToDouble(value);
                    }
                    else
                    {
                        value = Convert.ToDouble(value, numberFormat);
                    }
                }
            }
            catch
            {
            }

            // Only returns early when the input was null, because result still holds the original
            // input at this point.
            if (keepNull && value == null)
            {
                return result;
            }

            // Convert rounds doubles to integers, so "2.5" to Int32 gives 2 and "3.5" gives 4.
            // Out-of-range values such as "300" to Byte throw OverflowException. Types not listed
            // here return the original input, not the parsed double.
            switch (builtInType)
            {
                case BuiltInType.Boolean:
                    result = Convert.ToBoolean(value);
                    break;
                case BuiltInType.SByte:
                    result = Convert.ToSByte(value);
                    break;
                case BuiltInType.Byte:
                    result = Convert.ToByte(value);
                    break;
                case BuiltInType.Int16:
                    result = Convert.ToInt16(value);
                    break;
                case BuiltInType.UInt16:
                    result = Convert.ToUInt16(value);
                    break;
                case BuiltInType.Int32:
                    result = Convert.ToInt32(value);
                    break;
                case BuiltInType.UInt32:
                    result = Convert.ToUInt32(value);
                    break;
                case BuiltInType.Int64:
                    result = Convert.ToInt64(value);
                    break;
                case BuiltInType.UInt64:
                    result = Convert.ToUInt64(value);
                    break;
                case BuiltInType.Float:
                    result = Convert.ToSingle(value);
                    break;
                case BuiltInType.Double:
                    result = Convert.ToDouble(value);
                    break;
            }

            return result;
        }


        #region OnRead Handlers
        /// <summary>
        /// Answers reads of the UserAccessLevel attribute from the calling user's identity. If the
        /// identity is not a UserIdentity, null is passed on.
        /// </summary>
        public ServiceResult OnReadUserAccessLevel(
            ISystemContext context,
            NodeState node,
            ref byte value)
        {
            UserIdentity userIdentity = context.UserIdentity as UserIdentity;
            value = ComputeUserAccessLevel(userIdentity, node);

            return ServiceResult.Good;
        }

        /// <summary>
        /// Same computation as OnReadUserAccessLevel, for callers that supply an IOperationContext.
        /// </summary>
        public ServiceResult OnReadUserAccessLevelContext(
            IOperationContext context,
            NodeState node,
            ref byte value)
        {
            UserIdentity userIdentity = context.UserIdentity as UserIdentity;
            value = ComputeUserAccessLevel(userIdentity, node);

            return ServiceResult.Good;
        }

        private byte GetUserAccessLevel(ISystemContext context, NodeState node)
        {
            UserIdentity userIdentity = context.UserIdentity as UserIdentity;

            return ComputeUserAccessLevel(userIdentity, node);
        }

        /// <summary>
        /// Bit 1 means read and bit 2 means write. With the user manager off, every node reports 3
        /// (read and write). Nodes missing from mapNodeStateToAccessSettings report 0, which denies
        /// both. Otherwise the server combines the node's stored level and masks with the user.
        /// </summary>
        private byte ComputeUserAccessLevel(UserIdentity userIdentity, NodeState node)
        {
            byte retVal = 0;

            if (!server.IsUserManagerEnabled())
            {
                return 3;
            }

            if(!mapNodeStateToAccessSettings.ContainsKey(node))
            {
                return retVal;
            }

            AccessSettings accessSettings = mapNodeStateToAccessSettings[node];
            retVal = server.GetUserPermission(userIdentity, accessSettings.UserAccessLevel, accessSettings.UserReadAccessMask, accessSettings.UserWriteAccessMask);

            return retVal;
        }

        private bool IsReadable(ISystemContext context, NodeState node)
        {
            // The manager's own SystemContext bypasses user checks, so internal reads are never
            // blocked.
            if (context == SystemContext)
            {
                return true;
            }
            byte userAccessLevel = GetUserAccessLevel(context, node);
            // Any level with bit 1 set passes; for example, 1 and 3 are readable, but 2 is not.
            if ((userAccessLevel & 1) == 1)
            {
                return true;
            }
            if ((userAccessLevel & 3) == 3)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool IsWritable(ISystemContext context, NodeState node)
        {
            // Internal writes through SystemContext skip the user permission lookup.
            if (context == SystemContext)
            {
                return true;
            }
            byte userAccessLevel = GetUserAccessLevel(context, node);

            // Bit 2 grants write, so levels 2 and 3 are writable and 1 is not.
            if ((userAccessLevel & 2) == 2)
            {
                return true;
            }
            if ((userAccessLevel & 3) == 3)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the instance flag as stored; nothing here changes it.
        /// </summary>
        private bool IsAccessRestricted()
        {
            return accessRestricted;
        }

        private bool HasStatisticsTags()
        {
            return hasStatisticsTags;
        }

        /// <summary>
        /// Value read handler for tag variables. A denied read returns BadUserAccessDenied before
        /// the value is touched. statusCode and timestamp are passed through unchanged.
        /// </summary>
        public ServiceResult OnReadTagValue(
          ISystemContext context,
          NodeState node,
          NumericRange indexRange,
          QualifiedName dataEncoding,
          ref object value,
          ref StatusCode statusCode,
          ref DateTime timestamp)
        {
            ServiceResult result;

            if (!IsReadable(context, node))
            {
                return StatusCodes.BadUserAccessDenied;
            }

            BaseDataVariableState variable = node as BaseDataVariableState;

            // if no stored value - use the default value for the data type.
            if (variable != null && value == null)
            {
                if (variable.ValueRank == ValueRanks.Scalar)
                {
                    BuiltInType builtInType = TypeInfo.GetBuiltInType(variable.DataType, Server.TypeTree);

                    // Strings get an empty string rather than the type default, so clients see ""
                    // instead of null.
                    if (builtInType == BuiltInType.String)
                    {
                        value = string.Empty;
                    }
                    else
                    {
                        value = TypeInfo.GetDefaultValue(builtInType);
                    }
                }
            }

            // Runs after defaulting, so the index range and encoding apply to the final value; any
            // Bad result is returned to the caller.
            result = Opc.Ua.BaseVariableState.ApplyIndexRangeAndDataEncoding(context, indexRange, dataEncoding, ref value);

            if (ServiceResult.IsBad(result))
            {
                return result;
            }

            return ServiceResult.Good;
        }

        /// <summary>
        /// Localizes the text value of an inherited property.
        /// </summary>
        public ServiceResult OnReadLocalizedTextValue(
           ISystemContext context,
           NodeState node,
           NumericRange indexRange,
           QualifiedName dataEncoding,
           ref object value,
           ref StatusCode statusCode,
           ref DateTime timestamp)
        {
           // The readability check comes before translation, so a denied user never triggers a
           // resource manager lookup.
           if(!IsReadable(context, node))
           {
               return StatusCodes.BadUserAccessDenied;
           }

            // look up the localized text in the server resource manager.
            if (value is Opc.Ua.LocalizedText)
            {
                Opc.Ua.LocalizedText text = (Opc.Ua.LocalizedText)value;
                // Translation uses the client's preferred locales from the context.
                value = Server.ResourceManager.Translate(context.PreferredLocales, text);
            }
            // look up a list of localized texts in the resource manager.
            else if (value is LocalizedText[])
            {
                // Elements are replaced inside the existing array, so the array object held in
                // value is modified rather than copied.
                Opc.Ua.LocalizedText[] texts = (Opc.Ua.LocalizedText[])value;

                for (int ii = 0; ii < texts.Length; ii++)
                {
                    texts[ii] = Server.ResourceManager.Translate(context.PreferredLocales, texts[ii]);
                }
            }

            // apply the index range to the property.
            ServiceResult result = Opc.Ua.BaseVariableState.ApplyIndexRangeAndDataEncoding(
                context,
                indexRange,
                dataEncoding,
                ref value);

            if (Opc.Ua.ServiceResult.IsBad(result))
            {
                return result;
            }

            return Opc.Ua.ServiceResult.Good;
        }
        #endregion

    }
}
