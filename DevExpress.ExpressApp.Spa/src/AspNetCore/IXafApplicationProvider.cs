/*
 * Exposes the XafApplication instance that request-handling services resolve and use.
 */
namespace DevExpress.ExpressApp.Spa.AspNetCore {
    public interface IXafApplicationProvider {
        XafApplication Application { get; }
    }
}
