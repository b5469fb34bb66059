using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using RenbeTo.PlciDotNet.Exception;
using RenbeTo.PlciDotNet.Internal;

namespace RenbeTo.PlciDotNet
{
    /// <summary>
    ///     Class provides access to the <see cref="DeviceAttributeService" />.
    /// </summary>
    public class DeviceAttributeService : IService, IDeviceAttributeService, IDisposable
    {
        /// <summary>
        ///     <see cref="Plci" /> connection object.
        /// </summary>
        private Plci plcConnection;

        /// <summary>
        ///     Dispose has been called.
        /// </summary>
        private bool disposed;

        /// <summary>
        ///     Instantiates a new device attribute service.
        /// </summary>
        public DeviceAttributeService()
        {
            // The connection stays null until InitService runs, so every Get or Set called before
            // it fails at the null check on the connection.
            plcConnection = null;
        }

        /// <summary>
        ///     Finalizes an instance of the <see cref="DeviceAttributeService" /> class.
        /// </summary>
        ~DeviceAttributeService()
        {
            // The finalizer still frees the native service handle, because that handle is the only
            // resource released in either disposal path.
            Dispose(false);
        }

        #region Dll Import Prototypes

        /// <summary>
        /// Native bridge entry points use the C calling convention. Their bool results are
        /// marshalled as one byte; the default marshalling would read a four-byte value. On a false
        /// return, the failure details are read from the connection's GetLastError.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool AttributeServiceGetService(IntPtr plcHandle, out IntPtr serviceHandle);

        /// <summary>
        /// Releases a handle obtained from AttributeServiceGetService. It is called only from
        /// Dispose, which zeroes the field afterwards.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AttributeServiceDelete(IntPtr serviceHandle);

        /// <summary>
        /// The native call writes the attribute value into the CObject whose pointer is passed
        /// here.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool AttributeServiceGetAttribute(IntPtr plcHandle, IntPtr serviceHandle, int attributeId, ref IntPtr cObjectPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool AttributeServiceGetAttributes(IntPtr plcHandle, IntPtr serviceHandle, ref IntPtr attributeIds, ref IntPtr values);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool AttributeServiceSetAttribute(IntPtr plcHandle, IntPtr serviceHandle, int attributeId, IntPtr cObjectPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool AttributeServiceSetAttributes(IntPtr plcHandle, IntPtr serviceHandle, ref IntPtr attributeIds, ref IntPtr values);

        #endregion

        /// <summary>
        ///  interface pointer.
        /// </summary>
        private IntPtr deviceAttributeServicePtr = IntPtr.Zero;

        /// <summary>
        ///     Initializes the <see cref="IService" /> interface.
        /// </summary>
        /// <param name="plcHandle">
        ///     Handle to <see cref="Plci" />.
        /// </param>
        /// <returns>
        ///     Result of initialization.
        ///     True  -> Success.
        ///     False -> Failure. Invalid parameter <see cref="Plci" />.
        /// </returns>
        public bool InitService(Plci plcHandle)
        {
            // The connection is stored before the checks. After a false return, later calls get
            // past the null check and stop at the service pointer check instead. A null argument
            // throws here rather than returning false.
            plcConnection = plcHandle;
            if (plcConnection.PlcIntPtr == IntPtr.Zero)
            {
                return false;
            }

            if (!AttributeServiceGetService(plcConnection.PlcIntPtr, out deviceAttributeServicePtr))
            {
                return false;
            }

            return true;
        }

        #region Get

        /// <summary>
        ///     Gets the attribute.
        /// </summary>
        /// <param name="attributeId">
        ///     StandardDeviceAttribute.
        /// </param>
        /// <returns>
        ///     Value of the specified attribute.
        /// </returns>
        public object GetAttribute(StandardDeviceAttribute attributeId)
        {
            // Native failures surface as PlciException subclasses. Element types the switch does
            // not list come back as null.
            var result = GetAttributeCObject(attributeId);
            return CObjectToObject(result);
        }

