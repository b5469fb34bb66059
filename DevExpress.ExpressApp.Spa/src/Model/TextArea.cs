/*
 * An input that does nothing but set its type tag to "textarea" at construction.
 */
using Newtonsoft.Json;
using System;

namespace DevExpress.ExpressApp.Spa.Model {
    public class TextArea : Input {
        public TextArea() {
            Type = "textarea";
        }
    }
}
