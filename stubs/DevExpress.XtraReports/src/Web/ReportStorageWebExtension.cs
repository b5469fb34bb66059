// Stand-in for DevExpress XtraReports' web report storage: the extension a web program
// registers to say where report layouts are read from.

namespace DevExpress.XtraReports.Web.Extensions
{
    public abstract class ReportStorageWebExtension
    {
        /// <summary>The extension registered for the whole program, or null.</summary>
        public static ReportStorageWebExtension Instance { get; private set; }

        public static void RegisterExtensionGlobal(ReportStorageWebExtension extension)
        {
            Instance = extension;
        }

        public virtual bool IsValidUrl(string url) => false;

        public virtual byte[] GetData(string url) => null;
    }
}
