using System;
using System.Collections.Generic;
using RenbeTo.PlciDotNet.Exception;

namespace RenbeTo.PlciDotNet.Internal
{
    /// <summary>
    /// Managed wrapper of a native container (CArrayImport) of bool, char, the integer types,
    /// float, double, string (CString elements) or CObject. A container this object created is
    /// freed on Dispose; one taken from a pointer with temp set is only read.
    /// </summary>
    public class CArray<T> : IDisposable
    {
        private readonly bool tempIntPtr;
        private bool disposed;

        /// <summary>Creates an empty native container.</summary>
        public CArray()
        {
            switch (typeof(T).Name)
            {
                case "Boolean": ObjectIntPtr = CArrayImport.CArrayCreateInstanceBoolean(); break;
                case "Char": ObjectIntPtr = CArrayImport.CArrayCreateInstanceChar(); break;
                case "Byte": ObjectIntPtr = CArrayImport.CArrayCreateInstanceByte(); break;
                case "SByte": ObjectIntPtr = CArrayImport.CArrayCreateInstanceSByte(); break;
                case "Int16": ObjectIntPtr = CArrayImport.CArrayCreateInstanceInt16(); break;
                case "UInt16": ObjectIntPtr = CArrayImport.CArrayCreateInstanceUInt16(); break;
                case "Int32": ObjectIntPtr = CArrayImport.CArrayCreateInstanceInt32(); break;
                case "UInt32": ObjectIntPtr = CArrayImport.CArrayCreateInstanceUInt32(); break;
                case "Int64": ObjectIntPtr = CArrayImport.CArrayCreateInstanceInt64(); break;
                case "UInt64": ObjectIntPtr = CArrayImport.CArrayCreateInstanceUInt64(); break;
                case "Single": ObjectIntPtr = CArrayImport.CArrayCreateInstanceFloat(); break;
                case "Double": ObjectIntPtr = CArrayImport.CArrayCreateInstanceDouble(); break;
                case "String": ObjectIntPtr = CArrayImport.CArrayCreateInstanceCString(); break;
                case "CObject": ObjectIntPtr = CArrayImport.CArrayCreateInstanceCObject(); break;
                default: throw new PlciException(string.Format("Type \"{0}\" is not supported.", typeof(T).Name));
            }
        }

        /// <summary>Creates a native container holding the values.</summary>
        public CArray(IEnumerable<T> values)
            : this()
        {
            foreach (T value in values)
                PushBack(value);
        }

        /// <summary>Wraps a native container; with temp set it is not freed here.</summary>
        public CArray(IntPtr pointer, bool temp)
        {
            ObjectIntPtr = pointer;
            tempIntPtr = temp;
        }

        ~CArray()
        {
            Dispose(false);
        }

        public IntPtr ObjectIntPtr { get; private set; }

        /// <summary>Number of elements.</summary>
        public int Size
        {
            get
            {
                Common.ThrowExceptionIfPointerZero(ObjectIntPtr, "CArray");
                IntPtr p = ObjectIntPtr;
                switch (typeof(T).Name)
                {
                    case "Boolean": return (int)CArrayImport.CArrayGetSizeBoolean(p);
                    case "Char": return (int)CArrayImport.CArrayGetSizeChar(p);
                    case "Byte": return (int)CArrayImport.CArrayGetSizeByte(p);
                    case "SByte": return (int)CArrayImport.CArrayGetSizeSByte(p);
                    case "Int16": return (int)CArrayImport.CArrayGetSizeInt16(p);
                    case "UInt16": return (int)CArrayImport.CArrayGetSizeUInt16(p);
                    case "Int32": return (int)CArrayImport.CArrayGetSizeInt32(p);
                    case "UInt32": return (int)CArrayImport.CArrayGetSizeUInt32(p);
                    case "Int64": return (int)CArrayImport.CArrayGetSizeInt64(p);
                    case "UInt64": return (int)CArrayImport.CArrayGetSizeUInt64(p);
                    case "Single": return (int)CArrayImport.CArrayGetSizeFloat(p);
                    case "Double": return (int)CArrayImport.CArrayGetSizeDouble(p);
                    case "String": return (int)CArrayImport.CArrayGetSizeCString(p);
                    default: return (int)CArrayImport.CArrayGetSizeCObject(p);
                }
            }
        }

