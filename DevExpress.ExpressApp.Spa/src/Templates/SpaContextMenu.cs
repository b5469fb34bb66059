/*
 * Implements the context menu template by passing every action of every supplied container through
 * ActionsFunctionHelper; a null container collection is ignored.
 */
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Spa.Actions;
using DevExpress.ExpressApp.Templates;
using System;
using System.Collections.Generic;
using DevExtremeModel = DevExpress.ExpressApp.Spa.Model;

namespace DevExpress.ExpressApp.Spa.Templates {
    public class SpaContextMenu : IContextMenuTemplate {
        public event EventHandler<BoundItemCreatingEventArgs> BoundItemCreating;

        public void CreateActionItems(IFrameTemplate parent, ListView context, ICollection<IActionContainer> contextContainers) {
            if(contextContainers != null) {
                foreach(IActionContainer container in contextContainers) {
                    foreach(ActionBase action in container.Actions) {
                        // Called for its effects inside GetOnExecuteClientScript. While the client
                        // application is being created, this creates windows for active popup
                        // actions and raises any registered script handler.
                        ActionsFunctionHelper.GetOnExecuteFunction(action);
                    }
                }
            }
        }

        public void Dispose() {
        }
    }
}
