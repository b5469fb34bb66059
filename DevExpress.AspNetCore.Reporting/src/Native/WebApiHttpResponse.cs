/*
 * Adapts an ASP.NET Core HttpResponse to the reporting IHttpResponse. Status code and content type
 * pass straight through, headers are overwritten or added, and body writes block until they
 * finish.
 */
using System;
using System.IO;
using Microsoft.AspNetCore.Http;
using IHttpResponse = DevExpress.XtraReports.Web.Native.ClientControls.IHttpResponse;

namespace DevExpress.AspNetCore.Reporting.Native {
    public class WebApiHttpResponse : IHttpResponse {
        readonly HttpResponse response;

        public WebApiHttpResponse(HttpResponse response) {
            this.response = response;
        }

        public int StatusCode {
            get { return response.StatusCode; }
            set { response.StatusCode = value; }
        }

        public string ContentType
        {
            get
            {
                return response.ContentType;
            }
            set
            {
                response.ContentType = value;
            }
        }

        public void AddHeader(string key, string value) {
            AddHeader(response, key, value);
        }
        /// <summary>
        /// Static so it can be used without a wrapper. When the header collection is read-only it
        /// silently does nothing; otherwise the key ends up holding exactly one value, and any
        /// previous values are replaced.
        /// </summary>
        public static void AddHeader(HttpResponse response, string key, string value) {
            if(response.Headers.IsReadOnly)
                return;
            if(response.Headers.ContainsKey(key))
                response.Headers[key] = new string[] { value };
            else
                response.Headers.Add(key, new string[] { value });
        }

        public void BinaryWrite(byte[] bytes) {
            // Wraps the array in a MemoryStream and copies it synchronously into the response
            // body.
            using(var ms = new MemoryStream(bytes))
                ms.WriteTo(response.Body);
        }
        public void Write(string content)
        {
            // Blocks the calling thread until the asynchronous write completes.
            response.WriteAsync(content).GetAwaiter().GetResult();
        }
    }
 }
