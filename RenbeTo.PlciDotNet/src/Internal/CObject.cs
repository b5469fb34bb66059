namespace RenbeTo.PlciDotNet.Internal
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Runtime.InteropServices;
  using System.Text;
  using Exception;

  /// <summary>
  /// Wraps one native bridge instance. It owns that instance and frees it on replacement or
  /// disposal only when it created the instance itself; instances taken from a pointer are never
  /// freed here.
  /// </summary>
  public class CObject : IDisposable
  {
    #region DllImports
    /// <summary>
    /// Every import uses Cdecl, which must match how the bridge exports its functions, or the stack
    /// is left unbalanced after each call.
    /// </summary>
    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectCreateInstance( );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void CObjectDisposeInstance( IntPtr objPtr );

    /// <summary>
    /// I1 marshals the native result as a one-byte bool; without it the default four-byte Win32
    /// BOOL would read the wrong width.
    /// </summary>
    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    static extern bool CObjectIsElementary( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    static extern bool CObjectIsString( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    static extern bool CObjectIsValueType( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    static extern bool CObjectIsArray( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    static extern bool CObjectIsElementaryArray( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    static extern bool CObjectIsStringArray( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    static extern bool CObjectIsStringPtrArray( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern Int32 CObjectGetType( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern Int32 CObjectGetArrayType( IntPtr objPtr );

    // ------------------------------------------------------------------------
    // CObjectSetValue
    // ------------------------------------------------------------------------
    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void CObjectSetValueBool( IntPtr objPtr, [MarshalAs(UnmanagedType.I1)] Boolean value );

    /// <summary>
    /// CharSet.Auto marshals Char as a two-byte wide character on Windows, so the native side must
    /// use the wide character type.
    /// </summary>
    [DllImport("PlciBridge.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
    static extern void CObjectSetValueChar( IntPtr objPtr, Char value );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void CObjectSetValueByte( IntPtr objPtr, Byte value );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void CObjectSetValueInt8( IntPtr objPtr, SByte value );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void CObjectSetValueInt16( IntPtr objPtr, Int16 value );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void CObjectSetValueUInt16( IntPtr objPtr, UInt16 value );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void CObjectSetValueInt32( IntPtr objPtr, Int32 value );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void CObjectSetValueUInt32( IntPtr objPtr, UInt32 value );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void CObjectSetValueInt64( IntPtr objPtr, Int64 value );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void CObjectSetValueUInt64( IntPtr objPtr, UInt64 value );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void CObjectSetValueFloat( IntPtr objPtr, Single value );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void CObjectSetValueDouble( IntPtr objPtr, Double value );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void CObjectSetByteString( IntPtr objPtr, Byte[] value, int lenght, int encodingType );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void CObjectSetString( IntPtr objPtr, [MarshalAs(UnmanagedType.LPWStr)] String value );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    static extern Boolean CObjectGetValueBool( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
    static extern Char CObjectGetValueChar( IntPtr objPtr );

    // ------------------------------------------------------------------------
    // CObjectGetValue
    // ------------------------------------------------------------------------
    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern Byte CObjectGetValueByte( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern SByte CObjectGetValueInt8( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern Int16 CObjectGetValueInt16( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern UInt16 CObjectGetValueUInt16( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern Int32 CObjectGetValueInt32( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern UInt32 CObjectGetValueUInt32( IntPtr objPtr );

    /// <summary>
    /// 64-bit and floating-point values are returned through a ref parameter instead of the return
    /// value, so the caller must supply an initialized local.
    /// </summary>
    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void CObjectGetValueInt64( IntPtr objPtr, ref Int64 value );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void CObjectGetValueUInt64( IntPtr objPtr, ref UInt64 value );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void CObjectGetValueFloat( IntPtr objPtr, ref Single value );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void CObjectGetValueDouble( IntPtr objPtr, ref Double value );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void CObjectGetByteString( IntPtr objPtr, out IntPtr value, out int length );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void CObjectGetString( IntPtr objPtr, out IntPtr value );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern Int32 CObjectGetEncoding( IntPtr objPtr );

    // ------------------------------------------------------------------------
    // CObjectArray
    // ------------------------------------------------------------------------
    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern Int32 CObjectGetArrayLength( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectGetArrayBool( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectGetArrayByte( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectGetArrayInt8( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectGetArrayInt16( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectGetArrayUInt16( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectGetArrayInt32( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectGetArrayUInt32( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectGetArrayInt64( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectGetArrayUInt64( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectGetArrayFloat( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectGetArrayDouble( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectGetArrayString( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectGetArrayCObject( IntPtr objPtr );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectSetArrayBool( IntPtr objPtr, IntPtr data );

    [DllImport("PlciBridge.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectSetArrayChar( IntPtr objPtr, IntPtr data );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectSetArrayByte( IntPtr objPtr, IntPtr data );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectSetArrayInt8( IntPtr objPtr, IntPtr data );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectSetArrayInt16( IntPtr objPtr, IntPtr data );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectSetArrayUInt16( IntPtr objPtr, IntPtr data );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectSetArrayInt32( IntPtr objPtr, IntPtr data );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectSetArrayUInt32( IntPtr objPtr, IntPtr data );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectSetArrayInt64( IntPtr objPtr, IntPtr data );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectSetArrayUInt64( IntPtr objPtr, IntPtr data );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectSetArrayFloat( IntPtr objPtr, IntPtr data );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectSetArrayDouble( IntPtr objPtr, IntPtr data );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectSetArrayString( IntPtr objPtr, IntPtr data );

    [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CObjectSetArrayCObject( IntPtr objPtr, IntPtr data );
    #endregion DllImports

    /// <summary>
    /// This field points to CObject instance.
    /// </summary>
    private IntPtr objectIntPtr = IntPtr.Zero;

    /// <summary>
    /// This field indicates that the pointer should be used only once.
    /// </summary>
    private bool tempIntPtr;

    private bool disposed;

    #region Conctructor / Destructor
    /// <summary>
    /// This constructor is called if a new CObject instance are going to be used.
    /// </summary>
    public CObject( )
    {
      // The instance created here is owned: it is freed on Dispose or when the pointer is
      // replaced.
      ObjectIntPtr = CObjectCreateInstance( );
    }

    /// <summary>
    /// This constructor is called if a existing CObject instance are going to be used.
    /// <para>Data from this CObject instance will be copied and the memory under the pointer will be freed.</para>
    /// </summary>
    /// <param name="cObjectPtr">Pointer to CObject instance.</param>
    public CObject( IntPtr cObjectPtr )
    {
      // The current pointer is still zero here, so the setter frees nothing; the flag set after it
      // marks the given instance as not owned, and this object never frees it.
      ObjectIntPtr = cObjectPtr;
      tempIntPtr = true;
    }

    ~CObject( )
    {
      Dispose( false );
    }
    #endregion Conctructor / Destructor

    #region Properties
    /// <summary>
    /// Represents the CObject instance.
    /// </summary>
    public IntPtr ObjectIntPtr
    {
      get { return objectIntPtr; }
      set
      {
        // Freeing happens only when a pointer is held and this object owns it; a non-owned pointer
        // is replaced without any native call, and assigning zero to an owned pointer is how the
        // native instance gets released.
        if ( ObjectIntPtr != IntPtr.Zero && !tempIntPtr )
        {
          CObjectDisposeInstance( ObjectIntPtr );
          // The old instance is freed before the field changes, so code that reads ObjectIntPtr
          // never sees a pointer that is about to be released.
          objectIntPtr = value;
        }
        else
        {
          objectIntPtr = value;
        }
      }
    }
    #endregion Properties    

    #region Methodes
    /// <summary>
    /// This methode set pointer into value and indicates that it should only used one time.
    /// </summary>
    /// <param name="pointer">CObject instance.</param>
    public void SetTempObjectIntPtr( IntPtr pointer )
    {
      // The pointer is assigned before the flag is set so that a previously owned instance is
      // still freed by the setter; swapping these two lines would drop the old instance without
      // freeing it.
      ObjectIntPtr = pointer;
      // Nothing in this class sets tempIntPtr back to false, so once set, neither later
      // assignments nor Dispose free any pointer held by this object.
      tempIntPtr = true;
    }

    /// <summary>
    /// Checks if object is a elementary type like bool, char, unit8-unit64, int8-int64, float, double.
    /// </summary>
    /// <returns>Returns true if type is a elementary type.</returns>
    /// <exception cref="PlciDotNet.Exception.RecoverablePlciException">When pointer of this object was zero.</exception>
    public bool IsElementary( )
    {
      // Each query checks for a zero pointer before the native call, so an instance used after
      // Dispose throws instead of passing zero into the bridge.
      Common.ThrowExceptionIfPointerZero( ObjectIntPtr, "CObject" );

      return CObjectIsElementary( ObjectIntPtr );
    }

    /// <summary>
    /// Checks if object is a string type.
    /// </summary>
    /// <returns>Returns true if type is a std::string.</returns>
    /// <exception cref="PlciDotNet.Exception.RecoverablePlciException">When pointer of this object was zero.</exception>
    public bool IsString( )
    {
      Common.ThrowExceptionIfPointerZero( ObjectIntPtr, "CObject" );

      return CObjectIsString( ObjectIntPtr );
    }

    /// <summary>
    /// Checks if object is an value type.
    /// </summary>
    /// <returns>Returns true if type is an value type.</returns>
    /// <exception cref="PlciDotNet.Exception.RecoverablePlciException">When pointer of this object was zero.</exception>
    public bool IsValueType( )
    {
      Common.ThrowExceptionIfPointerZero( ObjectIntPtr, "CObject" );

      return CObjectIsValueType( ObjectIntPtr );
    }

    /// <summary>
    /// Checks if object is an array type.
    /// </summary>
    /// <returns>Returns true if type is an array.</returns>
    /// <exception cref="PlciDotNet.Exception.RecoverablePlciException">When pointer of this object was zero.</exception>
    public bool IsArray( )
    {
      Common.ThrowExceptionIfPointerZero( ObjectIntPtr, "CObject" );

      return CObjectIsArray( ObjectIntPtr );
    }

    /// <summary>
    /// Checks if object is an array with elementary types like bool, char, unit8-unit64, int8-int64, float, double.
    /// </summary>
    /// <returns>Returns true if object is an array with elementary types.</returns>
    /// <exception cref="PlciDotNet.Exception.RecoverablePlciException">When pointer of this object was zero.</exception>
    public bool IsElementaryArray( )
    {
      Common.ThrowExceptionIfPointerZero( ObjectIntPtr, "CObject" );

      return CObjectIsElementaryArray( ObjectIntPtr );
    }

    /// <summary>
    /// Checks if object is an array with std::string elements.
    /// </summary>
    /// <returns>Returns true if object is an array with std::string elements.</returns>
    /// <exception cref="PlciDotNet.Exception.RecoverablePlciException">When pointer of this object was zero.</exception>
    public bool IsStringArray( )
    {
      Common.ThrowExceptionIfPointerZero( ObjectIntPtr, "CObject" );

      return CObjectIsStringArray( ObjectIntPtr );
    }

    /// <summary>
    /// Checks if object is an array with char* elements.
    /// </summary>
    /// <returns>Returns true if type is an array with char* elements.</returns>
    /// <exception cref="PlciDotNet.Exception.RecoverablePlciException">When pointer of this object was zero.</exception>
    public bool IsStringPtrArray( )
    {
      Common.ThrowExceptionIfPointerZero( ObjectIntPtr, "CObject" );

      return CObjectIsStringPtrArray( ObjectIntPtr );
    }

    /// <summary>
    /// Returns the type of this object.
    /// </summary>
    /// <returns></returns>
    /// <exception cref="PlciDotNet.Exception.RecoverablePlciException">When pointer of this object was zero.</exception>
    public MetaElementType GetMetaElementType( )
    {
      Common.ThrowExceptionIfPointerZero( ObjectIntPtr, "CObject" );

      // The native Int32 is truncated to its low 8 bits before the enum cast, so 261 becomes 5 and
      // -1 becomes 255.
      return ( MetaElementType )( Byte )CObjectGetType( ObjectIntPtr );
    }

    /// <summary>
    /// Returns the array type of this object. If this is not an array, it returns <see cref="PlciDotNet.Types.MetaElementType.INVALID">INVALID</see>.
    /// </summary>
    /// <returns></returns>
    /// <exception cref="PlciDotNet.Exception.RecoverablePlciException">When pointer of this object was zero.</exception>
    public MetaElementType GetMetaElementArrayType( )
    {
      Common.ThrowExceptionIfPointerZero( ObjectIntPtr, "CObject" );

      // The same 8-bit truncation applies as in GetMetaElementType.
      return ( MetaElementType )( Byte )CObjectGetArrayType( ObjectIntPtr );
    }

    /// <summary>
    /// Returns the value of this object. If the type is a string object you get the stored string encoding.
    /// In this case you need to have a look on <see cref="GetEncoding"/>.
    /// </summary>
    /// <typeparam name="T">Type information which will returned.</typeparam>
    /// <returns>Value of this object.</returns>
    public T GetValue<T>( )
    {
      Common.ThrowExceptionIfPointerZero( ObjectIntPtr, "CObject" );

      object retVal = null;

      // Matching is on the simple type name, so T must be one of the listed framework types or
      // CObject; any other T falls through to default.
      switch ( typeof( T ).Name )
      {
        case "Boolean":
          retVal = CObjectGetValueBool( ObjectIntPtr );
          break;
        case "Char":
          retVal = CObjectGetValueChar( ObjectIntPtr );
          break;
        case "Byte":
          retVal = CObjectGetValueByte( ObjectIntPtr );
          break;
        case "SByte":
          retVal = CObjectGetValueInt8( ObjectIntPtr );
          break;
        case "Int16":
          retVal = CObjectGetValueInt16( ObjectIntPtr );
          break;
        case "UInt16":
          retVal = CObjectGetValueUInt16( ObjectIntPtr );
          break;
        case "Int32":
          retVal = CObjectGetValueInt32( ObjectIntPtr );
          break;
        case "UInt32":
          retVal = CObjectGetValueUInt32( ObjectIntPtr );
          break;
        case "Int64":
          Int64 value4 = 0;
          CObjectGetValueInt64( ObjectIntPtr, ref value4 );
          retVal = value4;
          break;
        case "UInt64":
          UInt64 value5 = 0;
          CObjectGetValueUInt64( ObjectIntPtr, ref value5 );
          retVal = value5;
          break;
        case "Single":
          Single value6 = 0;
          CObjectGetValueFloat( ObjectIntPtr, ref value6 );
          retVal = value6;
          break;
        case "Double":
          Double value7 = 0;
          CObjectGetValueDouble( ObjectIntPtr, ref value7 );
          retVal = value7;
          break;
        case "String":
        {
          // The stored encoding decides which native getter is used: UTF-16 text is read as a
          // null-terminated wide string, and all other encodings as a pointer plus a byte count.
          EncodingType encoding = this.GetEncoding( );
          IntPtr pointer;
          String data;

          if ( encoding == EncodingType.Utf16 )
          {
            CObjectGetString( ObjectIntPtr, out pointer );
            data = Marshal.PtrToStringUni( pointer );
          }
          else
          {
            int length;
            CObjectGetByteString( ObjectIntPtr, out pointer, out length );
            data = GetString( pointer, length, encoding );
          }
          // Native text may carry trailing NUL padding; it is cut at the first NUL, so "AB\0\0"
          // becomes "AB".
          retVal = FormatStringEnd( data );
          break;
        }
        case "CObject":
        {
          // The new wrapper shares this object's pointer without owning it, so disposing it frees
          // nothing, and it stays usable only while this object still holds that instance.
          retVal = new CObject( ObjectIntPtr );
          break;
        }
        default:
          break;
      }

      // A CObject is not IConvertible, so ChangeType returns it unchanged because it already has
      // type T. For a type with no case, retVal stays null: ChangeType then returns null for
      // reference types and throws InvalidCastException for value types.
      return ( T )Convert.ChangeType( retVal, typeof( T ), NumberFormatInfo.InvariantInfo );
    }

    /// <summary>
    /// Returns the encoding of string object in CObject instance.
    /// </summary>
    /// <returns>Encoding of std::string object in CObject.</returns>
    public EncodingType GetEncoding( )
    {
      Common.ThrowExceptionIfPointerZero( ObjectIntPtr, "CObject" );

      int encoding = CObjectGetEncoding( ObjectIntPtr );

      // Enum.Parse accepts a numeric string even if no member has that value, so an unknown native
      // code gives an unnamed EncodingType instead of throwing. Invariant culture keeps the digits
      // and minus sign independent of the thread culture.
      return ( EncodingType )Enum.Parse( typeof( EncodingType ), encoding.ToString( CultureInfo.InvariantCulture ), false );
    }

    /// <summary>
    /// Copies a native byte string into a <see cref="System.String"/>.
    /// </summary>
    /// <param name="pointer">Pointer to the native bytes.</param>
    /// <param name="length">Number of bytes.</param>
    /// <param name="encoding">Encoding of the bytes.</param>
    /// <returns>The decoded string, or an empty string if there is no data.</returns>
    private string GetString( IntPtr pointer, int length, EncodingType encoding )
    {
      string result = String.Empty;

      // A zero pointer or a length of zero or less yields an empty string without copying, so an
      // unset native string reads back as empty.
      if ( pointer != IntPtr.Zero && length > 0 )
      {
        Byte[] buffer = new Byte[length];
        Marshal.Copy( pointer, buffer, 0, length );

        if ( encoding == EncodingType.Utf8 )
        {
          result = System.Text.Encoding.UTF8.GetString( buffer, 0, length );
        }
        else
        {
          result = System.Text.Encoding.UTF8.GetString( buffer, 0, length );
        }
      }

      return result;
    }

    /// <summary>
    /// Cuts the string at the first null character.
    /// </summary>
    /// <param name="data">String to format.</param>
    /// <returns>The string up to the first null character.</returns>
    private string FormatStringEnd( string data )
    {
      // A null or empty string is returned as is, and a leading NUL yields an empty string, so
      // "\0AB" becomes "".
      if ( !String.IsNullOrEmpty( data ) && data.Contains( "\0" ) )
      {
        return data.Substring( 0, data.IndexOf( '\0' ) );
      }

      return data;
    }

    /// <summary>
    /// Converts <see cref="System.Object"/> into <see cref="CObject"/>.
    /// </summary>
    /// <param name="value"><see cref="System.Object"/> to convert.</param>
    /// <exception cref="PlciDotNet.Exception.PlciException">If type is unsupported. The message contains the type name.</exception>
    /// <exception cref="PlciDotNet.Exception.RecoverablePlciException">When the input data is null.</exception>
    public void SetValue( object value )
    {
      // UTF-8 is the default encoding; it only matters when value is a string.
      SetValue( value, EncodingType.Utf8 );
    }

    /// <summary>
    /// Converts <see cref="System.Object"/> into <see cref="CObject"/>.
    /// </summary>
    /// <param name="value"><see cref="System.Object"/> to convert.</param>
    /// <param name="encoding">Needed, if a <see cref="System.String"/> will store in <see cref="CObject"/>.</param>
    /// <exception cref="PlciDotNet.Exception.PlciException">If type is unsupported. The message contains the type name.</exception>
    /// <exception cref="PlciDotNet.Exception.RecoverablePlciException">When the input data is null.</exception>
    public void SetValue( object value, EncodingType encoding )
    {
      Common.ThrowExceptionIfPointerZero( ObjectIntPtr, "CObject" );

      // This check runs after the pointer check, so a disposed instance reports the zero pointer
      // even when value is also null.
      if ( value == null )
      {
        throw new RecoverablePlciException( "The parameter value was null!" );
      }

      // The runtime type name is matched, so a boxed int is matched by "Int32", while an enum
      // value carries the enum's own name, is not matched by its underlying type, and throws.
      switch ( value.GetType( ).Name )
      {
        case "Boolean":
        {
          Boolean data = ( Boolean )value;
          CObjectSetValueBool( ObjectIntPtr, data );
          break;
        }
        case "Char":
        {
          Char data = ( Char )value;
          CObjectSetValueChar( ObjectIntPtr, data );
          break;
        }
        case "Byte":
        {
          Byte data = ( Byte )value;
          CObjectSetValueByte( ObjectIntPtr, data );
          break;
        }
        case "SByte":
        {
          SByte data = ( SByte )value;
          CObjectSetValueInt8( ObjectIntPtr, data );
          break;
        }
        case "Int16":
        {
          Int16 data = ( Int16 )value;
          CObjectSetValueInt16( ObjectIntPtr, data );
          break;
        }
        case "UInt16":
        {
          UInt16 data = ( UInt16 )value;
          CObjectSetValueUInt16( ObjectIntPtr, data );
          break;
        }
        case "Int32":
        {
          Int32 data = ( Int32 )value;
          CObjectSetValueInt32( ObjectIntPtr, data );
          break;
        }
        case "UInt32":
        {
          UInt32 data = ( UInt32 )value;
          CObjectSetValueUInt32( ObjectIntPtr, data );
          break;
        }
        case "Int64":
        {
          Int64 data = ( Int64 )value;
          CObjectSetValueInt64( ObjectIntPtr, data );
          break;
        }
        case "UInt64":
        {
          UInt64 data = ( UInt64 )value;
          CObjectSetValueUInt64( ObjectIntPtr, data );
          break;
        }
        case "Single":
        {
          Single data = ( Single )value;
          CObjectSetValueFloat( ObjectIntPtr, data );
          break;
        }
        case "Double":
        {
          Double data = ( Double )value;
          CObjectSetValueDouble( ObjectIntPtr, data );
          break;
        }
        case "String":
        {
          String data = ( String )value;
          // data is typed String, so overload resolution picks the private String overload instead
          // of this method; passing it as object would recurse forever.
          SetValue( data, encoding );
          break;
        }
        // Only a value whose runtime type is exactly named Object reaches this case; a CObject
        // passed in has the name "CObject", goes to default and throws.
        case "Object":
        {
          CObject data = Common.ObjectToCObject( value );
          if ( data != null )
          {
            // The object's own native instance is freed here if it is owned, and is replaced by
            // the converted instance, which this object never frees.
            this.SetTempObjectIntPtr( data.ObjectIntPtr );
          }
          break;
        }
        default:
          throw new PlciException( String.Format( "Type \"{0}\" is not supported.", value.GetType( ).Name ) );
      }
    }

    /// <summary>
    /// Changes the value in <see cref="CObject"/>.
    /// </summary>
    /// <param name="value"><see cref="System.String"/> with new value.</param>
    /// <param name="encoding">Encoding in which the <see cref="System.String"/> will set in <see cref="CObject"/>.</param>
    private void SetValue( String value, EncodingType encoding )
    {
      Common.ThrowExceptionIfPointerZero( ObjectIntPtr, "CObject" );

      if ( encoding == EncodingType.Utf16 )
      {
        // The marshaler passes a null-terminated UTF-16 copy that is valid only for the duration
        // of this call.
        CObjectSetString( ObjectIntPtr, value );
      }
      else if ( encoding == EncodingType.Utf8 )
      {
        // The text goes over as raw bytes with an explicit length and no terminator, so "Hé" is
        // sent as 3 bytes with a length of 3. The encoding goes over as its numeric enum value, so
        // the enum numbers must match those of the bridge.
        Byte[] data = System.Text.Encoding.UTF8.GetBytes( value );
        CObjectSetByteString( ObjectIntPtr, data, data.Length, ( int )encoding );
      }
      else
      {
        Byte[] data = System.Text.Encoding.UTF8.GetBytes( value );
        CObjectSetByteString( ObjectIntPtr, data, data.Length, ( int )encoding );
      }
    }

    /// <summary>
    /// Returns the number of elements in CObject if the type is array else -1.
    /// </summary>
    /// <returns>If the type is array, it returns the size of array, otherwise -1.</returns>
    public int GetArrayLength( )
    {
      return CObjectGetArrayLength( ObjectIntPtr );
    }

    /// <summary>
    /// Sets an alocated array in input list.
    /// </summary>
    /// <param name="data"><see cref="System.Object"/> with array.</param>
    public void SetArray( object data )
    {
      SetArray( data, EncodingType.Utf8 );
    }

    /// <summary>
    /// Stores an array in this <see cref="CObject"/>.
    /// </summary>
    /// <param name="data">List with a valid array type, like int, float, byte...</param>
    /// <param name="encoding">Needed, if a string will set in <see cref="CObject"/>.</param>
    /// <exception cref="PlciDotNet.Exception.PlciException">If type is unsupported. The message contains the type name.</exception>
    internal void SetArray( object data, EncodingType encoding )
    {
      Common.ThrowExceptionIfPointerZero( ObjectIntPtr, "CObject" );

      if ( data == null )
      {
        throw new RecoverablePlciException( "There is no valid data have been found." );
      }

      string elementName;

      //the element type is taken from the array or list type
      if ( data.GetType( ).IsArray )
      {
        // The element name comes from the array type, so int[] gives "Int32", while a jagged
        // int[][] gives "Int32[]" and throws in default.
        elementName = data.GetType( ).GetElementType( ).Name;
      }
      else if ( data is System.Collections.IList )
      {
        // The element name comes from the indexer's declared type, so List<double> gives "Double",
        // while a non-generic ArrayList gives "Object" and throws.
        elementName = data.GetType( ).GetProperty( "Item" ).PropertyType.Name;
      }
      else
      {
        // A string is neither an array nor an IList and ends up here.
        throw new PlciException( String.Format( "Type \"{0}\" is not supported.", data.GetType( ).Name ) );
      }

      switch ( elementName )
      {
        case "Boolean":
        {
          CArray<bool> cArray = Common.GenericListToCArray<bool>( data );
          CObjectSetArrayBool( ObjectIntPtr, cArray.ObjectIntPtr );
          break;
        }
        case "Char":
        {
          CArray<char> cArray = Common.GenericListToCArray<char>( data );
          CObjectSetArrayChar( ObjectIntPtr, cArray.ObjectIntPtr );
          break;
        }
        case "Byte":
        {
          CArray<Byte> cArray = Common.GenericListToCArray<Byte>( data );
          CObjectSetArrayByte( ObjectIntPtr, cArray.ObjectIntPtr );
          break;
        }
        case "SByte":
        {
          CArray<SByte> cArray = Common.GenericListToCArray<SByte>( data );
          CObjectSetArrayInt8( ObjectIntPtr, cArray.ObjectIntPtr );
          break;
        }
        case "Int16":
        {
          CArray<Int16> cArray = Common.GenericListToCArray<Int16>( data );
          CObjectSetArrayInt16( ObjectIntPtr, cArray.ObjectIntPtr );
          break;
        }
        case "UInt16":
        {
          CArray<UInt16> cArray = Common.GenericListToCArray<UInt16>( data );
          CObjectSetArrayUInt16( ObjectIntPtr, cArray.ObjectIntPtr );
          break;
        }
        case "Int32":
        {
          CArray<Int32> cArray = Common.GenericListToCArray<Int32>( data );
          CObjectSetArrayInt32( ObjectIntPtr, cArray.ObjectIntPtr );
          break;
        }
        case "UInt32":
        {
          CArray<UInt32> cArray = Common.GenericListToCArray<UInt32>( data );
          CObjectSetArrayUInt32( ObjectIntPtr, cArray.ObjectIntPtr );
          break;
        }
        case "Int64":
        {
          CArray<Int64> cArray = Common.GenericListToCArray<Int64>( data );
          CObjectSetArrayInt64( ObjectIntPtr, cArray.ObjectIntPtr );
          break;
        }
        case "UInt64":
        {
          CArray<UInt64> cArray = Common.GenericListToCArray<UInt64>( data );
          CObjectSetArrayUInt64( ObjectIntPtr, cArray.ObjectIntPtr );
          break;
        }
        case "Single":
        {
          CArray<Single> cArray = Common.GenericListToCArray<Single>( data );
          CObjectSetArrayFloat( ObjectIntPtr, cArray.ObjectIntPtr );
          break;
        }
        case "Double":
        {
          CArray<Double> cArray = Common.GenericListToCArray<Double>( data );
          CObjectSetArrayDouble( ObjectIntPtr, cArray.ObjectIntPtr );
          break;
        }
        case "String":
        {
          CArray<String> cArray = Common.GenericListToCArray<String>( data );
          CObjectSetArrayString( ObjectIntPtr, cArray.ObjectIntPtr );
          break;
        }
        case "CObject":
        {
          CArray<CObject> cArray = Common.GenericListToCArray<CObject>( data );
          CObjectSetArrayCObject( ObjectIntPtr, cArray.ObjectIntPtr );
          break;
        }
        default:
          throw new PlciException( String.Format( "Type \"{0}\" is not supported.", elementName ) );
      }
    }

    /// <summary>
    /// Returns the stored array in CObject.
    /// </summary>
    /// <typeparam name="T">Elemnt type of array.</typeparam>
    /// <returns>A <see cref="System.Collections.Generic.IList{T}"/> with elements.</returns>
    public IList<T> GetArray<T>( )
    {
      Common.ThrowExceptionIfPointerZero( ObjectIntPtr, "CObject" );

      IntPtr pointer;

      // There is no Char case, so GetArray<char> throws even though SetArray accepts char arrays.
      // An unsupported T throws before any native call.
      switch ( typeof( T ).Name )
      {
        case "Boolean":
          pointer = CObjectGetArrayBool( ObjectIntPtr );
          break;
        case "Byte":
          pointer = CObjectGetArrayByte( ObjectIntPtr );
          break;
        case "SByte":
          pointer = CObjectGetArrayInt8( ObjectIntPtr );
          break;
        case "Int16":
          pointer = CObjectGetArrayInt16( ObjectIntPtr );
          break;
        case "UInt16":
          pointer = CObjectGetArrayUInt16( ObjectIntPtr );
          break;
        case "Int32":
          pointer = CObjectGetArrayInt32( ObjectIntPtr );
          break;
        case "UInt32":
          pointer = CObjectGetArrayUInt32( ObjectIntPtr );
          break;
        case "Int64":
          pointer = CObjectGetArrayInt64( ObjectIntPtr );
          break;
        case "UInt64":
          pointer = CObjectGetArrayUInt64( ObjectIntPtr );
          break;
        case "Single":
          pointer = CObjectGetArrayFloat( ObjectIntPtr );
          break;
        case "Double":
          pointer = CObjectGetArrayDouble( ObjectIntPtr );
          break;
        case "String":
          pointer = CObjectGetArrayString( ObjectIntPtr );
          break;
        case "CObject":
          pointer = CObjectGetArrayCObject( ObjectIntPtr );
          break;
        default:
          throw new PlciException( String.Format( "Type \"{0}\" is not supported.", typeof( T ).Name ) );
      }

      CArray<T> cArray = new CArray<T>( pointer, true );

      return cArray.CArrayToIList( );
    }

    /// <summary>
    /// Returns the <see cref="CObject"/> type.
    /// </summary>
    /// <returns></returns>
    public override string ToString( )
    {
      // Because this reads the native type, ToString throws once the instance is disposed.
      return GetMetaElementType( ).ToString( );
    }

    /// <summary>
    /// Frees the memory used by the object.
    /// </summary>
    public void Dispose( )
    {
      Dispose( true );
      // The finalizer is suppressed because the native instance has already been released; it
      // would only find the disposed flag set.
      GC.SuppressFinalize( this );
    }

    /// <summary>
    /// Frees the memory used by the object.
    /// </summary>
    /// <param name="disposing">Indicate if method was called by programm.</param>
    protected virtual void Dispose( bool disposing )
    {
      // Repeated calls to Dispose are a no-op, and the finalizer does nothing after an explicit
      // Dispose.
      if ( disposed )
        return;

      // The pointer is released through the setter, so an owned instance is freed and a non-owned
      // one is only forgotten. The finalizer takes this same path, so the native dispose can run
      // on the finalizer thread.
      ObjectIntPtr = IntPtr.Zero;

      disposed = true;
    }
    #endregion Methodes
  }
}
