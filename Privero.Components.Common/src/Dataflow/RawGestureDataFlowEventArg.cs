/*
 * Carries the raw hand gestures for one timestamp; a null or empty array marks the event as a null
 * result.
 */
using Privero.Components.Common.Gestures;

namespace Privero.Components.Common.Dataflow
{
	public class RawGestureDataFlowEventArg : DataFlowEventArg
	{
        public RawHandGesture[] RawHandGestures { get; private set; }
		
		public RawGestureDataFlowEventArg(RawHandGesture[] rawHandGestures, long timestamp) : base(timestamp)
		{
			if(rawHandGestures==null || rawHandGestures.Length==0)
			{
				IsNullResult = true;
			}
			else
			{
				IsNullResult = false;
			}
			
			RawHandGestures = rawHandGestures;
		}
	}
}
