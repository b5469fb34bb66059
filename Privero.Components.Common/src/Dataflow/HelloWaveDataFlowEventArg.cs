/*
 * Reports a hello wave by user id and hand side for one timestamp. It never sets IsNullResult, so
 * that flag stays false.
 */
using Privero.Components.Common;

namespace Privero.Components.Common.Dataflow
{
	public class HelloWaveDataFlowEventArg : DataFlowEventArg
	{
        public int Id { get; private set; }
        public HandEnum Hand { get; private set; }
		
		public HelloWaveDataFlowEventArg(int id, bool isRightHand, long timestamp) : base(timestamp)
		{
			Id = id;
			
			if(isRightHand)
			{
				Hand = HandEnum.Right;
			}
			else
			{
				Hand = HandEnum.Left;
			}
		}
	}
}
