namespace DataReader
{
    /// <summary>A data source: its ADO.NET provider (by XPO provider name) and plain connection
    /// string, with the names shown for it.</summary>
    public class DataReaderModel
    {
        public string DataProvider { get; set; }
        public string Connection { get; set; }
        public string DataSourceName { get; set; }
        public string DataSourceDisplayName { get; set; }
        public string DataProviderDisplayName { get; set; }
        public string DataProviderShortDisplayName { get; set; }
        public string DataProviderDescription { get; set; }
    }
}
