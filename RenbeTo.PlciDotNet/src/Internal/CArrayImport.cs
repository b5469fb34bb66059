/*
 * Declares the native entry points of PlciBridge.dll for a family of native arrays, one set of
 * five functions per element type: booleans, chars, signed and unsigned 8- to 64-bit integers,
 * floats, doubles, C strings and C objects. Callers use them in order: a CreateInstance call
 * returns an opaque IntPtr handle, PushBack calls add values, GetSize and GetElement read them
 * back by uint position, and DisposeInstance releases the handle. That handle is the only state
 * the calls share. It points into native memory that the garbage collector does not track, so only
 * the matching Dispose function frees it.
 */
using System;
using System.Runtime.InteropServices;

namespace RenbeTo.PlciDotNet.Internal
{
    /// <summary>
    /// Every member is static extern, so the runtime binds it on its first call. A missing DLL or
    /// export name therefore shows up then as DllNotFoundException or EntryPointNotFoundException,
    /// not when the class loads.
    /// </summary>
    internal static class CArrayImport
    {
        /// <summary>
        /// Cdecl makes the caller pop the arguments, so it must match how the native export is
        /// compiled; a mismatch unbalances the stack.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CArrayCreateInstanceBoolean();

        /// <summary>
        /// The managed IntPtr is not cleared by this call, so the caller must stop using every copy
        /// of the handle afterwards.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CArrayDisposeInstanceBoolean(IntPtr objPtr);

        /// <summary>
        /// The count comes back as a 32-bit unsigned value, the same type as the position argument
        /// of the GetElement functions.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint CArrayGetSizeBoolean(IntPtr objPtr);

        /// <summary>
        /// Because value goes by ref, the native side receives a pointer to the caller's variable.
        /// The bool result has no MarshalAs, so it uses the default 4-byte Win32 BOOL marshaling.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CArrayPushBackBoolean(IntPtr objPtr, ref bool value);

