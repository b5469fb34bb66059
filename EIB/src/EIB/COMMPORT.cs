namespace EIB
{
	/// <summary>
	/// Physical Com port
	/// </summary>
	public enum COMMPORT : byte
	{
		/// <summary>
		/// Zero-based, so Com1 maps to 0 and Com10 to 9.
		/// </summary>
		Com1 = 0,
		Com2,
		Com3,
		Com4,
		Com5,
		Com6,
		Com7,
		Com8,
		Com9,
		Com10,
	}
}
