/*
 * Declares, for use inside this assembly, how client-side differences sent as a JObject are
 * applied back to controllers: one method for a view identified by its id, and one for the main
 * window.
 */
using System.Collections.Generic;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Serializer;
using DevExpress.ExpressApp.Spa.Layouts;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DevExpress.ExpressApp.Spa.AspNetCore {
    interface IActionsSynchronizerService {
        void RestoreViewState(string viewId, ICollection<Controller> controllers, JObject clientDiffs);
        void RestoreMainWindowState(ICollection<Controller> controllers, JObject clientDiffs);
    }
}
