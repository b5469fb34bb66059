using Privero.Components.Common.Dataflow;

namespace Privero.Components.NIContext.Dataflow
{
    /// <summary>
    /// Carries one raw depth frame from the context to DepthProducerNI.
    /// </summary>
    internal class DepthDataFlowEventArgNI : DataFlowEventArg
    {
        internal DepthDataFlowEventArgNI(short[] depth, int nXRes, int nYRes, long timestamp) : base(timestamp)
        {
            // A null depth array marks the frame as a null result; the timestamp is kept so the
            // frame still counts.
            if (depth == null)
            {
                IsNullResult = true;
            }
            else
            {
                IsNullResult = false;
            }

            Depth = depth;
            XRes = nXRes;
            YRes = nYRes;
        }

        /// <summary>
        /// Contains raw data depth
        /// </summary>
        internal short[] Depth { get; private set; }

        /// <summary>
        /// Contains depth image width
        /// </summary>
        internal int XRes { get; private set; }

        /// <summary>
        /// Contains depth image height
        /// </summary>
        internal int YRes { get; private set; }
    }
}
