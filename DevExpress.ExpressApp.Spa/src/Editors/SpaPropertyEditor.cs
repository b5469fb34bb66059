/*
 * Base for SPA property editors. Subclasses supply CreateEditor, and this class gives the editor
 * the model id, placeholder and read-only state. Reading writes a binding expression from the
 * binding manager rather than a value. The value returned by the client is held in
 * ClientPropertyValue and converted toward the member type on the way in.
 */
using System;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.ExpressApp.Spa.SystemModule;
using DevExpress.Xpo;

namespace DevExpress.ExpressApp.Spa.Editors {
    public abstract class SpaPropertyEditor : PropertyEditor, ISupportControlBinding {
        private BindingManager bindingManager;
        private string nullText;
        protected abstract Editor CreateEditor();
        /// <summary>
        /// The placeholder is taken from the model only when the model carries the SPA property
        /// editor settings; subclasses may set it later.
        /// </summary>
        public SpaPropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) {
            if (Model is IModelPropertyEditorSpa) {
                nullText = ((IModelPropertyEditorSpa)Model).NullText;
            }
        }
        /// <summary>
        /// Returns an empty string until a binding manager is set, so a read done before
        /// SetBindingManager leaves an empty binding.
        /// </summary>
        protected string BindToCurrentObjectProperty() {
            if (bindingManager == null) {
                return "";
            }
            return bindingManager.BindToCurrentObjectProperty(PropertyName);
        }
        /// <summary>
        /// Unlike the parameterless form, this overload needs the binding manager to be set.
        /// </summary>
        protected string BindToCurrentObjectProperty(string propertyName) {
            return bindingManager.BindToCurrentObjectProperty(propertyName);
        }
        protected override object CreateControlCore() {
            Editor editor = CreateEditor();
            editor.Id = ((IModelLayoutElement)Model).Id;
            SetupEditor(editor);
            return editor;
        }
        protected virtual void SetupEditor(Editor editor) {
            editor.Placeholder = NullText;
            ApplyReadOnly(editor);
        }
        /// <summary>
        /// A value the member type cannot take is passed through the member's ValueConverter when
        /// the converter's storage type accepts it. Otherwise the raw client value is returned as
        /// is, including null.
        /// </summary>
        protected override object GetControlValueCore() {
            if (ClientPropertyValue != null) {
                Type clientValueType = ClientPropertyValue.GetType();
                if (!MemberInfo.MemberType.IsAssignableFrom(clientValueType)) {
                    ValueConverterAttribute converterAttribute = MemberInfo.FindAttribute<ValueConverterAttribute>();
                    if (converterAttribute != null && converterAttribute.Converter.StorageType.IsAssignableFrom(clientValueType)) {
                        return converterAttribute.Converter.ConvertFromStorageType(ClientPropertyValue);
                    }
                }
            }
            return ClientPropertyValue;
        }
        /// <summary>
        /// Keeps the client editor's read-only flag in step with AllowEdit; for example, a grid
        /// cell template turns editing off.
        /// </summary>
        protected override void OnAllowEditChanged() {
            base.OnAllowEditChanged();
            ApplyReadOnly((Editor)Control);
        }
        protected virtual void ApplyReadOnly(Editor control) {
            if (control != null) {
                control.ReadOnly = !AllowEdit;
            }
        }
        protected override void ReadValueCore() {
            Editor editor = Control as Editor;
            if (editor != null) {
                editor.Value = BindToCurrentObjectProperty();
            }
        }
        protected override void OnControlCreated() {
            base.OnControlCreated();
            UpdateEditorState();
        }
        protected string NullText {
            get {
                return nullText;
            }
            set {
                nullText = value;
            }
        }
        void ISupportControlBinding.SetBindingManager(BindingManager bindingManager) {
            this.bindingManager = bindingManager;
        }
        /// <summary>
        /// Holds the value received from the client; GetControlValueCore reads it.
        /// </summary>
        public object ClientPropertyValue { get; set; }
    }
}
