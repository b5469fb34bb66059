using System;
using DriverBaseInterfaces;
using Opc.Ua;

namespace DriverMonitoring
{
	// Token: 0x0200013D RID: 317
	internal class ChangeRecord
	{
		// Token: 0x040003F0 RID: 1008
		public ICommunicationDriver Driver;

		// Token: 0x040003F1 RID: 1009
		public NodeId ItemNode;

		// Token: 0x040003F2 RID: 1010
		public double Value;

		// Token: 0x040003F3 RID: 1011
		public bool IsValid;

		// Token: 0x040003F4 RID: 1012
		public DateTime Timestamp;
	}
}
