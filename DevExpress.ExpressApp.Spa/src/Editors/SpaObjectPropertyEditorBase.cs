/*
 * Base for editors whose value is a business object. Setup stores the object space and application
 * and creates the helper once. GetControlValueCore turns the client's dictionary back into an
 * object by its key, and the frame, created on demand, is disposed with the editor.
 */
using System;
using System.Collections.Generic;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;

namespace DevExpress.ExpressApp.Spa.Editors {
    public abstract class SpaObjectPropertyEditorBase : SpaPropertyEditor, IComplexViewItem, IFrameContainer {
        protected Frame frame;
        protected XafApplication application;
        protected IObjectSpace objectSpace;
        protected ObjectEditorHelperBase helper;
        protected abstract string GetDisplayMember();
        protected abstract ObjectEditorHelperBase CreateHelper();
        public SpaObjectPropertyEditorBase(Type objectType, IModelMemberViewItem model) : base(objectType, model) {
        }
        /// <summary>
        /// Tries the key lookup first, then falls back to a query on the key property, so an object
        /// not returned by GetObjectByKey can still be matched.
        /// </summary>
        protected static object FindObjectByKey(IObjectSpace objectSpace, Type objectType, object key) {
            object obj = objectSpace.GetObjectByKey(objectType, key);
            if (obj == null) {
                return objectSpace.FindObject(objectType, new BinaryOperator(objectSpace.GetKeyPropertyName(objectType), key));
            }
            return obj;
        }
        /// <summary>
        /// For a persistent lookup type, the client sends a dictionary; its key entry is converted
        /// to the key member's type and resolved. A dictionary without the key yields null, and
        /// values that are not dictionaries pass through unchanged.
        /// </summary>
        protected override object GetControlValueCore() {
            ITypeInfo lookupObjectTypeInfo = helper.LookupObjectTypeInfo;
            object clientValue = ClientPropertyValue;
            IDictionary<string, object> clientObject = clientValue as IDictionary<string, object>;
            if (clientObject != null && lookupObjectTypeInfo.IsPersistent) {
                IMemberInfo keyMember = lookupObjectTypeInfo.KeyMember;
                if (clientObject.ContainsKey(keyMember.Name)) {
                    object key = JsonSerializationHelper.ConvertTo(clientObject[keyMember.Name], keyMember.MemberType);
                    return FindObjectByKey(objectSpace, lookupObjectTypeInfo.Type, key);
                }
                return null;
            }
            return clientValue;
        }
        /// <summary>
        /// Creates the frame at most once, and needs Setup first, because the application creates
        /// the window.
        /// </summary>
        public void InitializeFrame() {
            if (frame == null) {
                frame = application.CreateWindow(TemplateContext.View, null, false);
            }
        }
        /// <summary>
        /// The helper is created only on the first Setup, so later calls keep it even when the
        /// object space changes.
        /// </summary>
        public void Setup(IObjectSpace objectSpace, XafApplication application) {
            this.objectSpace = objectSpace;
            this.application = application;
            if (helper == null) {
                helper = CreateHelper();
            }
        }
        public Frame Frame {
            get {
                return frame;
            }
        }
        /// <summary>
        /// The frame is disposed and cleared, so a second Dispose does nothing to it.
        /// </summary>
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            if (frame != null) {
                frame.Dispose();
                frame = null;
            }
        }
    }
}
