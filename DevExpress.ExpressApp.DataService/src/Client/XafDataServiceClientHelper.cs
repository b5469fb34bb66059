/*
 * Keeps an older client entry point for building a Basic Authorization header by forwarding the
 * user name and password to BasicAuthenticationHelper.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
namespace DevExpress.ExpressApp.DataService.Client {
	public class XafDataServiceClientHelper {
		[Obsolete("Use DevExpress.ExpressApp.DataService.BasicAuthenticationHelper.CreateBasicAuthorizationHeader instead.")]
		public static string CreateBasicAuthorizationHeader(string userName, string password) {
			return BasicAuthenticationHelper.CreateBasicAuthorizationHeader(userName, password);
		}
	}
}
