namespace BACnet
{
	/// <summary>
	/// Bit string SET OF {
	/// ForceReadWrite (0),
	/// RelinquishCommand (1)
	/// }
	/// </summary>
	public enum BACnetConditionalVariableBits : ushort
		{
			/// <summary>
			/// When this bit is set to 1 be the client device, the data link may not offer read or write access, therefore to read or write operations will take place. 
			/// When this bit is set to 1 by the server device, the data link may not offer read or write access, but we want the client to try anyway in case the condition has changed. 
			/// When this bit is set to 0 by either the client or server device, read and write operations may normally take place.
			/// </summary>
			ForceReadWrite,

			/// <summary>
			/// When this bit is set to 1 and the priority array value is not relinquished, the object must write a NULL value into the priority array 
			/// When this bit is set to 0 and the priority array value is not relinquished, the object must return 'false' 
			/// </summary>
			RelinquishCommand
		}
}
