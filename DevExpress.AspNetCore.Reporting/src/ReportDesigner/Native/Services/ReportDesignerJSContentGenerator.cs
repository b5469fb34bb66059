/*
 * Generates the JavaScript content that initializes the Report Designer client. It configures the
 * shared base generator with the designer, viewer and query builder handler names and the services
 * it needs. Its output is written as JSON objects rather than variable assignments.
 */
using System.Text;
using DevExpress.AspNetCore.Reporting.ReportDesigner.Native.DataContracts;
using DevExpress.DataAccess.Web;
using DevExpress.XtraReports.Web.Extensions;
using DevExpress.XtraReports.Web.Native.ClientControls;
using DevExpress.XtraReports.Web.Native.ClientControls.Services;
using DevExpress.XtraReports.Web.ReportDesigner.Native.Services;
using DevExpress.XtraReports.Web.WebDocumentViewer.Native.Services;

namespace DevExpress.AspNetCore.Reporting.ReportDesigner.Native.Services {
    using System.Text;
    using DevExpress.XtraReports.Web.QueryBuilder.Native.Services;

    public class ReportDesignerJSContentGenerator : ReportDesignerJSContentGeneratorBase {

        public ReportDesignerJSContentGenerator(IReportDesignerLocalizationInfoProvider localizationInfoProvider, IEncodingService encodingService, IReportDesignerUriProvider reportDesignerUriProvider, IWebDocumentViewerUriProvider webDocumentViewerUriProvider, IQueryBuilderUriProvider queryBuilderUriProvider, IReportDesignerWebResourcesService webResourcesService, ReportStorageWebExtension reportStorageWebExtension, IDataSourceWizardJsonConnectionStorage dataSourceWizardJsonConnectionStorage, IObjectDataSourceWizardTypeProvider objectDataSourceWizardTypeProvider) : base("DXXRD", "DXXRDV", "DXXQB", localizationInfoProvider, encodingService, reportDesignerUriProvider, webDocumentViewerUriProvider, queryBuilderUriProvider, webResourcesService, reportStorageWebExtension, dataSourceWizardJsonConnectionStorage, objectDataSourceWizardTypeProvider) {
        }

        /// <summary>
        /// localVarName is ignored; each returned generator writes a JSON object into the given
        /// builder.
        /// </summary>
        protected override IJsAssignmentGenerator GetAssignmentGenerator(StringBuilder stb, IEncodingService encodingService, string localVarName) {
            return GetJsonObjectGenerator(stb, encodingService);
        }

        /// <summary>
        /// Writes an object whose callbacks property is the serialized client-side events and whose
        /// initializationData is jsonModelString appended raw, so that string must already be valid
        /// JSON; Close ends the object.
        /// </summary>
        public static void GenerateInitializedModel(StringBuilder stb, IEncodingService encodingService, string jsonModelString, ReportDesignerClientSideEvents events) {
            GetJsonObjectGenerator(stb, encodingService).AppendContractRaw("callbacks", events).AppendRaw("initializationData", jsonModelString).Close();
        }

        static IJsAssignmentGenerator GetJsonObjectGenerator(StringBuilder stb, IEncodingService encodingService) {
            return new JsJsonObjectGenerator(stb, encodingService);
        }
    }
}
