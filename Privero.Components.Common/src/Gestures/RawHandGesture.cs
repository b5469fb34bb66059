/*
 * A joint labelled with a raw hand gesture name. It is always built as available and inside the
 * camera view.
 */
using System;
using Privero.Components.Common;

namespace Privero.Components.Common.Gestures
{

	public class RawHandGesture : Joint
	{
		public RawHandGestureEnum RawHandGestureName { get; private set; }
		
		public RawHandGesture(int id, Vector3 positionProjective, 
		                      Vector3 positionRealWorld, JointNameEnum jointName, RawHandGestureEnum rawHandGestureName) 
			: base(id, positionProjective, positionRealWorld, jointName)
		{
			RawHandGestureName = rawHandGestureName;
		}
		public override string ToString()
		{
			// The base text already ends with a newline, so a blank line comes before the name.
			return base.ToString()+Environment.NewLine+this.RawHandGestureName;
		}
	}
}
