using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Helpers;

namespace DataReader.Helpers
{
    /// <summary>Splits an XPO connection string ("XpoProvider=MySql;Server=...") into its
    /// provider and its plain connection string, and joins them back.</summary>
    public static class XpoConversionHelper
    {
        public static string GetDataProviderFromXpoConnection(string xpoConnection)
        {
            return new ConnectionStringParser(xpoConnection ?? string.Empty).GetPartByName(DataStoreBase.XpoProviderTypeParameterName);
        }

        public static string GetConnectionStringFromXpoConnection(string xpoConnection)
        {
            var parser = new ConnectionStringParser(xpoConnection ?? string.Empty);
            parser.RemovePartByName(DataStoreBase.XpoProviderTypeParameterName);
            return parser.GetConnectionString();
        }
    }
}
