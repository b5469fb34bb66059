/*
 * Renders a client reporting control as view HTML, with derived types supplying the settings, data
 * binding name and JavaScript object text. WriteTo rebuilds the shared inner builder through
 * UpdateInnerState before writing it, so output follows the current settings. With AutoBind the
 * output is the container element bound to "$data" plus a binding script. Without it the output is
 * the JS object alone, and Build appends the element for a caller-chosen property.
 */
using DevExpress.Utils;
using DevExpress.XtraReports.Web.ReportDesigner;
using Microsoft.AspNetCore.Html;
using System;
using System.IO;
using System.Text.Encodings.Web;

namespace DevExpress.AspNetCore.Reporting.Native  { 

	public abstract class HtmlContentBuilderBase<TSettings, TImpl> : IHtmlContent where TSettings : ClientControlSettingsBase where TImpl : HtmlContentBuilderBase<TSettings, TImpl> {
		private readonly HtmlContentBuilder htmlContentBuilder = new HtmlContentBuilder();

		protected abstract TSettings Settings { get; }
		protected abstract string DataBindingName { get; }

		protected abstract string CreateJsObject();

		public HtmlContentBuilderBase(Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper htmlHelper) {
			HtmlHelper = htmlHelper;
		}

		protected Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper HtmlHelper { get; private set; }
		protected IServiceProvider ServiceProvider {
			// With no HTML helper, services come from the default designer container instead of
			// the request.
			get { return HtmlHelper == null ? DefaultReportDesignerContainer.Current : HtmlHelper.ViewContext.HttpContext.RequestServices; }
		}

		public void WriteTo(TextWriter writer, HtmlEncoder encoder) {
			UpdateInnerState();
			htmlContentBuilder.WriteTo(writer, encoder);
		}

		public HtmlContentBuilder Build(string propertyNameToBind) {
			// AutoBind returns the builder untouched because UpdateInnerState renders the element
			// itself; otherwise a non-empty Name is required.
			if(Settings.AutoBind) return htmlContentBuilder;
			Guard.ArgumentIsNotNullOrEmpty(Settings.Name, "Name");
			return GenerateDiv(htmlContentBuilder, propertyNameToBind);
		}

		private HtmlContentBuilder GenerateDiv(HtmlContentBuilder builder, string dataPropertyName) {
			GenerateHtmlTemplates(builder);
			builder.AppendHtmlLine(ClientControlHtmlGenerator.GenerateHtmlElement(Settings, dataPropertyName, DataBindingName));
			return builder;
		}

		protected void UpdateInnerState() {
			// Clearing first keeps repeated writes from stacking duplicate output.
			htmlContentBuilder.Clear();
			if(Settings.AutoBind) {
				GenerateDiv(htmlContentBuilder, "$data");
				string scriptElement = ClientControlHtmlGenerator.GetBindingScriptElement(CreateJsObject(), Settings.Name);
				htmlContentBuilder.AppendHtmlLine(scriptElement);
			} else {
				htmlContentBuilder.AppendHtmlLine(CreateJsObject());
			}
		}

		/// <summary>
		/// Hook called before the element is appended; does nothing by default.
		/// </summary>
		protected virtual void GenerateHtmlTemplates(HtmlContentBuilder builder) {
		}
	}
}
