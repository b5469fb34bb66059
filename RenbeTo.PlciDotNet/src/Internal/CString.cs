using System;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Text;

namespace RenbeTo.PlciDotNet.Internal
{
    /// <summary>
    /// This class manage the encoding and decoding for the CString datatype.
    /// Generall all CString class objects are generated on Native Side.
    /// The CString objects which are created in <see cref="PlciDotNet" /> Library will be send to Native Side and be translated into native const char array (const char *) instance.
    /// </summary>
    public class CString : IDisposable, IComparable
    {
        /// <summary>
        /// Check if the objectIntPtr are only a local one, created via ptr
        /// and not alloced on "me", so it will not be delete on dispose
        /// </summary>
        private bool tempIntPtr = false;

        /// <summary>
        /// The value of the CString instance.
        /// Represented as the class instance object pointer which are used to communicate with Plci.<para />
        /// You can also use <see cref="CString.ObjectIntPtr"/> to receive or to push the class object pointer
        /// which are used in a PLCI call.
        /// </summary>
        private IntPtr objectIntPtr = IntPtr.Zero;
        /// <summary>
        /// Makes repeated Dispose calls no-ops.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Creates a new instance of CString
        /// </summary>
        public CString()
        {
            // This instance owns the native object and frees it through the ObjectIntPtr setter on
            // dispose.
            objectIntPtr = CStringCreateInstance();
        }

        /// <summary>
        /// Create a new CString instance with the value of the in parameter string
        /// </summary>
        /// <param name="value">The string object to create the CString instance from.</param>
        public CString(string value)
        {
            objectIntPtr = CStringCreateInstance();
            SetString(value);
        }

        /// <summary>
        /// Create a new CString instance with the value of the in parameter string
        /// </summary>
        /// <param name="value">The string object to create the CString instance from.</param>
        /// <param name="encoding">The encoding of the string.</param>
        public CString(string value, EncodingType encoding)
        {
            objectIntPtr = CStringCreateInstance();
            SetString(value, encoding);
        }

        /// <summary>
        /// Create a new CString instance with the value of the in parameter string
        /// </summary>
        /// <param name="value">Ptr of class instance.</param>
        public CString(IntPtr value)
        {
            // Wraps an existing native instance without taking ownership: neither dispose nor
            // finalization frees it, so the caller keeps it alive and releases it.
            objectIntPtr = value;
            tempIntPtr = true;
        }

        ~CString()
        {
            Dispose(false);
        }

        /// <summary>
        /// Gets or sets the pointer of the CString class instance on native side.
        /// </summary>
        public IntPtr ObjectIntPtr
        {
            get
            {
                return (objectIntPtr);
            }
            set
            {
                // Only a native instance this object created is freed before the pointer is
                // replaced; a wrapped pointer is just overwritten. The ownership flag is left as
                // it is, so a pointer assigned to an owning instance will itself be freed on
                // dispose, and one assigned to a wrapping instance never will be.
                if ((ObjectIntPtr != IntPtr.Zero) && (!tempIntPtr))
                {
                    CStringDisposeInstance(objectIntPtr);
                    objectIntPtr = value;
                }
                else
                {
                    objectIntPtr = value;
                }
            }
        }

