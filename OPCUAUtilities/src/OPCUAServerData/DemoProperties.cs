namespace OPCUAServerData
{
    public static class DemoProperties
    {
        /// <summary>
        /// An item of an instance: the instance, the separator and the item, with nothing between
        /// them (for example "Pump1@Speed").
        /// </summary>
        public const string DEMO_INSTANCE_TAG_FORMAT = "{0}{1}{2}";
    }
}
