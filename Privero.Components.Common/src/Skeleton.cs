/*
 * Value types for tracking: Vector3 is a point that is set only through its constructors. Skeleton
 * ties a user id and a pose name to a dictionary of joints.
 */
using System.Collections.Generic;

namespace Privero.Components.Common
{	
	public class Vector3
	{
		public float X { get; private set; }
		public float Y { get; private set; }
		public float Z { get; private set; }
		
		public Vector3() : this(0.0f)
		{
		}
		
		public Vector3(float val) : this(val, val, val)
		{
		}
		
		public Vector3(float x, float y, float z)
	    {
			X = x;
			Y = y;
			Z = z;
	    }
		
		public Vector3(float[] arr)
		{
			// An array of any other length gives the origin, and a null array throws on Length.
			if(arr.Length != 3)
			{
				X = 0.0f;
				Y = 0.0f;
				Z = 0.0f;
			}
			else
			{
				X = arr[0];
				Y = arr[1];
				Z = arr[2];
			}
		}
	    
        public override string ToString()
        {
            return "X="+X+"   Y="+Y+"   Z="+Z;
        }
	}
	
	public class Skeleton
	{
		public Dictionary<JointNameEnum, Joint> Joints { get; private set; }
		public int UserId { get; private set; }
		public string Pose { get; private set; }
		
		/// <summary>
		/// The copy shares the same Joints dictionary, so changes made through either object show
		/// in both.
		/// </summary>
		public Skeleton(Skeleton skeleton) : this(skeleton.UserId, skeleton.Joints, skeleton.Pose)
		{
		}
		public Skeleton(int userId, Dictionary<JointNameEnum, Joint> joints) : this(userId, joints, "None")
		{			
		}
		public Skeleton(int userId, Dictionary<JointNameEnum, Joint> joints, string pose)
	    {
			UserId = userId;
			Joints = joints;
			Pose = pose;
	    }
	}
}