        /// <summary>
        /// Gets the value of the CString instance as Managed string.
        /// </summary>
        /// <returns>Managed System.String object which represents the value of the CString instance.</returns>
        public string GetString()
        {
            Common.ThrowExceptionIfPointerZero(ObjectIntPtr, "CString");
            IntPtr strPtr;
            int strLength = 0;
            if (CStringGetValue(ObjectIntPtr, out strPtr, out strLength))
            {
                // strLength counts bytes, not characters. The bytes are copied into managed memory
                // before decoding, so the returned string does not refer to native memory.
                byte[] buffer = new byte[strLength];
                Marshal.Copy(strPtr, buffer, 0, strLength);
                EncodingType encoding = GetEncodingCString();
                if (encoding == EncodingType.Ansi)
                {
                    return System.Text.Encoding.UTF8.GetString(buffer, 0, strLength);
                }
                else if (encoding == EncodingType.Utf8)
                {
                    return System.Text.Encoding.UTF8.GetString(buffer, 0, strLength);
                }
                else if (encoding == EncodingType.Utf16)
                {
                    return System.Text.Encoding.Unicode.GetString(buffer, 0, strLength);
                }
                // An encoding outside the three handled values decodes to an empty string, while a
                // failed native read gives null.
                return string.Empty;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the encoding of the Cstring instance.
        /// </summary>
        /// <returns>the encoding of the string as <see cref="EncodingType" />.</returns>
        public EncodingType GetEncodingCString()
        {
            Common.ThrowExceptionIfPointerZero(ObjectIntPtr, "CString");
            int ret = CStringGetEncoding(ObjectIntPtr);
            // The native value is parsed from its invariant decimal text. Enum.Parse accepts a
            // numeric string even when no member has that value, so an unknown number reaches
            // GetString as an unmatched EncodingType.
            return ((EncodingType)Enum.Parse(typeof(EncodingType), ret.ToString(CultureInfo.InvariantCulture), false));
        }

        /// <summary>
        /// Set encoded value of string to the CString instance.
        /// Encoding Type <see cref="EncodingType.Ansi" /> is used.
        /// </summary>
        /// <param name="value">the string which should be encoded and set as CString instance.</param>
        /// <returns>TRUE if the value is successfully setted to te CString instance; otherwise False.</returns>
        public bool SetString(string value)
        {
            return SetString(value, EncodingType.Ansi);
        }

        /// <summary>
        /// Sets the encoded value of string to the CString instance.
        /// </summary>
        /// <param name="value">the string which should be encoded and set as CString instance.</param>
        /// <param name="encodingType">the encoding type of the string. Allowed types are <see cref="EncodingType.Ansi" />, <see cref="EncodingType.Utf8" />, <see cref="EncodingType.Utf16" />.</param>
        /// <returns>TRUE if the value is successfully setted to te CString instance; otherwise False.</returns>
        public bool SetString(string value, EncodingType encodingType)
        {
            // Returns false without touching native state when there is no native instance or the
            // encoding is not one of the three handled types. A null value throws from GetBytes.
            if (ObjectIntPtr != IntPtr.Zero)
            {
                if (encodingType == EncodingType.Ansi)
                {
                    byte[] buff = System.Text.Encoding.UTF8.GetBytes(value);
                    return CStringSetValue(ObjectIntPtr, buff, buff.Length);
                }
                else if (encodingType == EncodingType.Utf8)
                {
                    byte[] buff = System.Text.Encoding.UTF8.GetBytes(value);
                    return CStringSetValue(ObjectIntPtr, buff, buff.Length);
                }
                else if (encodingType == EncodingType.Utf16)
                {
                    // The length passed is in bytes. For example, "Grüße" is 7 bytes in UTF-8,
                    // because ü and ß take two bytes each, and 10 bytes in UTF-16.
                    byte[] buff = System.Text.Encoding.Unicode.GetBytes(value);
                    return CStringSetValue(ObjectIntPtr, buff, buff.Length);
                }
            }
            return false;
        }

        #region PlciBridge.dll definition
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CStringCreateInstance();
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CStringDisposeInstance(IntPtr objPtr);
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CStringGetValue(IntPtr objPtr, out IntPtr value, out int length);
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CStringGetEncoding(IntPtr objPtr);
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CStringSetValue(IntPtr objPtr, byte[] value, int lenght);
        #endregion

        #region interface IDisposable
        /// <summary>
        /// Performs application-defined tasks associated with freeing,
        /// releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            //To avoid calling finalizer.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            // This goes through the property setter, not the field, so an owned native instance is
            // released and a wrapped one is only forgotten. It also runs from the finalizer, so an
            // undisposed owned instance still frees its native side.
            ObjectIntPtr = IntPtr.Zero;
            disposed = true;
        }
        #endregion

        #region interface IComparable
        /// <summary>
        /// Returns an integer value that represents the equality
        /// of the given object and current object
        /// </summary>
        /// <param name="obj">the object to compare with</param>
        /// <returns>an integer, representing the equality of the objects</returns>
        public int CompareTo(Object obj)
        {
            // Anything that is not a CString, including null, returns 1, so this instance sorts
            // after it.
            CString value = obj as CString;
            if (value == null)
            {
                return 1;
            }
            // This is an ordinal comparison of the decoded text, so two instances holding the same
            // characters in different encodings compare equal.
            return string.Compare(GetString(), value.GetString(), StringComparison.Ordinal);
        }
        #endregion

        #region overrided Base Class methods
        public override bool Equals(object obj)
        {
            // Equality follows CompareTo, so each call reads both values from the native side.
            return CompareTo(obj) == 0;
        }
        public override int GetHashCode()
        {
            // The hash is taken from the decoded text, matching Equals.
            return GetString().GetHashCode();
        }
        public override string ToString()
        {
            return GetString();
        }
        #endregion
    }
}
