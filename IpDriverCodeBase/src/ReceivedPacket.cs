using System.Net;

namespace IpDriverCodeBase
{
    /// <summary>One datagram a UDP channel received, with its sender.</summary>
    public class ReceivedPacket
    {
        public ReceivedPacket(byte[] data, IPEndPoint remoteEndPoint)
        {
            Data = data;
            RemoteEndPoint = remoteEndPoint;
        }

        public byte[] Data { get; private set; }

        public IPEndPoint RemoteEndPoint { get; private set; }
    }
}
