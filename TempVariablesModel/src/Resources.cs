using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Resources;

namespace TempVariablesModel.Properties
{
	[DebuggerNonUserCode]
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	public class Resources
	{
		private static ResourceManager resourceMan;

		private static System.Globalization.CultureInfo resourceCulture;

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					resourceMan = new ResourceManager("TempVariablesModel.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		public static string FolderName => ResourceManager.GetString("FolderName", resourceCulture);

		public static string FolderNameAlreadyExists => ResourceManager.GetString("FolderNameAlreadyExists", resourceCulture);

		public static string FolderNameInvalid => ResourceManager.GetString("FolderNameInvalid", resourceCulture);

		public static string FolderNotEmpty => ResourceManager.GetString("FolderNotEmpty", resourceCulture);

		public static string FolderProperties => ResourceManager.GetString("FolderProperties", resourceCulture);

		public static string TagInitialValueInvalidNumberOfElements => ResourceManager.GetString("TagInitialValueInvalidNumberOfElements", resourceCulture);

		public static string TagInitialValueInvalidSyntaxForArray => ResourceManager.GetString("TagInitialValueInvalidSyntaxForArray", resourceCulture);

		public static string TagName => ResourceManager.GetString("TagName", resourceCulture);

		public static string TagNameAlreadyExists => ResourceManager.GetString("TagNameAlreadyExists", resourceCulture);

		public static string TagNameInvalid => ResourceManager.GetString("TagNameInvalid", resourceCulture);

		public static string Tags => ResourceManager.GetString("Tags", resourceCulture);

		internal Resources()
		{
		}
	}
}
