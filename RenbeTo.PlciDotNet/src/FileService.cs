/*
 * Wraps a native file service so callers can open, read, write, close and remove files through a
 * connected Plci. InitService must run first: it stores the Plci and obtains a native service
 * handle, and every later method passes both the connection's native pointer and that handle to
 * the bridge. Each operation takes the connection's LockObject, checks both pointers, clears the
 * connection's last error, calls the bridge and then throws if the bridge recorded an error.
 * OpenRead and OpenWrite return an int file handle that Read, Write and Close take back. Dispose
 * releases the native service handle.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using RenbeTo.PlciDotNet.Exception;
using RenbeTo.PlciDotNet.Internal;

namespace RenbeTo.PlciDotNet
{
	public class FileService : IService, IFileService, IDisposable
	{
		public FileService()
		{
			this.plcConnection = null;
		}

		~FileService()
		{
			this.Dispose(false);
		}

		[DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		static private extern bool FileServiceGetService(IntPtr plcHandle, out IntPtr serviceHandle);

		[DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
		static private extern void FileServiceDelete(IntPtr serviceHandle);

		[DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
		static private extern int FileServiceOpenRead(IntPtr plcHandle, IntPtr serviceHandle, byte[] fileName);

		[DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
		static private extern int FileServiceOpenWrite(IntPtr plcHandle, IntPtr serviceHandle, byte[] fileName);

		[DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		static private extern bool FileServiceRead(IntPtr plcHandle, IntPtr serviceHandle, int fileHandle, ref IntPtr data, int lengthToRead);

		[DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
		static private extern void FileServiceWrite(IntPtr plcHandle, IntPtr serviceHandle, int fileHandle, byte[] data, int lenght);

		[DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
		static private extern void FileServiceClose(IntPtr plcHandle, IntPtr serviceHandle, int fileHandle);

		[DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
		static private extern void FileServiceRemoveFile(IntPtr plcHandle, IntPtr serviceHandle, byte[] fileName);

		[DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I4)]
		static private extern uint FileServiceGetTransferPaketSize(IntPtr plcHandle, IntPtr serviceHandle);

		/// <summary>
		/// Native service handle filled in by FileServiceGetService. It is zero until InitService
		/// succeeds and again after Dispose, and while it is zero every operation throws through
		/// ThrowExceptionIfPointerZero.
		/// </summary>
		IntPtr plcFileServicePtr = IntPtr.Zero;
		Plci plcConnection;
		private bool disposed = false;

		/// <summary>
		/// Returns false, without throwing, when the Plci has no native instance yet or the bridge
		/// refuses to create the service. The Plci is stored first, so it stays assigned even on
		/// failure. A null argument fails on the PlcIntPtr access.
		/// </summary>
		public bool InitService(Plci plcHandle)
		{
			this.plcConnection = plcHandle;

			if (this.plcConnection.PlcIntPtr == IntPtr.Zero)
			{
				return false;
			}

			if (!FileServiceGetService(this.plcConnection.PlcIntPtr, out this.plcFileServicePtr))
			{
				return false;
			}

			return true;
		}

		public int OpenRead(string fileName)
		{
			Common.CheckPlciNotNull(this.plcConnection);
			// The lock is shared with the Plci and with every other service it hands out, so calls
			// from all of them are serialized. Disconnect zeroes PlcIntPtr under the same lock, so
			// the pointer checks below stay valid for the whole native call.
			lock (this.plcConnection.LockObject)
			{
				Common.ThrowExceptionIfPointerZero(this.plcFileServicePtr, "PlcFileService");
				Common.ThrowExceptionIfPointerZero(this.plcConnection.PlcIntPtr, "Plci");
				int ret;
				// Clearing the last error first means CheckAndThrowError reports only a failure of
				// this call, not one left over from an earlier call.
				this.plcConnection.ResetLastError();

				// The name goes out as UTF-8 with an explicit NUL appended, so the bridge receives
				// a terminated C string. For example, "a.txt" becomes 6 bytes.
				ret = FileServiceOpenRead(this.plcConnection.PlcIntPtr, this.plcFileServicePtr, System.Text.Encoding.UTF8.GetBytes(fileName + "\0"));
				this.plcConnection.CheckAndThrowError();
				return ret;
			}
		}
		public int OpenWrite(string fileName)
		{
			Common.CheckPlciNotNull(this.plcConnection);
			lock (this.plcConnection.LockObject)
			{
				Common.ThrowExceptionIfPointerZero(this.plcFileServicePtr, "PlcFileService");
				Common.ThrowExceptionIfPointerZero(this.plcConnection.PlcIntPtr, "Plci");
				int ret = 0;
				this.plcConnection.ResetLastError();
				ret = FileServiceOpenWrite(this.plcConnection.PlcIntPtr, this.plcFileServicePtr, System.Text.Encoding.UTF8.GetBytes(fileName + "\0"));
				this.plcConnection.CheckAndThrowError();
				return ret;
			}
		}
		public bool Read(int fileHandle, out byte[] data, int lengthToRead)
		{
			Common.CheckPlciNotNull(this.plcConnection);
			lock (this.plcConnection.LockObject)
			{
				// The bridge fills this array, and a reference to its native pointer is passed
				// below. The bytes are then copied out element by element.
				CArray<byte> extDataArray = new CArray<byte>();
				IntPtr extDataArrayPtr = extDataArray.ObjectIntPtr;
				Common.ThrowExceptionIfPointerZero(this.plcFileServicePtr, "PlcFileService");
				Common.ThrowExceptionIfPointerZero(this.plcConnection.PlcIntPtr, "Plci");
				bool ret = false;

				this.plcConnection.ResetLastError();
				ret = FileServiceRead(this.plcConnection.PlcIntPtr, this.plcFileServicePtr, fileHandle, ref extDataArrayPtr, lengthToRead);

				// The result length is the array's Size after the call, not lengthToRead. The
				// bytes are copied before the error check, so if the call failed the exception is
				// thrown and the caller never receives them.
				data = new byte[extDataArray.Size];
				for (int i = 0; i < extDataArray.Size; i++)
				{
					data[i] = extDataArray.GetElement(i);
				}

				this.plcConnection.CheckAndThrowError();

				return ret;
			}
		}
		public void Write(int fileHandle, byte[] data)
		{
			Common.CheckPlciNotNull(this.plcConnection);
			lock (this.plcConnection.LockObject)
			{
				Common.ThrowExceptionIfPointerZero(this.plcFileServicePtr, "PlcFileService");
				Common.ThrowExceptionIfPointerZero(this.plcConnection.PlcIntPtr, "Plci");
				this.plcConnection.ResetLastError();
				// The whole array is sent and its Length is passed as the count. A null array
				// fails here on data.Length, after the pointer checks but before the bridge is
				// called.
				FileServiceWrite(this.plcConnection.PlcIntPtr, this.plcFileServicePtr, fileHandle, data, data.Length);
				this.plcConnection.CheckAndThrowError();
			}
		}
		public void Close(int fileHandle)
		{
			Common.CheckPlciNotNull(this.plcConnection);
			lock (this.plcConnection.LockObject)
			{
				Common.ThrowExceptionIfPointerZero(this.plcFileServicePtr, "PlcFileService");
				Common.ThrowExceptionIfPointerZero(this.plcConnection.PlcIntPtr, "Plci");
				this.plcConnection.ResetLastError();
				FileServiceClose(this.plcConnection.PlcIntPtr, this.plcFileServicePtr, fileHandle);
				this.plcConnection.CheckAndThrowError();
			}
		}
		public void RemoveFile(string fileName)
		{
			Common.CheckPlciNotNull(this.plcConnection);
			lock (this.plcConnection.LockObject)
			{
				Common.ThrowExceptionIfPointerZero(this.plcFileServicePtr, "PlcFileService");
				Common.ThrowExceptionIfPointerZero(this.plcConnection.PlcIntPtr, "Plci");
				this.plcConnection.ResetLastError();
				FileServiceRemoveFile(this.plcConnection.PlcIntPtr, this.plcFileServicePtr, System.Text.Encoding.UTF8.GetBytes(fileName + "\0"));
				this.plcConnection.CheckAndThrowError();
			}
		}
		public uint GetTransferPaketSize()
		{
			Common.CheckPlciNotNull(this.plcConnection);
			lock (this.plcConnection.LockObject)
			{
				Common.ThrowExceptionIfPointerZero(this.plcFileServicePtr, "PlcFileService");
				Common.ThrowExceptionIfPointerZero(this.plcConnection.PlcIntPtr, "Plci");
				uint ret;
				this.plcConnection.ResetLastError();
				ret = FileServiceGetTransferPaketSize(this.plcConnection.PlcIntPtr, this.plcFileServicePtr);
				this.plcConnection.CheckAndThrowError();
				return ret;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The disposed flag makes repeated calls do nothing. The service handle is freed whether
		/// the call comes from Dispose or from the finalizer. It is zeroed afterwards, so any later
		/// operation throws instead of passing a freed handle.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (this.disposed)
			{
				return;
			}

			if (this.plcFileServicePtr != IntPtr.Zero)
			{
				FileServiceDelete(this.plcFileServicePtr);
				this.plcFileServicePtr = IntPtr.Zero;
			}
			this.disposed = true;
		}
	}
}
