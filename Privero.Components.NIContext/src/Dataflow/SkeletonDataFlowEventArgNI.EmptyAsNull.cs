/*
 * Carries one timestamped batch of tracked skeletons, each a user id paired with a map of joint
 * position data. A null list sets IsNullResult, while the pose map is stored as given and may be
 * null either way.
 */
using System.Collections.Generic;
using Privero.Components.Common.Dataflow;

namespace Privero.Components.NIContext.Dataflow
{
    internal partial class SkeletonDataFlowEventArgNI : DataFlowEventArg
    {
        internal SkeletonDataFlowEventArgNI(List<KeyValuePair<int, Dictionary<OpenNI.SkeletonJoint, PositionInfo>>> skeletons, long timestamp, Dictionary<int, string> poses) : base(timestamp)
        {
            if (skeletons == null)
            {
                IsNullResult = true;
            }
            else
            {
                IsNullResult = false;
            }

            Skeletons = skeletons;
            Poses = poses;
        }

        /// <summary>
        /// Contains skeletons
        /// </summary>
        internal List<KeyValuePair<int, Dictionary<OpenNI.SkeletonJoint, PositionInfo>>> Skeletons { get; private set; }

        /// <summary>
        /// Maps user ids to pose names and does not affect IsNullResult.
        /// </summary>
        internal Dictionary<int, string> Poses { get; private set; }
    }
}
