namespace M3000DB.Constants
{
    /// <summary>
    /// Names of licensed modules that drivers ask the licence view about; the check itself (MSZ)
    /// refuses every module.
    /// </summary>
    public static class OntagetConstants
    {
        /// <summary>The licence option of the Omron EtherNet/IP driver.</summary>
        public const string OMRED_NAME = "OmronEthernetIP";
    }
}
