/*
 * Holds one received BACnet/IP frame together with the endpoint it came from and a timestamp. The
 * constructor starts both public flags at false. Because this is a struct, each copy carries its
 * own flag values.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace BACnet
{
    public struct ReceiveItem
    {
        public BACnetIPFrame Frame;
        public IPEndPoint RemoteEndPoint;
        public DateTime TimeStamp;
        public bool isValid;
        public bool isUnMappedDevice;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="inFrame">Frame</param>
		/// <param name="inRemoteEndPoint">EndPoint</param>
		/// <param name="inTimeStamp">Timestamp</param>
		public ReceiveItem(BACnetIPFrame inFrame, IPEndPoint inRemoteEndPoint, DateTime inTimeStamp)
        {
            Frame = inFrame;
            RemoteEndPoint = inRemoteEndPoint;
            TimeStamp = inTimeStamp; 
			isValid = false;
            isUnMappedDevice = false;
		}
    }
}
