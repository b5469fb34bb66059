/*
 * Contract for handling a reporting request from its query values and for returning the client
 * localization as JSON.
 */
using System.Collections.Specialized;

using DevExpress.XtraReports.Web.Native.ClientControls;

namespace DevExpress.AspNetCore.Reporting.Native.Services {
    public interface IMvcControllerService {
        HttpActionResultBase ProcessRequest(NameValueCollection query);
        string GetLocalizationJson();
    }
}
