using System;
using System.IO;
using MySqlConnector;

namespace Platform.Tests
{
    /// <summary>
    /// A copy of samples/SampleProject in a temp folder, its server endpoint pointed at a given url
    /// and, with PLATFORM_TEST_MYSQL, its database (history, events, recipe) at one of its own there.
    /// Compiled by the test projects that reference MySqlConnector (Web.Tests, Recipes.Tests).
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
            string server = Environment.GetEnvironmentVariable("PLATFORM_TEST_MYSQL");
            if (!string.IsNullOrEmpty(server))
                Database = new MySqlConnectionStringBuilder(server) { Database = "sampleproject_" + Guid.NewGuid().ToString("N").Substring(0, 12) }.ConnectionString;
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

        public void Dispose()
        {
            if (Database != null)
            {
                using var db = new MySqlConnection(new MySqlConnectionStringBuilder(Database) { Database = "" }.ConnectionString);
                db.Open();
                new MySqlCommand("DROP DATABASE IF EXISTS `" + new MySqlConnectionStringBuilder(Database).Database + "`", db).ExecuteNonQuery();
            }
            try { Directory.Delete(Folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
