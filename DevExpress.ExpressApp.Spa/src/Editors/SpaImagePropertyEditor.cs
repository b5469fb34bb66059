/*
 * Property editor for image members. Inside a grid column it emits a plain image sized only by the
 * custom height. In forms it emits a file image sized by the fixed width and height, centred as a
 * table block.
 */
using System;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Spa.Model;

namespace DevExpress.ExpressApp.Spa.Editors {
    public class SpaImagePropertyEditor : SpaPropertyEditor {
        public SpaImagePropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) {
        }
        protected override Editor CreateEditor() {
            Editor editor;
            if (Model is IModelColumn) {
                editor = new Image();
                // With a custom height the width is auto, so the image keeps its aspect ratio; for
                // example, height 50 gives a 50 px tall image.
                if (Model.ImageEditorCustomHeight > 0) {
                    editor.SetStyle("width", "auto");
                    editor.SetStyleInPixels("height", Model.ImageEditorCustomHeight);
                }
                editor.SetStyleInPixels("margin", 0);
            }
            else {
                editor = new FileImage();
                // A zero or negative fixed dimension means unset, and that side becomes auto. For
                // example, width 100 with height 0 gives an image 100 px wide with automatic
                // height.
                if (Model.ImageEditorFixedWidth > 0 || Model.ImageEditorFixedHeight > 0) {
                    if (Model.ImageEditorFixedWidth > 0) {
                        editor.SetStyleInPixels("width", Model.ImageEditorFixedWidth);
                    }
                    else {
                        editor.SetStyle("width", "auto");
                    }
                    if (Model.ImageEditorFixedHeight > 0) {
                        editor.SetStyleInPixels("height", Model.ImageEditorFixedHeight);
                    }
                    else {
                        editor.SetStyle("height", "auto");
                    }
                }
                else {
                    editor.SetStyle("width", "auto");
                    editor.SetStyle("height", "auto");
                }
                editor.SetStyle("display", "table");
                editor.SetStyle("margin", "auto");
            }
            return editor;
        }
        /// <summary>
        /// When the control is an Image, the binding expression goes into Src instead of Value;
        /// other controls are left untouched here.
        /// </summary>
        protected override void ReadValueCore() {
            Image image = Control as Image;
            if (image != null) {
                image.Src = BindToCurrentObjectProperty();
            }
        }
    }
}
