namespace EIB {
	/// <summary>
	/// Defines the ACTUAL EIS(EIBObject) type being communicated on the bus
	/// 
	/// Allows distinct server implementation to identify correct data-type being 
	/// transmitted independendly of EIS-Converter module's value range
	/// </summary>
	public enum EISDATAFORMAT : byte 
	{
		/// <summary>
		/// Used for EIS1, EIS7, EIS8, EIS11, EIS12 
		/// </summary>
		EISDFBit = 0,
		/// <summary>
		/// Used for EIS5 
		/// </summary>
		EISDFByte,	
		/// <summary>
		/// Used for EIS4, EIS6, EIS10, EIS15
		/// </summary>
		EISDFWord,	
		/// <summary>
		/// Used for EIS9  
		/// </summary>
		EISDFDWord,
		/// <summary>
		/// Members are numbered implicitly from EISDFBit = 0, so EISDFFloat is 4; inserting a
		/// member shifts every later value.
		/// </summary>
		EISDFFloat,	
		/// <summary>
		/// The EIS-specific formats follow as 5 through 8, and the byte values are what identify
		/// the format.
		/// </summary>
		EISDFEIS3,	
		EISDFEIS4,	
		EISDFEIS5,
		EISDFEIS6,
		/// <summary>
		/// EIS15  
		/// </summary>
		EISDFAccessPWD6Bytes,
		/// <summary>
		/// EIS15  
		/// </summary>
		EISDFAccessPWD10Bytes,
		/// <summary>
		/// Used for EIS13
		/// </summary>
		EISDFInt64
	}
}
