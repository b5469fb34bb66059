/*
 * Shows an IFileData property in a mobile view as a read-only link that opens the attached file,
 * and the module registers that editor as the default for IFileData. The editor registers a
 * client-side calculated property whose JavaScript getter builds the URL, binds a link to it, and
 * sets the link text to the FileName. Setup must receive a MobileApplication, since it casts to
 * one before adding the Cordova plugins.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Mobile;
using DevExpress.ExpressApp.Mobile.MobileModel;
using DevExpress.ExpressApp.Mobile.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
namespace DevExpress.ExpressApp.FileAttachments.Mobile {
    public class MobileFileDataPropertyEditor : MobilePropertyEditor {
        public MobileFileDataPropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) {
            // Turns editing off under its own key, so the editor stays read-only whatever other
            // AllowEdit keys say.
            AllowEdit.SetItemValue("FileUploadNotSupported", false);
        }
        protected override object CreateViewModeControlCore() {
            // View mode and edit mode both use the same link control.
            return CreateEditModeControlCore();
        }
        protected override DevExpress.ExpressApp.Mobile.MobileModel.Component CreateEditModeControlCore() {
            // The calculated property is named after the property's client identifier with "Url"
            // appended, so each file property gets its own link source.
            var calculatedField = clientModelManager.RegisterProperty(PropertyName.ToClientIdentifier() + "Url");
            // The getter is JavaScript source. With a WcfDataStoreManager, it returns null unless
            // the object, its Content and the media resource all exist. Under Cordova, it returns
            // a javascript: URL that calls openFileFromUrl with the edit_media URL, the FileName
            // and the content type. In a browser, it returns edit_media directly. Any other store
            // returns the expression from GetStreamUri.
            calculatedField.Getter = Application.DataStoreManager is WcfDataStoreManager ?
                string.Format(@"if({0} && {0}.Content && {0}.Content.__mediaresource) {{ 
                                                    if(typeof window.cordova !== 'undefined' && !!window.cordova) {{
                                                        return 'javascript:DevExpress.ExpressApp.Mobile.openFileFromUrl(""' + {0}.Content.__mediaresource.edit_media + '"", ""' + {0}.FileName + '"", ""' + {0}.Content.__mediaresource.content_type + '"")';
                                                    }}
                                                    else {{
                                                        return {0}.Content.__mediaresource.edit_media; 
                                                    }}
                                                }}
                                                return null;", BindToCurrentObjectPropertyCheckForNull()) :
                string.Format("return {0}", GetStreamUri());
            // Binding Link by the calculated field's name lets the client recompute the URL from
            // the current object.
            return new LinkComponent() {
                Link = ClientModelManager.BindToModel(calculatedField.Name),
            };
        }
        /// <summary>
        /// The text binds to the FileName sub-property, with a null check on the file object.
        /// </summary>
        protected override void ReadValueCore() {
            ((LinkComponent)Control).Text = BindToCurrentObjectPropertyCheckForNull(PropertyName + ".FileName", PropertyValue);
        }
        protected override object GetControlValueCore() {
            // The link holds no editable value, so nothing is returned as the control's value.
            return null;
        }
    }
    [Description("Includes Property Editors and Controllers to attach, save, open and download files in Mobile applications. Works with the Business Class Library's file-related data types. The Mobile UI is in maintenance mode.")]
    [ToolboxBitmap(typeof(FileAttachmentsMobileModule), "Resources.Toolbox_Module_FileAttachment_Mobile.ico")]
    [ToolboxItemFilter("Xaf.Platform.Mobile")]
    public class FileAttachmentsMobileModule : ModuleBase {
        protected override IEnumerable<Type> GetRegularTypes() {
            return null;
        }
        protected override IEnumerable<Type> GetDeclaredExportedTypes() {
            return Type.EmptyTypes;
        }
        protected override IEnumerable<Type> GetDeclaredControllerTypes() {
            return Type.EmptyTypes;
        }
        protected override void RegisterEditorDescriptors(EditorDescriptorsFactory editorDescriptorsFactory) {
            base.RegisterEditorDescriptors(editorDescriptorsFactory);
            // Both the alias and the concrete editor are registered as defaults for IFileData.
            editorDescriptorsFactory.RegisterPropertyEditorAlias("FileDataPropertyEditor", typeof(IFileData), true);
            editorDescriptorsFactory.RegisterPropertyEditor("FileDataPropertyEditor", typeof(IFileData), typeof(MobileFileDataPropertyEditor), true);
        }
        public override void Setup(XafApplication application) {
            base.Setup(application);
            // The cast throws InvalidCastException for any application that is not a
            // MobileApplication.
            MobileApplication mobileApplication = (MobileApplication)application;
            // Adds the Cordova file-opener and file-transfer plugins to the mobile application's
            // build.
            mobileApplication.EnsurePhoneGapPlugin(@"<gap:plugin name=""cordova-plugin-file-opener2"" source=""npm"" />");
            mobileApplication.EnsurePhoneGapPlugin(@"<gap:plugin name=""cordova-plugin-file-transfer"" source=""npm"" />");
        }
    }
}
