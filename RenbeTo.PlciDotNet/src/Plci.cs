/*
 * Owns one native connection instance and the lock that every service obtained from it shares.
 * Connect creates the native instance and connects, either by IP address and port or by a
 * connection string. GetService finds a class implementing the requested interface, creates it,
 * and hands it this Plci through InitService. Disconnect and Dispose free the native instance.
 * GetLastError, ResetLastError and CheckAndThrowError let services read and clear the bridge's
 * per-connection error state around each call.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Net;
using System.Linq;
using System.Reflection;
using RenbeTo.PlciDotNet.Exception;
using RenbeTo.PlciDotNet.Internal;

namespace RenbeTo.PlciDotNet
{
	public class Plci
	{
		internal const string NativeDllPath = @"PlciBridge.dll";

		internal IntPtr PlcIntPtr { get; private set; }
		/// <summary>
		/// Services lock on this same object, so replacing it while they run would split the
		/// serialization.
		/// </summary>
		internal object LockObject { get; set; }
		public IPAddress Address { get; private set; }
		public UInt16 Port { get; private set; }
		public UInt16 Timeout { get; private set; }
		public string ConectionString { get; private set; }

		public Plci()
		{
			this.ConectionString = string.Empty;
			this.LockObject = new object();
		}

		~Plci()
		{
			this.Dispose(false);
		}

		[DllImport(Plci.NativeDllPath, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr CPlciCreateInstance();

		[DllImport(Plci.NativeDllPath, CallingConvention = CallingConvention.Cdecl)]
		private static extern void CPlciDisposeInstance(IntPtr plcHandle);

		[DllImport(Plci.NativeDllPath, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool CPlciConnect(IntPtr plcHandle, byte[] address, UInt16 port, UInt16 timeout);

		[DllImport(NativeDllPath, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool CPlciConnectStr(IntPtr plcHandle, string connectionString);

		[DllImport(Plci.NativeDllPath, CallingConvention = CallingConvention.Cdecl)]
		private static extern void CPlciGetLastError(IntPtr plcHandle, [MarshalAs(UnmanagedType.Struct)] ref PlciExceptionData lastError);

		[DllImport(Plci.NativeDllPath, CallingConvention = CallingConvention.Cdecl)]
		private static extern void CPlciResetLastError(IntPtr plcHandle);

		[DllImport(NativeDllPath, CallingConvention = CallingConvention.Cdecl)]
		private static extern void CPlciDisconnect(IntPtr plcHandle);

		public void Connect(string address, UInt16 port, UInt16 timeout)
		{
			lock (LockObject)
			{
				// A native instance is created only when none exists, so Connect on an already
				// created instance does nothing. The instance is created even when the address is
				// empty, leaving PlcIntPtr non-zero without a connect call.
				if (this.PlcIntPtr == IntPtr.Zero)
				{
					this.PlcIntPtr = CPlciCreateInstance();
					// IPAddress.Parse runs before the bridge is called, so an address that is not
					// an IP literal throws FormatException and no connect is attempted.
					if (!string.IsNullOrEmpty(address))
					{
						this.Address = IPAddress.Parse(address);
						this.Port = port;
						this.Timeout = timeout;
						if (!CPlciConnect(this.PlcIntPtr, System.Text.Encoding.UTF8.GetBytes(address + "\0"), this.Port, this.Timeout))
						{
							PlciException.ThrowSpecializedError(this.GetLastError());
						}
					}
				}
			}
		}
		public void Connect(string address)
		{
			lock (LockObject)
			{
				if (this.PlcIntPtr == IntPtr.Zero)
				{
					this.PlcIntPtr = CPlciCreateInstance();
					if (!string.IsNullOrEmpty(address))
					{
						this.Address = IPAddress.Parse(address);
						// When only an address is given, port 41100 and timeout 2000 are used.
						this.Port = 41100;
						this.Timeout = 2000;

						if (!CPlciConnect(this.PlcIntPtr, System.Text.Encoding.UTF8.GetBytes(address + "\0"), this.Port, this.Timeout))
						{
							PlciException.ThrowSpecializedError(this.GetLastError());
						}
					}
				}
			}
		}
		public void Connect(string address, string connectionString)
		{
			lock (LockObject)
			{
				if (this.PlcIntPtr == IntPtr.Zero)
				{
					this.PlcIntPtr = CPlciCreateInstance();
					// Only the connection string reaches the bridge. On failure the bridge's last
					// error is turned into a specialized exception.
					if (!string.IsNullOrEmpty(connectionString))
					{
						this.ConectionString = connectionString;

						if (!CPlciConnectStr(this.PlcIntPtr, this.ConectionString))
						{
							PlciException.ThrowSpecializedError(this.GetLastError());
						}
				}
				}
			}
		}

		public void Disconnect()
		{
			IntPtr disconnectPlcIntPtr;

			lock (LockObject)
			{
				if (this.PlcIntPtr != IntPtr.Zero)
				{
					// The field is zeroed before the native calls so that, under the shared lock,
					// later service calls see zero and throw instead of using a freed instance.
					// The native side is disconnected first and then disposed.
					disconnectPlcIntPtr = this.PlcIntPtr;
					this.PlcIntPtr = IntPtr.Zero;
					CPlciDisconnect(disconnectPlcIntPtr);
					CPlciDisposeInstance(disconnectPlcIntPtr);
				}
			}
		}

		public T GetService<T>()
		{
			object service = null;

			lock (LockObject)
			{

				if (this.PlcIntPtr != IntPtr.Zero)
				{
					try
					{
						// serche alle typen vom PlciDotnet.dll
						Assembly bla = Assembly.Load("PlciDotNet");
						var alleKlassen = bla.GetTypes();

						// suche Typen die von den schnittstellen implementieren
						var fileServicetypes = alleKlassen.First(m => m.IsClass && m.GetInterfaces().Contains(typeof(T)));
						// erstelle Instanz
						service = Activator.CreateInstance(fileServicetypes);
						if (service != null)
						{
							IService fileServiceService = service as IService;
							// The bool returned by InitService is not checked, so a service whose
							// initialization failed is still returned.
							if (fileServiceService != null)
							{
								// initalisiere service
								fileServiceService.InitService(this);
							}
							else
							{
								service = null;
							}
						}
					}
					catch
					{
						// Every failure ends here as null. The same happens when no native
						// instance exists, because the try block is skipped.
						service = null;
					}
				}

				return (T)service;
			}
		}
		internal PlciExceptionData GetLastError()
		{
			PlciExceptionData lastError = new PlciExceptionData();
			CPlciGetLastError(this.PlcIntPtr, ref lastError);
			return lastError;
		}

		internal void CheckAndThrowError()
		{
			// When Code is non-zero, the last error is read a second time and passed on to build
			// the exception.
			if (this.GetLastError().Code != 0)
			{
				PlciException.ThrowSpecializedError(this.GetLastError());
			}
		}

		internal void ResetLastError()
		{
			CPlciResetLastError(this.PlcIntPtr);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// C# lock is reentrant, so the nested lock in Disconnect does not deadlock. The
			// disposed flag makes repeated calls return at once.
			lock (LockObject)
			{
				if (this.disposed)
				{
					return;
				}

				if (this.PlcIntPtr != IntPtr.Zero)
				{
					this.Disconnect();
				}

				this.disposed = true;
			}
		}
		private bool disposed = false;
	}
}
