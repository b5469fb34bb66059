/*
 * Extends a skeleton with four gesture flags, all false at construction. The source skeleton's
 * Joints dictionary is shared, not copied.
 */
namespace Privero.Components.Common.Gestures
{
	public class BodyGesture : Skeleton
	{
		public bool IsEmbracing;

		public bool IsWavingLeft;
		
		public bool IsWavingRight;
		
		public bool IsHelloWaving;
		
		public BodyGesture(Skeleton skeleton) : base(skeleton)
		{
			IsEmbracing = false;
			IsWavingLeft = false;
			IsWavingRight = false;
			IsHelloWaving = false;
		}
	}
}