        /// <summary>
        /// I1 reads the result as a single byte: zero gives false and any other value gives true.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CArrayGetElementBoolean(IntPtr objPtr, uint position);


        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CArrayCreateInstanceChar();

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CArrayDisposeInstanceChar(IntPtr objPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint CArrayGetSizeChar(IntPtr objPtr);

        /// <summary>
        /// CharSet.Auto sets the width of the marshalled char, and on Windows it resolves to
        /// Unicode, so the native side sees a 2-byte character.
        /// </summary>
        [DllImport("PlciBridge.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CArrayPushBackChar(IntPtr objPtr, ref char value);

        [DllImport("PlciBridge.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern char CArrayGetElementChar(IntPtr objPtr, uint position);


        /// <summary>
        /// Byte and SByte arrays have separate handles even though both hold 8-bit values. A handle
        /// must only go to functions of the type that created it, because every signature takes a
        /// plain IntPtr and the compiler cannot catch a mix-up.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CArrayCreateInstanceByte();

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CArrayDisposeInstanceByte(IntPtr objPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint CArrayGetSizeByte(IntPtr objPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CArrayPushBackByte(IntPtr objPtr, ref byte value);

        /// <summary>
        /// U1 marshals the result as an unsigned byte from 0 to 255.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern byte CArrayGetElementByte(IntPtr objPtr, uint position);


        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CArrayCreateInstanceSByte();

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CArrayDisposeInstanceSByte(IntPtr objPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint CArrayGetSizeSByte(IntPtr objPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CArrayPushBackSByte(IntPtr objPtr, ref sbyte value);

        /// <summary>
        /// I1 gives a signed byte from -128 to 127, so the bit pattern that reads as 255 through
        /// the Byte functions reads as -1 here.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern sbyte CArrayGetElementSByte(IntPtr objPtr, uint position);


        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CArrayCreateInstanceInt16();

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CArrayDisposeInstanceInt16(IntPtr objPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint CArrayGetSizeInt16(IntPtr objPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CArrayPushBackInt16(IntPtr objPtr, ref short value);

        /// <summary>
        /// I2 keeps the result a signed 16-bit value that matches short, ranging from -32768 to
        /// 32767.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I2)]
        public static extern short CArrayGetElementInt16(IntPtr objPtr, uint position);


        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CArrayCreateInstanceUInt16();

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CArrayDisposeInstanceUInt16(IntPtr objPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint CArrayGetSizeUInt16(IntPtr objPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CArrayPushBackUInt16(IntPtr objPtr, ref ushort value);

        /// <summary>
        /// U2 keeps the result an unsigned 16-bit value from 0 to 65535.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U2)]
        public static extern ushort CArrayGetElementUInt16(IntPtr objPtr, uint position);


        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CArrayCreateInstanceInt32();

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CArrayDisposeInstanceInt32(IntPtr objPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint CArrayGetSizeInt32(IntPtr objPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CArrayPushBackInt32(IntPtr objPtr, ref int value);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern int CArrayGetElementInt32(IntPtr objPtr, uint position);


        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CArrayCreateInstanceUInt32();

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CArrayDisposeInstanceUInt32(IntPtr objPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint CArrayGetSizeUInt32(IntPtr objPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CArrayPushBackUInt32(IntPtr objPtr, ref uint value);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U4)]
        public static extern uint CArrayGetElementUInt32(IntPtr objPtr, uint position);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CArrayCreateInstanceInt64();

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CArrayDisposeInstanceInt64(IntPtr objPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint CArrayGetSizeInt64(IntPtr objPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CArrayPushBackInt64(IntPtr objPtr, ref long value);

        /// <summary>
        /// The element does not come back as a return value; the native side writes it into the ref
        /// argument. C# requires a definitely assigned variable for ref, so callers initialise one,
        /// for example to 0, and read it after the call.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I8)]
        public static extern void CArrayGetElementInt64(IntPtr objPtr, uint position, ref long value);


        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CArrayCreateInstanceUInt64();

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CArrayDisposeInstanceUInt64(IntPtr objPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint CArrayGetSizeUInt64(IntPtr objPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CArrayPushBackUInt64(IntPtr objPtr, ref ulong value);

        /// <summary>
        /// Follows the same pattern as the Int64 getter: pass a ulong variable by ref and read it
        /// after the call.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U8)]
        public static extern void CArrayGetElementUInt64(IntPtr objPtr, uint position, ref ulong value);


        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CArrayCreateInstanceFloat();

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CArrayDisposeInstanceFloat(IntPtr objPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint CArrayGetSizeFloat(IntPtr objPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CArrayPushBackFloat(IntPtr objPtr, ref float value);

        /// <summary>
        /// Writes the single-precision element into the ref argument and returns nothing.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.R4)]
        public static extern void CArrayGetElementFloat(IntPtr objPtr, uint position, ref float value);

        
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CArrayCreateInstanceDouble();

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CArrayDisposeInstanceDouble(IntPtr objPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint CArrayGetSizeDouble(IntPtr objPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CArrayPushBackDouble(IntPtr objPtr, ref double value);

        /// <summary>
        /// Writes the double-precision element into the ref argument, like the Float getter.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.R8)]
        public static extern void CArrayGetElementDouble(IntPtr objPtr, uint position, ref double value);


        /// <summary>
        /// Unlike the numeric sets, the string functions do not convert managed strings in either
        /// direction, so callers work only with raw pointers.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CArrayCreateInstanceCString();

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CArrayDisposeInstanceCString(IntPtr objPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint CArrayGetSizeCString(IntPtr objPtr);

        /// <summary>
        /// The pointer passes through unchanged and the marshaler does no string conversion.
        /// Allocating the memory it points to, choosing its encoding and freeing it all fall to the
        /// caller.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CArrayPushBackCString(IntPtr objPtr, IntPtr value);

        /// <summary>
        /// The IntPtr is passed by value, so the native side can only write into memory the caller
        /// already provides; it cannot hand back a new pointer through this argument.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CArrayGetElementCString(IntPtr objPtr, uint position, IntPtr value);


        /// <summary>
        /// The object functions follow the same raw-pointer pattern as the CString set, holding
        /// native object pointers instead of strings.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CArrayCreateInstanceCObject();
        
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CArrayDisposeInstanceCObject(IntPtr objPtr);
        
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint CArrayGetSizeCObject(IntPtr objPtr);
        
        /// <summary>
        /// The marshaler passes the pointer as is, without copying or pinning anything behind it.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CArrayPushBackCObject(IntPtr objPtr, IntPtr value);
        
        /// <summary>
        /// As with CArrayGetElementCString, the result lands in caller-supplied memory at value,
        /// and the bool return uses the default 4-byte BOOL marshaling.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CArrayGetElementCObject(IntPtr objPtr, uint position, IntPtr value);
    }
}
