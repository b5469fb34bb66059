// Stand-in for DevExpress XtraReports' web report storage: the extension a web program
// registers to say where report layouts are read from and saved to.
using System.Collections.Generic;
using DevExpress.XtraReports.UI;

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

        public virtual bool CanSetData(string url) => false;

        public virtual bool IsValidUrl(string url) => false;

        public virtual byte[] GetData(string url) => null;

        public virtual Dictionary<string, string> GetUrls() => new Dictionary<string, string>();

        public virtual void SetData(XtraReport report, string url)
        {
        }

        public virtual string SetNewData(XtraReport report, string defaultUrl) => defaultUrl;
    }
}
