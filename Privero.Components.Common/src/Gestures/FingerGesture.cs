/*
 * A tracked hand with an open or closed state, a raw gesture name and an action. Flags record
 * whether the hand lies within the tracking depth and far enough in front of the body.
 */
using System;
using Privero.Components.Common;

namespace Privero.Components.Common.Gestures
{
	public class FingerGesture : HandJoint
	{
		public enum FingerGestureAction{NONE, OPEN, CLOSE, GrabUp, GrabDown, Mouse_Down, Mouse_Up};
		
		public bool IsOpen { get; private set; }
		public bool IsOutOfRange { get; set; }  // in tracking range
		
		public float RelativeToBody { get; set; }  // target between hip and head
		public bool IsOutOfRelativeRange { get; private set; }  // in target range 
		
		
		public void SetRelativeRange(float distBody, float thresToBody)
		{
			if(this.IsAvailable)
			{
				// Subtracts the hand depth from the body depth: a body at 2000 and a hand at 1500
				// give 500.
				this.RelativeToBody = distBody - this.PositionRealWorld.Z;
			}			
			
			// A NaN value fails the > test, so an unavailable hand keeps the flag as it was. This
			// method only ever clears the flag.
			if(this.RelativeToBody != float.NaN && this.RelativeToBody > thresToBody) 
			{
				this.IsOutOfRelativeRange = false;
			}
		}
		
		public RawHandGestureEnum RawHandGestureName { get; set; }
		public FingerGestureAction Action { get; set; }
		
		/// <summary>
		/// base(joint) binds to HandJoint(Joint), so UserId takes the joint's Id.
		/// </summary>
		public FingerGesture(Joint joint, bool isOpen, float trackingRange) : base(joint)
		{			
			this.IsOpen = isOpen;
			this.Action = FingerGestureAction.NONE;
			
			if(this.PositionRealWorld.Z > trackingRange) // out of range
			{
				this.IsOutOfRange = true;
			}
			else
			{
				this.IsOutOfRange = false;
			}
			
			RelativeToBody = float.NaN;
			IsOutOfRelativeRange = true;
			
		}
		
        public override string ToString()
        {			
			string isOpenStr;
			
			if(IsOpen == true)
			{
				isOpenStr = "Fingers are open.";
			}
			else
			{
				isOpenStr = "Fingers are closed.";
			}
						
            return base.ToString()+isOpenStr+Environment.NewLine+this.RawHandGestureName;
        }
	}
}
