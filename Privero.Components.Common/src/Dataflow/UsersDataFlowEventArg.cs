/*
 * Carries an 8-bit grayscale users map for one timestamp; it is flagged as a null result only when
 * the map is null.
 */
using System;
using Emgu.CV;
using Emgu.CV.Structure;

namespace Privero.Components.Common.Dataflow
{
	public class UsersDataFlowEventArg : DataFlowEventArg
	{
        public Image<Gray, Byte> UsersMap { get; private set; }
		
		public UsersDataFlowEventArg(Image<Gray, Byte> usersMap, long timestamp) : base(timestamp)
		{
			if(usersMap==null)
			{
				IsNullResult = true;
			}
			else
			{
				IsNullResult = false;
			}
			
			UsersMap = usersMap;
		}
	}
}
