/*
 * File URL resolver rooted at the hosting environment's content root directory.
 */
using DevExpress.Utils.Url;

using Microsoft.AspNetCore.Hosting;


namespace DevExpress.AspNetCore.Reporting.Native.Services {
    public class WebDocumentViewerUrlResolver : FileUrlResolver {
        private IHostingEnvironment hostingEnvironment;

        /// <summary>
        /// A null environment passes a null root to the base resolver instead of throwing here.
        /// </summary>
        public WebDocumentViewerUrlResolver(IHostingEnvironment hostingEnvironment) : base(hostingEnvironment?.ContentRootPath) {
            this.hostingEnvironment = hostingEnvironment;
        }
    }
}
