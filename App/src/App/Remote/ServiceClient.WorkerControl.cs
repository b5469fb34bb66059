/*
 * Runs one background worker thread and the wait handles that coordinate it, always locking on
 * serialSource before touching them. StartWorker creates the handles and starts the thread. Read
 * and InitRemoteRequest pulse the worker's events. CheckState waits on stopEvent and then reports
 * cachedLicenseValid. StopWorkers wakes and joins the threads before closing the handles.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;

namespace App.Remote
{
	public sealed partial class ServiceClient
	{
		/// <summary>
		/// Stores the file name and force flag in static fields before making the final call, so
		/// that call can read them.
		/// </summary>
		private static bool LoadLicenseSetting(bool forced = false)
		{
			licenseFileName = RowPool.T19SlFLSQ(CacheSlot.T19SlFLSQ(CacheSlot.Instance), RowPool.IcUSMAC0ER);
			forceCheck = forced;
			return InstanceHolder80.T19SlFLSQ(InstanceHolder80.Shared80C);
		}

		private static bool StartWorker()
		{
			bool pp = false;
			object w = serialSource;
			try
			{
				Monitor.Enter(w, ref pp);
				// Once StopWorkers has set isShuttingDown, no new handles or thread are made and
				// false is returned.
				if (isShuttingDown)
				{
					return false;
				}
				if (requestEvent == null)
				{
					requestEvent = new AutoResetEvent(false);
				}
				if (stopEvent == null)
				{
					stopEvent = new ManualResetEvent(false);
				}
				else
				{
					// A reused stopEvent is reset so a later CheckState waits again instead of
					// returning at once on an earlier set.
					stopEvent.Reset();
				}
				if (reportSignal == null)
				{
					reportSignal = new AutoResetEvent(false);
				}
				// Only the first call creates a thread. Later calls keep the existing one, so at
				// most one worker is started here.
				if (workerThread == null)
				{
					Thread t = new Thread(RunBackgroundCheck);
					// As a background thread it does not keep the process alive on exit.
					t.IsBackground = true;
					workerThread = t;
					workerThread.Start(0);
				}
				return workerThread != null;
			}
			finally
			{
				if (pp)
				{
					Monitor.Exit(w);
				}
			}
		}

		/// <summary>
		/// The threads are collected and both auto-reset events are set under the lock, which wakes
		/// any waiting worker. The joins come after the lock is released, so an exiting thread can
		/// still acquire serialSource.
		/// </summary>
		private static void StopWorkers()
		{
			List<Thread> threads = new List<Thread>();
			bool pp = false;
			object w = serialSource;
			try
			{
				Monitor.Enter(w, ref pp);
				isShuttingDown = true;
				if (monitorThread != null)
				{
					threads.Add(monitorThread);
				}
				if (workerThread != null)
				{
					threads.Add(workerThread);
				}
				if (requestEvent != null)
				{
					requestEvent.Set();
				}
				if (reportSignal != null)
				{
					reportSignal.Set();
				}
			}
			finally
			{
				if (pp)
				{
					Monitor.Exit(w);
				}
			}

			foreach (Thread t in threads)
			{
				// Join has no timeout, so this blocks until each thread returns.
				t.Join();
			}

			pp = false;
			w = serialSource;
			try
			{
				Monitor.Enter(w, ref pp);
				if (requestEvent != null)
				{
					requestEvent.Close();
				}
				if (reportSignal != null)
				{
					reportSignal.Close();
				}
				if (stopEvent != null)
				{
					stopEvent.Close();
				}
			}
			finally
			{
				if (pp)
				{
					Monitor.Exit(w);
				}
			}

			InstanceHolder39.T19SlFLSQ(true, InstanceHolder39.Shared39C);
		}

		/// <summary>
		/// Reads the field without the lock. It shows only that a thread was assigned, not that it
		/// is alive.
		/// </summary>
		public static bool ThreadRunning()
		{
			return workerThread != null;
		}

		public static void Read()
		{
			bool pp = false;
			object w = serialSource;

			try
			{
				Monitor.Enter(w, ref pp);
				// Before StartWorker the event is null, and the call does nothing.
				if (reportSignal != null)
				{
					reportSignal.Set();
				}
			}
			finally
			{
				if (pp)
				{
					Monitor.Exit(w);
				}
			}
		}

		/// <summary>
		/// error starts empty, is set to a computed string on success, and becomes null on any
		/// exception. Null therefore marks failure.
		/// </summary>
		public static void Remove(out string error)
		{
			try
			{
				error = string.Empty;
				long ticks = QueueSlot.T19SlFLSQ(CartPool.T19SlFLSQ(CartPool.Slot03), null, QueueSlot.Primary);
				string key = ShardSlot.T19SlFLSQ(LockSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(6692, TaskSlot.Primary), CartPool.T19SlFLSQ(CartPool.Slot02), ticks, LockSlot.Instance), null, ShardSlot.Secondary);
				string path = TaskSlot.T19SlFLSQ(6708, TaskSlot.Primary);
				Assembly ass = InstanceHolder36.T19SlFLSQ(InstanceHolder36.Shared36A);
				if (ass != null)
				{
					path = InstanceHolder43.T19SlFLSQ(InstanceHolder63.T19SlFLSQ(RowPool.T19SlFLSQ(ass, RowPool.Slot17), InstanceHolder63.Shared63A), path, InstanceHolder43.Shared43A);
				}

				string content = InstanceHolder12.T19SlFLSQ(TaskSlot.T19SlFLSQ(6748, TaskSlot.Primary), new object[] { 1, ShardSlot.T19SlFLSQ(BufferPool.T19SlFLSQ(BufferPool.Slot18), null, ShardSlot.Primary), key, "", InstanceHolder53.T19SlFLSQ(typeof(RegistryValueKind), RegistryValueKind.String, InstanceHolder53.Shared53) }, InstanceHolder12.BZJS3VphoB);
				InstanceHolder57.T19SlFLSQ(path, ShardSlot.T19SlFLSQ(content, null, ShardSlot.Secondary), InstanceHolder57.Shared57);
				error = ShardSlot.T19SlFLSQ(SessionSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(1412, TaskSlot.Primary), ticks, SessionSlot.Instance), null, ShardSlot.Secondary);
			}
			catch
			{
				error = null;
			}
		}

		/// <summary>
		/// Stores a new tuple with the same items, or null. Either way the state returns to
		/// Pending.
		/// </summary>
		public static void SetLicensePath(Tuple<string, string> path)
		{
			if (path != null)
			{
				licensePath = new Tuple<string, string>(path.Item1, path.Item2);
			}
			else
			{
				licensePath = null;
			}

			licenseState = S1sAJg8dN9KVA9gbph.LicenseState.Pending;
		}

		public static void InitRemoteRequest(int v)
		{
			InstanceHolder39.T19SlFLSQ(true, InstanceHolder39.Shared39D);

			bool pp = false;
			object w = serialSource;

			try
			{
				Monitor.Enter(w, ref pp);
				if (requestEvent != null)
				{
					requestEvent.Set();
				}
			}
			finally
			{
				if (pp)
				{
					Monitor.Exit(w);
				}
			}
		}

		/// <summary>
		/// The wait happens while holding serialSource, so Read, InitRemoteRequest and StartWorker
		/// block for up to 10000 ms. On timeout stopEvent is set, and later calls return at once
		/// until something resets it.
		/// </summary>
		public static bool CheckState(bool refresh = false, bool waitForever = false)
		{
			if (InstanceHolder80.T19SlFLSQ(InstanceHolder80.Shared80D))
			{
				return true;
			}

			bool pp = false;
			object w = serialSource;

			try
			{
				Monitor.Enter(w, ref pp);
				if (refresh && stopEvent != null && reportSignal != null)
				{
					stopEvent.Reset();
					reportSignal.Set();
				}

				if (stopEvent != null)
				{
					bool r = waitForever ? stopEvent.WaitOne() : stopEvent.WaitOne(10000);
					if (!r)
					{
						stopEvent.Set();
					}
				}
			}
			finally
			{
				if (pp)
				{
					Monitor.Exit(w);
				}
			}

			// If no cached result exists, the check counts as passed.
			if (cachedLicenseValid == null)
			{
				return true;
			}
			else
			{
				return cachedLicenseValid.Value;
			}
		}

		/// <summary>
		/// Returns a fixed constant whatever the license state.
		/// </summary>
		public static int GetDemoMaxIntValue()
		{
			return 0x186A0;
		}
	}
}
