namespace UFInterfaces.Constants
{
    public static class TransportOrder
    {
        /// <summary>
        /// The transports a server address may use, the one to prefer first.
        /// </summary>
        public static readonly string[] transportOrderByRelevance = { "net.pipe", "net.tcp", "http", "https" };
    }
}
