/*
 * Static image view item rendered as a new client Image, with nothing from the model set on it
 * here.
 */
using System;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Spa.Model;

namespace DevExpress.ExpressApp.Spa.Editors {
    public class SpaStaticImage : StaticImage {
        public SpaStaticImage(IModelStaticImage model, Type objectType) : base(model, objectType) {
        }
        protected override object CreateControlCore() {
            Image image = new Image();
            return image;
        }
    }
}
