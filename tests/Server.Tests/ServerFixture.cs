using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using JalvoVo;
using MySqlConnector;
using Opc.Ua;
using Opc.Ua.Client;
using Xunit;
using Platform.Tests;

namespace Server.Tests
{
    /// <summary>
    /// Starts the server program as its host does, on copies of the shipped configuration (on a
    /// free loopback port) and project database (with PLATFORM_TEST_MYSQL, its event and history
    /// database at one of its own there), and connects clients to it.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public const string ModelNamespace = "http://vendor.example/UFUAServer/Model";
        public const string SampleDatabase = "Server=localhost;User ID=platform;Password=platform;Database=platformnextio";

        public ServerFixture()
        {
            Folder = Path.Combine(Path.GetTempPath(), "ServerTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Database = Samples.OwnDatabase("platformnextio");
            Server = StartServer(out Url, out Port);
        }

        public string Folder { get; }
        public UAServer Server { get; }
        public readonly string Url;
        public readonly int Port;

        /// <summary>The copies' event and history database on the test MariaDB; null without PLATFORM_TEST_MYSQL.</summary>
        public readonly string Database;

        /// <summary>Runs SQL on the copies' database and gives its first value.</summary>
        public object Sql(string sql)
        {
            using (var connection = new MySqlConnection(Database))
            {
                connection.Open();
                return new MySqlCommand(sql, connection).ExecuteScalar();
            }
        }

        /// <summary>Starts one more server program on its own port.</summary>
        public UAServer StartServer(out string url, out int port)
        {
            port = TestSupport.FreePort();
            url = "opc.tcp://127.0.0.1:" + port;
            string database = Path.Combine(Folder, port + ".UFUAServer");
            File.WriteAllText(database, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Server.UFUAServer")).Replace(SampleDatabase, Database ?? SampleDatabase));
            string config = Path.Combine(Folder, port + ".Config.xml");
            File.WriteAllText(config, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UFUAServer.UAServer.Config.xml"))
                .Replace("opc.tcp://127.0.0.1:48400", url));
            return PlatformNextIOServer.Program.Start(new[] { "-file", database, "-config", config });
        }

        public Session Connect(IUserIdentity identity = null, string url = null)
        {
            var configuration = new ApplicationConfiguration { ApplicationName = "Server.Tests", ApplicationType = ApplicationType.Client };
            var endpoint = new ConfiguredEndpoint(null, new EndpointDescription(url ?? Url), EndpointConfiguration.Create(configuration));
            return Session.Create(configuration, endpoint, false, "Server.Tests", 60000, identity ?? new UserIdentity(), null);
        }

        /// <summary>The node of a tag of the sample project, by its Guid.</summary>
        public NodeState Tag(string guid) => Server.UANodeManager.FindNodeInAddressSpace(new NodeId(new Guid(guid), Server.UANodeManager.NamespaceIndex));

        public ISystemContext Context => Server.UANodeManager.SystemContext;

        public void Dispose()
        {
            Server.Stop();
            Server.Dispose();
            Samples.DropDatabase(Database);
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }
}
