/*
 * Event data for one frame: each entry pairs a user id with joint positions, alongside pose names
 * keyed by int and the frame timestamp.
 */
using System.Collections.Generic;
using OpenNI;
using Privero.Components.Common;
using Privero.Components.Common.Detectors;
using Privero.Components.Common.Dataflow;
using Privero.Components.Common.Configurables;

using Emgu.CV;
using Emgu.CV.Structure;

namespace Privero.Components.NIContext.Dataflow
{
	internal partial class SkeletonDataFlowEventArgNI : DataFlowEventArg
	{
		internal SkeletonDataFlowEventArgNI(List<KeyValuePair<int, Dictionary<SkeletonJoint, PositionInfo>>> skeletons, Dictionary<int, string> poses,
			long timestamp) : base(timestamp)
		{
			// An empty list counts the same as null: both set IsNullResult, while Skeletons still
			// keeps the list passed in.
			if (skeletons == null || skeletons.Count == 0)
			{
				IsNullResult = true;
			}
			else IsNullResult = false;
			Skeletons = skeletons;
			Poses = poses;
		}
	}
}
