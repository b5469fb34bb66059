/*
 * Lookup editor for reference properties. The base Setup creates a LookupEditorHelper set to the
 * all-items-with-search mode. Creating the control builds a list view of candidate objects and
 * sets it into the frame before the base creates the editor, because CreateEditor reads the key
 * member from that list view's collection source.
 */
using System;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp.Spa.Editors {
    public class SpaLookupPropertyEditor : SpaObjectPropertyEditorBase {
        public SpaLookupPropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) {
            if (string.IsNullOrEmpty(NullText)) {
                NullText = CaptionHelper.NullValueText;
            }
        }
        /// <summary>
        /// With no current object, an empty list view of the member type is used, so the editor can
        /// still be built.
        /// </summary>
        protected override object CreateControlCore() {
            ListView listView;
            if (View.CurrentObject != null) {
                listView = Helper.CreateListView(View.CurrentObject);
            }
            else {
                listView = Helper.CreateEmptyListView(ObjectTypeInfo.Type);
            }
            if (this.Frame == null) {
                InitializeFrame();
            }
            this.Frame.SetView(listView);
            return base.CreateControlCore();
        }
        protected override string GetDisplayMember() {
            if (Helper.DisplayMember != null) {
                return Helper.DisplayMember.Name;
            }
            return null;
        }
        protected override Editor CreateEditor() {
            // Display and search both use the helper's display member, and search is turned on
            // only when that member is persistent. The lookup is named after this editor's Id.
            string displayMember = GetDisplayMember();
            Lookup lookup = new Lookup() {
                PropertyName = this.Id,
                DisplayExpression = displayMember,
                SearchExpression = displayMember,
                SearchEnabled = Helper.DisplayMember != null && Helper.DisplayMember.IsPersistent
            };
            // Relies on the frame holding a list view, which CreateControlCore sets before the
            // base calls CreateEditor. Without a key member, no data source is sent.
            IMemberInfo keyMember = ((ListView)this.Frame.View).CollectionSource.ObjectTypeInfo.KeyMember;
            if (keyMember != null) {
                lookup.DataSource = new DataSource() {
                    Store = new Store() { Key = keyMember.Name }
                };
            }
            return lookup;
        }
        protected override ObjectEditorHelperBase CreateHelper() {
            LookupEditorHelper lookupHelper = new LookupEditorHelper(application, objectSpace, MemberInfo.MemberTypeInfo, Model);
            lookupHelper.EditorMode = LookupEditorMode.AllItemsWithSearch;
            return lookupHelper;
        }
        public LookupEditorHelper Helper {
            get {
                return (LookupEditorHelper)helper;
            }
        }
    }
}
