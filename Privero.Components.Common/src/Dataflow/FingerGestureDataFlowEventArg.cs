/*
 * Carries the finger gestures found for one timestamp; a null or empty array marks the event as a
 * null result.
 */
using Privero.Components.Common.Gestures;

namespace Privero.Components.Common.Dataflow
{
	public class FingerGestureDataFlowEventArg : DataFlowEventArg
	{
        public FingerGesture[] FingerGestures { get; private set; }
		
		public FingerGestureDataFlowEventArg(FingerGesture[] fingerGestures, long timestamp) : base(timestamp)
		{
			if(fingerGestures==null || fingerGestures.Length==0)
			{
				IsNullResult = true;
			}
			else
			{
				IsNullResult = false;
			}
			
			FingerGestures = fingerGestures;
		}
	}
}
