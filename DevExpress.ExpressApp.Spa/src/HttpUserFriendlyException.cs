/*
 * An exception that carries an HTTP status code and is marked as user-friendly through the
 * interfaces it implements; the shorter constructors pass a null message and a null inner
 * exception.
 */
using System;

namespace DevExpress.ExpressApp.Spa {
    public class HttpUserFriendlyException : Exception, IUserFriendlyException, IHttpStatusCodeException {
        int statusCode;
        public HttpUserFriendlyException(int statusCode) : this(statusCode, null) { }
        public HttpUserFriendlyException(int statusCode, string message) : this(statusCode, message, null) { }
        public HttpUserFriendlyException(int statusCode, string message, Exception innerException) : base(message, innerException) {
            this.statusCode = statusCode;
        }
        public int StatusCode {
            get { return statusCode; }
        }
    }
}
