/*
 * Carries the session state, the active user, the hand side and the hand position for one
 * timestamp. It never sets IsNullResult, so that flag stays false.
 */
using System;

namespace Privero.Components.Common.Dataflow
{
	public class SingleUserSessionDataFlowEventArg : DataFlowEventArg
	{
	    public Double PosX { get; private set; }
		public Double PosY { get; private set; }
		public UserSessionState SesstionState { get; private set; }
		public bool IsRightHand { get; private set; }
		public int ActiveUser { get; private set; }
		
		public SingleUserSessionDataFlowEventArg(UserSessionState sesstionState, int activeUser, bool isRightHand, 
		                                         Double x, Double y, long timestamp) : base(timestamp)
		{
			SesstionState = sesstionState;
			IsRightHand = isRightHand;
			PosX = x;
			PosY = y;
			ActiveUser = activeUser;
		}
	}	
}
