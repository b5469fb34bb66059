/*
 * An editor that does nothing but set its type tag to "checkbox" at construction.
 */
using Newtonsoft.Json;
using System;

namespace DevExpress.ExpressApp.Spa.Model {
    public class Checkbox : Editor {
        public Checkbox() {
            Type = "checkbox";
        }
    }
}
