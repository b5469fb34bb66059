namespace RenbeTo.PlciDotNet.Exception
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Contains exception class type and contained error code(s).
    /// </summary>
    internal struct PlciExceptionData
    {
        /// <summary>
        /// Contains the exception class type.
        /// To determine the exception class type by value, correspond it with 
        /// the enumeration ErrorSource (Plci.NET).
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public int ExceptionClassType;

        /// <summary>
        /// Contains high level error code.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public int Code;

        /// <summary>
        /// Contains low level error code.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public int AddCode;
    }
}
