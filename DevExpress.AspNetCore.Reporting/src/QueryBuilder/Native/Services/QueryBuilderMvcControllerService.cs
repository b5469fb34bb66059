/*
 * Query Builder variant of the MVC controller service: all behaviour comes from
 * MvcControllerServiceBase.
 */
using DevExpress.AspNetCore.Reporting.Native.Services;
using DevExpress.XtraReports.Web.Native.ClientControls.Services;
using DevExpress.XtraReports.Web.QueryBuilder.Native.Services;

namespace DevExpress.AspNetCore.Reporting.QueryBuilder.Native.Services {
    public class QueryBuilderMvcControllerService : MvcControllerServiceBase, IQueryBuilderMvcControllerService {
        /// <summary>
        /// The query-builder request manager and localization provider are passed unchanged to the
        /// base constructor.
        /// </summary>
        public QueryBuilderMvcControllerService(IQueryBuilderRequestManager requestManager, IQueryBuilderLocalizationInfoProvider localizationInfoProvider, IEncodingService encodingService)
            : base(requestManager, localizationInfoProvider, encodingService) {
        }
    }
}
