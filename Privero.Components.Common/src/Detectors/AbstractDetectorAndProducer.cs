/*
 * Base for detectors that combine several inputs sharing a timestamp and process them on a
 * background thread. Subclasses pass each input to ReceiveAnyUpdate, which asks a ResultCollector
 * whether every registered type has arrived. A complete set goes into resultPool and wakes the
 * worker, which calls ProcessAndUpdate under the same lock and then empties the pool. Stop ends
 * the worker and releases the wait handle.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Privero.Components.Common.Dataflow;

namespace Privero.Components.Common.Detectors
{
	public abstract class AbstractDetectorAndProducer
	{
		private Thread processingThread;
		private EventWaitHandle eventWaitHandle;
		private bool isStopped;
		private ResultCollector resultCollector;
		
		/// <summary>
		/// Holds complete input sets awaiting the worker, each keyed by its timestamp. The pool is
		/// filled and drained only under lock(this).
		/// </summary>
		protected List<KeyValuePair<long, object[]>> resultPool;
		
		public AbstractDetectorAndProducer()
		{
			processingThread = new Thread(ProcessingThread);
			eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
			resultPool = new List<KeyValuePair<long, object[]>>();
			// This call runs the subclass override before the subclass constructor body runs. The
			// override must call InitializeResultCollection(types), or resultCollector stays null
			// and ReceiveAnyUpdate throws.
			InitializeResultCollection();
			processingThread.Start();
		}
		
		public void Stop()
		{
			isStopped = true;
			// Wakes the worker so that it reads isStopped and returns. The abort is reached only
			// if the worker is still running.
			ActivateProcessingThreadOnce();
			
			if(processingThread.IsAlive)
			{
				processingThread.Abort();
				processingThread.Join();
			}
			processingThread = null;
			eventWaitHandle.Dispose();
			eventWaitHandle = null;
		}
		
		protected void InitializeResultCollection(params Type[] types)
		{
			resultCollector = new ResultCollector(types);	
		}
		
		protected void ReceiveAnyUpdate(Object ob, Type type, long timeStamp)
		{
			lock(this)
			{
				object[] result;
				
				if(resultCollector.IsResultAvailable(ob, type, timeStamp, out result))
				{
					resultPool.Add(new KeyValuePair<long, object[]>(timeStamp, result));
					ActivateProcessingThreadOnce();					
				}
				else if(resultPool.Count > 0)
				{
					// An incomplete input still wakes the worker when complete sets are waiting.
					ActivateProcessingThreadOnce();	
				}
			}
		}
		
		protected void ActivateProcessingThreadOnce()
		{
			if(eventWaitHandle!=null)
			{
				eventWaitHandle.Set();
			}
		}
		
		/// <summary>
		/// The manual-reset handle is reset before a pass, and the pass and the clearing of the pool
		/// hold the lock that ReceiveAnyUpdate takes, so a set arriving meanwhile waits for the next
		/// pass instead of being cleared unprocessed.
		/// </summary>
		protected void ProcessingThread()
		{
			while(true)
			{
				eventWaitHandle.WaitOne();

				if(isStopped)
				{
					return;
				}
				
				eventWaitHandle.Reset();
				
				lock(this)
				{
					ProcessAndUpdate();
					resultPool.Clear();	
				}
			}
		}
		
		protected abstract void InitializeResultCollection();
		protected abstract void ProcessAndUpdate();
	}	
}
