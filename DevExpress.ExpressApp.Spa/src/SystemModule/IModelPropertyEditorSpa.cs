/*
 * Adds an editable NullText string to property editor model nodes for the SPA.
 */
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.ExpressApp.Spa.ConditionalAppearance;
using DevExpress.Utils.Serializing;

namespace DevExpress.ExpressApp.Spa.SystemModule {
    public interface IModelPropertyEditorSpa {
        string NullText { get; set; }
    }
}
