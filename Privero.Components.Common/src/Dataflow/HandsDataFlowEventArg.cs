/*
 * Carries the hand joints for one timestamp; a null or empty array marks the event as a null
 * result.
 */
using Privero.Components.Common;

namespace Privero.Components.Common.Dataflow
{
	public class HandsDataFlowEventArg : DataFlowEventArg
	{
        public HandJoint[] Hands { get; private set; }
		
		public HandsDataFlowEventArg(HandJoint[] hands, long timestamp) : base(timestamp)
		{			
			if(hands==null || hands.Length==0)
			{
				IsNullResult = true;
			}
			else
			{
				IsNullResult = false;
			}
			
			Hands = hands;
		}
	}
}
