/*
 * Produces the document viewer's client-side script model. It builds on the shared base generator,
 * and the "DXXRDV" identifier goes to the base. When the model carries client callbacks, they are
 * added to the generated output before the base customization runs.
 */
using System.Text;
using DevExpress.XtraReports.Web.Native.ClientControls;
using DevExpress.XtraReports.Web.Native.ClientControls.Services;
using DevExpress.XtraReports.Web.WebDocumentViewer;
using DevExpress.XtraReports.Web.WebDocumentViewer.Native.Services;
using DevExpress.XtraReports.Web.ClientControls;
using DevExpress.AspNetCore.Reporting.WebDocumentViewer.Native.DataContracts;

namespace DevExpress.AspNetCore.Reporting.WebDocumentViewer.Native.Services {
    public class WebDocumentViewerJSContentGenerator : WebDocumentViewerJSContentGeneratorBase {
        public WebDocumentViewerJSContentGenerator(IWebDocumentViewerLocalizationInfoProvider localizationInfoProvider, IWebDocumentViewerUriProvider uriProvider, IEncodingService encodingService, IWebDocumentViewerWebResourcesService webResourcesService) 
            : base("DXXRDV", localizationInfoProvider, uriProvider, encodingService, webResourcesService) {
        }
        /// <summary>
        /// The builder and localVarName are ignored here. Output always goes through a JSON object
        /// generator that writes into stb using the given encoding service.
        /// </summary>
        protected override IJsAssignmentGenerator GetAssignmentGenerator(StringBuilder stb, IEncodingService encodingService, string localVarName) {
            return new JsJsonObjectGenerator(stb, encodingService);
        }
        /// <summary>
        /// Only models of the client-side subtype get a "callbacks" entry, and it is added before
        /// the base customization. A plain WebDocumentViewerModel skips this step and goes straight
        /// to the base.
        /// </summary>
        protected override IJsAssignmentGenerator CustomizeGeneratedModel(IJsAssignmentGenerator generator, string localVarName, WebDocumentViewerModel model, ClientSideModelSettings settings) {
            if(model is WebDocumentViewerClientSideModel wdvModel) {
                generator.AppendContractRaw("callbacks", wdvModel.ClientSideEvents);
            }
            return base.CustomizeGeneratedModel(generator, localVarName, model, settings);
        }
    }
}
