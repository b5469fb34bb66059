using System;
using System.Collections.Generic;
using RenbeTo.PlciDotNet.Exception;

namespace RenbeTo.PlciDotNet.Internal
{
    /// <summary>Checks and conversions between managed values and the bridge's CObject / CArray.</summary>
    internal static class Common
    {
        /// <exception cref="RecoverablePlciException">When the connection is null.</exception>
        public static void CheckPlciNotNull(Plci plci)
        {
            if (plci == null)
                throw new RecoverablePlciException("The Plci connection was null!");
        }

        /// <exception cref="RecoverablePlciException">When the pointer of the named object is zero.</exception>
        public static void ThrowExceptionIfPointerZero(IntPtr pointer, string name)
        {
            if (pointer == IntPtr.Zero)
                throw new RecoverablePlciException(string.Format("The pointer of \"{0}\" was zero!", name));
        }

        /// <summary>A native array of the elements of an array or list of T.</summary>
        public static CArray<T> GenericListToCArray<T>(object data)
        {
            return new CArray<T>((IEnumerable<T>)data);
        }

        /// <summary>A native array of one CObject per value.</summary>
        public static CArray<CObject> ObjectListToCArrayOfCObject(IEnumerable<object> values)
        {
            var objects = new List<CObject>();
            foreach (object value in values)
                objects.Add(ObjectToCObject(value));
            return new CArray<CObject>(objects);
        }

        public static CObject ObjectToCObject(object value)
        {
            return ObjectToCObject(value, EncodingType.Utf8);
        }

        /// <summary>
        /// A CObject holding the value: an array or list as array, anything else as value
        /// (SetValue); null for a plain object, which has no type of its own to store.
        /// </summary>
        public static CObject ObjectToCObject(object value, EncodingType encoding)
        {
            if (value != null && value.GetType() == typeof(object))
                return null;
            var cObject = new CObject();
            if (value != null && !(value is string) && (value.GetType().IsArray || value is System.Collections.IList))
                cObject.SetArray(value, encoding);
            else
                cObject.SetValue(value, encoding);
            return cObject;
        }

        /// <summary>The values of the CObjects: each in the CLR type of its element type, an array as a list, null for other types.</summary>
        public static IList<object> CObjectArrayToObjectList(CArray<CObject> values)
        {
            var list = new List<object>();
            int size = values.Size;
            for (int i = 0; i < size; i++)
            {
                CObject value = values.GetElement(i);
                list.Add(value == null ? null : value.IsArray() ? ArrayValue(value) : ElementValue(value));
            }
            return list;
        }

        private static object ElementValue(CObject value)
        {
            switch (value.GetMetaElementType())
            {
                case MetaElementType.TypeBool: return value.GetValue<bool>();
                case MetaElementType.TypeChar: return value.GetValue<char>();
                case MetaElementType.TypeInt8: return value.GetValue<sbyte>();
                case MetaElementType.TypeUint8: return value.GetValue<byte>();
                case MetaElementType.TypeInt16: return value.GetValue<short>();
                case MetaElementType.TypeUint16: return value.GetValue<ushort>();
                case MetaElementType.TypeInt32: return value.GetValue<int>();
                case MetaElementType.TypeUint32: return value.GetValue<uint>();
                case MetaElementType.TypeInt64: return value.GetValue<long>();
                case MetaElementType.TypeUint64: return value.GetValue<ulong>();
                case MetaElementType.TypeReal32: return value.GetValue<float>();
                case MetaElementType.TypeReal64: return value.GetValue<double>();
                case MetaElementType.TypeString: return value.GetValue<string>();
                default: return null;
            }
        }

        private static object ArrayValue(CObject value)
        {
            switch (value.GetMetaElementArrayType())
            {
                case MetaElementType.TypeBool: return value.GetArray<bool>();
                case MetaElementType.TypeChar: return value.GetArray<char>();
                case MetaElementType.TypeInt8: return value.GetArray<sbyte>();
                case MetaElementType.TypeUint8: return value.GetArray<byte>();
                case MetaElementType.TypeInt16: return value.GetArray<short>();
                case MetaElementType.TypeUint16: return value.GetArray<ushort>();
                case MetaElementType.TypeInt32: return value.GetArray<int>();
                case MetaElementType.TypeUint32: return value.GetArray<uint>();
                case MetaElementType.TypeInt64: return value.GetArray<long>();
                case MetaElementType.TypeUint64: return value.GetArray<ulong>();
                case MetaElementType.TypeReal32: return value.GetArray<float>();
                case MetaElementType.TypeReal64: return value.GetArray<double>();
                case MetaElementType.TypeString: return value.GetArray<string>();
                default: return value.GetArray<CObject>();
            }
        }
    }
}
