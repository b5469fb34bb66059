using System;
using System.IO;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Helpers;

namespace XpoHelpers
{
    /// <summary>
    /// Reads and rewrites XPO connection strings ("XpoProvider=...;Data Source=...;..."): which
    /// provider they name, the file of a file-based store, the server of a database server, and the
    /// per-item store files that loggers and persistence keep beside a file-based store. Also keeps
    /// the protection code of a store in its ProtectionFile row.
    /// </summary>
    public static class XpoHelper
    {
        private const string DataSourcePart = "Data Source";
        private const string XmlDataStoreProvider = "XmlDataStore";
        private static readonly string[] ServerParts = { "Data Source", "Server", "Host", "Address", "Addr", "Network Address" };
        private static readonly string[] DatabaseParts = { "Initial Catalog", "Database" };
        private static readonly string[] PasswordParts = { "Password", "Pwd" };

        /// <summary>
        /// The provider a connection string names. A string without an XpoProvider part is taken as
        /// an MS SQL Server connection; an empty string names none.
        /// </summary>
        private static string GetProvider(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                return null;
            string provider = new ConnectionStringParser(connectionString).GetPartByName(DataStoreBase.XpoProviderTypeParameterName);
            return string.IsNullOrEmpty(provider) ? MSSqlConnectionProvider.XpoProviderTypeString : provider;
        }

        /// <summary>True for the stores kept in one file (in-memory/XML stores).</summary>
        private static bool IsFileDataProvider(string connectionString)
        {
            return IsFileProvider(GetProvider(connectionString));
        }

        private static bool IsFileProvider(string provider)
        {
            return provider == InMemoryDataStore.XpoProviderTypeString || provider == XmlDataStoreProvider;
        }

        /// <summary>True when the connection string names a database server rather than a file store.</summary>
        public static bool IsSQlDataProvider(string connectionString)
        {
            string provider = GetProvider(connectionString);
            return provider != null && !IsFileProvider(provider);
        }

        public static bool IsMSSQlDataProvider(string connectionString)
        {
            return GetProvider(connectionString) == MSSqlConnectionProvider.XpoProviderTypeString;
        }

        public static bool IsMySQlDataProvider(string connectionString)
        {
            return GetProvider(connectionString) == MySqlConnectionProvider.XpoProviderTypeString;
        }

