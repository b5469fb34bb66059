using System;
using Privero.Components.Common.Dataflow;

namespace Privero.Components.NIContext.Dataflow
{
    /// <summary>
    /// Enum of RawHandGestureNI types
    /// </summary>
    enum RawHandGestureEnumNI
    {
        /// <summary>
        /// Values are distinct powers of two, so they can be combined as flags.
        /// </summary>
        Wave = 1,
        Click = 2,
        RaiseHand = 4
    }
}
