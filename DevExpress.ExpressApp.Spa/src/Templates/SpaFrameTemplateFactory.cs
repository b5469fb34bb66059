/*
 * Chooses the SPA template class for each XAF template context and defines two specialised window
 * templates. The logon context is intercepted in CreateTemplateCore and routed through a virtual
 * method, so a subclass can supply its own logon template. Every other context is left to the base
 * factory. Popup windows and views share SpaWindowTemplate, while lookups and nested frames get
 * subclasses that differ in their toolbar holder and, for lookups, in the pane.
 */
using System;
using DevExpress.ExpressApp.Templates;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp.Spa.Templates {
    public class SpaFrameTemplateFactory : FrameTemplateFactoryBase {
        protected override IFrameTemplate CreateTemplateCore(TemplateContext context) {
            if(context == TemplateContext.LogonWindow) {
                return CreateLogonWindowTemplate();
            }
            return base.CreateTemplateCore(context);
        }

        protected virtual IFrameTemplate CreateLogonWindowTemplate() {
            return new SpaLogonWindowTemplate(); 
        }

        protected override IFrameTemplate CreateApplicationWindowTemplate() {
            return new SpaMainWindowTemplate();
        }

        protected override IFrameTemplate CreateLookupControlTemplate() {
            throw new NotImplementedException();
        }

        protected override IFrameTemplate CreateLookupWindowTemplate() {
            return new SpaLookupWindowTemplate();
        }

        protected override IFrameTemplate CreateNestedFrameTemplate() {
            return new SpaNestedFrameTemplate();
        }

        protected override IFrameTemplate CreatePopupWindowTemplate() {
            return new SpaWindowTemplate();
        }

        protected override IFrameTemplate CreateViewTemplate() {
            return new SpaWindowTemplate();
        }
    }

    public class SpaNestedFrameTemplate : SpaWindowTemplateBase {
        protected override Templates.ActionContainers.ActionContainerHolderBase CreateToolbarActionContainerHolder() {
            // The holder receives three category lists: AccentActions first, an empty second list,
            // then predefined categories plus Link. Each enum value's ToString gives its member
            // name.
            var result = new Templates.ActionContainers.NestedToolbarActionContainerHolder(
                new string[] { "AccentActions" },
                new string[] { },
                new string[] { PredefinedCategory.Tools.ToString(), PredefinedCategory.Edit.ToString(), PredefinedCategory.Export.ToString(),
                               PredefinedCategory.Reports.ToString(), PredefinedCategory.Print.ToString(), PredefinedCategory.Filters.ToString(),
                               "Link", PredefinedCategory.View.ToString()});
            result.Id = "nestedViewToolbar";
            return result;
        }
    }

    /// <summary>
    /// Lookup windows reuse SpaWindowTemplate but open in the popup pane. Their toolbar carries
    /// only the accent group, the View category and PopupActions.
    /// </summary>
    public class SpaLookupWindowTemplate : SpaWindowTemplate {
        public SpaLookupWindowTemplate() {
            Pane = "popup";
        }

        protected override Templates.ActionContainers.ActionContainerHolderBase CreateToolbarActionContainerHolder() {
            var result = new Templates.ActionContainers.ToolbarActionContainerHolder(
                new string[] { "AccentActions" },
                new string[] { },
                new string[] { PredefinedCategory.View.ToString(), "PopupActions" });
                result.Id = "viewToolbar";
            return result;
        }
    }
}
