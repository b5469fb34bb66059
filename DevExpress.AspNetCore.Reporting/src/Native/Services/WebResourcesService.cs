/*
 * One service implements the web resource interfaces of the report designer, document viewer and
 * query builder. CLDR culture data and supplemental data come from CldrDataUtils, and all three
 * GetLocalization overloads go through GetLocalizationCore to
 * LocalizationInitializer.GetLocalization, so they differ only in which provider supplies the
 * resource finder types.
 */
using System.Collections.Generic;

using DevExpress.XtraReports.Web.ReportDesigner.Native.Services;
using DevExpress.XtraReports.Web.WebDocumentViewer.Native.Services;
using DevExpress.XtraReports.Web.Native.ClientControls.Services;
using DevExpress.XtraReports.Web.Native.ClientControls;

namespace DevExpress.AspNetCore.Reporting.Native.Services {
    public class WebResourcesService : IReportDesignerWebResourcesService, IWebResourcesService<IReportDesignerLocalizationInfoProvider>, IWebDocumentViewerWebResourcesService, IWebResourcesService<IWebDocumentViewerLocalizationInfoProvider>, DevExpress.XtraReports.Web.QueryBuilder.Native.Services.IQueryBuilderWebResourcesService, IWebResourcesService<DevExpress.XtraReports.Web.QueryBuilder.Native.Services.IQueryBuilderLocalizationInfoProvider> {
        /// <summary>
        /// Both culture names are passed on unchanged.
        /// </summary>
        public string GetCldrDataJson(string cultureName, string twoLetterISOLanguageName) {
            return DevExpress.Web.Resources.CldrDataUtils.GetCldrDataJson(cultureName, twoLetterISOLanguageName);
        }

        /// <summary>
        /// A separate overload exists for each interface because each declares its own provider
        /// type.
        /// </summary>
        public Dictionary<string, string> GetLocalization(IReportDesignerLocalizationInfoProvider provider) {
            return GetLocalizationCore(provider);
        }
        public Dictionary<string, string> GetLocalization(DevExpress.XtraReports.Web.QueryBuilder.Native.Services.IQueryBuilderLocalizationInfoProvider provider) {
            return GetLocalizationCore(provider);
        }
        public Dictionary<string, string> GetLocalization(IWebDocumentViewerLocalizationInfoProvider provider) {
            return GetLocalizationCore(provider);
        }
        /// <summary>
        /// The shared path, which applies the filtering and current-UI-culture rules of
        /// LocalizationInitializer.GetLocalization.
        /// </summary>
        private Dictionary<string, string> GetLocalizationCore(ILocalizationInfoProvider provider) {
            return LocalizationInitializer.GetLocalization(provider);
        }

        public string GetSupplementalJson() {
            // Takes no culture, so every caller gets the same supplemental data.
            return DevExpress.Web.Resources.CldrDataUtils.GetSupplementalJson();
        }
    }
}
