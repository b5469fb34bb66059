/*
 * Wraps an array of raw gestures with a timestamp; only a null array marks a null result, so an
 * empty array still counts as data.
 */
using Privero.Components.Common.Dataflow;

namespace Privero.Components.NIContext.Dataflow
{
    class RawGestureDataFlowEventArgNI : DataFlowEventArg
    {
        internal RawGestureNI[] RawGestureNIs { get; private set; }

        internal RawGestureDataFlowEventArgNI(RawGestureNI[] rawGestures, long timestamp)
            : base(timestamp)
        {
            if (rawGestures == null)
            {
                base.IsNullResult = true;
            }
            else
            {
                base.IsNullResult = false;
            }

            RawGestureNIs = rawGestures;
        }
    }
}
