namespace BACnet
{
    /// <summary>
    /// BACnet out of service priority levels
    /// for 16 level priority arrays, see BACnetPriorityArray()
    /// </summary>
    public enum PriorityLevels
	{
	    /// <summary>
	    /// Numbering starts at 1 to match the slots of a 16-level priority array. There is no 0
	    /// member, so default(PriorityLevels) is not a named level.
	    /// </summary>
	    _1_Manual_Life_Safety = 1,
	    _2_Automatic_Life_Safety = 2,
	    _3_Available = 3,
	    _4_Available = 4,
	    _5_Critical_Equipment_Control = 5,
	    _6_Minimum_On_Off = 6,
	    _7_Available = 7,
	    _8_Manual_Operator = 8,
	    _9_Available = 9,
	    _10_Available = 10,
	    _11_Available = 11,
	    _12_Available = 12,
	    _13_Available = 13,
	    _14_Available = 14,
	    _15_Available = 15,
	    _16_Available = 16,
	}
}
