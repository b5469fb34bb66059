/*
 * Tracked body points: Joint keeps an id, a name, projective and real-world positions and
 * availability flags, and HandJoint adds the owning user's id. The constructors decide the flags.
 * A joint built from an id and a name alone is unavailable, off camera and at the origin. One
 * built with positions is available.
 */
using System;

namespace Privero.Components.Common
{
	public class Joint
	{
		public Vector3 PositionProjective { get; private set; }
		public Vector3 PositionRealWorld { get; private set; }
	    public int Id { get; private set; }
	    public JointNameEnum JointName { get; private set; }  
	    public bool IsAvailable { get; private set; }
		public bool IsOutOfCamera { get; private set; }
		
		/// <summary>
		/// Copies the fields; the two Vector3 instances are shared, not duplicated.
		/// </summary>
		public Joint(Joint joint)
		{
			Id = joint.Id;
	    	JointName = joint.JointName;
	    	IsAvailable = joint.IsAvailable; 
			PositionProjective = joint.PositionProjective;
			PositionRealWorld = joint.PositionRealWorld;
			IsOutOfCamera = joint.IsOutOfCamera;
		}
		
		public Joint(int id, JointNameEnum jointName)
		{
	    	Id = id;
	    	JointName = jointName;
	    	IsAvailable = false; 
			PositionProjective = new Vector3();
			PositionRealWorld = new Vector3();
			IsOutOfCamera = true;
		}
		
		public Joint(int id, Vector3 positionProjective, Vector3 positionRealWorld, JointNameEnum jointName, bool outOfCamera)
	    {
	    	Id = id;
	    	JointName = jointName;
	    	IsAvailable = true; 
			PositionProjective = positionProjective;
			PositionRealWorld = positionRealWorld;
			IsOutOfCamera = outOfCamera;
	    }
		/// <summary>
		/// Without the flag, the joint counts as inside the camera view.
		/// </summary>
		public Joint(int id, Vector3 positionProjective, Vector3 positionRealWorld, JointNameEnum jointName) : this(id, positionProjective, positionRealWorld, jointName, false)
		{
		}
        public override string ToString()
        {
        	// Each of the three lines ends with a newline, so any text appended by subclasses
        	// starts on a fresh line.
        	string val = "Id="+Id+"  Name="+JointName+Environment.NewLine
									+"Projective: "+PositionProjective.ToString()+Environment.NewLine
									+"RealWolrd:  "+PositionRealWorld.ToString()+Environment.NewLine;
            return val;
        }    
	}
	
	public class HandJoint : Joint
	{
	    public int UserId { get; private set; }
		
		public HandJoint(Joint joint) : base(joint)
		{
	    	// The given joint's own Id becomes UserId, so a HandJoint passed with static type
	    	// Joint loses its user id this way.
	    	UserId = joint.Id;
		}
		
		/// <summary>
		/// Chosen over the Joint overload only when the argument's static type is HandJoint.
		/// </summary>
		public HandJoint(HandJoint handJoint) : base(handJoint)
		{
	    	UserId = handJoint.UserId;
		}
		
		/// <summary>
		/// The name defaults to AnyHand when the side is not known.
		/// </summary>
		public HandJoint(int id, int userId, Vector3 positionProjective, Vector3 positionRealWorld) : base(id, positionProjective, positionRealWorld, JointNameEnum.AnyHand)
		{
	    	UserId = userId;
		}
		
		public HandJoint(int id, int userId, Vector3 positionProjective, Vector3 positionRealWorld, JointNameEnum jointName) : base(id, positionProjective, positionRealWorld, jointName)
		{
	    	UserId = userId;
		}
		
        public override string ToString()
        {
        	string val = "User="+UserId+"  "+base.ToString();
            return val;
        }    
	}
}