        /// <summary>
        ///     Gets the attribute.
        /// </summary>
        /// <typeparam name="T">
        ///     Value of the specified attribute.
        /// </typeparam>
        /// <param name="attributeId">
        ///     StandardDeviceAttribute.
        /// </param>
        /// <returns>
        ///     Value of the specified attribute. Return has type T.
        /// </returns>
        public T GetAttribute<T>(StandardDeviceAttribute attributeId)
        {
            // This is an unboxing cast, so T must be the exact boxed type. An Int8 attribute is
            // boxed as short, for example, so GetAttribute<int> on it throws InvalidCastException.
            return (T)GetAttribute(attributeId);
        }

        /// <summary>
        ///     Gets the list of attributes.
        /// </summary>
        /// <param name="attributes">
        ///     IList of StandardDeviceAttributes.
        /// </param>
        /// <returns>
        ///     CArray of CObjects containing the attribute values.
        /// </returns>
        public IList<object> GetAttributes(IList<short> attributes)
        {
            // Null elements and unlisted types (unknown, array) are skipped. The result can
            // therefore be shorter than the id list, and positions need not line up with the ids.
            var result = GetAttributesCObject(attributes);

            // Construct return value
            IList<object> resultAttributes = new List<object>();

            for (var n = 0; n < result.Size; n++)
            {
                var data = result.GetElement(n);
                if (data == null)
                {
                    continue;
                }

                #region Switch

                // 8-bit types are widened to short or ushort, the same as in CObjectToObject, so
                // the single and list paths return the same types.
                switch (data.GetMetaElementType())
                {
                    case MetaElementType.TypeBool:
                        resultAttributes.Add(data.GetValue<bool>());
                        break;
                    case MetaElementType.TypeChar:
                        resultAttributes.Add(data.GetValue<char>());
                        break;
                    case MetaElementType.TypeInt8:
                        resultAttributes.Add(data.GetValue<short>());
                        break;
                    case MetaElementType.TypeUint8:
                        resultAttributes.Add(data.GetValue<ushort>());
                        break;
                    case MetaElementType.TypeInt16:
                        resultAttributes.Add(data.GetValue<short>());
                        break;
                    case MetaElementType.TypeUint16:
                        resultAttributes.Add(data.GetValue<ushort>());
                        break;
                    case MetaElementType.TypeInt32:
                        resultAttributes.Add(data.GetValue<int>());
                        break;
                    case MetaElementType.TypeUint32:
                        resultAttributes.Add(data.GetValue<uint>());
                        break;
                    case MetaElementType.TypeInt64:
                        resultAttributes.Add(data.GetValue<long>());
                        break;
                    case MetaElementType.TypeUint64:
                        resultAttributes.Add(data.GetValue<ulong>());
                        break;
                    case MetaElementType.TypeReal32:
                        resultAttributes.Add(data.GetValue<float>());
                        break;
                    case MetaElementType.TypeReal64:
                        resultAttributes.Add(data.GetValue<double>());
                        break;
                    case MetaElementType.TypeString:
                        resultAttributes.Add(data.GetValue<string>());
                        break;
                }

                #endregion
            }

            return resultAttributes;
        }

        /// <summary>
        ///     Gets the attribute.
        /// </summary>
        /// <param name="attributeId">
        ///     StandardDeviceAttribute.
        /// </param>
        /// <returns>
        ///     CObject with the specified attribute value.
        /// </returns>
        private CObject GetAttributeCObject(StandardDeviceAttribute attributeId)
        {
            // Checked before the lock, because locking on a member of a null connection would
            // throw before any readable error.
            Common.CheckPlciNotNull(plcConnection);

            // The lock is taken on the connection's shared object. This keeps the native call and
            // the following GetLastError together, so the error read belongs to this call.
            lock (plcConnection.LockObject)
            {
                // The CObject owns the native storage that AttributeServiceGetAttribute fills in.
                CObject resultAttribute = new CObject();
                IntPtr resultAttributePtr = resultAttribute.ObjectIntPtr;

                // The pointer stays zero until InitService succeeds, and it is zero again after
                // Dispose.
                Common.ThrowExceptionIfPointerZero(deviceAttributeServicePtr, "DeviceAttributeService");
                Common.ThrowExceptionIfPointerZero(plcConnection.PlcIntPtr, "Plci");
                if (!AttributeServiceGetAttribute(plcConnection.PlcIntPtr, deviceAttributeServicePtr, (int)attributeId, ref resultAttributePtr))
                {
                    // ThrowSpecializedError returns normally for error class NoException. In that
                    // case the unfilled object is returned as it is.
                    PlciException.ThrowSpecializedError(plcConnection.GetLastError());
                }

                return resultAttribute;
            }
        }

