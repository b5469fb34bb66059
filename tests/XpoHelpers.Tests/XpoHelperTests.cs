using System;
using System.IO;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Xunit;
using XpoHelpers;

namespace XpoHelpers.Tests
{
    public class XpoHelperTests
    {
        [Theory]
        [InlineData("XpoProvider=MySql;Server=db;User ID=hist;Password=s3cret;Database=historian", "XpoProvider=MySql;Server=db;User ID=hist;Database=historian")]
        [InlineData("XpoProvider=MSSqlServer;Data Source=SRV\\SQLEXPRESS;pwd=\"a;b\";Initial Catalog=H", "XpoProvider=MSSqlServer;Data Source=SRV\\SQLEXPRESS;Initial Catalog=H")]
        [InlineData("MySql.Data.MySqlClient;Server=db;PASSWORD=x", "MySql.Data.MySqlClient;Server=db")]
        public void ConnectionStringLosesOnlyItsPassword(string connection, string expected)
        {
            Assert.Equal(expected, connection.GetConnectionStringWithoutPassword());
        }

        [Theory]
        [InlineData("/data/project/Server.UFUAServer")]
        [InlineData("/data/pro;ject/Server.UFUAServer")]
        public void DataSourceFilePathComesBackFromAStoreConnectionString(string path)
        {
            Assert.Equal(path, XpoHelper.GetDataSourceFilePath(InMemoryDataStore.GetConnectionString(path)));
        }

        [Fact]
        public void ServerConnectionHasNoDataSourceFileAndKeepsItsSettings()
        {
            string sql = MySqlConnectionProvider.GetConnectionString("db", "u", "p", "historian");
            Assert.Null(XpoHelper.GetDataSourceFilePath(sql));
            Assert.Equal(sql, XpoHelper.GetConnectionString(sql, "Alarms", "Line1.Motor", ".alr"));
        }

        [Theory]
        [InlineData("/data/project/Server.UFUAServer", "/data/project/Retentive/Line1.Motor.ret")]
        [InlineData("/data/safe/App/Config1", "/data/safe/App/Config1/Retentive/Line1.Motor.ret")]
        public void ItemStoreLiesBesideTheFileStore(string dataSource, string expected)
        {
            string connection = XpoHelper.GetConnectionString(InMemoryDataStore.GetConnectionString(dataSource), "Retentive", "Line1.Motor", ".ret");
            Assert.Equal(expected, XpoHelper.GetDataSourceFilePath(connection));
        }

        [Theory]
        [InlineData("XpoProvider=MySql;Server=db;Database=h", true, false, true, false)]
        [InlineData("XpoProvider=MSSqlServer;Data Source=srv;Initial Catalog=h", true, true, false, false)]
        [InlineData("Data Source=srv;Initial Catalog=h", true, true, false, false)]
        [InlineData("XpoProvider=ODPManaged;Data Source=orcl", true, false, false, true)]
        [InlineData("XpoProvider=InMemoryDataStore;Data Source=/data/p.UFUAServer", false, false, false, false)]
        [InlineData("", false, false, false, false)]
        public void ProviderIsDetected(string connection, bool sql, bool msSql, bool mySql, bool oracle)
        {
            Assert.Equal(new[] { sql, msSql, mySql, oracle }, new[] {
                XpoHelper.IsSQlDataProvider(connection), XpoHelper.IsMSSQlDataProvider(connection),
                XpoHelper.IsMySQlDataProvider(connection), XpoHelper.IsOracleSQlDataProvider(connection) });
        }

        [Fact]
        public void FileStoreIsADataSourceOnlyWhenItsFileExists()
        {
            string file = Path.GetTempFileName();
            string connection = InMemoryDataStore.GetConnectionString(file);
            Assert.True(XpoHelper.IsDataSource(connection));
            File.Delete(file);
            Assert.False(XpoHelper.IsDataSource(connection));
        }

        [Theory]
        [InlineData("XpoProvider=MSSqlServer;Data Source=SRV\\SQLEXPRESS;Initial Catalog=H", "SRV\\SQLEXPRESS", "NEW\\SQLEXPRESS", "XpoProvider=MSSqlServer;Data Source=NEW\\SQLEXPRESS;Initial Catalog=H")]
        [InlineData("XpoProvider=InMemoryDataStore;Data Source=/data/p.xml", null, "NEW", null)]
        public void DataSourceServerIsReadAndReplaced(string connection, string server, string renamed, string expected)
        {
            Assert.Equal(server, XpoHelper.GetDataSourceServer(connection, false));
            Assert.Equal(expected, XpoHelper.SetDataSourceServer(connection, renamed, false));
        }

        /// <summary>
        /// The protection code stored with the data is read back by a new data layer on the same
        /// connection string: the project file store, and MariaDB when PLATFORM_TEST_MYSQL gives an
        /// ADO connection string (Server=...;User ID=...;Password=...;Database=...).
        /// </summary>
        [Theory]
        [InlineData("file")]
        [InlineData("mysql")]
        public void ProtectionCodeIsStoredWithTheData(string store)
        {
            string connection;
            if (store == "file")
                connection = InMemoryDataStore.GetConnectionString(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Project.UFUAServer"));
            else
            {
                string mysql = Environment.GetEnvironmentVariable("PLATFORM_TEST_MYSQL");
                if (string.IsNullOrEmpty(mysql))
                    Assert.Skip("PLATFORM_TEST_MYSQL is not set");
                connection = "XpoProvider=MySql;" + mysql;
                Assert.True(XpoHelper.IsMySQlDataProvider(connection));
            }
            Guid code = Guid.NewGuid();

            Write(connection, uow => XpoHelper.AddProtectionCode(uow, code));
            Assert.Equal(code, Read(connection));
            Write(connection, uow => XpoHelper.RemoveProtectionCode(uow));
            Assert.Equal(Guid.Empty, Read(connection));
        }

        private static void Write(string connection, Action<UnitOfWork> change)
        {
            using (IDataLayer layer = XpoDefault.GetDataLayer(connection, AutoCreateOption.DatabaseAndSchema))
            using (var uow = new UnitOfWork(layer))
            {
                change(uow);
                uow.CommitChanges();
            }
        }

        private static Guid Read(string connection)
        {
            using (IDataLayer layer = XpoDefault.GetDataLayer(connection, AutoCreateOption.DatabaseAndSchema))
            using (var uow = new UnitOfWork(layer))
                return XpoHelper.GetProtectionCode(uow);
        }
    }
}
