// Stand-in for the DevExpress data-access contracts the web report designer uses
// (DevExpress.DataAccess(.ConnectionParameters/.Native/.Native.Sql/.Native.Json/.Native.Web/.Sql/.Web),
// DevExpress.Data.Entity). No data-source wizard or SQL engine is rebuilt: connection strings
// are named entries, a connection string parses into its parts, and the data-source protector
// protects the connection strings of a data source's XML with the converter it is given.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Xml.Linq;
using DevExpress.Data.Entity;
using DevExpress.DataAccess.ConnectionParameters;
using DevExpress.DataAccess.Sql;

namespace DevExpress.Data
{
    /// <summary>Marks the assembly holding the data library's resources.</summary>
    public class ResFinder
    {
    }
}

namespace DevExpress.Data.Entity
{
    public interface IConnectionStringInfo
    {
        string Name { get; }

        string RunTimeConnectionString { get; }

        string ProviderName { get; }
    }

    public class ConnectionStringInfo : IConnectionStringInfo
    {
        public string Name { get; set; }
        public string RunTimeConnectionString { get; set; }
        public string ProviderName { get; set; }
    }

    public interface IConnectionStringsProvider
    {
        IConnectionStringInfo[] GetConnections();

        IConnectionStringInfo[] GetConfigFileConnections();

        IConnectionStringInfo GetConnectionStringInfo(string connectionStringName);

        string GetConnectionString(string connectionStringName);
    }
}

namespace DevExpress.DataAccess
{
    /// <summary>Marks the assembly holding the data-access resources.</summary>
    public class ResFinder
    {
    }
}

namespace DevExpress.DataAccess.ConnectionParameters
{
    /// <summary>The parameters of a data connection.</summary>
    public abstract class DataConnectionParametersBase
    {
    }

    /// <summary>A connection given by its whole connection string.</summary>
    public class CustomStringConnectionParameters : DataConnectionParametersBase
    {
        public CustomStringConnectionParameters(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; }
    }
}

namespace DevExpress.DataAccess.Sql
{
    /// <summary>A named SQL connection and its parameters.</summary>
    public class SqlDataConnection
    {
        public SqlDataConnection(string name, DataConnectionParametersBase connectionParameters)
        {
            Name = name;
            ConnectionParameters = connectionParameters;
        }

        public string Name { get; }

        public DataConnectionParametersBase ConnectionParameters { get; }
    }
}

namespace DevExpress.DataAccess.Native
{
    public interface IConfigConnectionStringProvider : IConnectionStringsProvider
    {
    }

    /// <summary>Makes the connection strings provider of the program (the configuration's, once set).</summary>
    public static class RuntimeConnectionStringsProvider
    {
        public static Func<IConnectionStringsProvider> CreateDefault { get; set; } = () => new NoConnectionStrings();

        private sealed class NoConnectionStrings : IConnectionStringsProvider
        {
            public IConnectionStringInfo[] GetConnections() => new IConnectionStringInfo[0];
            public IConnectionStringInfo[] GetConfigFileConnections() => new IConnectionStringInfo[0];
            public IConnectionStringInfo GetConnectionStringInfo(string connectionStringName) => null;
            public string GetConnectionString(string connectionStringName) => null;
        }
    }

    /// <summary>The SQL connections named by a configuration's connection strings.</summary>
    public class AppConfigHelper
    {
        protected static Dictionary<string, SqlDataConnection> GetConnections(IConnectionStringInfo[] connectionStringInfos)
        {
            return (connectionStringInfos ?? new IConnectionStringInfo[0]).Where(c => !string.IsNullOrEmpty(c.RunTimeConnectionString))
                .ToDictionary(c => c.Name, c => new SqlDataConnection(c.Name, Sql.ConnectionStringParser.Parse(c.RunTimeConnectionString)));
        }
    }

    public interface ISecureDataConverterBase
    {
        string Protect(string entity);

        string Unprotect(string protectedEntity);
    }

    /// <summary>Protects (or unprotects) the connection string attributes of a data source's XML.</summary>
    public class DataSourceProtector
    {
        public DataSourceProtector(ISecureDataConverterBase secureDataConverter)
        {
            SecureDataConverter = secureDataConverter;
        }

        protected ISecureDataConverterBase SecureDataConverter { get; }

        public virtual void Protect(XElement dataSource) => Convert(dataSource, SecureDataConverter.Protect);

        public virtual void Unprotect(XElement dataSource) => Convert(dataSource, SecureDataConverter.Unprotect);

        private static void Convert(XElement dataSource, Func<string, string> convert)
        {
            foreach (XAttribute attribute in dataSource.DescendantsAndSelf().Attributes().Where(a => a.Name.LocalName == "ConnectionString").ToList())
                attribute.Value = convert(attribute.Value);
        }
    }

    /// <summary>The protector of a SQL data source (its connection strings).</summary>
    public class SqlDataSourceProtector : DataSourceProtector
    {
        public SqlDataSourceProtector(ISecureDataConverterBase secureDataConverter) : base(secureDataConverter)
        {
        }
    }

