/*
 * Carries hand positions to start tracking and hand ids to stop tracking, with a timestamp.
 */
using Privero.Components.Common.Dataflow;
using OpenNI;

namespace Privero.Components.NIContext.Dataflow
{
    class TrackHandsFromSkeletonEventArgNI : DataFlowEventArg
    {
        internal Point3D[] Hands { get; private set; }
        internal int[] HandsToStopTracking { get; private set; }

        internal TrackHandsFromSkeletonEventArgNI(Point3D[] hands, int[] handsToStopTracking, long timestamp) : base(timestamp)
        {
            // It is a null result only when both arrays are null or empty; for example, no
            // positions but stop ids [3] still count as data.
            if (hands == null || hands.Length == 0)
            {
                if (handsToStopTracking == null || handsToStopTracking.Length == 0)
                {
                    base.IsNullResult = true;
                }
                else
                {
                    base.IsNullResult = false;
                }
            }
            else
            {
                base.IsNullResult = false;
            }

            this.Hands = hands;
            this.HandsToStopTracking = handsToStopTracking;
        }
    }
}
