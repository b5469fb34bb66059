/*
 * Supplies the server-side application model as a string-keyed dictionary.
 */
using System.Collections.Generic;

namespace DevExpress.ExpressApp.Spa.AspNetCore {
    public interface IServerApplicationConfigProvider {
        IDictionary<string, object> GetServerApplicationModel();
    }
}
