using OPCUAViewModel.Properties;
using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;

namespace OPCUAViewModel.Properties
{
	[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.7.0.0")]
	internal sealed class Settings : ApplicationSettingsBase
	{
		private static Settings defaultInstance;

		public static Settings Default
		{
			get
			{
				return defaultInstance;
			}
		}

		[ApplicationScopedSetting]
		[DefaultSettingValue("10")]
		[DebuggerNonUserCode]
		public int MaxPendingWrites
		{
			get
			{
				return (int)base[StringLookup.DiagnosticsLog.GetString(9420)];
			}
		}

		[ApplicationScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("{0}, {1} (Level {2})")]
		public string EndpointDisplaytitle
		{
			get
			{
				return (string)base[StringLookup.DiagnosticsLog.GetString(9456)];
			}
		}

		[DebuggerNonUserCode]
		[ApplicationScopedSetting]
		[DefaultSettingValue("OPCUAViewModel")]
		public string TypeLabel
		{
			get
			{
				return (string)base[StringLookup.DiagnosticsLog.GetString(9500)];
			}
		}

		static Settings()
		{
			defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());
		}
	}
}
