/*
 * Wraps a flat 16-bit users map with its width, height and timestamp; only a null map marks a null
 * result.
 */
using Privero.Components.Common.Dataflow;
using OpenNI;
using System;

namespace Privero.Components.NIContext.Dataflow
{
    class UsersDataFlowEventArgNI : DataFlowEventArg
    {
        /// <summary>
        /// UsersDetectorNI copies these entries in order into a 16-bit image that is XRes wide and
        /// YRes high.
        /// </summary>
        internal Int16[] UsersMap { get; private set; }
        internal int XRes { get; private set; }
        internal int YRes { get; private set; }

        internal UsersDataFlowEventArgNI(Int16[] usersMap, int nXRes, int nYRes, long timestamp)
            : base(timestamp)
        {
            if (usersMap == null)
            {
                base.IsNullResult = true;
            }
            else
            {
                base.IsNullResult = false;
            }

            this.UsersMap = usersMap;
            this.XRes = nXRes;
            this.YRes = nYRes;
        }
    }
}
