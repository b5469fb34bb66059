/*
 * Exposes an XafApplication's XPO data as an OData V3 WCF data service. XafDataService creates or
 * receives the application and wraps it in an XafDataServiceContext, whose object layer comes from
 * an XPObjectSpace. When security is set, each request logs the application off and back on with
 * credentials read from the Authorization header. Sessions given to the base service come from new
 * object spaces that the service tracks and disposes with itself, which in turn disposes the
 * context and the application. DataServiceStreamProviderWrapper forwards stream calls to the base
 * provider, except named-stream ETags, which it computes through the context.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Data.Services;
using System.Data.Services.Common;
using System.Data.Services.Providers;
using DevExpress.Xpo;

using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.Security;
using System.Collections.Generic;
using DevExpress.Xpo.Exceptions;
using System.ComponentModel;
using DevExpress.ExpressApp.DC;
using System.Linq;
using DevExpress.Xpo.Metadata;
using System.Reflection;
using System.IO;
using System.Web;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp.DataService{
	[AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
	public class XafDataService<T> : XpoDataServiceV3, IDisposable where T: XafApplication {
		/// <summary>
		/// Runs once per closed XafDataService type before any instance exists, setting the open
		/// generic WcfInstanceContextValueManager type as the ValueManager type.
		/// </summary>
		static XafDataService() {
			ValueManager.ValueManagerType = typeof(WcfInstanceContextValueManager<>).GetGenericTypeDefinition();
		}
		/// <summary>
		/// T needs a public parameterless constructor; Setup runs before CheckCompatibility, so the
		/// parameterless service constructor gets a ready application.
		/// </summary>
		public static T CreateApplication() {
			T result = (T)Activator.CreateInstance(typeof(T));
			result.Setup();
			result.CheckCompatibility();
			return result;
		}
		/// <summary>
		/// Object spaces created for sessions; they are kept until Dispose because the sessions
		/// handed to the base service belong to them.
		/// </summary>
		private List<IDisposable> objectsToDispose = new List<IDisposable>();
		protected T Application {
			// Read through the context, so this becomes null once the context has been disposed.
			get { return (T)((XafDataServiceContext)Context).Application; }
		}
		public XafDataService() : this(CreateApplication()) { }
		/// <summary>
		/// The LoggedOn handler added here is removed in Dispose.
		/// </summary>
		public XafDataService(XafApplication application)
			: base(new XafDataServiceContext("XafDataServiceService", "XafDataService", application)) {
			application.LoggedOn += Application_LoggedOn;
		}
		private void Application_LoggedOn(object sender, LogonEventArgs e) {
			if (Application.Security != null) {
				object logonParameters = Application.Security.LogonParameters;
				if (logonParameters != null) {
					WriteLogonParameters(logonParameters);
				}
			}
		}
		/// <summary>
		/// Each call builds a new object space from the first XPObjectSpaceProvider and hands its
		/// session, cast to UnitOfWork, to the base service.
		/// </summary>
		protected override UnitOfWork GetSessionCore(IObjectLayer objectLayer) {
			IObjectSpaceProvider objectSpaceProvider = XafDataServiceContext.FindXPObjectSpaceProvider(Application);
			if (objectSpaceProvider == null) {
				throw new InvalidOperationException("Only XPO-based applications are supported. Make sure XafApplication.ObjectSpaceProviders contains XPObjectSpaceProvider or descendant.");
			}
			IObjectSpace objectSpace = objectSpaceProvider.CreateObjectSpace();
			objectsToDispose.Add(objectSpace);
			return (UnitOfWork)((XPObjectSpace)objectSpace).Session;
		}
		/// <summary>
		/// A missing or empty header leaves the parameters unchanged, and Basic credentials are
		/// applied only to standard logon parameters. A header not starting with the case-sensitive
		/// "Basic" gives 401 "Unsupported Authorization method", and any parse or assignment
		/// failure gives 401 "Incorrect Authorization header".
		/// </summary>
		protected virtual void ReadLogonParameters(object logonParameters) {
			string authorizationHeader = ReadRequestHeader("Authorization");
			if (!string.IsNullOrEmpty(authorizationHeader)) {
				if (authorizationHeader.StartsWith("Basic")) {
					if (logonParameters is IAuthenticationStandardLogonParameters) {
						try {
							string userName;
							string password;
							BasicAuthenticationHelper.ParseBasicAuthorizationHeader(authorizationHeader, out userName, out password);
							((IAuthenticationStandardLogonParameters)logonParameters).UserName = userName;
							((IAuthenticationStandardLogonParameters)logonParameters).Password = password;
						}
						catch {
							throw new DataServiceException(401, "Incorrect Authorization header");
						}
					}
				}
				else {
					throw new DataServiceException(401, "Unsupported Authorization method");
				}
			}
		}
		/// <summary>
		/// Uses HttpContext.Current, which WCF fills only when ASP.NET compatibility is on;
		/// override to read headers another way.
		/// </summary>
		protected virtual string ReadRequestHeader(string header) {
			return HttpContext.Current.Request.Headers[header];
		}
		protected virtual void WriteResponseHeader(string header, string data) {
			HttpContext.Current.Response.Headers[header] = data;
		}
		/// <summary>
		/// Called from the LoggedOn handler with non-null parameters; empty by default.
		/// </summary>
		protected virtual void WriteLogonParameters(object logonParameters) {
		}
		/// <summary>
		/// A security denial becomes 403 before the wrapping step, so it keeps its message instead
		/// of being wrapped. Any other exception becomes a DataServiceException whose error code is
		/// the status code as text; for example, a status of 500 gives the code "500". A 401
		/// response also gets a WWW-Authenticate challenge.
		/// </summary>
		protected override void HandleException(HandleExceptionArgs args) {
			base.HandleException(args);
			if (args.Exception is ObjectLayerSecurityException) {
				args.Exception = new DataServiceException(403, args.Exception.Message);
			}
			if (!(args.Exception is DataServiceException)) {
				args.Exception = new DataServiceException(args.ResponseStatusCode, args.ResponseStatusCode.ToString(), args.Exception.Message, "en", args.Exception);
			}
			if (args.ResponseStatusCode == 401) {
				WebOperationContext.Current.OutgoingResponse.Headers.Add("WWW-Authenticate", DefaultAuthenticationMethod);
			}
		}
		/// <summary>
		/// Opens every entity set, service operation and service action and enables V3 query
		/// features; verbose errors are on only while a debugger is attached.
		/// </summary>
		public static void InitializeService(DataServiceConfiguration config) {
			config.SetEntitySetAccessRule("*", EntitySetRights.All);
			config.DataServiceBehavior.AcceptAnyAllRequests = true;
			config.SetServiceOperationAccessRule("*", ServiceOperationRights.All);
			config.SetServiceActionAccessRule("*", ServiceActionRights.Invoke);
			config.DataServiceBehavior.MaxProtocolVersion = DataServiceProtocolVersion.V3;
			config.DataServiceBehavior.AcceptProjectionRequests = true;
			config.DataServiceBehavior.AcceptCountRequests = true;
			config.DataServiceBehavior.AcceptReplaceFunctionInQuery = true;
			config.DataServiceBehavior.AcceptSpatialLiteralsInQuery = true;
			config.DisableValidationOnMetadataWrite = true;
			config.SetServiceActionAccessRule("*", ServiceActionRights.Invoke);
			config.SetServiceOperationAccessRule("*", ServiceOperationRights.All);
			if (System.Diagnostics.Debugger.IsAttached) {
				config.UseVerboseErrors = true;
			}
		}
		/// <summary>
		/// With security, the result is the user id, Guid.Empty for a null id, or null when logon
		/// fails.
		/// </summary>
		public override object Authenticate(ProcessRequestArgs args) {
			if (Application.Security != null) {
				return AuthenticateApplication();
			}
			return base.Authenticate(args);
		}
		public void AuthenticateDataRequest() {
			if (AuthenticateApplication() == null)
				throw new DataServiceException(401, "Autentication is failed");
		}
		/// <summary>
		/// Logging off first means no user from an earlier request carries over. Header errors from
		/// ReadLogonParameters are thrown outside the try, so they keep their 401. Any logon
		/// exception becomes null, which is the only failure signal for Authenticate and
		/// AuthenticateDataRequest.
		/// </summary>
		public object AuthenticateApplication() {
			Application.LogOff();
			object logonParameters = Application.Security.LogonParameters;
			if (logonParameters != null) {
				ReadLogonParameters(logonParameters);
			}
			try {
				Application.Logon();
				return Application.Security.UserId ?? Guid.Empty;
			}
			catch {
				return null;
			}
		}
		/// <summary>
		/// Only the version-2 stream provider is wrapped, so named-stream ETags come from the XAF
		/// context.
		/// </summary>
		public override object GetService(Type serviceType) {
			if (serviceType == typeof(IDataServiceStreamProvider2)) {
				return new DataServiceStreamProviderWrapper(CurrentDataSource as XafDataServiceContext, (IDataServiceStreamProvider2)base.GetService(typeof(IDataServiceStreamProvider2)));
			}
			return base.GetService(serviceType);
		}
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		protected virtual string DefaultAuthenticationMethod {
			get { return "Basic"; }
		}
		#region IDisposable Members
		/// <summary>
		/// Iterates over a copy of the list and disposes each object space through SafeExecutor.
		/// The handler is removed before the context is disposed, because afterwards Application
		/// returns null.
		/// </summary>
		public virtual void Dispose() {
			SafeExecutor safeExecutor = new SafeExecutor(this);
			foreach (IDisposable disposableObject in new List<IDisposable>(objectsToDispose)) {
				safeExecutor.Dispose(disposableObject);
			}
			objectsToDispose.Clear();
			if (Application != null) {
				Application.LoggedOn -= Application_LoggedOn;
			}
			((XafDataServiceContext)Context).Dispose();
		}
		#endregion
	}
	/// <summary>
	/// Owns the application and disposes it in Dispose.
	/// </summary>
	public class XafDataServiceContext : XpoContext, IDisposable {
		private XafApplication xafApplication;
		public XafDataServiceContext(string containerName, string namespaceName, XafApplication xafApplication)
			: base(containerName, namespaceName, GetObjectLayer(xafApplication)) {
			this.xafApplication = xafApplication;
		}
		/// <summary>
		/// Builds one object space whose session's object layer backs the context for its whole
		/// life; that object space is disposed only when the application is disposed.
		/// </summary>
		private static IObjectLayer GetObjectLayer(XafApplication xafApplication) {
			XafApplication application = xafApplication;
			XPObjectSpace objectSpace = FindXPObjectSpaceProvider(application).CreateObjectSpace() as XPObjectSpace;
			if (objectSpace == null)
				throw new InvalidOperationException("application.CreateObjectSpace() should return XPObjectSpace. Only XPObjectSpace is supported");
			application.Disposed += delegate (object s, EventArgs e) { objectSpace.Dispose(); };
			return objectSpace.Session.ObjectLayer;
		}
		/// <summary>
		/// Returns the first XPObjectSpaceProvider or subclass, or null if there is none.
		/// </summary>
		public static IObjectSpaceProvider FindXPObjectSpaceProvider(XafApplication xafApplication) {
			return xafApplication.ObjectSpaceProviders.Where(provider => provider is XPObjectSpaceProvider).FirstOrDefault();
		}
		/// <summary>
		/// A member that is visible in XAF is exposed even when the base rule would hide it, and
		/// OptimisticLockFieldInDataLayer is exposed too; any other name falls to the base rule.
		/// </summary>
		public override bool ShowProperty(Type classType, string name) {
			ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(classType);
			IMemberInfo memberInfo = typeInfo.FindMember(name);
			if (memberInfo != null && memberInfo.IsVisible) {
				return true;
			}
			if (name == "OptimisticLockFieldInDataLayer") {
				return true;
			}
			return base.ShowProperty(classType, name);
		}
		/// <summary>
		/// Checked in order: IFileData by its file name, also setting Content-Disposition so the
		/// download carries that name; then the MIME type StreamHelper finds in an XPO object's
		/// property value; then the base result.
		/// </summary>
		public override string GetStreamContentType(object entity, string propertyName) {
			IFileData fileData = entity as IFileData;
			if (fileData != null) {
				WebOperationContext.Current.OutgoingResponse.Headers["Content-Disposition"] = @"attachment; filename=" + fileData.FileName;
				return ContentTypeHelper.GetContentType(fileData.FileName);
			}
			XPBaseObject xpBaseObject = entity as XPBaseObject;
			if (xpBaseObject != null) {
				string mimeType = StreamHelper.GetMimeType(xpBaseObject.GetMemberValue(propertyName));
				if (!string.IsNullOrEmpty(mimeType)) {
					return mimeType;
				}
			}
			return base.GetStreamContentType(entity, propertyName);
		}
		public string GetStreamETag(object entity, string propertyName) {
			ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(entity.GetType());
			return StreamHelper.GetStreamETag(entity, typeInfo.FindMember(propertyName));
		}
		public override bool UseValueConverter(XPMemberInfo memberInfo) {
			// Without a ValueConverterAttribute on the member, the base decision applies.
			ValueConverterAttribute valueConverterAttribute = (ValueConverterAttribute)(((XPTypeInfo)memberInfo).FindAttributeInfo(typeof(ValueConverterAttribute)));
			if (valueConverterAttribute != null) {
				// A converter marked DisableInDataService makes this return false, so the value is
				// sent as the raw property value and not in its converted form.
				object disableAttribute = Attribute.GetCustomAttribute(valueConverterAttribute.ConverterType, typeof(DisableInDataServiceAttribute));
				if (disableAttribute != null)
					return false;
			}
			return base.UseValueConverter(memberInfo);
		}
		public XafApplication Application {
			get { return xafApplication; }
		}
		#region IDisposable Members
		/// <summary>
		/// Clearing the field makes repeated calls do nothing.
		/// </summary>
		public void Dispose() {
			if (xafApplication != null) {
				xafApplication.Dispose();
				xafApplication = null;
			}
		}
		#endregion
	}
	/// <summary>
	/// Every member forwards to the wrapped provider unchanged, except the version-2 GetStreamETag.
	/// </summary>
	public class DataServiceStreamProviderWrapper : IDataServiceStreamProvider2, IDataServiceStreamProvider, IDisposable {
		private IDataServiceStreamProvider2 dataServiceStreamProvider;
		private XafDataServiceContext dataServiceContext;
		public DataServiceStreamProviderWrapper(XafDataServiceContext dataServiceContext, IDataServiceStreamProvider2 baseStreamProvider) {
			this.dataServiceContext = dataServiceContext;
			this.dataServiceStreamProvider = baseStreamProvider;
		}
		int IDataServiceStreamProvider.StreamBufferSize {
			get {
				return ((IDataServiceStreamProvider)dataServiceStreamProvider).StreamBufferSize;
			}
		}
		void IDataServiceStreamProvider.DeleteStream(object entity, DataServiceOperationContext operationContext) {
			((IDataServiceStreamProvider)dataServiceStreamProvider).DeleteStream(entity, operationContext);
		}
		Stream IDataServiceStreamProvider2.GetReadStream(object entity, ResourceProperty streamProperty, string etag, bool? checkETagForEquality, DataServiceOperationContext operationContext) {
			return dataServiceStreamProvider.GetReadStream(entity, streamProperty, etag, checkETagForEquality, operationContext);
		}
		Stream IDataServiceStreamProvider.GetReadStream(object entity, string etag, bool? checkETagForEquality, DataServiceOperationContext operationContext) {
			return ((IDataServiceStreamProvider)dataServiceStreamProvider).GetReadStream(entity, etag, checkETagForEquality, operationContext);
		}
		Uri IDataServiceStreamProvider2.GetReadStreamUri(object entity, ResourceProperty streamProperty, DataServiceOperationContext operationContext) {
			return dataServiceStreamProvider.GetReadStreamUri(entity, streamProperty, operationContext);
		}
		Uri IDataServiceStreamProvider.GetReadStreamUri(object entity, DataServiceOperationContext operationContext) {
			return ((IDataServiceStreamProvider)dataServiceStreamProvider).GetReadStreamUri(entity, operationContext);
		}
		string IDataServiceStreamProvider2.GetStreamContentType(object entity, ResourceProperty streamProperty, DataServiceOperationContext operationContext) {
			return dataServiceStreamProvider.GetStreamContentType(entity, streamProperty, operationContext);
		}
		string IDataServiceStreamProvider.GetStreamContentType(object entity, DataServiceOperationContext operationContext) {
			return ((IDataServiceStreamProvider)dataServiceStreamProvider).GetStreamContentType(entity, operationContext);
		}
		/// <summary>
		/// Maps the stream property to its named-stream name through the context metadata, then
		/// asks the context for the ETag; a property it cannot resolve gives a 500 error.
		/// </summary>
		string IDataServiceStreamProvider2.GetStreamETag(object entity, ResourceProperty streamProperty, DataServiceOperationContext operationContext) {
			NamedStreamInfo namedStreamInfo;
			if (!dataServiceContext.Metadata.TryResolveNamedStream(entity.GetType(), streamProperty, out namedStreamInfo))
				throw new DataServiceException(500, string.Format("Cannot determine stream property for object of type '{0}'", entity.GetType()));
			return dataServiceContext.GetStreamETag(entity, namedStreamInfo.Name);
		}
		string IDataServiceStreamProvider.GetStreamETag(object entity, DataServiceOperationContext operationContext) {
			return ((IDataServiceStreamProvider)dataServiceStreamProvider).GetStreamETag(entity, operationContext);
		}
		Stream IDataServiceStreamProvider2.GetWriteStream(object entity, ResourceProperty streamProperty, string etag, bool? checkETagForEquality, DataServiceOperationContext operationContext) {
			return dataServiceStreamProvider.GetWriteStream(entity, streamProperty, etag, checkETagForEquality, operationContext);
		}
		Stream IDataServiceStreamProvider.GetWriteStream(object entity, string etag, bool? checkETagForEquality, DataServiceOperationContext operationContext) {
			return ((IDataServiceStreamProvider)dataServiceStreamProvider).GetWriteStream(entity, etag, checkETagForEquality, operationContext);
		}
		string IDataServiceStreamProvider.ResolveType(string entitySetName, DataServiceOperationContext operationContext) {
			return ((IDataServiceStreamProvider)dataServiceStreamProvider).ResolveType(entitySetName, operationContext);
		}
		/// <summary>
		/// Disposes the wrapped provider only when it implements IDisposable.
		/// </summary>
		public void Dispose() {
			if (dataServiceStreamProvider is IDisposable) {
				((IDisposable)dataServiceStreamProvider).Dispose();
			}
		}
	}
}
