using DevExpress.Xpo;

namespace UFUAModel
{
    /// <summary>
    /// The running server's project database: the host sets DefaultDataLayer before it starts
    /// the server, and the server and its node manager open their units of work on it.
    /// </summary>
    public static class UFUAServer
    {
        public static IDataLayer DefaultDataLayer { get; set; }
    }
}
