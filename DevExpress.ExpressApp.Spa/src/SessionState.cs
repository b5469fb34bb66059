/*
 * Declares a list type holding one string-keyed property dictionary per object, and event
 * arguments that expose the object space passed to their constructor.
 */
using System;
using System.Collections.Generic;

namespace DevExpress.ExpressApp.Spa {

    public class ObjectsState : List<IDictionary<string, object>> { }

    public class ObjectsStateRestoredEventArgs : EventArgs {
        IObjectSpace objectSpace;
        public ObjectsStateRestoredEventArgs(IObjectSpace objectSpace) {
            this.objectSpace = objectSpace;
        }
        public IObjectSpace ObjectSpace {
            get { return objectSpace; }
        }
    }
}
