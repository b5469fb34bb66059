/*
 * Holds the state of a single reply read over TCP: a receive buffer, a starting offset, a size,
 * the NetworkStream being read and any exception raised while reading. All members are plain
 * read/write properties with no checks of their own.
 */
using System.Net.Sockets;

namespace IpDriverCodeBase
{
    public class TcpChannelReply
    {
        public byte[] ReplyBuffer;

        private int _offset;

        public int offset
        {
            get => _offset;
            set => _offset = value;
        }

        private int _reply_size;

        public int Size
        {
            get => _reply_size;
            set => _reply_size = value;
        }

        private System.Exception _exception;

        public System.Exception ExceptionObject
        {
            get => _exception;
            set => _exception = value;
        }

        private NetworkStream _reply_stream;

        public NetworkStream ReplyStream
        {
            get => _reply_stream;
            set => _reply_stream = value;
        }

        /// <summary>
        /// The buffer is allocated at bufferSize bytes, and Size starts equal to that length; for
        /// example, (4, 256) gives a 256-byte buffer, offset 4 and Size 256.
        /// </summary>
        public TcpChannelReply(int bufferOffset, int bufferSize)
        {
            ReplyBuffer = new byte[bufferSize];
            _offset = bufferOffset;
            _reply_size = bufferSize;
        }
    } // Класс TcpChannelReply
}
