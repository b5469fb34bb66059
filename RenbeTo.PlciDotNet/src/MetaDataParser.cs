/*
 * Wraps a native metadata parser object: the constructor creates it, Init hands it a byte buffer,
 * and GetMetaRoot returns the parsed root as a MetaElement. Errors are tracked by the bridge's own
 * parser last-error state, which is reset before each call and checked after it.
 */
using System;
using System.Runtime.InteropServices;
using RenbeTo.PlciDotNet.Exception;
using RenbeTo.PlciDotNet.Internal;

namespace RenbeTo.PlciDotNet
{
	public class MetaDataParser : IDisposable
	{
		public MetaDataParser()
		{
			// The bridge creates the parser object here. The bool result is not checked, so the
			// pointer stays zero if creation fails.
			MetaDataParserGetObject(out this.metaDataParserPtr);
		}

		~MetaDataParser()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Unlike the Plci variant, these error functions take no parser handle, so the error state
		/// they read and clear is not tied to this instance.
		/// </summary>
		[DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
		static private extern void MetaDataParserGetLastError([MarshalAs(UnmanagedType.Struct)] ref PlciExceptionData lastError);

		[DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
		static private extern void MetaDataParserResetLastError();

		[DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		static private extern bool MetaDataParserGetObject(out IntPtr apiHandle);

		[DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
		static private extern void MetaDataParserDeleteObject(IntPtr apiHandle);

		[DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
		static private extern void MetaDataParserInit(IntPtr apiHandle, ref IntPtr metaData);

		[DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
		static private extern IntPtr MetaDataParserGetMetaRoot(IntPtr apiHandle);

		IntPtr metaDataParserPtr = IntPtr.Zero;

		public void Init(byte[] metaData)
		{
			// The managed bytes are wrapped in a CArray, and a reference to its native pointer is
			// what the bridge receives.
			CArray<byte> metaDataArray = new CArray<byte>(metaData);
			IntPtr metaDataArrayPtr = metaDataArray.ObjectIntPtr;
			this.ResetLastError();
			MetaDataParserInit(this.metaDataParserPtr, ref metaDataArrayPtr);
			this.CheckAndThrowError();
		}

		public MetaElement GetMetaRoot()
		{
			this.ResetLastError();
			IntPtr metaRootPtr = MetaDataParserGetMetaRoot(this.metaDataParserPtr);
			this.CheckAndThrowError();
			// The raw root pointer is wrapped as returned. No zero check happens here, beyond the
			// error check above.
			return new MetaElement(metaRootPtr);
		}

		internal PlciExceptionData GetLastError()
		{
			PlciExceptionData lastError = new PlciExceptionData();
			MetaDataParserGetLastError(ref lastError);
			return lastError;
		}

		internal void CheckAndThrowError()
		{
			if (this.GetLastError().Code != 0)
			{
				PlciException.ThrowSpecializedError(this.GetLastError());
			}
		}

		internal void ResetLastError()
		{
			MetaDataParserResetLastError();
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (this.disposed)
			{
				return;
			}

			// The parser object is freed at most once: the pointer is zeroed and the disposed flag
			// is set.
			if (this.metaDataParserPtr != IntPtr.Zero)
			{
				MetaDataParserDeleteObject(this.metaDataParserPtr);
				this.metaDataParserPtr = IntPtr.Zero;
			}
			this.disposed = true;
		}

		private bool disposed = false;
	}
}
