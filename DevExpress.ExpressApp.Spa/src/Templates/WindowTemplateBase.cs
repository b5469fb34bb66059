/*
 * Base SPA window template that holds the current view and covers the IWindowTemplate members
 * needing no SPA rendering. Subclasses supply the containers and the control creation.
 */
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.ExpressApp.Spa.Templates.ActionContainers;
using DevExpress.ExpressApp.Templates;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DevExpress.ExpressApp.Spa.Templates {
    public abstract class WindowTemplateBase : ViewConfig, IWindowTemplate {
        protected View view;

        /// <summary>
        /// JsonIgnore keeps these members out of Json.NET output of the template.
        /// </summary>
        [JsonIgnore]
        public IActionContainer DefaultContainer { get { return null; } }

        [JsonIgnore]
        public bool IsSizeable {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public void SetCaption(string caption) {
			// Detail views keep the title set when their controls are built, so only list views,
			// or a template without a view, take the caption.
			if(view == null || view is ListView) {
				this.Title = caption;
			}
		}

        public void SetStatus(ICollection<string> statusMessages) { }

        public virtual void SetView(View view) {
            this.view = view;
        }
        public abstract ICollection<IActionContainer> GetContainers();
        public abstract void CreateControls();
    }
}
