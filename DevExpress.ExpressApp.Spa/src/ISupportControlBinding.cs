/*
 * Lets an implementer receive a BindingManager through a single setter method; the interface gives
 * no way to read it back.
 */
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Spa.Model;
using Newtonsoft.Json.Linq;
using DevExpress.Persistent.Base.General;
using System.Security;
using DevExpress.Xpo;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.DC;

namespace DevExpress.ExpressApp.Spa {
    public interface ISupportControlBinding {
        void SetBindingManager(BindingManager bindingManager);
    }
}
