/*
 * Sets up the SPA platform module. It installs a formatting provider when constructed, maps model
 * editor aliases and CLR types to SPA editor classes, lists the controllers the module
 * contributes, and adds SPA-specific interfaces to the application model. Types without a
 * dedicated SPA editor here, such as TimeSpan, Color or Type, are bound to the string editor. The
 * internal constants give default theme values for code inside this assembly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Spa.Editors;
using DevExpress.ExpressApp.Spa.Model.Utils;
using DevExpress.ExpressApp.Spa;

namespace DevExpress.ExpressApp.Spa.SystemModule
{
    /// <summary>
    /// Marks the module for the SPA platform in design-time toolboxes.
    /// </summary>
    [ToolboxItemFilterAttribute("Xaf.Platform.Spa")]
    public sealed class SystemSpaModule : ModuleBase {
        /// <summary>
        /// Theme defaults shared inside the assembly. The colors are kept as prefixed text strings,
        /// not parsed numbers.
        /// </summary>
        internal const SpaSkin defaultSpaSkin = SpaSkin.Light;
        internal const string defaultPrimaryColor = "0xFF8D4D";
        internal const string defaultOnPrimaryColor = "0xFFFFFF";
        internal const string defaultBackgroundColor = "0xFFFFFF";
        internal const string defaultTextColor = "0x333333";
        internal const string defaultAppearance = "generic";
        public SystemSpaModule() {
            // Runs on every construction and replaces the shared FormattingProvider instance, so
            // formatting follows the DevExtreme provider once this module has been created.
            FormattingProvider.SetInstance(new DevExtremeFormattingProvider());
        }
        protected override void RegisterEditorDescriptors(EditorDescriptorsFactory editorDescriptorsFactory) {
            base.RegisterEditorDescriptors(editorDescriptorsFactory);
            // Binds the grid to object with the flag set, which makes it the default list editor
            // for every business type.
            editorDescriptorsFactory.RegisterListEditor("GridListEditor", typeof(object), typeof(SpaGridListEditor), true);

            editorDescriptorsFactory.RegisterViewItem(typeof(IModelStaticText), typeof(SpaStaticText));
            editorDescriptorsFactory.RegisterViewItem(typeof(IModelStaticImage), typeof(SpaStaticImage));

            // Registered for both the non-generic IEnumerable and the open generic IEnumerable<>,
            // so collection properties of either form get the list property editor.
            editorDescriptorsFactory.RegisterPropertyEditor("ListProperty", typeof(System.Collections.IEnumerable), typeof(SpaListPropertyEditor));
            editorDescriptorsFactory.RegisterPropertyEditor("ListProperty", typeof(System.Collections.Generic.IEnumerable<>), typeof(SpaListPropertyEditor));

            editorDescriptorsFactory.RegisterPropertyEditor("StringPropertyEditor", typeof(string), typeof(SpaStringPropertyEditor));
            editorDescriptorsFactory.RegisterPropertyEditor("TimeSpanPropertyEditor", typeof(TimeSpan), typeof(SpaStringPropertyEditor));
            editorDescriptorsFactory.RegisterPropertyEditor("ImagePropertyEditor", typeof(Image), typeof(SpaImagePropertyEditor));
            // byte[] gets two registrations: this image alias with the flag false, and the
            // ByteArrayPropertyEditor alias further down, bound to the string editor.
            editorDescriptorsFactory.RegisterPropertyEditor("ImagePropertyEditor", typeof(byte[]), typeof(SpaImagePropertyEditor), false);
            editorDescriptorsFactory.RegisterPropertyEditor("EnumPropertyEditor", typeof(Enum), typeof(SpaEnumPropertyEditor));
            editorDescriptorsFactory.RegisterPropertyEditor("ColorPropertyEditor", typeof(Color), typeof(SpaStringPropertyEditor));


            // Each integer width, signed and unsigned, is listed separately under one alias. All
            // of them share the number editor, as do byte, decimal, float and double below.
            editorDescriptorsFactory.RegisterPropertyEditor("IntegerPropertyEditor", typeof(short), typeof(SpaNumberPropertyEditor));
            editorDescriptorsFactory.RegisterPropertyEditor("IntegerPropertyEditor", typeof(int), typeof(SpaNumberPropertyEditor));
            editorDescriptorsFactory.RegisterPropertyEditor("IntegerPropertyEditor", typeof(UInt16), typeof(SpaNumberPropertyEditor));
            editorDescriptorsFactory.RegisterPropertyEditor("IntegerPropertyEditor", typeof(UInt32), typeof(SpaNumberPropertyEditor));
            editorDescriptorsFactory.RegisterPropertyEditor("IntegerPropertyEditor", typeof(Int64), typeof(SpaNumberPropertyEditor));
            editorDescriptorsFactory.RegisterPropertyEditor("IntegerPropertyEditor", typeof(UInt64), typeof(SpaNumberPropertyEditor));

            editorDescriptorsFactory.RegisterPropertyEditor("BytePropertyEditor", typeof(byte), typeof(SpaNumberPropertyEditor));

            editorDescriptorsFactory.RegisterPropertyEditor("BooleanPropertyEditor", typeof(bool), typeof(SpaBooleanPropertyEditor));
            editorDescriptorsFactory.RegisterPropertyEditor("DecimalPropertyEditor", typeof(decimal), typeof(SpaNumberPropertyEditor));
            editorDescriptorsFactory.RegisterPropertyEditor("TypePropertyEditor", typeof(Type), typeof(SpaStringPropertyEditor));
            // Type also gets two aliases, and this one passes false, unlike TypePropertyEditor
            // above.
            editorDescriptorsFactory.RegisterPropertyEditor("VisibleInReportsTypePropertyEditor", typeof(Type), typeof(SpaStringPropertyEditor), false);
            // LookupProperty, DefaultPropertyEditor, ObjectProperty and ProtectedContent are all
            // registered on object, so for these only the alias tells the registrations apart.
            editorDescriptorsFactory.RegisterPropertyEditor("LookupProperty", typeof(object), typeof(SpaLookupPropertyEditor));
            editorDescriptorsFactory.RegisterPropertyEditor("FloatPropertyEditor", typeof(float), typeof(SpaNumberPropertyEditor));

            editorDescriptorsFactory.RegisterPropertyEditor("DefaultPropertyEditor", typeof(object), typeof(SpaStringPropertyEditor));
            editorDescriptorsFactory.RegisterPropertyEditor("DoublePropertyEditor", typeof(double), typeof(SpaNumberPropertyEditor));
            editorDescriptorsFactory.RegisterPropertyEditor("ObjectProperty", typeof(object), typeof(SpaStringPropertyEditor));
            editorDescriptorsFactory.RegisterPropertyEditor("ByteArrayPropertyEditor", typeof(byte[]), typeof(SpaStringPropertyEditor));

            editorDescriptorsFactory.RegisterPropertyEditor("DateTimePropertyEditor", typeof(DateTime), typeof(SpaDateTimePropertyEditor));
            editorDescriptorsFactory.RegisterPropertyEditor("ProtectedContent", typeof(object), typeof(SpaProtectedContentPropertyEditor));


            // Criteria text, in both its inline and popup forms, is edited as a plain string.
            editorDescriptorsFactory.RegisterPropertyEditor("CriteriaPropertyEditor", typeof(string), typeof(SpaStringPropertyEditor));
            editorDescriptorsFactory.RegisterPropertyEditor("PopupCriteriaPropertyEditor", typeof(string), typeof(SpaStringPropertyEditor));

            // The alias is declared for string first and then bound to the string editor on the
            // next line.
            editorDescriptorsFactory.RegisterPropertyEditorAlias("CheckedListBoxEditor", typeof(string), false);
            editorDescriptorsFactory.RegisterPropertyEditor("CheckedListBoxEditor", typeof(string), typeof(SpaStringPropertyEditor));

        }
        /// <summary>
        /// The controllers the framework creates for this module. The SPA controllers that hook
        /// action client scripts or override modifications are among them, and a controller left
        /// out of this list is not contributed by the module.
        /// </summary>
        protected override IEnumerable<Type> GetDeclaredControllerTypes() {
            return new List<Type>() {
                typeof(SpaModificationsController),
                typeof(SpaListViewProcessCurrentObjectController),
                typeof(SpaShowNavigationItemController),
                typeof(SpaNewObjectViewController),
                typeof(SpaDetailViewObjectsStateController),
                typeof(SpaRecordsNavigationController),
                typeof(SpaActionsButtonTypeController),
                typeof(SpaFilterController),
                typeof(SpaLogonController),
                typeof(StreamStorageCleanController),
                typeof(SpaLinkUnlinkController),
                typeof(SpaDeleteObjectsViewController),
                typeof(SpaGridListEditorController),
            typeof(SpaDetailViewLinkController)
        };
        }
        public override void ExtendModelInterfaces(ModelInterfaceExtenders extenders) {
            base.ExtendModelInterfaces(extenders);
            // Adds SPA settings to every property editor model node and theme settings to the
            // application options node.
            extenders.Add<IModelPropertyEditor, IModelPropertyEditorSpa>();
            extenders.Add<IModelOptions, IModelApplicationSpaThemeSettings>();
        }
    }

}
