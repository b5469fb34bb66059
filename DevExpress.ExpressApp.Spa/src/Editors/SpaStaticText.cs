/*
 * Static text view item rendered as a client label holding the item's text. Colours and font style
 * are fixed: getters return empty colours and regular style, and setters and resets discard their
 * input, so styling from the model has no effect.
 */
using System;
using System.Drawing;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Spa.Model;

namespace DevExpress.ExpressApp.Spa.Editors {
    public class SpaStaticText : StaticText {
        public SpaStaticText(IModelStaticText model, Type objectType) : base(model, objectType) {
        }
        protected override Color BackColor {
            get {
                return Color.Empty;
            }
            set {
            }
        }
        protected override Color FontColor {
            get {
                return Color.Empty;
            }
            set {
            }
        }
        protected override FontStyle FontStyle {
            get {
                return FontStyle.Regular;
            }
            set {
            }
        }
        protected override void ResetBackColor() {
        }
        protected override void ResetFontColor() {
        }
        protected override void ResetFontStyle() {
        }
        /// <summary>
        /// The text is copied once, when the control is created.
        /// </summary>
        protected override object CreateControlCore() {
            Label label = new Label();
            label.Text = Text;
            return label;
        }
    }
}