        /// <summary>
        ///     Gets the list of attributes.
        /// </summary>
        /// <param name="attributeIds">
        ///     IList of StandardDeviceAttributes.
        /// </param>
        /// <returns>
        ///     CArray of CObjects containing the attribute values.
        /// </returns>
        private CArray<CObject> GetAttributesCObject(IEnumerable<short> attributeIds)
        {
            Common.CheckPlciNotNull(plcConnection);

            lock (plcConnection.LockObject)
            {
                // Construct parameter value
                CArray<short> attributeIdArray = new CArray<short>(attributeIds);
                // The id array is built inside the lock, so the native pointers used below are
                // created under the same lock as the call.
                IntPtr attributeIdArrayPtr = attributeIdArray.ObjectIntPtr;

                // Construct return value
                CArray<CObject> resultAttributes = new CArray<CObject>();
                IntPtr resultAttributesPtr = resultAttributes.ObjectIntPtr;

                Common.ThrowExceptionIfPointerZero(deviceAttributeServicePtr, "DeviceAttributeService");
                Common.ThrowExceptionIfPointerZero(plcConnection.PlcIntPtr, "Plci");
                if (!AttributeServiceGetAttributes(plcConnection.PlcIntPtr, deviceAttributeServicePtr, ref attributeIdArrayPtr, ref resultAttributesPtr))
                {
                    PlciException.ThrowSpecializedError(plcConnection.GetLastError());
                }

                return resultAttributes;
            }
        }

        /// <summary>
        ///     Converts an CObject to the real type stored in CObject.
        /// </summary>
        /// <param name="obj">
        ///     CObject to convert.
        /// </param>
        /// <returns>
        ///     Converted value. If CObject was empty null.
        /// </returns>
        private object CObjectToObject(CObject obj)
        {
            // 8-bit types map to 16-bit CLR types. TypeUnknown yields a new non-null object and an
            // array type throws. Any other type gives null.
            var elemType = obj.GetMetaElementType();

            #region Switch

            switch (elemType)
            {
                case MetaElementType.TypeBool:
                    return obj.GetValue<bool>();
                case MetaElementType.TypeChar:
                    return obj.GetValue<char>();
                case MetaElementType.TypeUint8:
                    return obj.GetValue<ushort>();
                case MetaElementType.TypeInt8:
                    return obj.GetValue<short>();
                case MetaElementType.TypeUint16:
                    return obj.GetValue<ushort>();
                case MetaElementType.TypeInt16:
                    return obj.GetValue<short>();
                case MetaElementType.TypeUint32:
                    return obj.GetValue<uint>();
                case MetaElementType.TypeInt32:
                    return obj.GetValue<int>();
                case MetaElementType.TypeUint64:
                    return obj.GetValue<ulong>();
                case MetaElementType.TypeInt64:
                    return obj.GetValue<long>();
                case MetaElementType.TypeReal32:
                    return obj.GetValue<float>();
                case MetaElementType.TypeReal64:
                    return obj.GetValue<double>();
                case MetaElementType.TypeString:
                    return obj.GetValue<string>();
                case MetaElementType.TypeUnknown:
                    // A fresh object, not null, lets a caller tell an unknown type apart from an
                    // unmapped one.
                    return new object();
                case MetaElementType.TypeArray:
                    throw new PlciException("Type \"" + MetaElementType.TypeArray + "\" is not supported.");
                default:
                    return null;
            }

