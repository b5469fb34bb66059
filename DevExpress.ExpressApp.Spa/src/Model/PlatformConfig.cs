using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DevExpress.ExpressApp.Spa.Model
{
	/// <summary>
	/// Represents XafApplication.
	/// </summary>
	public class PlatformConfig
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PlatformConfig"/> class.
		/// </summary>
		public PlatformConfig()
		{
			// Commands starts as an empty list, while Views, Navigation and the other members stay
			// null until assigned.
			Commands = new List<Object>();
		}

		/// <summary>
		/// Gets or sets an ID.
		/// </summary>
		[JsonProperty("id")]
		public string Id { get; set; }
		/// <summary>
		/// Gets or sets a collection of commands.
		/// </summary>
		[JsonProperty("commands")]
		public List<Object> Commands { get; set; }
		/// <summary>
		/// Gets or sets a collection of Views.
		/// </summary>
		[JsonProperty("views")]
		public List<ViewConfig> Views { get; set; }
		/// <summary>
		/// Gets or sets data on the Navigation item.
		/// </summary>
		[JsonProperty("navigation")]
		public Navigation Navigation { get; set; }
		/// <summary>
		/// Gets or sets about the application.
		/// </summary>
		[JsonProperty("applicationInfo")]
		public Component ApplicationInfo { get; set; }
		/// <summary>
		/// Gets or sets user authorization.
		/// </summary>
		[JsonProperty("authorization")]
		public Authorization Authorization { get; set; }
		/// <summary>
		/// Gets or sets a title.
		/// </summary>
		[JsonProperty("title")]
		public string Title { get; set; }
		/// <summary>
		/// Represents a theme's name.
		/// </summary>
		[JsonProperty("theme")]
		public Theme Theme { get; set; }
	}
}
