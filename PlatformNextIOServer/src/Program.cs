using System;
using System.IO;
using System.Threading;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using JalvoVo;
using Opc.Ua;
using UFUAModel;
using Utility;

namespace PlatformNextIOServer
{
    /// <summary>
    /// Starts the OPC UA server runtime: the project database is opened as the server's default
    /// data layer, UAServer gets its connection string and starts with the server configuration
    /// file; it runs until Ctrl+C (or the end of standard input), then stops.
    /// Options: -file PATH (the project's XML database, default Server.UFUAServer beside the
    /// program), -connection STRING (an XPO connection string instead), -config PATH (default
    /// UFUAServer.UAServer.Config.xml beside the program).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The server's log destinations go to the console.
            log4net.Config.BasicConfigurator.Configure();
            UAServer server = Start(args);
            Console.WriteLine("{0} is running; press Ctrl+C to stop.", UFUAServerInfo.UFUAServerInfo.GetServerName());

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            if (Console.IsInputRedirected)
                new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
            stop.WaitOne();

            server.Stop();
            server.Dispose();
            return 0;
        }

        /// <summary>Opens the project database and starts a UAServer on it.</summary>
        public static UAServer Start(string[] args)
        {
            CommandArgs options = CommandLine.Parse(args);
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string connectionString = options.ArgPairs.ContainsKey(Constants.ARG_ONETOUSE_PERSISTED)
                ? options.ArgPairs[Constants.ARG_ONETOUSE_PERSISTED]
                : InMemoryDataStore.GetConnectionString(options.ArgPairs.ContainsKey(Constants.ARG_CSV)
                    ? options.ArgPairs[Constants.ARG_CSV]
                    : Path.Combine(folder, "Server.UFUAServer"));
            string configFile = options.ArgPairs.ContainsKey("-config")
                ? options.ArgPairs["-config"]
                : Path.Combine(folder, Path.GetFileName(UFUAServerInfo.UFUAServerInfo.GetServerConfigFile().Replace('\\', '/')));

            UFUAServer.DefaultDataLayer = XpoDefault.GetDataLayer(connectionString, AutoCreateOption.DatabaseAndSchema);

            ApplicationConfiguration configuration = ApplicationConfiguration.Load(configFile);
            UAServer server = new UAServer();
            server.ActiveConnectionString = connectionString;
            server.Start(configuration);
            return server;
        }
    }
}