    /// <summary>Picks the protector of a data source by the name of its XML element.</summary>
    public class DataSourceProtectorFactory
    {
        public DataSourceProtectorFactory(ISecureDataConverterBase secureDataConverter)
        {
            SecureDataConverter = secureDataConverter;
        }

        protected ISecureDataConverterBase SecureDataConverter { get; }

        /// <summary>Data sources other than the ones a factory knows are kept as they are.</summary>
        protected virtual DataSourceProtector Create(string elementName) => null;

        public void Protect(XElement dataSource) => Create(dataSource.Name.LocalName)?.Protect(dataSource);

        public void Unprotect(XElement dataSource) => Create(dataSource.Name.LocalName)?.Unprotect(dataSource);
    }
}

namespace DevExpress.DataAccess.Native.Sql
{
    /// <summary>Parses a connection string into connection parameters.</summary>
    public static class ConnectionStringParser
    {
        /// <summary>A malformed connection string throws (the builder checks its syntax).</summary>
        public static DataConnectionParametersBase Parse(string connectionString)
        {
            new DbConnectionStringBuilder { ConnectionString = connectionString };
            return new CustomStringConnectionParameters(connectionString);
        }
    }
}

namespace DevExpress.DataAccess.Native.Json
{
    public interface IConfigJsonDataSourceConnectionStringProvider : IConnectionStringsProvider
    {
    }
}

namespace DevExpress.DataAccess.Native.Web
{
    using DevExpress.DataAccess.Native;
    using DevExpress.DataAccess.Native.Json;
    using DevExpress.DataAccess.Web;

    /// <summary>What the SQL data source wizard works with.</summary>
    public class SqlDataSourceWizardServiceContext
    {
    }

    /// <summary>The JSON data connections the wizard offers (kept with the program's connections).</summary>
    public class DataSourceWizardJsonConnectionStorageService : IDataSourceWizardJsonConnectionStorage
    {
    }

    /// <summary>The JSON data connections of the program's configuration.</summary>
    public class GlobalConfigJsonDataSourceConnectionStringProvider : IConfigJsonDataSourceConnectionStringProvider
    {
        private static IConnectionStringsProvider Provider => RuntimeConnectionStringsProvider.CreateDefault();

        public IConnectionStringInfo[] GetConnections() => Provider.GetConnections();

        public IConnectionStringInfo[] GetConfigFileConnections() => Provider.GetConfigFileConnections();

        public IConnectionStringInfo GetConnectionStringInfo(string connectionStringName) => Provider.GetConnectionStringInfo(connectionStringName);

        public string GetConnectionString(string connectionStringName) => Provider.GetConnectionString(connectionStringName);
    }

    /// <summary>The wizard's connections are T's only (none from the configuration).</summary>
    public class DataSourceWizardEmptyConnectionStringsProvider<T> : IDataSourceWizardConnectionStringsProvider where T : IDataSourceWizardConnectionStringsProvider, new()
    {
        private readonly T provider = new T();

        public Dictionary<string, string> GetConnectionDescriptions() => provider.GetConnectionDescriptions();

        public DataConnectionParametersBase GetDataConnectionParameters(string name) => provider.GetDataConnectionParameters(name);
    }

    /// <summary>Opens the connections T names.</summary>
    public class WizardConnectionsBasedConnectionProviderFactory<T> : IConnectionProviderFactory where T : IDataSourceWizardConnectionStringsProvider, new()
    {
    }

    /// <summary>Lets the document viewer read schemas as the designer's wizard does.</summary>
    public class DBSchemaProviderExFactoryWrapper : IDBSchemaProviderExFactory
    {
    }

    /// <summary>Lets the document viewer open JSON connections as the designer's wizard does.</summary>
    public class JsonDataConnectionProviderFactoryWrapper : IJsonDataConnectionProviderFactory
    {
    }

    /// <summary>Leaves the connection parameters sent to the client as they are.</summary>
    public class BlankSqlDataSourceConnectionParametersPatcher : ISqlDataSourceConnectionParametersPatcher
    {
    }

    /// <summary>Lets the SQL wizard offer custom queries.</summary>
    public class DataSourceWizardEnableCustomQueryService : ISqlDataSourceWizardCustomizationService
    {
    }
}

namespace DevExpress.DataAccess.Web
{
    public interface IDataSourceWizardConnectionStringsProvider
    {
        Dictionary<string, string> GetConnectionDescriptions();

        DataConnectionParametersBase GetDataConnectionParameters(string name);
    }

    public interface IDataSourceWizardDBSchemaProviderFactory
    {
    }

    public interface IDataSourceWizardDBSchemaProviderExFactory
    {
    }

    public interface IDataSourceWizardJsonConnectionStorage
    {
    }

    public interface IObjectDataSourceWizardTypeProvider
    {
    }

    public interface IObjectDataSourceConstructorFilterService
    {
    }

    public interface IObjectDataSourceMemberFilterService
    {
    }

    public interface ISqlDataSourceWizardCustomizationService
    {
    }

    public interface ISqlDataSourceWizardService
    {
    }

    public interface ISqlDataSourceConnectionParametersPatcher
    {
    }

    public interface IConnectionProviderFactory
    {
    }

    public interface IDBSchemaProviderExFactory
    {
    }

    public interface IJsonDataConnectionProviderFactory
    {
    }
}
