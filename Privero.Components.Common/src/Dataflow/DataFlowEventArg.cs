/*
 * Base event payload for the data flow: each argument carries a timestamp and an IsNullResult
 * flag. The skeleton and bitmap subclasses set that flag when their data is missing.
 */
using System;
using System.Drawing;

namespace Privero.Components.Common.Dataflow
{
	public class DataFlowEventArg : EventArgs
	{
		/// <summary>
		/// This stays false unless a subclass sets it.
		/// </summary>
		public bool IsNullResult { get; protected set; }
		public string Name { get; set; }
		public long TimeStamp { get; private set; }
	    	
		public DataFlowEventArg()
		{
			// When no timestamp is given, the current local time in ticks is used.
			TimeStamp = DateTime.Now.Ticks;
		}
		public DataFlowEventArg(long timestamp)
		{
			TimeStamp = timestamp;
		}
	}
	
	public class SkeletonDataFlowEventArg : DataFlowEventArg
	{
		public Skeleton[] Skeletons { get; private set; }
		
		public SkeletonDataFlowEventArg(Skeleton[] skeletons, long timestamp) : base(timestamp)
		{ 
			// An empty array counts as no result, just as null does.
			if(skeletons==null || skeletons.Length==0)
			{
				IsNullResult = true;
			}
			else
			{
				IsNullResult = false;
			}
			
			Skeletons = skeletons;
		}
	}

	public class BitmapDataFlowEventArg : DataFlowEventArg
	{
	    public Bitmap BitmapData { get; private set; }
	    	
		public BitmapDataFlowEventArg(Bitmap data, long timestamp) : base(timestamp)
		{					
			// Only null counts as no result here, since a bitmap has no emptiness check.
			if(data==null)
			{
				IsNullResult = true;
			}
			else
			{
				IsNullResult = false;
			}
			
			BitmapData = data;
		}
	}
}
