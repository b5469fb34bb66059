/*
 * Builds the configuration object that describes the client application. Build checks each
 * DeviceTypes flag separately and calls BuildForDevice for each one present. BuildForDevice
 * creates the main window and reads the title, theme, navigation, about panel, view list and
 * authorization from the application and its model. The order of steps matters: navigation comes
 * from the main window template, and CreateViews must run before CreateAuthorization because it
 * creates the login window.
 */
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.ExpressApp.Spa.SystemModule;
using DevExpress.ExpressApp.Spa.Templates;
using DevExpress.ExpressApp.Spa.Templates.ActionContainers;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Utils;
using System;
using System.Linq;
using System.Collections.Generic;
using DevExpress.ExpressApp.Actions;

namespace DevExpress.ExpressApp.Spa {

    public class SpaModelBuilder {
        private SpaApplication application;
        /// <summary>
        /// Build tests each flag independently, so several devices can be requested at once.
        /// </summary>
        private DeviceTypes targetDevices;
        public SpaModelBuilder(SpaApplication application, DeviceTypes targetDevices = default(DeviceTypes)) {
            this.application = application;
            this.targetDevices = targetDevices;
        }
        //===================Components
        protected internal Navigation CreateNavigation(NavigationActionsContainer navigationActionsContainer) {
            // A null container is reported with a message about the container type, not as a null
            // argument.
            if(navigationActionsContainer == null) {
                throw new NotSupportedException("An action container for the PredefinedCategory.ViewsNavigation category must be of the NavigationActionsContainer type.");
            }
            Navigation navigation = navigationActionsContainer.CreateControls();
            // Navigation with no items or no startup item is a model setting problem. It is raised
            // as UserFriendlyException with guidance for the Model Editor.
            if(navigation.Items.Count == 0) {
                throw new UserFriendlyException("At least one navigation item should be specified.");
            }
            if(navigation.DefaultItemId == null) {
                throw new UserFriendlyException("Specify the StartupNavigationItem property for the NavigationItems node in the Model Editor.");
            }
            return navigation;
        }
        protected internal Theme CreateTheme() {
            // The model's Options node must also implement the SPA theme settings interface, or
            // this cast throws InvalidCastException.
            IModelApplicationSpaThemeSettings modelOptionsSpa = (IModelApplicationSpaThemeSettings)application.Model.Options;
            Theme theme = new Theme();
            theme.Appearance = modelOptionsSpa.Appearance;
            theme.PrimaryColor = DXColor.ToHtml(modelOptionsSpa.PrimaryColor);
            theme.OnPrimaryColor = DXColor.ToHtml(modelOptionsSpa.OnPrimaryColor);
            theme.BackgroundColor = DXColor.ToHtml(modelOptionsSpa.BackgroundColor);
            // The theme name comes from the Skin enum name: each "Compact" is replaced with
            // "-compact" and the whole name is lower-cased. For example, a value named BlueCompact
            // becomes "blue-compact".
            string themeName = modelOptionsSpa.Skin.ToString().Replace("Compact", "-compact").ToLower();
            theme.Name = themeName;
            return theme;
        }
        protected internal Component CreateApplicationInfo() {
            // AboutInfo is a shared instance, so Init refreshes it from this application before
            // its fields are read.
            AboutInfo aboutInfo = DevExpress.ExpressApp.SystemModule.AboutInfo.Instance;
            aboutInfo.Init(application);
            StackPanel stackPanel = new StackPanel();
            stackPanel.SetStyle("padding-left", $"20px");
            stackPanel.SetStyle("color", $"rgba(255, 255, 255, 0.7)");
            Label productNameLabel = new Label();
            productNameLabel.Text = aboutInfo.ProductName;
            productNameLabel.SetStyle("font-weight", "bold");
            productNameLabel.SetStyle("font-size", "14px");
            productNameLabel.SetStyle("padding-top", "0px");
            Label versionLabel = new Label();
            versionLabel.Text = aboutInfo.Version;
            versionLabel.SetStyle("font-size", "12px");
            versionLabel.SetStyle("margin-top", "-2px");
            versionLabel.SetStyle("padding-top", "0px");
            Label copyrightLabel = new Label();
            copyrightLabel.Text = aboutInfo.Copyright;
            copyrightLabel.SetStyle("font-size", "14px");
            copyrightLabel.SetStyle("padding-top", "3px");
            Label companyLabel = new Label();
            companyLabel.Text = aboutInfo.Company;
            companyLabel.SetStyle("font-size", "14px");
            companyLabel.SetStyle("padding-top", "0px");
            stackPanel.Components.Add(productNameLabel);
            stackPanel.Components.Add(versionLabel);
            stackPanel.Components.Add(copyrightLabel);
            stackPanel.Components.Add(companyLabel);

            Icon logo = new Icon();
            logo.SetStyle("margin", $"16px 20px 20px 5px");
            logo.SetStyle("min-width", "90px");
            logo.SetStyle("max-height", "90px");
            logo.Src = ImageToStringHelper.GetImageBase64(aboutInfo.LogoImageName);
            // When the configured logo name yields no image, the built-in "SpaLogo" image is used.
            if(logo.Src == null) {
                logo.Src = ImageToStringHelper.GetImageBase64("SpaLogo");
            }
            stackPanel.Components.Add(logo);
            return stackPanel;
        }

