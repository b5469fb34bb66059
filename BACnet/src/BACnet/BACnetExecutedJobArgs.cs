/*
 * Extends the driver's executed-job arguments with one boolean flag, IsRead, which the constructor
 * sets to false.
 */
using System.Net.Sockets;
using System.Xml.Serialization;
using BACnet;
using UFUAModel;

namespace BACnet
{
    public class BACnetExecutedJobArgs : global::DriverCodeBase.ExecutedJobArgs
    {
		public bool IsRead
		{
			set; 
			get; 
		}

        public BACnetExecutedJobArgs() : base()
		{
			this.IsRead = false;
		}
    }
	
}
