namespace RenbeTo.PlciDotNet
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using Internal;

    /// <summary>
    /// This class provides methods to retrieve information about an MetaElement 
    /// which is part of the remote metadata.
    /// This element can be an structure, an array, a bit, a string or an elementary type.   
    /// </summary>
    public class MetaElement : IDisposable
    {
        // Delete declaration of argument "[%i]" than substitution of argument "[{0}]". In this case, "{0}" is argument empty string.

        // This is a temporary solution before change PCT2 without of index argument.
        private const string PlaceHolderOld = "[%i]";  // This is old placeholder's format of PCT2 core DLL

        /// <summary>
        /// Each old marker in a path is replaced by this template with its "0" swapped for a
        /// running counter, so the braces stay in the result, e.g. "[{2}]".
        /// </summary>
        private const string PlaceHolderNew = "[{0}]"; // This is new placeholder's format of PCT2 core DLL

        /// <summary>
        /// Set once by Dispose(bool); any later call returns at once.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Contains the address of a C++ MetaElement class instance.
        /// </summary>
        private IntPtr metaElementPtr = IntPtr.Zero;

        /// <summary>
        /// Contains the address of a C++ MetaElement class instance,
        /// which has been retrieved by a call of getParent, getChild, getPreviousElement or getNextElement.
        /// </summary>
        private IntPtr tmpMetaElementPtr = IntPtr.Zero;

        /// <summary>
        /// Initializes a new instance of the MetaElement class.
        /// </summary>
        /// <param name="metaElementPtr">The C++ MetaElement pointer value.</param>
        public MetaElement(IntPtr metaElementPtr)
        {
            // The pointer is not checked here; the navigation methods only construct with a
            // non-zero pointer, but a public caller may pass any value.
            this.metaElementPtr = metaElementPtr;
        }

        /// <summary>
        /// Finalizes an instance of the MetaElement class.
        /// </summary>
        ~MetaElement()
        {
            // Cleanup does not depend on the flag, so finalization and Dispose do the same thing:
            // the pointer is cleared and nothing is released in the bridge.
            this.Dispose(disposing: false);
        }

        #region Functions (DllImports) of DLL for retrieving information about an MetaElement.        
        /// <summary>
        /// Every entry point uses Cdecl, which must match how PlciBridge.dll exports it; on a
        /// 32-bit process a mismatch unbalances the stack.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern MetaElementType MetaElementGetDataType(IntPtr metaElementPtr);

        /// <summary>
        /// The bridge hands back a pointer to UTF-8 bytes and their count in bytes; this wrapper
        /// copies them and never frees that buffer.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MetaElementGetInstancePath(IntPtr metaElementPtr, out IntPtr value, out int length);

        /// <summary>
        /// Marshalled as a one-byte bool, because the default bool marshalling expects a four-byte
        /// Win32 BOOL.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool MetaElementIsString(IntPtr metaElementPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool MetaElementIsStruct(IntPtr metaElementPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool MetaElementIsArray(IntPtr metaElementPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool MetaElementIsResource(IntPtr metaElementPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool MetaElementIsElementary(IntPtr metaElementPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool MetaElementIsValueType(IntPtr metaElementPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool MetaElementIsProgram(IntPtr metaElementPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool MetaElementIsTask(IntPtr metaElementPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool MetaElementIsOPC(IntPtr metaElementPtr);

        /// <summary>
        /// Array bounds come back as unsigned 32-bit values.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern uint MetaElementGetLowerBound(IntPtr metaElementPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern uint MetaElementGetUpperBound(IntPtr metaElementPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern uint MetaElementGetDataSize(IntPtr metaElementPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MetaElementGetArrayTypeName(IntPtr metaElementPtr, out IntPtr value, out int length);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I2)]
        private static extern short MetaElementGetBitPosition(IntPtr metaElementPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MetaElementGetTypeName(IntPtr metaElementPtr, out IntPtr value, out int length);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern uint MetaElementGetInstancePathDepth(IntPtr metaElementPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern uint MetaElementGetFieldAmount(IntPtr metaElementPtr);
        #endregion

        #region Functions (DllImports) of DLL for retrieving and moving between MetaElements.

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MetaElementGetName(IntPtr metaElementPtr, out IntPtr value, out int length);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MetaElementGetParent(IntPtr metaElementPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MetaElementGetChild(IntPtr metaElementPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MetaElementGetPreviousElement(IntPtr metaElementPtr);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MetaElementGetNextElement(IntPtr metaElementPtr);
        #endregion

        /// <summary>
        /// Gets the type of the data of this MetaElement.
        /// </summary>
        /// <returns>The data type of this MetaElement.</returns>
        public MetaElementType GetDataType()
        {
            // The native int is taken as the enum directly; values not defined in MetaElementType
            // pass through unchecked.
            MetaElementType metaElementDataType = MetaElementGetDataType(this.metaElementPtr);

            return metaElementDataType;
        }

        /// <summary>
        /// Gets the hierarchical path of this MetaElement.
        /// </summary>
        /// <returns>The hierarchical path of this MetaElement.</returns>
        public string GetInstancePath()
        {
            IntPtr pPath;
            int pLength;
            // The length is a byte count, not a character count, so the bytes are copied first and
            // then decoded as UTF-8; no terminator is expected.
            MetaElementGetInstancePath(this.metaElementPtr, out pPath, out pLength);

            byte[] tempArray = new byte[pLength];
            Marshal.Copy(pPath, tempArray, 0, pLength);
            string pathName = Encoding.UTF8.GetString(tempArray, 0, pLength);

            // Old index markers are rewritten before the path is returned, e.g. "Prog.arr[%i]"
            // comes back as "Prog.arr[{0}]".
            return ReplaceCppPlaceHolder(pathName);
        }

        /// <summary>
        /// Gets the parent MetaElement of this MetaElement.
        /// </summary>
        /// <returns>The parent MetaElement or null if this MetaElement has no parent MetaElement.</returns>
        public MetaElement GetParent()
        {
            // This field only keeps the pointer from the latest navigation call; the returned
            // wrapper holds its own copy, so later calls do not change earlier results.
            this.tmpMetaElementPtr = MetaElementGetParent(this.metaElementPtr);
            // A zero pointer means there is no parent and maps to null.
            if (this.tmpMetaElementPtr != IntPtr.Zero)
            {
                // Each call creates a new wrapper, so one native element can be wrapped several
                // times; disposing one wrapper leaves the others untouched.
                return new MetaElement(this.tmpMetaElementPtr);
            }

            return null;
        }

        /// <summary>
        /// Gets the first child of this MetaElement.
        /// </summary>
        /// <returns>The first child of this MetaElement or null if has has no child.</returns>
        public MetaElement GetChild()
        {
            this.tmpMetaElementPtr = MetaElementGetChild(this.metaElementPtr);
            // A zero pointer means there is no child and maps to null.
            if (this.tmpMetaElementPtr != IntPtr.Zero)
            {
                return new MetaElement(this.tmpMetaElementPtr);
            }

            return null;
        }

        /// <summary>
        /// Gets the previous MetaElement which belongs to the same parent as this MetaElement.
        /// </summary>
        /// <returns>The previous MetaElement or null.</returns>
        public MetaElement GetPreviousElement()
        {
            this.tmpMetaElementPtr = MetaElementGetPreviousElement(this.metaElementPtr);
            // A zero pointer means this is the first sibling and maps to null.
            if (this.tmpMetaElementPtr != IntPtr.Zero)
            {
                return new MetaElement(this.tmpMetaElementPtr);
            }
            
            return null;
        }

        /// <summary>
        /// Gets the next MetaElement which belongs to the same parent as this MetaElement.
        /// </summary>
        /// <returns>The next MetaElement or null.</returns>
        public MetaElement GetNextElement()
        {
            this.tmpMetaElementPtr = MetaElementGetNextElement(this.metaElementPtr);
            // A zero pointer means this is the last sibling and maps to null.
            if (this.tmpMetaElementPtr != IntPtr.Zero)
            {
                return new MetaElement(this.tmpMetaElementPtr);
            }
            
            return null;
        }

        /// <summary>
        /// Gets the name of this MetaElement.
        /// </summary>
        /// <returns>The name of this MetaElement.</returns>
        public string GetName()
        {
            IntPtr pName;
            int pLength;
            // Unlike GetInstancePath, the name is returned without placeholder substitution.
            MetaElementGetName(this.metaElementPtr, out pName, out pLength);

            byte[] tempArray = new byte[pLength];
            Marshal.Copy(pName, tempArray, 0, pLength);
            string Name = Encoding.UTF8.GetString(tempArray, 0, pLength);

            return Name;
        }

        public uint GetFieldAmount()
        {
            return MetaElementGetFieldAmount(this.metaElementPtr);
        }

        public uint GetInstancePathDepth()
        {
            return MetaElementGetInstancePathDepth(this.metaElementPtr);
        }

        /// <summary>
        /// Gets the type name of this MetaElement.
        /// </summary>
        /// <returns>The name of this MetaElement type.</returns>
        public string GetTypeName()
        {
            IntPtr pName;
            int pLength;
            MetaElementGetTypeName(this.metaElementPtr, out pName, out pLength);

            byte[] tempArray = new byte[pLength];
            Marshal.Copy(pName, tempArray, 0, pLength);
            string Name = Encoding.UTF8.GetString(tempArray, 0, pLength);

            return Name;
        }

        public short GetBitPosition()
        {
            return MetaElementGetBitPosition(this.metaElementPtr);
        }

        public string GetArrayTypeName()
        {
            IntPtr pTypeName;
            int pLength;
            MetaElementGetArrayTypeName(this.metaElementPtr, out pTypeName, out pLength);

            byte[] tempArray = new byte[pLength];
            Marshal.Copy(pTypeName, tempArray, 0, pLength);
            string typeName = Encoding.UTF8.GetString(tempArray, 0, pLength);

            return typeName;
        }

        public uint GetDataSize()
        {
            return MetaElementGetDataSize(this.metaElementPtr);
        }

        public uint GetUpperBound()
        {
            return MetaElementGetUpperBound(this.metaElementPtr);
        }

        public uint GetLowerBound()
        {
            return MetaElementGetLowerBound(this.metaElementPtr);
        }

        /// <summary>
        /// Indicates if this MetaElement is a task.
        /// </summary>
        /// <returns>True ... This MetaElement is a task. False ... This MetaElement is not a task.</returns>
        public bool IsTask()
        {
            return MetaElementIsTask(this.metaElementPtr);
        }

        /// <summary>
        /// Indicates if this MetaElement is a program.
        /// </summary>
        /// <returns>True ... This MetaElement is a program. False ... This MetaElement is not a program.</returns>
        public bool IsProgram()
        {
            return MetaElementIsProgram(this.metaElementPtr);
        }

        /// <summary>
        /// Indicates if this MetaElement is elementary data type.
        /// </summary>
        /// <returns>True ... This MetaElement is a elementary data type. False ... This MetaElement is not a elementary data type.</returns>
        public bool IsElementary()
        {
            return MetaElementIsElementary(this.metaElementPtr);
        }

        /// <summary>
        /// Indicates if this MetaElement of value type.
        /// </summary>
        /// <returns>True ... This MetaElement of value type. False ... This MetaElement not of value type.</returns>
        public bool IsValueType()
        {
            return MetaElementIsValueType(this.metaElementPtr);
        }

        /// <summary>
        /// Indicates if this MetaElement is a resource.
        /// </summary>
        /// <returns>True ... This MetaElement is a resource. False ... This MetaElement is not a resource.</returns>
        public bool IsResource()
        {
            return MetaElementIsResource(this.metaElementPtr);
        }

        /// <summary>
        /// Indicates if this MetaElement is an array.
        /// </summary>
        /// <returns>True ... This MetaElement is an array. False ... This MetaElement is not an array.</returns>
        public bool IsArray()
        {
            return MetaElementIsArray(this.metaElementPtr);
        }

        /// <summary>
        /// Indicates if this MetaElement is a structure.
        /// </summary>
        /// <returns>True ... This MetaElement is a structure. False ... This MetaElement is not a structure.</returns>
        public bool IsStruct()
        {
            return MetaElementIsStruct(this.metaElementPtr);
        }

        /// <summary>
        /// Indicates if this MetaElement is a string.
        /// </summary>
        /// <returns>True ... This MetaElement is a string. False ... This MetaElement is not a string.</returns>
        public bool IsString()
        {
            return MetaElementIsString(this.metaElementPtr);
        }

        /// <summary>
        /// Indicates the element from an OPC.
        /// </summary>
        /// <returns>True ... if this MetaElement is a OPC. False ... if this MetaElement is not a OPC</returns>
        public bool IsOPC()
        {
            return MetaElementIsOPC(this.metaElementPtr);
        }
        
        /// <summary>
        /// Releases all resources used by this MetaElement.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all resources used by this MetaElement.
        /// </summary>
        /// <param name="disposing">True ... release all resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            // Only the managed pointer is cleared; no bridge function is called, so this class
            // does not release the native element. Calls after Dispose pass a zero pointer to the
            // bridge.
            this.metaElementPtr = IntPtr.Zero;

            this.disposed = true;
        }

        private static string ReplaceCppPlaceHolder(string inputString)
        {
            // Null and empty input are returned unchanged.
            if (!string.IsNullOrEmpty(inputString))
            {
                if (inputString.Contains(PlaceHolderOld))
                {
                    // count numbers the markers in order of appearance, starting at 0. Example:
                    // "Prog.arr[%i].sub[%i]" becomes "Prog.arr[{0}].sub[{1}]".
                    int count = 0;
                    int index = 0;

                    do
                    {
                        // Ordinal search for the exact marker. It resumes at the position of the
                        // inserted text, which cannot contain the old marker, so each marker is
                        // visited once.
                        index = inputString.IndexOf(PlaceHolderOld, index, StringComparison.Ordinal);
                        // IndexOf returns -1 once no marker remains, which ends the loop through
                        // the else branch.
                        if (index > 0)
                        {
                            // Delete old placeholder's format "[%i]"
                            inputString = inputString.Remove(index, PlaceHolderOld.Length);

                            // Substitute a new placeholder's format "[{0}]" with increment index value instance "[3]"
                            string tempString = PlaceHolderNew.Replace("0", count.ToString(CultureInfo.InvariantCulture));
                            // The inserted text is always longer than the four-character marker:
                            // "[{0}]" has five characters and "[{10}]" has six, so the string
                            // grows with each substitution.
                            inputString = inputString.Insert(index, tempString);

                            count += 1;
                        }
                        else
                        {
                            // All placeholders have been modified yet.
                            break;
                        }
                    } 
                    while (index < inputString.Length);
                }
            }
            return inputString;
        }
    }
}
