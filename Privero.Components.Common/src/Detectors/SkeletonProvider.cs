/*
 * Contract for components that publish tracked skeletons through an event.
 */
using System;
using Privero.Components.Common.Dataflow;

namespace Privero.Components.Common.Detectors
{
    public interface SkeletonProvider
    {
		event EventHandler<SkeletonDataFlowEventArg> SkeletonUpdated;
    }
}
