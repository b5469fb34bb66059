/*
 * Carries a 16-bit grayscale depth image for one timestamp; it is flagged as a null result only
 * when the image is null.
 */
using System;
using Emgu.CV;
using Emgu.CV.Structure;

namespace Privero.Components.Common.Dataflow
{
	public class DepthDataFlowEventArg : DataFlowEventArg
	{
        public Image<Gray, UInt16> Depth { get; private set; }
		
		public DepthDataFlowEventArg(Image<Gray, UInt16> depth, long timestamp) : base(timestamp)
		{
			if(depth==null)
			{
				IsNullResult = true;
			}
			else
			{
				IsNullResult = false;
			}
			
			Depth = depth;
		}
	}
}
