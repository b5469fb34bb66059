namespace EIB
{	/// <summary>
	/// Bit flags specific for EIB protocol. This class defines the 16bit
	/// variable which carries various information regarding a EIB Group Variable.
	/// 
	/// The numbers are bit positions within the 16bit variable.
	/// </summary>
	public enum EIBConditionalVariableBits : ushort
	{
		/// <summary>
		/// Bit7 If new data is available
		/// </summary>
		BitNewData			= 7,
		/// <summary>
		/// Bit0 Read Error occured on last call for this variable
		/// </summary>
		BitReadError		= 0,
		/// <summary>
		/// Bit1 Write Error occured on last call for this variable
		/// </summary>
		BitWriteError		= 1,
		/// <summary>
		/// Bit2 Enforces to read the current value from physical device
		/// </summary>
		BitForceRead		= 2,
		/// <summary>
		/// Bit3 Enforces to write the current value to the physical device
		/// </summary>
		BitForceWrite		= 3
	};
}
