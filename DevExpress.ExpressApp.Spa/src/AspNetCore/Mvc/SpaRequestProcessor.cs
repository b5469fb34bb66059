/*
 * Forwards SPA request processing to the XafApplication, choosing the adapter on first use rather
 * than at construction. An application that implements ISpaRequestProcessor is used directly, one
 * that implements IRequestProcessor is wrapped in ProcessRequestAdapter, and any other makes the
 * first member access throw.
 */
using System;

namespace DevExpress.ExpressApp.Spa.AspNetCore.Mvc {
	public class SpaRequestProcessor : ISpaRequestProcessor {
		readonly Lazy<ISpaRequestProcessor> internalRequestProcessor;
		public SpaRequestProcessor(IXafApplicationProvider applicationProvider) {
			// The application is read lazily, inside the factory. With Lazy's default mode, an
			// exception thrown by the factory is cached and rethrown on every later access.
			this.internalRequestProcessor = new Lazy<ISpaRequestProcessor>(() => {
				XafApplication app = applicationProvider.Application;
				// ISpaRequestProcessor is checked first, so an application implementing both
				// interfaces is used without the adapter.
				if(app is ISpaRequestProcessor) {
					return (ISpaRequestProcessor)app;
				}
				if(app is IRequestProcessor) {
					return new ProcessRequestAdapter(app);;
				}
				throw new NotSupportedException("The XafApplication must implement the ISpaRequestProcessor or the IRequestProcessor interface");
			});
		}
		public Window CurrentActiveWindow => internalRequestProcessor.Value.CurrentActiveWindow;
		public Window MainWindow => internalRequestProcessor.Value.MainWindow;
		public ResponseModel ProcessRequest(string viewId, object objectId, string[] actions, RequestModel requestModel = null) {
			return internalRequestProcessor.Value.ProcessRequest(viewId, objectId, actions, requestModel);
		}
	}
}
