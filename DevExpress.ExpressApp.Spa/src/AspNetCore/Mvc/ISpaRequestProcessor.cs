/*
 * Contract for turning a view id, object key and action chain into a response model, and for
 * exposing the current and main windows.
 */
namespace DevExpress.ExpressApp.Spa.AspNetCore.Mvc {
    public interface ISpaRequestProcessor {
        ResponseModel ProcessRequest(string viewId, object objectId, string[] actionsChain, RequestModel requestModel = null);
        Window CurrentActiveWindow { get; }
        Window MainWindow { get; }
    }
}