            #endregion
        }
        #endregion

        #region Set

        /// <summary>
        ///     Sets the attribute.
        /// </summary>
        /// <typeparam name="T">
        ///     Value with type of attribute to set.
        /// </typeparam>
        /// <param name="attributeId">
        ///     StandardDeviceAttribute .
        /// </param>
        /// <param name="value">
        ///     Object conaining value of the attribute.
        /// </param>
        /// <param name="encoding">
        ///     encoding format of value
        /// </param>
        public void SetAttribute<T>(StandardDeviceAttribute attributeId, T value, EncodingType encoding)
        {
            Common.CheckPlciNotNull(plcConnection);

            lock (plcConnection.LockObject)
            {
                // Boxing here lets the shared converter take a single object parameter for any T.
                object valueCopy = value;
                // The value is converted to a native CObject inside the lock, before the service
                // pointer is checked.
                CObject attribute = Common.ObjectToCObject(valueCopy, encoding);

                Common.ThrowExceptionIfPointerZero(deviceAttributeServicePtr, "DeviceAttributeService");
                Common.ThrowExceptionIfPointerZero(plcConnection.PlcIntPtr, "Plci");
                if (!AttributeServiceSetAttribute(plcConnection.PlcIntPtr, deviceAttributeServicePtr, (int)attributeId, attribute.ObjectIntPtr))
                {
                    PlciException.ThrowSpecializedError(plcConnection.GetLastError());
                }
            }
        }

        /// <summary>
        ///     Sets the attribute.
        /// </summary>
        /// <typeparam name="T">
        ///     Value with type of attribute to set.
        /// </typeparam>
        /// <param name="attributeId">
        ///     StandardDeviceAttribute .
        /// </param>
        /// <param name="value">
        ///     Object conaining value of the attribute.
        /// </param>
        public void SetAttribute<T>(StandardDeviceAttribute attributeId, T value)
        {
            // The overload without an encoding always converts using UTF-16.
            SetAttribute(attributeId, value, EncodingType.Utf16);
        }

        /// <summary>
        ///     Sets the list of attributes.
        /// </summary>
        /// <param name="attributeIds">
        ///     IList of StandardDeviceAttributes.
        /// </param>
        /// <param name="values">
        ///     IList of object containing values of attributes.
        /// </param>
        public void SetAttributes(IList<short> attributeIds, IList<object> values)
        {
            Common.CheckPlciNotNull(plcConnection);

            lock (plcConnection.LockObject)
            {
                // Construct parameter
                CArray<short> attributeIdArray = new CArray<short>(attributeIds);
                IntPtr attributeIdArrayPtr = attributeIdArray.ObjectIntPtr;

                // Values are paired with attributeIds by position.
                CArray<CObject> valueArray = Common.ObjectListToCArrayOfCObject(values);
                IntPtr valueArrayPtr = valueArray.ObjectIntPtr;

                Common.ThrowExceptionIfPointerZero(deviceAttributeServicePtr, "DeviceAttributeService");
                Common.ThrowExceptionIfPointerZero(plcConnection.PlcIntPtr, "Plci");
                if (!AttributeServiceSetAttributes(plcConnection.PlcIntPtr, deviceAttributeServicePtr, ref attributeIdArrayPtr, ref valueArrayPtr))
                {
                    PlciException.ThrowSpecializedError(plcConnection.GetLastError());
                }
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // The native handle is already released at this point, so the finalizer has nothing
            // left to do.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            // The native handle is released whatever the value of disposing. Zeroing it makes
            // later Get and Set calls throw at the pointer check, and the disposed flag makes a
            // second Dispose a no-op.
            if (deviceAttributeServicePtr != IntPtr.Zero)
            {
                AttributeServiceDelete(deviceAttributeServicePtr);
                deviceAttributeServicePtr = IntPtr.Zero;
            }

            disposed = true;
        }

        #endregion
    }
}
