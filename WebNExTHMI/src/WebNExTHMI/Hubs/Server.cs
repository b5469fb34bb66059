namespace WebNExTHMI.Hubs
{
    /// <summary>The address this server was reached at by the last client that connected.</summary>
    public static class Server
    {
        public static string remoteAddress;
    }
}