        /// <summary>The element at index; a string or CObject element is copied into a new managed instance.</summary>
        public T GetElement(int index)
        {
            Common.ThrowExceptionIfPointerZero(ObjectIntPtr, "CArray");
            IntPtr p = ObjectIntPtr;
            uint i = (uint)index;
            object value;
            switch (typeof(T).Name)
            {
                case "Boolean": value = CArrayImport.CArrayGetElementBoolean(p, i); break;
                case "Char": value = CArrayImport.CArrayGetElementChar(p, i); break;
                case "Byte": value = CArrayImport.CArrayGetElementByte(p, i); break;
                case "SByte": value = CArrayImport.CArrayGetElementSByte(p, i); break;
                case "Int16": value = CArrayImport.CArrayGetElementInt16(p, i); break;
                case "UInt16": value = CArrayImport.CArrayGetElementUInt16(p, i); break;
                case "Int32": value = CArrayImport.CArrayGetElementInt32(p, i); break;
                case "UInt32": value = CArrayImport.CArrayGetElementUInt32(p, i); break;
                case "Int64": { long v = 0; CArrayImport.CArrayGetElementInt64(p, i, ref v); value = v; break; }
                case "UInt64": { ulong v = 0; CArrayImport.CArrayGetElementUInt64(p, i, ref v); value = v; break; }
                case "Single": { float v = 0; CArrayImport.CArrayGetElementFloat(p, i, ref v); value = v; break; }
                case "Double": { double v = 0; CArrayImport.CArrayGetElementDouble(p, i, ref v); value = v; break; }
                case "String":
                    using (var text = new CString())
                    {
                        value = CArrayImport.CArrayGetElementCString(p, i, text.ObjectIntPtr) ? text.GetString() : null;
                    }
                    break;
                default:
                    {
                        var element = new CObject();
                        value = CArrayImport.CArrayGetElementCObject(p, i, element.ObjectIntPtr) ? element : null;
                        break;
                    }
            }
            return (T)value;
        }

        /// <summary>The elements as a managed list.</summary>
        public IList<T> CArrayToIList()
        {
            var list = new List<T>();
            int size = Size;
            for (int i = 0; i < size; i++)
                list.Add(GetElement(i));
            return list;
        }

        private void PushBack(T value)
        {
            IntPtr p = ObjectIntPtr;
            object v = value;
            bool added;
            switch (typeof(T).Name)
            {
                case "Boolean": { bool x = (bool)v; added = CArrayImport.CArrayPushBackBoolean(p, ref x); break; }
                case "Char": { char x = (char)v; added = CArrayImport.CArrayPushBackChar(p, ref x); break; }
                case "Byte": { byte x = (byte)v; added = CArrayImport.CArrayPushBackByte(p, ref x); break; }
                case "SByte": { sbyte x = (sbyte)v; added = CArrayImport.CArrayPushBackSByte(p, ref x); break; }
                case "Int16": { short x = (short)v; added = CArrayImport.CArrayPushBackInt16(p, ref x); break; }
                case "UInt16": { ushort x = (ushort)v; added = CArrayImport.CArrayPushBackUInt16(p, ref x); break; }
                case "Int32": { int x = (int)v; added = CArrayImport.CArrayPushBackInt32(p, ref x); break; }
                case "UInt32": { uint x = (uint)v; added = CArrayImport.CArrayPushBackUInt32(p, ref x); break; }
                case "Int64": { long x = (long)v; added = CArrayImport.CArrayPushBackInt64(p, ref x); break; }
                case "UInt64": { ulong x = (ulong)v; added = CArrayImport.CArrayPushBackUInt64(p, ref x); break; }
                case "Single": { float x = (float)v; added = CArrayImport.CArrayPushBackFloat(p, ref x); break; }
                case "Double": { double x = (double)v; added = CArrayImport.CArrayPushBackDouble(p, ref x); break; }
                case "String":
                    using (var text = new CString((string)v))
                        added = CArrayImport.CArrayPushBackCString(p, text.ObjectIntPtr);
                    break;
                default: added = CArrayImport.CArrayPushBackCObject(p, ((CObject)v).ObjectIntPtr); break;
            }
            if (!added)
                throw new RecoverablePlciException("The value could not be added to the array!");
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;
            if (ObjectIntPtr != IntPtr.Zero && !tempIntPtr)
            {
                IntPtr p = ObjectIntPtr;
                switch (typeof(T).Name)
                {
                    case "Boolean": CArrayImport.CArrayDisposeInstanceBoolean(p); break;
                    case "Char": CArrayImport.CArrayDisposeInstanceChar(p); break;
                    case "Byte": CArrayImport.CArrayDisposeInstanceByte(p); break;
                    case "SByte": CArrayImport.CArrayDisposeInstanceSByte(p); break;
                    case "Int16": CArrayImport.CArrayDisposeInstanceInt16(p); break;
                    case "UInt16": CArrayImport.CArrayDisposeInstanceUInt16(p); break;
                    case "Int32": CArrayImport.CArrayDisposeInstanceInt32(p); break;
                    case "UInt32": CArrayImport.CArrayDisposeInstanceUInt32(p); break;
                    case "Int64": CArrayImport.CArrayDisposeInstanceInt64(p); break;
                    case "UInt64": CArrayImport.CArrayDisposeInstanceUInt64(p); break;
                    case "Single": CArrayImport.CArrayDisposeInstanceFloat(p); break;
                    case "Double": CArrayImport.CArrayDisposeInstanceDouble(p); break;
                    case "String": CArrayImport.CArrayDisposeInstanceCString(p); break;
                    default: CArrayImport.CArrayDisposeInstanceCObject(p); break;
                }
            }
            ObjectIntPtr = IntPtr.Zero;
            disposed = true;
        }
    }
}
