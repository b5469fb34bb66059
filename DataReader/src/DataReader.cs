using System.Data.Common;
using DataReader.SchemaInfo;

namespace DataReader
{
    /// <summary>The ADO.NET objects of a data provider (by XPO provider name), as the recipe
    /// executer (UFRecipeExecuter) and the web HMI read their tables with them.</summary>
    public static class DataReader
    {
        public static DbConnection CreateDbConnection(string dataProvider, string connection)
        {
            DbConnection db = Factory(dataProvider).CreateConnection();
            db.ConnectionString = connection;
            return db;
        }

        public static DbDataAdapter CreateDbDataAdapter(string dataProvider) => Factory(dataProvider).CreateDataAdapter();

        public static DbCommandBuilder CreateDbCommandBuilder(string dataProvider) => Factory(dataProvider).CreateCommandBuilder();

        public static DbCommand CreateDbCommand(string dataProvider) => Factory(dataProvider).CreateCommand();

        public static DbParameter CreateDbParameter(string dataProvider) => Factory(dataProvider).CreateParameter();

        /// <summary>
        /// The first maxRows rows the adapter's select command reads, in a table of the data set
        /// (for providers whose SQL has no TOP); the table is named srcTable, or the default name.
        /// </summary>
        public static System.Data.DataTable DataTableFromDataSet(System.Data.DataSet dataSet, DbDataAdapter adapter, int maxRows, string srcTable)
        {
            adapter.Fill(dataSet, 0, maxRows, srcTable ?? "Table");
            return dataSet.Tables.Count > 0 ? dataSet.Tables[0] : null;
        }

        private static DbProviderFactory Factory(string dataProvider) => DbSchemaInfoFactory.CreateSchemaInfo(dataProvider, null).Factory;
    }
}
