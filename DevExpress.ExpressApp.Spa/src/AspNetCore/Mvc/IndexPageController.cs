/*
 * Returns the web root's index.html as text/html, so a single-page client can be served from one
 * action.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using System.IO;

namespace DevExpress.ExpressApp.Spa.AspNetCore.Mvc {
	public class IndexPageController : ControllerBase {
		IHostingEnvironment hostingEnvironment;
		public IndexPageController(IHostingEnvironment hostingEnvironment) {
			this.hostingEnvironment = hostingEnvironment;
		}
		public IActionResult Index() {
			// The path is rebuilt on each call from the current WebRootPath.
			return new PhysicalFileResult(Path.Combine(hostingEnvironment.WebRootPath, "index.html"), "text/html");
		}
	}
}
