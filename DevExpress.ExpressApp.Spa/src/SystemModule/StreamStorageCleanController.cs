/*
 * After the detail view's object space commits, it deletes stored streams from the stream storage
 * service. It does this for every stream-typed member of the current object, keyed by the type's
 * full name, the member name and a hash of the member's value. Nothing happens when the
 * application has no service provider or the service is not registered.
 */
using DevExpress.ExpressApp.Spa.AspNetCore.Streams;
using DevExpress.ExpressApp.Spa.Utils;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;

namespace DevExpress.ExpressApp.Spa.SystemModule {
    public class StreamStorageCleanController : ViewController<DetailView> {
        private void ObjectSpace_Committed(object sender, EventArgs e) {
            var app = ((SpaApplication)Application);
            if(app.ServiceProvider != null) {
                var service = app.ServiceProvider.GetService<IStreamStorageService>();
                if(service != null) {
                    // Members are chosen by member type, so every streaming member of the object
                    // type is processed, whatever its name.
                    var memberInfos = View.ObjectTypeInfo.Members.Where(m => StreamHelper.IsStreamingType(m.MemberType));
                    foreach(var member in memberInfos) {
                        // The hash is taken from the value as it stands after the commit.
                        var hash = StreamHelper.GetByteArrayHash(member.GetValue(View.CurrentObject));
                        service.DeleteStream(View.ObjectTypeInfo.FullName, member.Name, hash);
                    }
                }
            }
        }
        protected override void OnActivated() {
            base.OnActivated();
            this.View.ObjectSpace.Committed += this.ObjectSpace_Committed;
        }
        protected override void OnDeactivated() {
            base.OnDeactivated();
            this.View.ObjectSpace.Committed -= this.ObjectSpace_Committed;
        }
    }
}
