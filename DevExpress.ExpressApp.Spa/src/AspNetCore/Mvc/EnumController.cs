/*
 * Serves the values of an enum, looked up by type name, as JSON items with a caption, the raw
 * value and an optional icon string. When an application provider is injected, captions are first
 * set up from the application model.
 */
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DevExpress.ExpressApp.Spa.AspNetCore.Mvc {
	[Route("api/enums")]
	public class EnumController : ControllerBase {
		private IXafApplicationProvider applicationProvider;
		/// <summary>
		/// The provider is optional. Without it, CaptionHelper is not set up from the model here.
		/// </summary>
		public EnumController(IXafApplicationProvider applicationProvider = null) {
			this.applicationProvider = applicationProvider;
		}
		[Route("{typeName}")]
		public List<EnumItem> GetEnumValuesByTypeName(string typeName) {
			if(applicationProvider != null) {
				var application = applicationProvider.Application;
				CaptionHelper.Setup(application.Model);
			}
			// The type is resolved from the full name given in the route.
			var descriptor = new EnumDescriptor(ReflectionHelper.GetType(typeName));
			var result = new List<EnumItem>();
			foreach(var enumValue in descriptor.Values) {
				var item = new EnumItem {
					Text = descriptor.GetCaption(enumValue),
					Value = enumValue
				};
				// Only non-null values get an icon lookup; a null value keeps Icon unset.
				if(enumValue != null) {
					var imageName = ImageLoader.Instance.GetEnumValueImageName(descriptor.EnumType, enumValue);
					// When the image loader returns exactly the type name, a backslash and the
					// value, null is passed instead of that name. For example, typeName
					// "MyApp.Priority" and value High give "MyApp.Priority\High".
					item.Icon = ImageToStringHelper.GetImageBase64(
						(imageName == typeName + "\\" + enumValue.ToString()) ? null : imageName
					);
				}
				result.Add(item);
			}
			return result;
		}
	}
	/// <summary>
	/// JSON shape of each enum entry returned by EnumController, with lower-case property names.
	/// </summary>
	public class EnumItem {
		[JsonProperty(PropertyName = "text")]
		public string Text { get; set; }
		[JsonProperty(PropertyName = "value")]
		public object Value { get; set; }
		[JsonProperty(PropertyName = "icon")]
		public string Icon { get; set; }
	}
}
