/*
 * Sets up the web host for a deployment server: error reporting, SignalR with MessagePack, an
 * Entity Framework context on SQL Server or SQLite, Identity accounts, and MVC and Razor Pages
 * behind a global filter that requires an authenticated user. Configure builds the request
 * pipeline in order and ties process loading and termination to host lifetime events. It copies
 * configuration values into static members of DeployServerHub and ProcessInfo. Last, it migrates
 * the database and ensures the configured admin account exists, blocking until that is done.
 */
using DeployServer.Data;
using DeployServer.Hubs;
using DeployServer.Processes;
using Mindscape.Raygun4Net;
using Mindscape.Raygun4Net.AspNetCore;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.UI.Services;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using System;
using Microsoft.Extensions.Hosting;
using System.Threading.Tasks;
using DeployServer.Architectures;
using Microsoft.AspNetCore.Mvc.Authorization;
using Microsoft.AspNetCore.Authorization;

namespace DeployServer {
    public class Startup {
       public Startup(IConfiguration configuration) {
           Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services) {

            services.AddRaygun(Configuration);

            services.AddSignalR(options => SignalROptions(options))
                .AddMessagePackProtocol();

            services.AddDbContext<ApplicationDbContext>(options => OptionsBuild(options), ServiceLifetime.Scoped, ServiceLifetime.Scoped );
            
            services.AddDefaultIdentity<ApplicationUser>(options => options.SignIn.RequireConfirmedAccount = true)
            .AddEntityFrameworkStores<ApplicationDbContext>();

            services.AddControllersWithViews();

            services.AddRazorPages();

            // Adding the filter to the shared MVC options makes sign-in a requirement for every
            // controller action unless an action opts out.
            services.AddControllers(config =>  {
                var policy = new AuthorizationPolicyBuilder().RequireAuthenticatedUser().Build();
                config.Filters.Add(new AuthorizeFilter(policy));
            });

        }

        /// <summary>
        /// Reads a configuration key and converts it to T with Convert.ChangeType. A missing key or
        /// a value that cannot be converted returns def; for example "abc" read as int throws
        /// inside ChangeType and yields def.
        /// </summary>
        T GetVariable<T>(object Configuration, object value, T def) {
            var variable = ((IConfiguration)Configuration)[ ((string) value) ];
            if (variable != null) {
                try {
                    return (T) Convert.ChangeType(variable, typeof(T));
                } catch (Exception) {
                    return def;
                }
            }
            return def;
        }

        void OnApplicationStarted(){ProcessInfo.LoadProcesses();}
        void OnApplicationStopping(){ProcessInfo.Terminate();}

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, IHostApplicationLifetime applicationLifetime) {

            app.UseRaygun();

            // ApplicationStarted fires only after the host has fully started, so processes load
            // after Configure has returned, including the migration and admin setup below.
            applicationLifetime.ApplicationStarted.Register(OnApplicationStarted);

            applicationLifetime.ApplicationStopping.Register(OnApplicationStopping);

            if (env.IsDevelopment()) {
                app.UseDeveloperExceptionPage();
                app.UseDatabaseErrorPage();
            } else {
                app.UseExceptionHandler("/Error");
                // The default HSTS value is 30 days. You may want to change this for production scenarios, see https://aka.ms/aspnetcore-hsts.
                app.UseHsts();
            }

            app.UseHttpsRedirection();
            app.UseStaticFiles();
            app.UseRouting();
            app.UseAuthentication();

            app.UseAuthorization();

            app.UseEndpoints(OptionsUseEndpoints);

            // The hub holds this path in a static field, so every hub instance shares it.
            DeployServerHub.pathSourceDeploy = (string) Configuration[SourceConstants.appPath];

            // If the key is missing or not numeric, TryParse leaves 0. Math.Max then enforces a
            // floor of 500: 200 becomes 500 and 2000 stays 2000.
            int.TryParse(Configuration[SourceConstants.SettingsMaxLength], out int settingsMaxLength);
            ProcessInfo.SettingsMaxLength = Math.Max(500, settingsMaxLength);

            {
                string UserName = (string) Configuration[SourceConstants.UserAdmin];
                string testUserPw = (string) Configuration[SourceConstants.PasswordAdmin];
                using (var serviceScope = app.ApplicationServices.CreateScope()) {
                    var serviceProvider = serviceScope.ServiceProvider;

                    // Migration must run first so the Identity tables exist before the admin
                    // lookup and insert.
                    serviceProvider.GetRequiredService<ApplicationDbContext>().Database.Migrate();

                    using (ApplicationDbContext dbContext = new ApplicationDbContext(serviceProvider.GetService<DbContextOptions<ApplicationDbContext>>())) {
                        // Wait blocks startup until the admin exists, and any failure surfaces as
                        // an exception from Configure.
                        CreateTestAdminAsync(serviceProvider, testUserPw, UserName).Wait();
                        return;
                    }
                }

            }
        }

        /// <summary>
        /// Creates the user only when no account has that name, so repeated starts do not duplicate
        /// it. EmailConfirmed is set because sign-in requires a confirmed account. The first
        /// Identity error, such as a password rule failure, is thrown. Returns the Id of the
        /// existing or new user.
        /// </summary>
        static async Task<string> CreateTestAdminAsync(IServiceProvider serviceProvider, string testUserPw, string UserName) {
            Microsoft.AspNetCore.Identity.UserManager<ApplicationUser> userManager = serviceProvider.GetService<Microsoft.AspNetCore.Identity.UserManager<ApplicationUser>>();
            ApplicationUser user = null;
            user =  await userManager.FindByNameAsync(UserName);
            if (user == null) {
                user = new ApplicationUser() { UserName = UserName, EmailConfirmed = true };
                var result =  await userManager.CreateAsync(user, testUserPw);
                foreach (var error in result.Errors) {
                    throw new Exception(error.ToString());
                }
            }
            return user.Id ;
        }

        void SignalROptions(HubOptions options) {
            options.EnableDetailedErrors = true;
            // long.Parse throws on a missing or non-numeric value, which stops startup.
            options.MaximumReceiveMessageSize = long.Parse(Configuration[SourceConstants.HubMaximumReceiveMessageSize]);
        }

        void OptionsBuild(DbContextOptionsBuilder options) {
            // Any value other than the Sqlite constant, including a missing key, selects SQL
            // Server. Both providers read the same connection string name.
            if (Configuration[SourceConstants.TypeConnection] != SourceConstants.Sqlite) {
                options.UseSqlServer(Configuration.GetConnectionString(SourceConstants.connectionString));
                return;
            }
            options.UseSqlite(Configuration.GetConnectionString(SourceConstants.connectionString));
        }

        void OptionsUseEndpoints(IEndpointRouteBuilder endpoints) {
             endpoints.MapControllerRoute(name: SourceConstants.DefaultName,   pattern: SourceConstants.DefaultPtern);
             endpoints.MapRazorPages();
             endpoints.MapHub<DeployServerHub>(SourceConstants.HubName,
                options => {
                    // Falls back to 1024 * 1024 = 1,048,576 bytes when the setting is absent or
                    // not an integer.
                    options.ApplicationMaxBufferSize = GetVariable<int>(Configuration, SourceConstants.SignalRBufferSize, 1024 * 1024 );
                }
            );
        }
    }
}
