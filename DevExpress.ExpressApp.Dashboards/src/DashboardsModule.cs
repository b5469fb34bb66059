/*
 * Registers a dashboard data business class with the application and supplies the model,
 * controller and navigation pieces that the platform-specific dashboard modules build on. If no
 * class is assigned, the data type is looked up once, on first read, by searching two known
 * assemblies by name. Setup subscribes to LoggedOn, and on the first logon the handler connects
 * the model-based visibility indicator, the shared visible-types provider and the static data
 * provider to the application. Static helpers let controllers switch themselves off when the
 * module or its data type is missing, and let updaters create dashboard records from XML strings
 * or embedded resources, reusing a record that already has the same title.
 * DashboardsVisibleTypesProvider reads the application model to list the business classes marked
 * visible in dashboards, with their captions.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Reflection;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Design;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Utils.Reflection;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Updating;
using DevExpress.Persistent.Base;
using DevExpress.Utils.Design;
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using System.IO;
using DevExpress.ExpressApp.Localization;

namespace DevExpress.ExpressApp.Dashboards {
    [DXToolboxItem(true), ToolboxTabName("DX.19.2: XAF Modules"), ToolboxBitmap(typeof(DashboardsModule), "Resources.Toolbox_Module_Dashboards.ico"), Description("Contains base classes and services that are used by the DashboardsWindowsFormsModule and DashboardsAspNetModule.")]
    public sealed class DashboardsModule : ModuleBase {
        public const string DashboardDetailViewName = "DashboardViewer_DetailView";
        public const string DashboardViewItemId = "DashboardViewer";
        public const string DefaultDashboardDataCaption = "Dashboard";
        public const string DefaultDashboardDataProperty = "Title";
        public const string DefaultDashboardDataImageName = "BO_Dashboard";
        /// <summary>
        /// Static, so every module instance and application in the process shares one provider; the
        /// getter creates it lazily, and assigning null makes the next read create a new one.
        /// </summary>
        static DashboardDataProvider dataProvider;
        public static DashboardDataProvider DataProvider {
            get {
                if (dataProvider == null) {
                    dataProvider = new DashboardDataProvider();
                }
                return DashboardsModule.dataProvider;
            }
            set { DashboardsModule.dataProvider = value; }
        }
        Boolean generateNavigationItem = true;
        Type dashboardDataType;
        /// <summary>
        /// Separates "not looked up yet" from "looked up and got null", so a lookup that failed, or
        /// an explicit null, is not repeated on every read.
        /// </summary>
        Boolean isDashboardDataTypeInitialized;
        Boolean hideDirectDataSourceConnections;
        public DashboardsModule()
            : base() {
        }
        public override void Setup(XafApplication application) {
            base.Setup(application);
            // The handler removes itself, so the logon wiring runs only once per module instance.
            application.LoggedOn += Application_LoggedOn;
        }
        protected override IEnumerable<Type> GetDeclaredExportedTypes() {
            // Reading DashboardDataType here can run the default lookup; an empty array is
            // returned only when that lookup found nothing at design time or null was assigned.
            if (DashboardDataType == null) {
                return Type.EmptyTypes;
            }
            return new Type[] { DashboardDataType };
        }
        [DevExpressExpressAppDashboardsLocalizedDescription("DashboardsModuleDashboardDataType"), TypeConverter(typeof(BusinessClassTypeConverter<IDashboardData>))]
        public Type DashboardDataType {
            get {
                // The first read runs FindDefaultDataType, which throws at runtime when neither
                // assembly has the type; assigning a value before the first read skips the lookup
                // entirely.
                if (!isDashboardDataTypeInitialized) {
                    isDashboardDataTypeInitialized = true;
                    this.dashboardDataType = FindDefaultDataType();
                }
                return this.dashboardDataType;
            }
            set {
                // Null is allowed and turns dashboards off through ActivateDashboardController; a
                // non-null type must implement IDashboardData, otherwise Guard throws.
                if (value != null) {
                    Guard.TypeArgumentIs(typeof(IDashboardData), value, "DashboardDataType");
                }
                isDashboardDataTypeInitialized = true;
                this.dashboardDataType = value;
            }
        }
        [DevExpressExpressAppDashboardsLocalizedDescription("DashboardsModuleGenerateNavigationItem"), DefaultValue(true)]
        public Boolean GenerateNavigationItem {
            get { return generateNavigationItem; }
            set { generateNavigationItem = value; }
        }
        [DevExpressExpressAppDashboardsLocalizedDescription("DashboardsModuleHideDirectDataSourceConnections"), DefaultValue(false)]
        public Boolean HideDirectDataSourceConnections {
            get { return hideDirectDataSourceConnections; }
            set {
                hideDirectDataSourceConnections = value;
            }
        }
        public override void CustomizeTypesInfo(ITypesInfo typesInfo) {
            base.CustomizeTypesInfo(typesInfo);
            GetEnumCaptionOperator.Register();
            // Each default is added only when the class has no attribute of that kind, so
            // attributes declared on the class win. For example, a class with no attributes gets
            // the caption "Dashboard", the image "BO_Dashboard" and "Title" as its default
            // property.
            if (DashboardDataType != null) {
                ITypeInfo classInfo = typesInfo.FindTypeInfo(DashboardDataType);
                if (classInfo.FindAttribute<DisplayNameAttribute>() == null) {
                    classInfo.AddAttribute(new DisplayNameAttribute(DefaultDashboardDataCaption));
                }
                if (classInfo.FindAttribute<ImageNameAttribute>() == null) {
                    classInfo.AddAttribute(new ImageNameAttribute(DefaultDashboardDataImageName));
                }
                if (classInfo.FindAttribute<XafDefaultPropertyAttribute>() == null) {
                    classInfo.AddAttribute(new XafDefaultPropertyAttribute(DefaultDashboardDataProperty));
                }
            }
        }
        public override void AddGeneratorUpdaters(ModelNodesGeneratorUpdaters updaters) {
            base.AddGeneratorUpdaters(updaters);
            updaters.Add(new DashboardsClassNodesGenerator(this));
            updaters.Add(new DashboardsViewsNodesGenerator(this));
            updaters.Add(new DashboardsNavigationNodeGenerator(this));
        }
        public override void ExtendModelInterfaces(ModelInterfaceExtenders extenders) {
            base.ExtendModelInterfaces(extenders);
            // Gives every class node the IsVisibleInDashboards member, which GetTypesCaptions
            // reads later.
            extenders.Add<IModelClass, IModelClassDashboardsVisibility>();
        }
        public override IEnumerable<ModuleUpdater> GetModuleUpdaters(IObjectSpace objectSpace, Version versionFromDB) {
            return ModuleUpdater.EmptyModuleUpdaters;
        }
        void Application_LoggedOn(Object sender, LogonEventArgs e) {
            // Unsubscribing first keeps a later logon in the same application from replacing the
            // indicator or the provider's application.
            Application.LoggedOn -= Application_LoggedOn;
            // The indicator reads Application.Model as it stands at the first logon.
            VisibleInDashboardsIndicator.SetInstance(new VisibleInDashboardsModelIndicator(Application.Model));
            DashboardsVisibleTypesProvider.Initialize(Application);
            DataProvider.ContextApplication = Application;
        }
        Type FindDefaultDataType() {
            Type result;
            const string baseImplDashboardDataAssemblyName = "DevExpress.Persistent.BaseImpl.v19.2";
            const string baseImplDashboardDataTypeFullName = "DevExpress.Persistent.BaseImpl.DashboardData";
            const string efDashboardDataAssemblyName = "DevExpress.Persistent.BaseImpl.EF.v19.2";
            const string efDashboardDataTypeFullName = "DevExpress.Persistent.BaseImpl.EF.DashboardData";
            // The BaseImpl assembly is tried first and the EF assembly only if that fails, so when
            // both are loaded the BaseImpl type is used.
            if (!AssemblyHelper.TryGetType(baseImplDashboardDataAssemblyName, baseImplDashboardDataTypeFullName, out result)) {
                AssemblyHelper.TryGetType(efDashboardDataAssemblyName, efDashboardDataTypeFullName, out result);
            }
            // At design time a missing type is allowed so designers can load the module; at
            // runtime the exception passes out of the DashboardDataType getter and so out of
            // CustomizeTypesInfo and GetDeclaredExportedTypes.
            if (result == null && !DesignTimeTools.IsDesignMode) {
                throw new Exception("Cannot find the DashboardData type.");
            }
            return result;
        }
        protected override IEnumerable<Type> GetDeclaredControllerTypes() {
            return new Type[] {
                typeof(DashboardNavigationController),
                typeof(NewDashboardController),
                typeof(HideDetailViewActionsController)
            };
        }
        protected override IEnumerable<Type> GetRegularTypes() {
            return new Type[] {
                typeof(IModelDashboardNavigationItem),
                typeof(ModelDashboardNavigationItemDomainLogic)
            };
        }
        public static Type FindDashboardDataType(XafApplication application) {
            // Unlike FindDashboardModule, which returns null, this throws when the module is not
            // registered.
            DashboardsModule module = application.Modules.FindModule<DashboardsModule>();
            Guard.ArgumentNotNull(module, "DashboardsModule");
            return module.DashboardDataType;
        }
        public static DashboardsModule FindDashboardModule(ModuleList modules) {
            Guard.ArgumentNotNull(modules, "modules");
            DashboardsModule module = modules.FindModule<DashboardsModule>();
            return module;
        }
        public static bool ActivateDashboardController(Controller controller) {
            // Each failed check sets its own named key of the controller's Active list to false,
            // which deactivates the controller; when both checks pass, Active is left unchanged.
            DashboardsModule module = DashboardsModule.FindDashboardModule(controller.Application.Modules);
            if (module == null) {
                controller.Active.SetItemValue("Application.Modules contains DashboardsModule", false);
                return false;
            }
            if (module.DashboardDataType == null) {
                controller.Active.SetItemValue("DashboardsModule.DashboardDataType is assigned", false);
                return false;
            }
            return true;
        }
        static string GetDashboardXml(Assembly assembly, string resourceName) {
            string result = null;
            // A resource name that is not in the assembly produces a localized ResourceWasNotFound
            // exception instead of a null result.
            using(Stream s = assembly.GetManifestResourceStream(resourceName)) {
                if (s != null) {
                    using(StreamReader reader = new StreamReader(s)) {
                        result = reader.ReadToEnd();
                    }
                }
                else {
                    throw new Exception(
                        ExceptionLocalizerTemplate<SystemExceptionResourceLocalizer, ExceptionId>.GetExceptionMessage(
                        ExceptionId.ResourceWasNotFound, resourceName));
                }
            }
            return result;
        }
        public static T AddDashboardData<T>(IObjectSpace objectSpace, string title, string xml) where T : IDashboardData {
            // The match is an equality test on the Title property. When a record is found it is
            // returned unchanged, and the given XML is not written into it.
            T obj = objectSpace.FindObject<T>(new BinaryOperator(DashboardsModule.DefaultDashboardDataProperty, title));
            if (obj == null) {
                // The new object only exists in the object space; committing it is up to the
                // caller.
                obj = objectSpace.CreateObject<T>();
                obj.Title = title;
                obj.Content = xml;
                // SynchronizeTitle is set to false only on records created here.
                obj.SynchronizeTitle = false;
            }
            return obj;
        }
        public static T AddDashboardDataFromResources<T>(IObjectSpace objectSpace, string title, Assembly assembly, string embeddedResourceName) where T : IDashboardData {
            // The resource is read before the title lookup, so a missing resource throws even when
            // a record with that title already exists.
            string xml = GetDashboardXml(assembly, embeddedResourceName);
            return AddDashboardData<T>(objectSpace, title, xml);
        }
    }
    public static class DashboardsVisibleTypesProvider {
        public static XafApplication Application {
            // The application is stored under a fixed key in the active value manager, not in a
            // static field, so the value manager in use decides how far it is shared.
            get { return ValueManager.GetValueManager<XafApplication>("DashboardsVisibleTypesProvider_XafApplication").Value; }
            set { ValueManager.GetValueManager<XafApplication>("DashboardsVisibleTypesProvider_XafApplication").Value = value; }
        }
        public static void Initialize(XafApplication application) {
            // The first application stored is kept; later calls do nothing while a value is
            // present.
            if (DashboardsVisibleTypesProvider.Application == null) {
                DashboardsVisibleTypesProvider.Application = application;
            }
        }
        public static bool IsTypeVisibleInDashboards(ITypeInfo classInfo) {
            // Stays false when no indicator instance has been set, as before the first logon;
            // otherwise the indicator decides through the ref argument.
            bool result = false;
            VisibleInDashboardsIndicator indicator = VisibleInDashboardsIndicator.Instance;
            if (indicator != null) {
                indicator.GetIsVisibleInDashboards(classInfo, ref result);
            }
            return result;
        }
        public static Dictionary<Type, string> GetTypesCaptions() {
            // Application must already be set, which Application_LoggedOn does through Initialize.
            Dictionary<Type, string> result = new Dictionary<Type, string>();
            IModelBOModel boModel = Application.Model.BOModel;
            if (boModel != null) {
                foreach (IModelClass modelClass in boModel) {
                    // Only class nodes that carry the dashboards visibility extension and are
                    // flagged visible are included.
                    if ((modelClass is IModelClassDashboardsVisibility) && ((IModelClassDashboardsVisibility)modelClass).IsVisibleInDashboards) {
                        if (modelClass.TypeInfo != null && modelClass.TypeInfo.Type != null) {
                            // Keys are types, so each type appears once; if a type shows up again,
                            // its latest caption replaces the earlier one.
                            result[modelClass.TypeInfo.Type] = modelClass.Caption;
                        }
                    }
                }
            }
            return result;
        }
    }
    /// <summary>
    /// Model node for a navigation item that opens a dashboard identified by DashboardTitle;
    /// ObjectKey and View are hidden from the model editor.
    /// </summary>
    public interface IModelDashboardNavigationItem : IModelNavigationItem, IModelNode, IModelBaseChoiceActionItem, IModelToolTip, IModelChoiceActionItemChildItemsDisplayStyle {
        [Category("Data"), DevExpressExpressAppDashboardsLocalizedDescription("IModelDashboardNavigationItemDashboardTitle")]
        string DashboardTitle { get; set; }
        [Browsable(false)]
        String ObjectKey { get; set; }
        [Browsable(false)]
        IModelView View { get; set; }
    }
}
