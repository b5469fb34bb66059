/*
 * Carries tracked hands, each a key paired with its position, plus a timestamp; a missing or empty
 * list marks a null result.
 */
using Privero.Components.Common.Dataflow;
using System.Collections.Generic;

namespace Privero.Components.NIContext.Dataflow
{
    class HandsDataFlowEventArgNI : DataFlowEventArg
    {
        internal List<KeyValuePair<int,PositionInfo>> Hands { get; private set; }

        internal HandsDataFlowEventArgNI(List<KeyValuePair<int, PositionInfo>> hands, long timestamp)
            : base(timestamp)
        {
            // Null and empty lists both count as no data.
            if (hands == null || hands.Count == 0)
            {
                base.IsNullResult = true;
            }
            else
            {
                base.IsNullResult = false;
            }

            this.Hands = hands;
        }
    }
}
