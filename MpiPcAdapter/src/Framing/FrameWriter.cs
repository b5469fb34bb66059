using Framing;

using MpiPcAdapter;

namespace Framing
{
	/// <summary>
	/// 上位机命令包：带16填充和异或校验和的写缓冲区
	/// </summary>
	class FrameWriter {
        private const byte TEND = 16;
        private const byte ETX = 3;

        public byte[] buffer;
		public ushortUnion Position;
        public byte Checksum;
        private ushortUnion word = new ushortUnion(0);

		/// <summary>
		/// 初始化上位机单个包命令,包括初始化数据缓冲区
		/// </summary>
		public FrameWriter() {
    		buffer = new byte[512];
    		Position = new ushortUnion(0);			//写包指针为0，从头部开始
    		Checksum = 0;		//校验和初始化为0
		}

        /// <summary>
        /// 把整个命令包的字节数初识化为0（可以发新命令）
        /// </summary>
        public void ResetFrame()
        {
            Position.USHORT = 0;	//新包就从数组开始
            Checksum = 0;		//校验和初始化为0
        }

        /// <summary>
        /// 写入一个字节并更新校验和；遇到16时再写入一个16作为填充
        /// </summary>
        /// <param name="j"></param>
        public void WriteByte(byte j) {
    		// The buffer is fixed at 512 bytes and positions are never checked, so a longer frame
    		// throws IndexOutOfRangeException.
    		buffer[Position.USHORT++] = j;
            // A data 16 goes out as 16,16 and neither copy enters the checksum; 0x10 bytes of data
            // never change it.
            if (j == 16)
            {       //如果遇到16，先插入一个字符16，这样接收程序可以根据接收到的16加一判断是否是填充
                buffer[Position.USHORT++] = 16;
            }
            else
            {
                Checksum ^= j;	//校验和 = 校验和 异或 新数值
            }
        }

        /// <summary>
        /// 无符号短整数的数据写入函数，先高位，然后低位。
        /// </summary>
        /// <param name="j"></param>
        public void WriteUShort(ushort j)
        {
    		word.USHORT = j;		//把j放入ushortUnion类型的USHORT
    		WriteByte(word.HIBYTE);		//先把高位字节发到buffer
    		WriteByte(word.LOBYTE);		//后低位字节发到buffer
        }

        /// <summary>
        /// 向缓冲区加载一个字符串
        /// </summary>
        /// <param name="j"></param>
        /// <returns></returns>
        public bool WriteBytes(byte[] j) {
            // An empty array writes nothing and returns false.
            if (j.Length == 0)
            {     //j数组元素个数为0返回false
                return false;
            }		//else说明j中有元素
            for (int s = 0; s < j.Length; s++) {//遍历j中的每个元素
                WriteByte(j[s]);
            }
            return true;
        }

        /// <summary>
        /// 在写命令包的时候在最后加入结束字节16、3和校验和
        /// </summary>
        public void WriteHeader() {		//加入结束字节和校验和
            // Written directly, not through WriteByte, so this 16 is never doubled and a receiver
            // can tell the end marker from a stuffed data 16.
            buffer[Position.USHORT++] = TEND;
            Checksum ^= TEND;
            buffer[Position.USHORT++] = ETX;
            Checksum ^= ETX;
            // The checksum byte itself is not stuffed, so a checksum of 16 goes out as a single
            // byte.
            buffer[Position.USHORT++] = Checksum;
            // Checksum is cleared for the next frame, but Position is not; call ResetFrame before
            // writing another command.
            Checksum = 0;
        }
    }
}