        public static bool IsOracleSQlDataProvider(string connectionString)
        {
            string provider = GetProvider(connectionString);
            return provider != null && (provider.StartsWith("Oracle", StringComparison.OrdinalIgnoreCase) || provider.StartsWith("ODP", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// True when the connection string reaches a store: the file of a file store exists, or a
        /// server is named for a database server.
        /// </summary>
        public static bool IsDataSource(string connectionString)
        {
            if (IsFileDataProvider(connectionString))
            {
                string path = GetDataSourceFilePath(connectionString);
                return path != null && File.Exists(path);
            }
            return GetDataSourceServer(connectionString, false) != null;
        }

        /// <summary>The file of a file-based store; null for a database server or no file.</summary>
        public static string GetDataSourceFilePath(string connectionString)
        {
            if (!IsFileDataProvider(connectionString))
                return null;
            string path = new ConnectionStringParser(connectionString).GetPartByName(DataSourcePart);
            return string.IsNullOrEmpty(path) ? null : path;
        }

        /// <summary>
        /// The connection string of the store named <paramref name="name"/> + <paramref name="extension"/>
        /// in <paramref name="folder"/> beside the file store of <paramref name="settings"/> (inside it
        /// when its data source is a folder). A database server keeps everything in its own
        /// database, so its settings are returned unchanged.
        /// </summary>
        public static string GetConnectionString(string settings, string folder, string name, string extension)
        {
            string source = GetDataSourceFilePath(settings);
            if (source == null)
                return settings;
            string baseFolder = Directory.Exists(source) || !Path.HasExtension(source) ? source : Path.GetDirectoryName(source);
            var parser = new ConnectionStringParser(settings);
            parser.UpdatePartByName(DataSourcePart, Path.Combine(baseFolder, folder ?? string.Empty, name + extension));
            return parser.GetConnectionString();
        }

        /// <summary>The connection string without its password, for messages and logs.</summary>
        public static string GetConnectionStringWithoutPassword(this string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                return connectionString;
            var parser = new ConnectionStringParser(connectionString);
            foreach (string part in PasswordParts)
                parser.RemovePartByName(part);
            return parser.GetConnectionString();
        }

        /// <summary>
        /// A display name for the store: the file name of a file store (without its extension when
        /// asked), else the database name, else the server.
        /// </summary>
        public static string GetDataSourceTitle(string connectionString, bool withoutExtension)
        {
            string path = GetDataSourceFilePath(connectionString);
            if (path != null)
                return withoutExtension ? Path.GetFileNameWithoutExtension(path) : Path.GetFileName(path);
            if (!IsSQlDataProvider(connectionString))
                return string.Empty;
            var parser = new ConnectionStringParser(connectionString);
            string database = DatabaseParts.Select(parser.GetPartByName).FirstOrDefault(v => v.Length > 0);
            return database ?? GetDataSourceServer(connectionString, false) ?? string.Empty;
        }

        /// <summary>
        /// The server a database-server connection string names (with its instance, e.g.
        /// "SRV\SQLEXPRESS"); null for a file store or no server, or an exception when
        /// <paramref name="throwOnError"/> is set.
        /// </summary>
        public static string GetDataSourceServer(string connectionString, bool throwOnError)
        {
            string part = ServerPartOf(connectionString, throwOnError);
            if (part == null)
                return null;
            return new ConnectionStringParser(connectionString).GetPartByName(part);
        }

        /// <summary>
        /// The connection string with its server replaced by <paramref name="server"/>; null when it
        /// names no server to replace (or an exception when <paramref name="throwOnError"/> is set).
        /// </summary>
        public static string SetDataSourceServer(string connectionString, string server, bool throwOnError)
        {
            string part = ServerPartOf(connectionString, throwOnError);
            if (part == null)
                return null;
            var parser = new ConnectionStringParser(connectionString);
            parser.UpdatePartByName(part, server);
            return parser.GetConnectionString();
        }

        /// <summary>The name of the part that holds the server; null when the connection string
        /// names none (or an exception when <paramref name="throwOnError"/> is set).</summary>
        private static string ServerPartOf(string connectionString, bool throwOnError)
        {
            string part = null;
            if (IsSQlDataProvider(connectionString))
            {
                var parser = new ConnectionStringParser(connectionString);
                part = ServerParts.FirstOrDefault(p => parser.GetPartByName(p).Length > 0);
            }
            if (part == null && throwOnError)
                throw new ArgumentException("The connection string names no database server.", nameof(connectionString));
            return part;
        }

        /// <summary>The protection code stored with the data; Guid.Empty when it has none.</summary>
        public static Guid GetProtectionCode(Session session)
        {
            return new XPQuery<ProtectionFile>(session).Select(p => p.ProtectionCode).FirstOrDefault();
        }

        /// <summary>Stores the code in the session's ProtectionFile row (made when missing); the
        /// caller commits.</summary>
        public static void AddProtectionCode(Session session, Guid protectionCode)
        {
            ProtectionFile file = new XPQuery<ProtectionFile>(session, true).FirstOrDefault() ?? new ProtectionFile(session);
            file.ProtectionCode = protectionCode;
            session.Save(file);
        }

        /// <summary>Deletes the ProtectionFile rows, leaving the data unprotected; the caller commits.</summary>
        public static void RemoveProtectionCode(Session session)
        {
            session.Delete(new XPQuery<ProtectionFile>(session, true).ToList());
        }
    }
}
