namespace IEC60870_5_104 {
	/// <summary>
	/// U-frame codes end in binary 11, matching CFFormats.U: 0x83 = 0x80 | 0x03.
	/// </summary>
	public enum Control : byte{
    SUPERVISORY = 0x01
    ,STARTDTACT = 0x07
    ,STARTDTCON = 0x0B
    ,STOPDTACT = 0x13
    ,STOPDTCON = 0x23
    ,TESTFRACT = 0x43
    ,TESTFRCON = 0x83
    ,INTERROGATION = 0x64
    ,START =0x68
    ,RESET = 0x69
  };
} 
