using System;
using System.IO;
using MySqlConnector;

namespace Platform.Tests
{
    /// <summary>
    /// A copy of samples/SampleProject in a temp folder, its server endpoint pointed at a given url
    /// and, with PLATFORM_TEST_MYSQL, its database (history, events, recipe) at one of its own there.
    /// Compiled by the test projects that reference MySqlConnector (Web.Tests, Recipes.Tests,
    /// Server.Tests).
    /// </summary>
    public sealed class Samples : IDisposable
    {
        public const string SampleEndpoint = "opc.tcp://localhost:48400/SampleServer";
        public const string SampleDatabase = "Server=localhost;User ID=platform;Password=platform;Database=sampleproject";

        public Samples(string endpoint = null, int namespaceIndex = 2)
        {
            Folder = TestSupport.CopyOfSampleProject(typeof(Samples).Assembly.GetName().Name);
            if (endpoint == null)
                return;
            Database = OwnDatabase("sampleproject");
            foreach (string file in Directory.GetFiles(Folder, "*", SearchOption.AllDirectories))
            {
                string text = File.ReadAllText(file);
                string changed = text.Replace(SampleEndpoint, endpoint).Replace("ns=2;g=", "ns=" + namespaceIndex + ";g=").Replace(SampleDatabase, Database ?? SampleDatabase);
                if (changed != text)
                    File.WriteAllText(file, changed);
            }
        }

        public string Folder { get; }

        public string Project => Path.Combine(Folder, "SampleProject.UFProject");

        /// <summary>The copy's database on the test MariaDB; null without PLATFORM_TEST_MYSQL.</summary>
        public string Database { get; }

        /// <summary>A database of its own, named from <paramref name="name"/>, on the server PLATFORM_TEST_MYSQL names; null without it.</summary>
        public static string OwnDatabase(string name)
        {
            string server = Environment.GetEnvironmentVariable("PLATFORM_TEST_MYSQL");
            return string.IsNullOrEmpty(server) ? null : new MySqlConnectionStringBuilder(server) { Database = name + "_" + Guid.NewGuid().ToString("N").Substring(0, 12) }.ConnectionString;
        }

        /// <summary>Drops the database of an <see cref="OwnDatabase"/> connection string (none for null).</summary>
        public static void DropDatabase(string database)
        {
            if (database == null)
                return;
            using (var db = new MySqlConnection(new MySqlConnectionStringBuilder(database) { Database = "" }.ConnectionString))
            {
                db.Open();
                new MySqlCommand("DROP DATABASE IF EXISTS `" + new MySqlConnectionStringBuilder(database).Database + "`", db).ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            DropDatabase(Database);
            try { Directory.Delete(Folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
