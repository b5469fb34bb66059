using System.Runtime.InteropServices;

namespace MpiPcAdapter
{
	/// <summary>
	/// Union to get unsigned 16 bit values from Bytes
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct ushortUnion
	{
		#region Properties

		/// <summary>
		/// The USHORT
		/// </summary>
		[FieldOffset(0)]
		[MarshalAs(UnmanagedType.U2)]
		public ushort USHORT;
		/// <summary>
		/// The lobyte
		/// </summary>
		[FieldOffset(0)]
		[MarshalAs(UnmanagedType.U1)]
		public byte LOBYTE;
		/// <summary>
		/// The hibyte
		/// </summary>
		[FieldOffset(1)]
		[MarshalAs(UnmanagedType.U1)]
		public byte HIBYTE;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ushortUnion" /> struct.
		/// </summary>
		/// <param name="USHORT">The USHORT.</param>
		public ushortUnion(ushort USHORT)
		{
			// A struct constructor must assign every field. USHORT is assigned last, so the byte
			// zeroing does not overwrite it.
			LOBYTE = 0;
			HIBYTE = 0;
			this.USHORT = USHORT;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ushortUnion"/> struct.
		/// </summary>
		/// <param name="buffer">The buffer.</param>
		/// <param name="index">The index.</param>
		public ushortUnion(byte[] buffer, ushort index)
		{
			// USHORT shares memory with both bytes, so it is zeroed first and the bytes assigned
			// after it decide the value.
			USHORT = 0;
			// Low byte first: on a little-endian host, bytes 0x34, 0x12 give USHORT 0x1234. The
			// buffer needs two bytes from index, or indexing throws.
			LOBYTE = buffer[index];
			HIBYTE = buffer[index + 1];
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ushortUnion"/> struct.
		/// </summary>
		/// <param name="buffer">The buffer.</param>
		/// <param name="index">The index.</param>
		public ushortUnion(System.Collections.Generic.List<byte> buffer, ushort index)
		{
			USHORT = 0;
			LOBYTE = buffer[index];
			HIBYTE = buffer[index + 1];
		}

		#endregion
	}


	/// <summary>
	/// Union to get unsigned 16 bit values from Bytes
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct ushortUnionSiemens
	{
		#region Properties

		/// <summary>
		/// The USHORT
		/// </summary>
		[FieldOffset(0)]
		[MarshalAs(UnmanagedType.U2)]
		public ushort USHORT;
		/// <summary>
		/// The lobyte
		/// </summary>
		[FieldOffset(0)]
		[MarshalAs(UnmanagedType.U1)]
		public byte LOBYTE;
		/// <summary>
		/// The hibyte
		/// </summary>
		[FieldOffset(1)]
		[MarshalAs(UnmanagedType.U1)]
		public byte HIBYTE;

		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="ushortUnionSiemens" /> struct.
		/// </summary>
		/// <param name="USHORT">The USHORT.</param>
		public ushortUnionSiemens(ushort USHORT)
		{
			// USHORT is assigned after the bytes, since zeroing them afterwards would wipe it.
			LOBYTE = 0;
			HIBYTE = 0;
			this.USHORT = USHORT;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ushortUnionSiemens" /> struct.
		/// </summary>
		/// <param name="buffer">The buffer.</param>
		/// <param name="index">The index.</param>
		public ushortUnionSiemens(byte[] buffer, ushort index)
		{
			// Zeroed first, because the byte assignments below must decide the final value.
			USHORT = 0;
			// High byte first (big-endian): bytes 0x12, 0x34 give USHORT 0x1234 on a little-endian
			// host. Two bytes from index are required.
			HIBYTE = buffer[index];
			LOBYTE = buffer[index + 1];
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ushortUnionSiemens"/> struct.
		/// </summary>
		/// <param name="buffer">The buffer.</param>
		/// <param name="index">The index.</param>
		public ushortUnionSiemens(System.Collections.Generic.List<byte> buffer, ushort index)
		{
			USHORT = 0;
			HIBYTE = buffer[index];
			LOBYTE = buffer[index + 1];
		}

		#endregion
	}

	/// <summary>
	/// Union to get unsigned 32 bit values from Bytes
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct uintUnionSiemens
	{
		#region Fields

		/// <summary>
		/// The UINT
		/// </summary>
		[FieldOffset(0)]
		[MarshalAs(UnmanagedType.U4)]
		public uint UINT;
		/// <summary>
		/// The iso LOUSHORT
		/// </summary>
		[FieldOffset(0)]
		public ushortUnionSiemens LOUSHORT;
		/// <summary>
		/// The iso uint word hi byte
		/// </summary>
		[FieldOffset(2)]
		public ushortUnionSiemens HIUSHORT;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="uintUnionSiemens" /> struct.
		/// </summary>
		/// <param name="UINT">The UINT.</param>
		public uintUnionSiemens(uint UINT)
		{
			// The halves are zeroed before UINT, because UINT overlaps both of them and must be
			// written last.
			LOUSHORT = new ushortUnionSiemens((ushort)0);
			HIUSHORT = new ushortUnionSiemens((ushort)0);
			this.UINT = UINT;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="uintUnionSiemens"/> struct.
		/// </summary>
		/// <param name="buffer">The buffer.</param>
		/// <param name="index">The index.</param>
		public uintUnionSiemens(byte[] buffer, ushort index)
		{
			// UINT is cleared first so that the two halves below set all four bytes.
			UINT = 0;
			// The first two bytes form the high word (big-endian): bytes 0x12, 0x34, 0x56, 0x78
			// give UINT 0x12345678 on a little-endian host. Four bytes from index are required.
			HIUSHORT = new ushortUnionSiemens(buffer, index);
			LOUSHORT = new ushortUnionSiemens(buffer, (ushort)(index + 2));
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="uintUnionSiemens"/> struct.
		/// </summary>
		/// <param name="buffer">The buffer.</param>
		/// <param name="index">The index.</param>
		public uintUnionSiemens(System.Collections.Generic.List<byte> buffer, ushort index)
		{
			UINT = 0;
			HIUSHORT = new ushortUnionSiemens(buffer, index);
			LOUSHORT = new ushortUnionSiemens(buffer, (ushort)(index + 2));
		}

		#endregion
	}
}
