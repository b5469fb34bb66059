/*
 * Contract for components that publish raw hand gesture results through an event.
 */
using System;
using Privero.Components.Common.Dataflow;

namespace Privero.Components.Common.Detectors
{
    public interface RawGestureProvider
    {
		event EventHandler<RawGestureDataFlowEventArg> RawGestureUpdated;
    }
}
