using DevExpress.Xpo;
using DevExpress.Xpo.DB;

namespace OPCUAViewModel
{
    /// <summary>
    /// Where the trends read recorded values from: a data layer over a historian's or data
    /// logger's database.
    /// </summary>
    public static class HistoricalDataManagerViewModel
    {
        /// <summary>
        /// A data layer over the database of the connection string (the history tables are
        /// created by the loggers, so none is created here); null for no connection.
        /// </summary>
        public static IDataLayer GetLoggerXPObjectSpaceProvider(string connectionString, int commandTimeout)
        {
            if (string.IsNullOrEmpty(connectionString))
                return null;
            return XpoDefault.GetDataLayer(connectionString, AutoCreateOption.SchemaAlreadyExists);
        }
    }
}