        protected internal Authorization CreateAuthorization(PlatformConfig platformConfig, ActionContainerHolderBase userInfoPaneActionContainerHolder) {
            // Authorization is produced only when logon parameters are needed, and null is
            // returned otherwise. It also adds the user-info pane control to
            // platformConfig.Commands, a side effect on the caller's object.
            if(application.Security.NeedLogonParameters) {
                Authorization authorization = new Authorization();
                authorization.AllowAnonymous = false;
                authorization.LoginView = application.WindowManager.LoginWindow.Id;
                platformConfig.Commands.Add(userInfoPaneActionContainerHolder.CreateControl());
                return authorization;
            }
            return null;
        }

        protected internal List<ViewConfig> CreateViews() {
            ICollection<SpaWindow> windows = application.WindowManager.CreateWindows();
            // Each created window's Template is cast to ViewConfig. The login window is included,
            // because it is registered in the same dictionary.
            return windows.Select(window => (ViewConfig)window.Template).ToList();
        }

        public object Build() {
            ApplicationConfig applicationConfig = new ApplicationConfig();
            // Each requested device gets its own BuildForDevice pass, which creates a new main
            // window every time.
            if(targetDevices.HasFlag(DeviceTypes.Mobile)) {
                applicationConfig.Mobile = BuildForDevice(DeviceTypes.Mobile);
            }
            if(targetDevices.HasFlag(DeviceTypes.Tablet)) {
                applicationConfig.Tablet = BuildForDevice(DeviceTypes.Tablet);
            }
            if(targetDevices.HasFlag(DeviceTypes.Desktop)) {
                applicationConfig.Desktop = BuildForDevice(DeviceTypes.Desktop);
            }
            return applicationConfig;
        }

        public PlatformConfig BuildForDevice(DeviceTypes device) {

            PlatformConfig platformConfig = new PlatformConfig();
            platformConfig.Title = application.Model.Title;
            platformConfig.Theme = CreateTheme();
            platformConfig.Commands.Add("cmd-theme-editor");
            platformConfig.Commands.Add("cmd-theme-chooser");
            // The main window must exist before its controls are created. The resulting template
            // must be a SpaMainWindowTemplate.
            application.CreateMainWindow();
            SpaMainWindowTemplate mainWindowTemplate = (SpaMainWindowTemplate)((SpaWindow)application.MainWindow).CreateControls();
            platformConfig.Navigation = CreateNavigation(mainWindowTemplate.NavigationActionsContainer);
            platformConfig.ApplicationInfo = CreateApplicationInfo();
            // CreateViews runs WindowManager.CreateWindows, which creates the login window.
            // CreateAuthorization then reads that window's Id, so it must come after.
            platformConfig.Views = CreateViews();
            platformConfig.Authorization = CreateAuthorization(platformConfig, mainWindowTemplate.SecurityActionContainerHolder);
            return platformConfig;
        }
    }
}
