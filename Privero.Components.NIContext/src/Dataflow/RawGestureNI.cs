/*
 * Extends a tracked point with a raw hand gesture name and optional links to a host skeleton joint
 * and a host hand id. Each link's setter treats 0 as absent: it clears the matching availability
 * flag and resets the stored value. Callers should check those flags before reading the links.
 */
using Privero.Components.Common.Gestures;
using OpenNI;
using System.Collections.Generic;

namespace Privero.Components.NIContext.Dataflow
{
    class RawGestureNI: PositionInfo
    {
        internal KeyValuePair<int, SkeletonJoint> HostSkeletonJoint {get{return _hostSkeletonJoint;}
            set{
                // A key of 0 means no host joint, and the stored pair is then reset to key 0 with
                // RightHand, so the joint value alone says nothing.
                if (value.Key != 0)
                {
                    IsHostSkeletonJointAvailable = true;
                    _hostSkeletonJoint = value;
                }
                else
                {
                    IsHostSkeletonJointAvailable = false;
                    _hostSkeletonJoint = new KeyValuePair<int, SkeletonJoint>(0, SkeletonJoint.RightHand);
                }
            }
        }
        internal bool IsHostSkeletonJointAvailable { get; private set; }

        internal int HostHandJoint
        {
            get { return _hostHandJoint; }
            set
            {
                // A value of 0 means no host hand, so 0 can never be stored as an available id.
                if (value != 0)
                {
                    IsHostHandJointAvailable = true;
                    _hostHandJoint= value;
                }
                else
                {
                    IsHostHandJointAvailable = false;
                    _hostHandJoint = 0;
                }
            }
        }

        internal bool IsHostHandJointAvailable { get; private set; }

        internal RawHandGestureEnum RawGestureName { get; private set; }
        private KeyValuePair<int, SkeletonJoint> _hostSkeletonJoint;
        private int _hostHandJoint;


        /// <summary>
        /// Both links start unavailable; assign HostSkeletonJoint or HostHandJoint afterwards to
        /// attach them.
        /// </summary>
        internal RawGestureNI(Point3D positionPrjective, Point3D positionRealWorld, RawHandGestureEnum rawGestureName)
            : base(positionPrjective, positionRealWorld)
        {
            this.IsHostSkeletonJointAvailable = false;
            this.IsHostHandJointAvailable = false;
            this.RawGestureName = rawGestureName;
        }
    }
}
