/*
 * HTTP endpoints that upload and download a binary property of an object, addressed by type name,
 * object id and property name. They delegate storage to the injected IStreamStorageService.
 * ObjectIdActionFilter runs first, so an id of "null" or "undefined" reaches the actions as null.
 */
using DevExpress.ExpressApp.Spa.AspNetCore.Mvc;
using DevExpress.ExpressApp.Spa.AspNetCore.Streams;
using DevExpress.ExpressApp.Spa.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.IO;
using System.Linq;

namespace DevExpress.ExpressApp.Spa.AspNetCore.Mvc {
	[Route("api/streams")]
	[TypeFilter(typeof(ObjectIdActionFilter))]
	public class StreamingController : ControllerBase {
		IStreamStorageService streamStorageService;
		public StreamingController(IStreamStorageService streamStorageService) {
			this.streamStorageService = streamStorageService;
		}
		/// <summary>
		/// Override point. By default only the first uploaded form file is used and any others are
		/// ignored.
		/// </summary>
		protected virtual IFormFile GetFormFileFromRequest() {
			return Request.Form.Files.FirstOrDefault();
		}
		[HttpPost]
		[Route("{objectType}/{id}/{property}")]
		[RequestSizeLimit(40000000)]
		public ActionResult WriteStream(string objectType, string id, string property) {
			var file = GetFormFileFromRequest();
			// A request with no file gets 400 before the storage service is touched.
			if(file == null) {
				return BadRequest();
			}
			Stream stream = file.OpenReadStream();
			try {
				return Ok(streamStorageService.WriteStream(objectType, id, property, stream));
			}
			catch(System.InvalidOperationException ex) {
				return NotFound(ex.Message);
			}
			finally {
				// The upload stream is closed in every case, including when the storage call
				// throws.
				stream.Close();
			}
		}
		[HttpGet]
		[Route("{objectType}/{id}/{property}")]
		[ResponseCache(Location = ResponseCacheLocation.Client, Duration = 31536000)]
		public ActionResult ReadStream(string objectType, string id, string property, [FromQuery]string hash) {
			StreamMetadata metadata = null;
			var fileStream = streamStorageService.ReadStream(objectType, id, property, hash, out metadata);
			if(fileStream != null) {
				// The ETag is the metadata hash wrapped in double quotes, as HTTP entity tags
				// require.
				return File(fileStream, metadata.ContentType, metadata.FileName, entityTag: new Microsoft.Net.Http.Headers.EntityTagHeaderValue($"\"{metadata.Hash}\""));
			}
			// 204 covers both an empty stream and data the service could not find.
			return NoContent();
		}
	}
}
