/*
 * Routes report data access through the mobile application's object spaces. The helper passes null
 * to its base and instead overrides the provider factory, returning a provider built on the
 * application. The provider caches a single object space for GetObjectSpace and replaces it when
 * the cached one cannot instantiate the requested type. CreateObjectSpace always returns a new,
 * untracked space.
 */
using System;
using DevExpress.Persistent.Base.ReportsV2;
using DevExpress.ExpressApp;

namespace DevExpress.ExpressApp.ReportsV2.Mobile {
    public class MobileReportsDataSourceHelper:ReportDataSourceHelper {
        private XafApplication application;
        public MobileReportsDataSourceHelper(XafApplication application)
            : base(null) {
            this.application = application;
        }

        protected override Persistent.Base.ReportsV2.IReportObjectSpaceProvider CreateReportObjectSpaceProvider() {
            return new MobileReportsObjectSpaceProvider(application);
        }
    }
    public class MobileReportsObjectSpaceProvider : DevExpress.Persistent.Base.ReportsV2.IReportObjectSpaceProvider, DevExpress.ExpressApp.IObjectSpaceCreator {
        private XafApplication application;
        private IObjectSpace objectSpace;

        public MobileReportsObjectSpaceProvider(XafApplication application) {
            this.application = application;
        }

        public void DisposeObjectSpaces() {
            // Only acts when a space is cached. It then disposes that space and also the
            // application passed to the constructor, and clears both references.
            if(objectSpace != null) {
                objectSpace.Dispose();
                objectSpace = null;
                application.Dispose();
                application = null;
            }
        }

        public IObjectSpace GetObjectSpace(Type type) {
            // The cached space is reused only when it can instantiate the type. Otherwise it is
            // disposed and replaced, so at most one cached space is live at a time.
            if(!IsProperObjectSpace(objectSpace, type)) {
                if(objectSpace != null) {
                    objectSpace.Dispose();
                }
                objectSpace = application.CreateObjectSpace(type);
            }
            return objectSpace;
        }
        public IObjectSpace CreateObjectSpace(Type type) {
            return application.CreateObjectSpace(type);
        }
        private bool IsProperObjectSpace(IObjectSpace objectSpace, Type type) {
            return objectSpace != null && objectSpace.CanInstantiate(type);
        }
    }
}
