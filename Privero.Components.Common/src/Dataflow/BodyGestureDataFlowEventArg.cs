/*
 * Carries the body gestures found for one timestamp; a null or empty array marks the event as a
 * null result.
 */
using Privero.Components.Common.Gestures;

namespace Privero.Components.Common.Dataflow
{
	public class BodyGestureDataFlowEventArg : DataFlowEventArg
	{
        public BodyGesture[] BodyGestures { get; private set; }
		
		public BodyGestureDataFlowEventArg(BodyGesture[] bodyGestures, long timestamp) : base(timestamp)
		{
			if(bodyGestures==null || bodyGestures.Length==0)
			{
				IsNullResult = true;
			}
			else
			{
				IsNullResult = false;
			}
			
			BodyGestures = bodyGestures;
		}
	}
}
