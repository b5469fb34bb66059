namespace Privero.Components.Common
{
    /// <summary>
    /// Values are grouped by body region; AnyHand sits far outside the range of real joints.
    /// </summary>
    public enum JointNameEnum
    {
		Invalid		= 0,
	    Head 		= 1,
	    Neck 		= 2,
	    Torso 		= 3,
		Waist   	= 4,
	
	    LeftCollar  = 5,
	    LeftShoulder = 6,
	    LeftElbow = 7,
	    LeftWrist = 8,
	    LeftHand = 9,
		LeftFingertip	= 10,
	
	    RightCollar = 11,
	    RightShoulder = 12,
	    RightElbow = 13,
	    RightWrist = 14,
	    RightHand = 15,
	    RightFingertip = 16,
	
	    LeftHip = 17,
	    LeftKnee = 18,
	    LeftAnkle = 19,
	    LeftFoot = 20,
	
	    RightHip = 21,
	    RightKnee = 22,
	    RightAnkle = 23,
	    RightFoot = 24,
		
		// A dummy joint that stands for any of the valid hands, no one exactly.
		// This is useful when we need to give control to a hand pointer and we don't know if it is the left or the right one.
		AnyHand = 1000,

		// Names the gesture detectors use for the same joints.
		HandLeft = LeftHand,
		HandRight = RightHand,
		ElbowLeft = LeftElbow,
		ElbowRight = RightElbow,
		ShoulderLeft = LeftShoulder,
		ShoulderRight = RightShoulder,
		ShoulderCenter = Neck,
		SpineShoulder = Neck,
		Spine = Torso,
		SpineMid = Torso,
		SpineBase = Waist,

		// A hand followed by the hand tracker rather than by a skeleton, and a joint not known.
		HandSkeletonTrack = 1001,
		Undefined = 1002
	}
}
