/*
 * Walks a client model against client config diffs and reports actions only. Leaf components that
 * carry a "controllerFullName" key are reported as an ActionInfo built from the model leaf and its
 * matching diff node. Other leaves go back to the base traversal, while the property, collection,
 * mismatch and plain-value hooks are left empty so they report nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.ExpressApp.Spa.Model.Utils;
using DevExpress.Persistent.Base;
using DevExpress.Utils.Filtering.Internal;
using Newtonsoft.Json.Linq;

namespace DevExpress.ExpressApp.Spa.Model.Utils {
    internal class ActionsDiffsIterator : ClientModelIterator {
        protected override void ProcessLeaf(IDictionary<string, object> source, IDictionary<string, object> secondComponentInfo, IDictionary<string, object> thirdComponentInfo, Action<object> aggregateDelegate) {
            // A matching leaf is reported as a whole and is not passed on to the base processing.
            if (source.ContainsKey("controllerFullName")) {
                aggregateDelegate(new ActionInfo(source, secondComponentInfo));
            }
            else {
                base.ProcessLeaf(source, secondComponentInfo, thirdComponentInfo, aggregateDelegate);
            }
        }
        /// <summary>
        /// Left empty so that individual properties of non-action leaves produce no output.
        /// </summary>
        protected override void ProcessLeafProperty(IDictionary<string, object> mainTreeComponent, string propertyName, object propertyValue, IDictionary<string, object> secondTreeComponentInfo, IDictionary<string, object> thirdTreeComponentInfo, Action<object> aggregateDelegate) {

        }
        protected override void ProcessCollection(IDictionary<string, object> mainTreeComponent, System.Collections.IList collection, Action<object> aggregateDelegate) {
        }

        protected override void ProcessSingleCollectionItem(IDictionary<string, object> mainTreeComponent, IDictionary<string, object> collectionItem, Action<object> aggregateDelegate) {
        }

        protected override void ProcessMismatchComponents(IDictionary<string, object> mainTreeComponent, IDictionary<string, object> secondTreeComponentInfo, IDictionary<string, object> thirdTreeComponentInfo, Action<object> aggregateDelegate) {
        }

        protected override void ProcessProperty(IDictionary<string, object> mainTreeComponent, object propertyValue, Action<object> aggregateDelegate) {
        }

        /// <summary>
        /// Entry point: the model is the main tree and the client diffs are the second tree. No
        /// third tree is supplied, so the third-tree arguments of the callbacks are null.
        /// </summary>
        public void SynchronizeModel(IDictionary<string, object> model, IDictionary<string, object> clientConfigDiffs, Action<object> aggregateDelegate) {
            ProcessLeafCore(model, clientConfigDiffs, null, aggregateDelegate);
        }
    }
}
