using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using DevExpress.ExpressApp;
namespace DevExpress.ExpressApp.CloneObject.Mobile {
	/// <summary>
	/// Includes an Action that allows end-users to quickly create similar objects by cloning them and changing the required properties. The Mobile UI is in maintenance mode.
	/// </summary>
	[Description("Includes an Action that allows end-users to quickly create similar objects by cloning them and changing the required properties. The Mobile UI is in maintenance mode.")]
	[ToolboxItemFilter("Xaf.Platform.Mobile")]
	[ToolboxBitmap(typeof(CloneObjectMobileModule), "Resources.Toolbox_Module_CloneObject_Mobile.ico")]
	public class CloneObjectMobileModule : DevExpress.ExpressApp.ModuleBase {
		/// <summary>
		/// Returning null declares no regular types of its own.
		/// </summary>
		protected override IEnumerable<Type> GetRegularTypes() {
			return null;
		}
		/// <summary>
		/// Only the mobile controller is registered.
		/// </summary>
		protected override IEnumerable<Type> GetDeclaredControllerTypes() {
			return new Type[] { typeof(MobileCloneObjectViewController) };
		}
		/// <summary>
		/// An empty array means this module exports no business types.
		/// </summary>
		protected override IEnumerable<Type> GetDeclaredExportedTypes() {
			return Type.EmptyTypes;
		}
		/// <summary>
		/// CloneObjectModule is added to the base list so the shared cloning logic loads before
		/// this mobile controller.
		/// </summary>
		protected override ModuleTypeList GetRequiredModuleTypesCore() {
			ModuleTypeList list = base.GetRequiredModuleTypesCore();
			list.Add(typeof(CloneObjectModule));
			return list;
		}
	}
}
