/*
 * Exposes PLC run-control commands over a connected Plci: start in a given mode, stop, reset, and
 * activate or delete the boot project. Like the file service, it is created and initialized
 * through InitService, which stores the Plci and obtains a native service handle. Each command
 * serializes on the connection's LockObject, verifies both native pointers, clears the
 * connection's last error, calls the bridge and throws if an error was recorded. Dispose frees the
 * service handle once.
 */
using System;
using System.Runtime.InteropServices;
using RenbeTo.PlciDotNet.Exception;
using RenbeTo.PlciDotNet.Internal;

namespace RenbeTo.PlciDotNet
{
	public class PlcControlService : IService, IPlcControlService, IDisposable
	{
		public PlcControlService()
		{
			this.plcConnection = null;
		}

		~PlcControlService()
		{
			this.Dispose(false);
		}

		[DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		static private extern bool PlcControlServiceGetService(IntPtr plcHandle, out IntPtr serviceHandle);

		[DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
		static private extern int PlcControlServiceDelete(IntPtr serviceHandle);

		[DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		static private extern bool PlcControlServiceStartPlc(IntPtr plcHandle, IntPtr serviceHandle, int startmode);

		[DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		static private extern bool PlcControlServiceStopPlc(IntPtr plcHandle, IntPtr serviceHandle);

		[DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		static private extern bool PlcControlServiceReset(IntPtr plcHandle, IntPtr serviceHandle);

		[DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		static private extern bool PlcControlServiceActivateBootProject(IntPtr plcHandle, IntPtr serviceHandle);

		[DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		static private extern bool PlcControlServiceDeleteBootProject(IntPtr plcHandle, IntPtr serviceHandle);

		/// <summary>
		/// Zero until InitService obtains a handle and again after Dispose. While it is zero, every
		/// command throws before reaching the bridge.
		/// </summary>
		IntPtr plcControlServicePtr = IntPtr.Zero;
		Plci plcConnection;
		private bool disposed = false;

		/// <summary>
		/// Yields false instead of throwing when the Plci has no native instance or the bridge does
		/// not supply a service handle. The connection is kept either way.
		/// </summary>
		public bool InitService(Plci plcHandle)
		{
			this.plcConnection = plcHandle;

			if (this.plcConnection.PlcIntPtr == IntPtr.Zero)
			{
				return false;
			}

			// The out parameter writes straight into the field, so a successful call leaves the
			// handle ready for every command below.
			if (!PlcControlServiceGetService(this.plcConnection.PlcIntPtr, out this.plcControlServicePtr))
			{
				return false;
			}

			return true;
		}

		public void StopPlc()
		{
			Common.CheckPlciNotNull(this.plcConnection);
			// This lock object is the one the Plci itself uses, so commands cannot run
			// concurrently with Connect, Disconnect or calls from other services on the same
			// connection.
			lock (this.plcConnection.LockObject)
			{
				Common.ThrowExceptionIfPointerZero(this.plcControlServicePtr, "PlcControlService");
				Common.ThrowExceptionIfPointerZero(this.plcConnection.PlcIntPtr, "Plci");
				this.plcConnection.ResetLastError();
				// The bool the bridge returns is ignored, so failure is detected only through the
				// last-error check that follows.
				PlcControlServiceStopPlc(this.plcConnection.PlcIntPtr, this.plcControlServicePtr);
				this.plcConnection.CheckAndThrowError();
			}
		}
		public void StartPlc(StartMode mode)
		{
			Common.CheckPlciNotNull(this.plcConnection);
			lock (this.plcConnection.LockObject)
			{
				Common.ThrowExceptionIfPointerZero(this.plcControlServicePtr, "PlcControlService");
				Common.ThrowExceptionIfPointerZero(this.plcConnection.PlcIntPtr, "Plci");
				this.plcConnection.ResetLastError();
				// The enum is passed as its underlying int, so the bridge receives StartMode's
				// numeric value unchanged.
				PlcControlServiceStartPlc(this.plcConnection.PlcIntPtr, this.plcControlServicePtr, (int)mode);
				this.plcConnection.CheckAndThrowError();
			}
		}
		public void Reset()
		{
			Common.CheckPlciNotNull(this.plcConnection);
			lock (this.plcConnection.LockObject)
			{
				Common.ThrowExceptionIfPointerZero(this.plcControlServicePtr, "PlcControlService");
				Common.ThrowExceptionIfPointerZero(this.plcConnection.PlcIntPtr, "Plci");
				this.plcConnection.ResetLastError();
				PlcControlServiceReset(this.plcConnection.PlcIntPtr, this.plcControlServicePtr);
				this.plcConnection.CheckAndThrowError();
			}
		}
		public void ActivateBootProject()
		{
			Common.CheckPlciNotNull(this.plcConnection);
			lock (this.plcConnection.LockObject)
			{
				Common.ThrowExceptionIfPointerZero(this.plcControlServicePtr, "PlcControlService");
				Common.ThrowExceptionIfPointerZero(this.plcConnection.PlcIntPtr, "Plci");
				this.plcConnection.ResetLastError();
				PlcControlServiceActivateBootProject(this.plcConnection.PlcIntPtr, this.plcControlServicePtr);
				this.plcConnection.CheckAndThrowError();
			}
		}
		public void DeleteBootProject()
		{
			Common.CheckPlciNotNull(this.plcConnection);
			lock (this.plcConnection.LockObject)
			{
				Common.ThrowExceptionIfPointerZero(this.plcControlServicePtr, "PlcControlService");
				Common.ThrowExceptionIfPointerZero(this.plcConnection.PlcIntPtr, "Plci");
				this.plcConnection.ResetLastError();
				PlcControlServiceDeleteBootProject(this.plcConnection.PlcIntPtr, this.plcControlServicePtr);
				this.plcConnection.CheckAndThrowError();
			}
		}
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The disposed flag stops a second release. The handle is freed from both Dispose and the
		/// finalizer, and zeroing it makes later commands throw instead of using it.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (this.disposed)
			{
				return;
			}

			if (this.plcControlServicePtr != IntPtr.Zero)
			{
				PlcControlServiceDelete(this.plcControlServicePtr);
				this.plcControlServicePtr = IntPtr.Zero;
			}

			this.disposed = true;
		}
	}
}
