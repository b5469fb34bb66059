/*
 * Configures the ASP.NET Core host for an HMI web app. The constructor registers a serializer for
 * report data sets, ConfigureServices registers DevExpress controls and reporting, MVC, Raygun
 * error reporting and a SignalR hub using MessagePack, and Configure copies configuration values
 * into the static PlatformComponents settings. Those settings are assigned before the projects are
 * opened and before the request pipeline and endpoints, including the CoreHub route, are built.
 */
using System;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.AspNetCore.StaticFiles;

using DevExpress.AspNetCore;
using DevExpress.AspNetCore.Reporting;
using DevExpress.XtraReports.Web;
using DevExpress.XtraReports.Web.Extensions;

using DevExpress.XtraReports.Native;
using DevExpress.XtraReports.Security;

using Mindscape.Raygun4Net.AspNetCore;
using WebNExTHMI.Hubs;
using WebNExTHMI.PlatformComponents;
using WebNExTHMI.PlatformComponents.ReportHelpers;

using Microsoft.AspNetCore.Mvc;

namespace WebNExTHMI
{
	public class Startup
	{
		private readonly IConfiguration FConfiguration;
		
		public Startup(IConfiguration configuration)
		{
			FConfiguration = configuration;
			// Registered in the constructor so that report data sets under this name serialize
			// through the custom serializer before any report is loaded.
			DevExpress.XtraReports.Native.SerializationService.RegisterSerializer("SystemVariablesDataSet", new ReportManager.ReportService.CustomUntypedDataSetSerializer());
		}

		public IConfiguration Configuration { get { return FConfiguration; } }

		// This method gets called by the runtime. Use this method to add services to the container.
		public void ConfigureServices(IServiceCollection services)
		{
			DevExpress.AspNetCore.MvcServiceCollectionExtensions.AddDevExpressControls(services);

			services.ConfigureReportingServices(configurator => {
				configurator.ConfigureReportDesigner(designerConfigurator => {
					designerConfigurator.RegisterDataSourceWizardConfigFileConnectionStringsProvider();
				});
				configurator.ConfigureWebDocumentViewer(viewerConfigurator => {
					viewerConfigurator.UseCachedReportSourceBuilder();
				});
			});

			var mvc = services.AddMvc();
			mvc.AddJsonOptions(options => {
			});

			services.AddRaygun(Configuration);

			services.AddSignalR(hubOptions => {
				hubOptions.EnableDetailedErrors = true;
				// 40 * 1024 * 1024 = 41943040 bytes, the default used when CommHubMaxMessageSize
				// is missing, empty or not a valid long.
				hubOptions.MaximumReceiveMessageSize = 40 * 1024 * 1024;	//set to 40MB
				if (!string.IsNullOrEmpty(Configuration["CommHubMaxMessageSize"]))
				{
					long val;
					if (long.TryParse(Configuration["CommHubMaxMessageSize"], out val))
						hubOptions.MaximumReceiveMessageSize = (val == 0) ? (long?)null : val;
				}
			}).AddMessagePackProtocol();

			WebNExTHMI.PlatformComponents.PlatformComponents.Init();
		}

		/// <summary>
		/// Returns the configured value for key, converted to T, or AValue unchanged if the key is
		/// absent or conversion throws. For example, CacheDelay set to "abc" yields 200 and "True"
		/// for a bool key yields true.
		/// </summary>
		private static T assignOpt<T>(IConfiguration AConfiguration, string key, T AValue)
		{
			string csval = AConfiguration[key];
			if (csval != null) {
				try {
					AValue = (T)Convert.ChangeType(csval, typeof(T));
				}
				catch (Exception) { }
			}
			return AValue;
		}

		// This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
		public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
		{
			string basePath = Configuration.GetValue<string>("BasePath");
			// Falls back to ASPNETCORE_BASEPATH only when BasePath is absent, so an empty BasePath
			// is still used as is.
			if (basePath == null)
				basePath = Configuration["ASPNETCORE_BASEPATH"];
			Console.WriteLine("Base path: "+basePath);

			var appHostName = Configuration["appHostName"];
			PlatformComponents.PlatformComponents.LogingRequired = assignOpt(Configuration, "LogingRequired", false);
			PlatformComponents.PlatformComponents.ShowDebugWindow = assignOpt(Configuration, "ShowDebugWindow", false);
			PlatformComponents.PlatformComponents.CacheDelay = assignOpt(Configuration, "CacheDelay", 200);
			
			PlatformComponents.PlatformComponents.MapProvider = assignOpt(Configuration, "MapProvider", "");
			PlatformComponents.PlatformComponents.MapProviderKey = assignOpt(Configuration, "MapProviderKey", "");
			PlatformComponents.PlatformComponents.MapJsonSource = assignOpt(Configuration, "MapJsonSource", "");
			
			PlatformComponents.PlatformComponents.ForceMainPageAR = assignOpt(Configuration, "ForceMainPageAR", false);
			
			PlatformComponents.PlatformComponents.TensorFlowConnectTo = assignOpt(Configuration, "TensorFlowConnectTo", "tcp://localhost:8501");
			PlatformComponents.PlatformComponents.TensorFlowBindTo = assignOpt(Configuration, "TensorFlowBindTo", "tcp://0.0.0.0:8502");
			PlatformComponents.PlatformComponents.TensorFlowTimeoutSec = assignOpt(Configuration, "TensorFlowTimeoutSec", 10);
			PlatformComponents.PlatformComponents.ScreenDelayUnloadMSecs = assignOpt(Configuration, "ScreenDelayUnloadMSecs", 1000);

			// Defaults to true, so scripts in reports run in restricted mode unless ZebraMode is
			// set to false.
			if (assignOpt(Configuration, "ZebraMode", true))
				ScriptPermissionManager.GlobalInstance = new ScriptPermissionManager(ExecutionMode.Restricted);

			// Must follow the settings above, which are static values it may read.
			PlatformComponents.PlatformComponents.OpenProject(basePath);
			PlatformComponents.PlatformComponents.OpenARMappingProject(appHostName);

			if (env.IsDevelopment())
			{
				app.UseDeveloperExceptionPage();
			}
			else
			{
				app.UseExceptionHandler("/Home/Error");
				app.UseHsts();
			}

			// String comparison is case-sensitive, so redirection is turned off only by exactly
			// "True" or "Off".
			if (Configuration["DisableHttpsRedirection"] != true.ToString() && Configuration["HttpsRedirection"] != "Off")
				app.UseHttpsRedirection();
			app.UseRaygun();
			app.UseStaticFiles();
			app.UseRouting();

			app.UseDevExpressControls();
			// Registered globally, so every report designer and viewer request loads and saves
			// reports through this storage.
			DevExpress.XtraReports.Web.Extensions.ReportStorageWebExtension.RegisterExtensionGlobal(new CustomReportStorageWebExtension());

			app.UseEndpoints(endpoints =>
			{
				endpoints.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
				endpoints.MapRazorPages();
				endpoints.MapHub<CoreHub>("/datadevexpress", options => {
					// Defaults to 1048576 bytes (1 MB) per connection.
					options.ApplicationMaxBufferSize = assignOpt(Configuration, "CommHubApplicationMaxBufferSize", 1048576);
				});
			});
		}
	}
}
